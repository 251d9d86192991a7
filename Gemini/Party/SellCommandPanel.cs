/*
 * Drives the sell command bar. A reactive mode value decides which buttons are visible, and each
 * click is passed on through a settable Action, doing nothing when none is assigned. OnDeploy
 * wires the subscription and the handlers, then starts in Select mode.
 */
using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{

    public class SellCommandPanel : DeployableComponentBase
    {
        #region Prefab参照
        [SerializeField]
        private Button cancelButton;    // もどるボタン
        [SerializeField]
        private Image cancelOffImage;   // 一括時のもどるボタン非表示
        [SerializeField]
        private Button sellButton;   // 売値表示ボタン
        [SerializeField]
        private Button bulkSellButton;   // 一括売却ボタン
        #endregion

        public Action OnCancelButtonClick { get; set; }
        public Action OnSelectClick { get; set; }
        public Action OnBulkClick { get; set; }

        /// <summary>
        /// Reads and writes through _mode, so after OnDeploy, setting this updates the button
        /// visibility at once.
        /// </summary>
        public SellMode CurrentMode 
        {
            get
            {
                return _mode.Value;
            }
            set
            {
                _mode.Value = value;
            }
        }

        private ReactiveProperty<SellMode> _mode = new ReactiveProperty<SellMode>();

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // UniRx ReactiveProperty pushes its current value on Subscribe, so the layout applies
            // immediately. Select, and any mode not listed, shows the sell button; Bulk shows the
            // bulk button and cancelOffImage. The cancel button stays active in both layouts.
            _mode.Subscribe(mode =>
            {
                switch (mode)
                {
                    case SellMode.Select:
                    default:
                        cancelButton.gameObject.SetActive(true);
                        cancelOffImage.gameObject.SetActive(false);
                        sellButton.gameObject.SetActive(true);
                        bulkSellButton.gameObject.SetActive(false);
                        break;
                    case SellMode.Bulk:
                        cancelButton.gameObject.SetActive(true);
                        cancelOffImage.gameObject.SetActive(true);
                        sellButton.gameObject.SetActive(false);
                        bulkSellButton.gameObject.SetActive(true);
                        break;
                }
            });

            cancelButton.OnClick(_ =>
            {
                OnCancelButtonClick?.Invoke();
            });

            sellButton.OnClick(_ =>
            {
                OnSelectClick?.Invoke();
            });

            bulkSellButton.OnClick(_ =>
            {
                OnBulkClick?.Invoke();
            });
            // Sets the bar to Select at the end of deploy, whatever mode it held before.
            _mode.Value = SellMode.Select;
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
