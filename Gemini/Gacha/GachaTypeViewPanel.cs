using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using Newtonsoft.Json.Linq;


namespace Gemini.Gacha
{
    public class GachaTypeViewPanel : DeployableComponentBase
    {
        [SerializeField] private Button notesButton; // 注意事項ボタン    
        [SerializeField] private Button lineupButton; // ラインナップボタン
        public Button LineupButton => lineupButton;

        public Action OnClickNotes;
        /// <summary>
        /// Both callbacks are cleared on each load and on undeploy, so callers must assign them
        /// after LoadGachaData.
        /// </summary>
        public Action OnClickLineup;


        public Task LoadGachaData(GachaTabType gachaTabType)
        {

            // Dropping handlers from the previous tab keeps old callbacks from firing after a
            // reload.
            OnClickNotes = null;
            OnClickLineup = null;

            // Only the Item tab hides the lineup button here.
            if (gachaTabType == GachaTabType.Item)
            {
                lineupButton.gameObject.SetActive(false);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Clicks call whichever callback the fields hold at click time, so reassigning them needs
        /// no rebinding.
        /// </summary>
        private void Bind(SceneModel model)
        {
            // 注意事項
            notesButton.OnClick(_ =>
            {
                // With no handler assigned, a click does nothing.
                OnClickNotes?.Invoke();
            });

            // ラインナップ
            lineupButton.OnClick(_ =>
            {
                OnClickLineup?.Invoke();
            });

        }


        /// <summary>
        /// Button wiring happens at deploy time.
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Bind(SceneModel);
            return Task.CompletedTask;
        }


        public override void OnUndeploy()
        {
            OnClickNotes = null;
            OnClickLineup = null;
        }


    }
}
