/*
 * Shows the fishing zones of one area as a selectable icon list and applies a zone choice to the
 * shared FishingModel. Deploy subscribes to the model's OnShowZone stream and creates the list
 * once; each emitted area id rebuilds the list through Refresh. Picking a zone updates the fishing
 * status through FishService and swaps the background, then stores the zone id and hides the
 * dialog. The info button instead asks the model to show that zone's catch.
 */
namespace Gemini
{
    using System.Threading.Tasks;
    using GeServerAgent.Model.Entity.Define;
    using FishService = GeServerAgent.Model.Service.FishService;
    using Gemini.Resource.Cache;
    using UniRx;

    public class FishingAreaZoneDialogPanel : DeployableComponentBase
    {
        private FishingZoneList _zoneList;

        public override bool UseFrameWindow => true;

        public override async global::System.Threading.Tasks.Task OnDeploy(
            IDeployerComponent deployer,
            LayoutOption layoutOption)
        {
            var fishingModel = this.SceneModel.FindModel<FishingModel>();
            fishingModel.OnShowZone.Subscribe(areaId =>
            {
                this.Refresh(areaId);
            }).AddTo(this);
            
            if (this._zoneList == null)
            {
                var listLayoutOption = new ListLayoutOption()
                {
                    MarginTop = 98,
                    MarginLeft = 35,
                    MarginBottom = 28,
                    Width = 515,
                    SpacingScrollbarForSide = 10,
                    StretchHeight = true
                };
                this._zoneList = await ListPrefabCache.Instance.DeployFishingZoneList(this, listLayoutOption);
            }
        }

        public void Refresh(long areaId)
        {

            // Refresh needs the list created by OnDeploy. It rebuilds from scratch, so icons from
            // a previously shown area never remain.
            this._zoneList.Clear();

            var fishingModel = this.SceneModel.FindModel<FishingModel>();

            foreach (var fishingZone in FishService.Instance.GetFishingZoneByAreaId(areaId))
            {
                var icon = this._zoneList.AddIcon(fishingZone);
                icon.UseWideFrameOnSelect = true;
                icon.OnClick = async (_zone) =>
                {
                    try
                    {
                        // The view block stays on while the status update and background change
                        // are awaited, and is released just before the chosen zone is stored.
                        this.SceneModel.View.NonAnimationBlock = true;
                        // Select takes the id as text, so zone 12 is selected as "12".
                        this._zoneList.Select(_zone.Id.ToString());

                        // Value.Value reads the nullable bait id held in the model; with no bait
                        // set it throws, and the catch below passes that to ExceptionHandler.
                        await FishService.Instance.UpdateFishingStatus(fishingModel.fishingBaitId.Value.Value, _zone.Id);

                        fishingModel.OffBearsAnimation();

                        await SceneModel.World.ChangeBackground(fishingModel.BgImagePathByChapter());
                        this.SceneModel.View.NonAnimationBlock = false;
                        fishingModel.fishingZoneId.Value = _zone.Id;
                        fishingModel.HideDialog();
                    }
                    catch (global::System.Exception e)
                    {
                        ExceptionHandler.Instance.Handle(e);
                    }
                };

                // AddTo(icon) ends this subscription when that icon is destroyed, instead of
                // keeping it alive as long as the panel.
                fishingModel.OnCloseDialog.Subscribe(_ =>
                {
                    icon.InfoOffButton.gameObject.SetActive(true);
                }).AddTo(icon);

                icon.InfoOffClick = (_zone) =>
                {
                    fishingModel.CloseDialog();
                    // Uses the loop's fishingZone rather than the handler argument; each foreach
                    // iteration has its own variable, so every icon reports its own zone.
                    fishingModel.ShowSeafoodInZone(fishingZone.Id);
                    icon.InfoOffButton.gameObject.SetActive(false);
                };

            }
            this._zoneList.ScrollToTop();
        }

        public void OnShow()
        {
            // The null-conditional skips clearing when OnDeploy has not yet created the list.
            this._zoneList?.Clear();
            this.SceneModel.FindModel<FishingModel>().ReadyFishingAreaZoneDialog();
        }

        public override void OnUndeploy()
        {

        }
    }
}
