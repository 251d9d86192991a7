/*
 * Hosts the fishing area picker: two panels deployed side by side, plus a detail panel created on
 * demand. Deploy wires the shared FishingModel's streams and creates the area and zone panels.
 * Show then asks both panels to reload, so deploy must finish before the first show. Zone details
 * open when the model's OnShowSeafoodInZone stream emits a zone id, and the dialog hides when
 * OnHideDialog emits.
 */
namespace Gemini
{
	using GeServerAgent.Model.Entity.Define;
    using GeServerAgent.Model.Entity.ViewModel.Area;
    using static GeServerAgent.Model.Service.AreaService;
    using static GeServerAgent.Model.Service.AreaGroupService;
    using static GeServerAgent.Model.Service.FishService;
    using Gemini.Resource.Cache;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    public class FishingAreaDialog
        : DialogComponentBase<FishingAreaDialog.ShowParameter>
    {
        [SerializeField]
        private FishingAreaDialogPanel areaPanelPrefab;
        private FishingAreaDialogPanel _areaPanel;
        [SerializeField]
        private FishingAreaZoneDialogPanel zonePanelPrefab;
        private FishingAreaZoneDialogPanel _zonePanel;
        [SerializeField]
        private FishingAreaZoneDetailDialogPanel areaDetailPanelPrefab;
        private FishingAreaZoneDetailDialogPanel _areaDetailPanel;
        [SerializeField]
        private Button backButton;

        public class ShowParameter
        {
            
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            // Both panels must exist here; they are assigned in OnDialogDeploy.
            this._areaPanel.OnShow();
            this._zonePanel.OnShow();
        }

        protected override void OnDialogHide()
        {
            // Hiding reports the close to the shared FishingModel, whose OnCloseDialog stream the
            // zone panel's icons listen on.
            this.SceneModel.FindModel<FishingModel>().CloseDialog();
        }

        protected override async global::System.Threading.Tasks.Task OnDialogDeploy()
        {
            FishingModel fishingModel = this.SceneModel.FindModel<FishingModel>();

            // AddTo(this) ties each subscription to this component, so UniRx disposes it when the
            // GameObject is destroyed rather than when the dialog is hidden.
            fishingModel.OnShowSeafoodInZone.Subscribe(async zoneId =>
            {
                await ShowDetail(zoneId);
            }).AddTo(this);
            fishingModel.OnHideDialog.Subscribe(_ =>
            {
                Hide();
            }).AddTo(this);
            // エリアパネル
            if (null == this._areaPanel)
            {
                // Created only while missing, so a repeated deploy reuses the existing panel. The
                // stretched height keeps it between the top and bottom margins.
                this._areaPanel = await this.areaPanelPrefab.Deploy<FishingAreaDialogPanel>(
                    this.areaPanelPrefab, this, new LayoutOption()
                    {
                        MarginLeft = 157,
                        MarginTop = 97,
                        MarginBottom = 127,
                        StretchHeight = true
                    });
            }
            if (null == this._zonePanel)
            {
                // A left margin of 687 against the area panel's 157 places this panel further
                // right, with nearly the same vertical margins.
                this._zonePanel = await this.zonePanelPrefab.Deploy<FishingAreaZoneDialogPanel>(
                    this.zonePanelPrefab, this, new LayoutOption()
                    {
                        MarginLeft = 687,
                        MarginTop = 98,
                        MarginBottom = 127,
                        StretchHeight = true
                    });
            }
        }

        public async global::System.Threading.Tasks.Task ShowDetail(long zoneId)
        {
            // Deployed on the first request only; later zone ids reuse it and just refresh its
            // contents.
            if (this._areaDetailPanel == null)
            {
                this._areaDetailPanel = await this.areaDetailPanelPrefab.Deploy<FishingAreaZoneDetailDialogPanel>(
                    this.areaDetailPanelPrefab, this, new LayoutOption());
            }
            await this._areaDetailPanel.Refresh(zoneId);
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
