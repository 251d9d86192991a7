/*
 * Builds the left-hand list of areas that have fishing zones and turns area clicks into model
 * calls. Deploy creates the list once, adds an icon for each Normal-difficulty challengeable area
 * with zones, and subscribes to the model's ready event to choose a default area. Selecting an
 * area asks FishingModel to show its zones and then highlights the matching icon. OnShow only
 * scrolls the list back to the top.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.ViewModel.Area;
    using GeServerAgent.Model.Entity.ViewModel.Fishing;
    using AreaService = GeServerAgent.Model.Service.AreaService;
	using FishService = GeServerAgent.Model.Service.FishService;
	using Gemini;
    using Gemini.Resource.Cache;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using UniRx;
    using UnityEngine;

    public class FishingAreaDialogPanel : DeployableComponentBase
    {
        private FishingAreaList _areaList;

        public override bool UseFrameWindow => true;

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (_areaList == null)
            {
                var listLayoutOption = new ListLayoutOption()
                {
                    MarginTop = 98,
                    MarginLeft = 35,
                    MarginBottom = 28,
                    Width = 450,
                    SpacingScrollbarForSide = 10,
                    StretchHeight = true
                };
                // The list is created on the first deploy only; later deploys keep the same list.
                _areaList = await ListPrefabCache.Instance.DeployFishingAreaList(this, listLayoutOption);
            }
            // Only areas with at least one fishing zone get an icon, and the default selection
            // below prefers the first such area.
            var areas = AreaService.Instance.GetChallengeableAreas(GeServerAgent.Model.Entity.Define.StageDifficulty.Normal);
            foreach (AreaEntity area in areas)
            {
                if (!FishService.Instance.GetFishingZoneByAreaId(area.Id).Any())
                    continue;
                var icon = _areaList.AddIcon(area);
                icon.UseWideFrameOnSelect = true;
                // The handler gets the clicked area entity, so its Id is the area that gets
                // selected.
                icon.OnClick = (_area) =>
                {
                    this.SelectArea(_area.Id);
                };
            }

            var fishingModel = this.SceneModel.FindModel<FishingModel>();
            // The zone panel's OnShow raises this event. The default is the first area with zones,
            // or the first challengeable area when none has any.
            fishingModel.OnReadyFishingAreaZoneDialog.Subscribe(_ =>
            {
                // Throws if no challengeable area exists.
                this.SelectArea(areas.Where(a => FishService.Instance.GetFishingZoneByAreaId(a.Id).Any()).DefaultIfEmpty(areas.First()).First().Id);
            }).AddTo(this);

        }

        /// <summary>
        /// Shows that area's zones via the model, then highlights its icon, whose key is the id as
        /// a string.
        /// </summary>
        private void SelectArea(long id)
        {
            var fishingModel = this.SceneModel.FindModel<FishingModel>();
            fishingModel.ShowZone(id);

            _areaList.Select(id.ToString());
        }

        public override void OnUndeploy()
        {

        }

        public void OnShow()
        {
            // The null-conditional makes this do nothing if the list has not been deployed yet.
            _areaList?.ScrollToTop();
        }
    }
}
