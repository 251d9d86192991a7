/*
 * Shows a unit's status panel in the right side of the unit detail dialog. OnDeploy moves this
 * component to the first sibling, deploys a frame window and creates the detail panel at fixed
 * margins if it is not there yet. LoadAsync resolves the unit and refreshes that panel, so
 * OnDeploy must run before any load. OnUndeploy only drops the panel reference, which makes the
 * next deploy create a new one.
 */
using GeServerAgent.Model.Entity.ViewModel.Unit;
using static GeServerAgent.ServerProvider.Model;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// ユニット詳細ダイアログの右サイドコンポーネント
    /// </summary>
    public class UnitRightDetailComponent : DeployableComponentBase, IDetailComponent
    {
        /// <summary>
        /// 詳細パネルプレハブ
        /// </summary>
        [SerializeField]
        private UnitDetailPanel detailPanelPrefab;
        /// <summary>
        /// フレームウィンドウパネル
        /// </summary>
        [SerializeField]
        private FrameWindow frameWindowPrefab;
        /// <summary>
        /// ユニット詳細パネル
        /// </summary>
        private UnitDetailPanel detailPanel;
        /// <summary>
        /// 表示中のパネルを取得
        /// </summary>
        public UnitDetailPanel Panel => detailPanel;

        /// <summary>
        /// ユニットデータの読み込み
        /// </summary>
        /// <param name="args"> ユニット詳細ダイアログの表示引数</param>
        /// <returns> Task </returns>
        public async System.Threading.Tasks.Task LoadAsync(DetailDialogArgs args)
        {
            switch (args.dataType)
            {
                case DetailDataType.PlayerUnit:
                    // The unit from the arguments wins, and Unit.GetUnit by dataId is the
                    // fallback.
                    UnitEntity unit = args.unit ?? Unit.GetUnit(args.dataId);
                    await LoadUnitAsync(unit);
                    break;
            }
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void SetEditable(bool editable)
        {
        }

        /// <summary>
        /// ユニット詳細の表示データを読み込む
        /// </summary>
        /// <param name="unit"> ユニット情報</param>
        /// <returns> Task </returns>
        private System.Threading.Tasks.Task LoadUnitAsync(UnitEntity unit)
        {
            // Refresh runs synchronously and throws if detailPanel has not been deployed yet.
            detailPanel.Refresh(unit);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// 読み込み完了時
        /// </summary>
        /// <param name="deployer"> 読み込み依頼コンポーネント</param>
        /// <param name="layoutOption">配置オプション </param>
        /// <returns>なし</returns>
        public override async System.Threading.Tasks.Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Unity UI draws later siblings on top, so moving this to the first sibling places it
            // behind the dialog's other children.
            gameObject.transform.SetAsFirstSibling();

            // フレーム
            await this.Deploy(frameWindowPrefab, this, new LayoutOption()
            {
                MarginLeft = 981,
                MarginTop = 80,
                MarginBottom = 100,
                Width = 290,
                StretchHeight = true
            });

            // The panel is reused across deploys until OnUndeploy clears the reference.
            if (detailPanel == null)
            {
                // ステータス
                detailPanel = await this.Deploy(detailPanelPrefab, this, new LayoutOption()
                {
                    MarginLeft = 981,
                    MarginTop = 91
                });
            }

            // The detail button is hidden and the panel forced active on every deploy, including
            // when an existing panel is reused.
            detailPanel.SetDetailButtonActive(false);
            detailPanel.gameObject.SetActive(true);

            return;
        }

        /// <summary>
        /// 配置解除時
        /// </summary>
        public override void OnUndeploy()
        {
            detailPanel = null;
        }

        public void SwtichUnCapObect()
        {
            // Hides both lock overlays, the general one and the one on the weapon button.
            detailPanel.LockPanelObject.SetActive(false);
            detailPanel.LockPanelObjectForWeaponButton.SetActive(false);
        }

        public void IsPlayerUnit()
        {
            // Despite the method name, this returns nothing and always sets IsPlayerUnit to false.
            detailPanel.IsPlayerUnit = false;
        }
    }
}
