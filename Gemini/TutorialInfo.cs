/*
 * Provides one shared access point for tutorial operations, created lazily on first use of
 * Instance. The private constructor builds four tutorial helpers once. Each method then passes
 * straight through to one helper or to TutorialService.Instance, so this class keeps no tutorial
 * progress of its own.
 */
using GeServerAgent.Model.Entity.ViewModel.Tutorial;
using GeServerAgent.Model.Service;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class TutorialInfo
    {
        /// <summary>
        /// Null until Instance is first read; after that the same object is returned for the rest
        /// of the run.
        /// </summary>
        static TutorialInfo _ins;

        Tutorial.TutorialNextTutorial _next;
        Tutorial.TutorialButtonInteractible _interactible;
        Tutorial.TutorialActiveCheck _activeCheck;
        Tutorial.TutorialParamater _param;

        public static TutorialInfo Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new TutorialInfo();
                }
                return _ins;
            }
        }

        public Tutorial.TutorialParamater Param { get { return _param; } }

        /// <summary>
        /// Private, so Instance is the only way to obtain an object, and the helpers are created
        /// once for it.
        /// </summary>
        private TutorialInfo()
        {
            _next = new Tutorial.TutorialNextTutorial();
            _interactible = new Tutorial.TutorialButtonInteractible();
            _activeCheck = new Tutorial.TutorialActiveCheck();
            _param = new Tutorial.TutorialParamater();



        }

        /// <summary>
        /// チュートリアルを次に進める
        /// </summary>
        public void ProgressTutorial()
        {
            // Delegates to the service; persisting that progress is the separate, awaited
            // SaveTutorial call.
            TutorialService.Instance.ProgressTutorial();
        }

        /// <summary>
        /// よりチュートリアルを次に進めた情報を保存（非同期）
        /// </summary>
        /// <returns></returns>
        public async Task SaveTutorial()
        {
            await TutorialService.Instance.SaveTutorial();
        }

        /// <summary>
        /// 次のチュートリアル情報を取得する
        /// </summary>
        /// <returns></returns>
        public TutorialEntity GetNextTutorial()
        {
            return _next.GetNextTutorial();
        }

        public void SwitchActivateButton(Button btn)
        {
            _interactible.SwitchActivateButton(btn);
        }

        public bool IsTutorialActive()
        {
            return _activeCheck.IsActive();
        }
    }
}
