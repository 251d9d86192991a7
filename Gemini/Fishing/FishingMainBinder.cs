/*
 * Prepares the fishing page on entry: it swaps the background, deploys a panel clone from the
 * serialized template, syncs the fishing event and then binds the page model's reactive values to
 * that clone. If a fishing event exists, a fixed banner is pushed to the home header, and a timer
 * later polls fishing information and queues each entry as a header item. Subscriptions end with
 * the clone, while the polling subscription is kept in a field so leaving the page can stop it.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;


namespace Gemini.Fishing
{
    public class FishingMainBinder : PageBinderBase<FishingModel, FishingPagePreloader>
    {
        [SerializeField] private FishingMainPanel original;
        public override SceneFlag MySceneFlag => SceneFlag.Fishing;
        
        protected override void PageBind(SceneModel model)
        {
        }
        
        protected override UiSceneType? MySceneType => UiSceneType.Fishing;
        protected override DestinationPageType MyPageType => DestinationPageType.Fishing;

        protected IDisposable InformationDisposable;
        protected override async Task OnEnterPage(bool isFirst)
        {
            // The flag stays true across every await below and is cleared only after the clone has
            // finished InitializeAsync.
            SceneModel.View.NonAnimationBlock = true;
            // Making this the last sibling draws it above the other children of its parent in
            // Unity UI.
            transform.SetAsLastSibling();
            PageModel.ReadPlayerFishingStatus();
            //背景画像差し替え
            await SceneModel.World.ChangeBackground(PageModel.BgImagePathByChapter());
            
            //デプロイ
            var clone = await original.Deploy<FishingMainPanel>(original, this);
            // The event is synced before FishingEvent is read below, so the banner check sees the
            // synced state.
            await SceneModel?.FindModel<FishingModel>().SyncFishingEvent();
            var fishingModel = SceneModel?.FindModel<FishingModel>();
            
            var home = SceneModel.FindModel<HomeModel>();

            if (fishingModel.FishingEvent != null)
            {
                var HeaderInfo = new TextScroller.ScrolleObjectInfo
                {
                    InstanceType = TextScroller.InstanceType.Basic,
                    Text = "釣り大会開催中！サイズを競って報酬を手に入れよう！",
                    Rank = 1,
                    WaitTime = 0
                };
                home.StartNewStreamHomeInfo(HeaderInfo);
            }


            #region Regstering
            
            //初期化処理
            await clone.InitializeAsync();
            SceneModel.View.NonAnimationBlock = false;
            
            // Only additions are observed; messages containing gachaticketName are skipped and
            // everything else becomes a notification. AddTo(clone) ends these subscriptions when
            // the clone is destroyed.
            PageModel.MsgCollection.ObserveAdd().Subscribe(msg =>
            {
                if(msg.Value.Contains(PageModel.gachaticketName))
                {
                    return;
                }
                clone.ShowNotification(msg.Value, 0);
            }).AddTo(clone);
            PageModel.fishingExp.Subscribe(fishingExp =>
            {
                clone.SetFishingStatus(fishingExp);
            }).AddTo(clone);
            PageModel.fishingZoneId.Subscribe(fishingZoneId =>
            {
                var area = FishService.Instance.GetFishingZone(fishingZoneId);
                clone.SetArea(area);
            }).AddTo(clone);
            PageModel.fishingBaitId.Subscribe(fishingBaitId =>
            {
                // A null bait id clears the feed display by passing null.
                if (fishingBaitId is { } fishingBaitIds)
                {   
                    var feed = FishService.Instance.GetFishingBait(fishingBaitIds);
                    clone.SetFeed(feed);
                }
                else
                {
                    clone.SetFeed(null);
                }
            }).AddTo(clone);
            // The first tick fires after 5 seconds and then every 180 seconds. On any exception
            // the stored subscription is disposed, so polling stops until the page is entered
            // again, and the error goes to ExceptionHandler.
            InformationDisposable = Observable.Timer(System.TimeSpan.FromSeconds(5),
                System.TimeSpan.FromSeconds(180)).Do(async _ =>
                {
                    try
                    {
                        var list = await FishService.Instance.GetFishingInformation();
                        foreach (var info in list)
                        {
                            var HeaderInfo = new TextScroller.ScrolleObjectInfo();
                            HeaderInfo.Rank = (int)info.Rank;
                            // Score is divided by 100 for the cm text, e.g. a score of 1234 is
                            // shown as 12.34.
                            var score = (info.Score / 100f);
                            HeaderInfo.Text = $"{info.Name}さんが{score}cmの{info.Seafood}を釣り上げました！";
                            HeaderInfo.WaitTime = 10;
                            // Ranks 1 to 3 get the Fishing scroller style; every other rank falls
                            // back to Basic.
                            switch (HeaderInfo.Rank)
                            {
                                case 1:
                                case 2:
                                case 3:
                                    HeaderInfo.InstanceType = TextScroller.InstanceType.Fishing;
                                    break;
                                default:
                                    HeaderInfo.InstanceType = TextScroller.InstanceType.Basic;
                                    break;
                            }
                            home.EnqueueHeaderInfo(HeaderInfo);
                        }
                    }
                    catch (System.Exception e)
                    {
                        InformationDisposable?.Dispose();
                        ExceptionHandler.Instance.Handle(e);
                    }
                }).Subscribe().AddTo(this);
            #endregion
            
            //チュートリアル
            await PlayTutorialUiScene();
        }

        protected override Task OnLeavePage()
        {
            // Only the polling timer needs stopping here; the other subscriptions are bound to the
            // clone or this binder.
            InformationDisposable.Dispose();
            return Task.CompletedTask;
        }

    }
}
