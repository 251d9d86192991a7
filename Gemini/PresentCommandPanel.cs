/*
 * Command panel for the present screen, holding an auto-sell toggle and a bulk receive button.
 * Button clicks are forwarded to OnReceiveButtonClick, and SetActive shows or hides the panel and
 * the toggle according to the selected tab.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;

namespace Gemini
{
    public class PresentCommandPanel : DeployableComponentBase
    {
        [SerializeField] private Toggle autoSellToggle;
        [SerializeField] private Button receiveButton; // 一括受取

        public System.Action OnReceiveButtonClick { get; set; }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // On screens wider than 16:9 the panel is rescaled and moved to a fixed offset.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, new Vector2(0, -120));
            }

            this.receiveButton.OnClick(_ =>
            {
                OnReceiveButtonClick?.Invoke();
            });

            return Task.CompletedTask;
        }

        private bool _state = true;

        /// <summary>
        /// Despite its name, this only reads and returns the toggle's current value.
        /// </summary>
        public bool SetAutoSellToggleState()
        {
            return autoSellToggle.isOn;
        }

        public void SetActive(PresentTabType tabType)
        {
            // The panel is hidden on the received history tab, and the auto-sell toggle appears
            // only on the All and Unit tabs.
            this.gameObject.SetActive(tabType != PresentTabType.Received);
            autoSellToggle.gameObject.SetActive(tabType == PresentTabType.All || tabType == PresentTabType.Unit);
        }

        public override void OnUndeploy()
        {

        }
    }
}
