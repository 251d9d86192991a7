/*
 * Deployable wrapper around a button and an image. OnDeploy registers a push handler that plays
 * the button sound effect and then calls whatever OnClick holds at that moment; OnUndeploy clears
 * OnClick.
 */
using Gemini.Resource.Sound;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class DialogDimmerButton : DeployableComponentBase
    {
        [SerializeField]
        private Button button = default;

        [SerializeField]
        private Image image = default;

        public Action OnClick;

        private Button bindButton;

        /// <summary>
        /// Setter only; it toggles the Button component itself, whereas Interactable leaves the
        /// component on and only sets whether it accepts input.
        /// </summary>
        public bool Enabled
        {
            set { this.button.enabled = value; }
        }

        public bool Interactable
        {
            set { this.button.interactable = value; }
        }

        /// <summary>
        /// ダイアログイメージを取得する
        /// </summary>
        public Image Image { get { return this.image; } }

        /// <summary>
        /// ダイアログボタンを取得する
        /// </summary>
        public Button Button { get { return this.button; } }

        /// <summary>
        /// Dialogにバインドされているかどうか
        /// </summary>
        public bool IsBinded
        {
            get
            {
                return this.bindButton != null;
            }
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // IsBinded becomes true only through this assignment, so it reports whether OnDeploy
            // has run; OnClick is read on each push, so callers may assign it after deploy.
            this.bindButton = this.button.OnPush(null, (Button button) =>
            {
                // SE再生
                AudioManager.Instance.PlaySe(SystemSE.Button);

                // コールバック
                this.OnClick?.Invoke();
            });

            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
            // With OnClick cleared, the null-conditional invoke in the push handler calls nothing
            // until a new callback is assigned.
            this.OnClick = null;
        }
    }
}
