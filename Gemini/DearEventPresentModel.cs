/*
 * Holds the selected unit and exposes one UniRx subject per action on the present page, which the
 * binder subscribes to. Push methods log and emit, while TransitionDearPresent reloads the scene
 * and emits the present event before switching layers.
 */
using System;
using System.Threading.Tasks;
using UniRx;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Utility;
namespace Gemini
{
    public class DearEventPresentModel : PageModelBase
    {
        public GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity SelectedUnit { get; set; } = null;
        /// <summary>
        /// Each subject is private, so only this model's methods can emit; views subscribe through
        /// the matching observable.
        /// </summary>
        private Subject<UnitEntity> present = new Subject<UnitEntity>();
        public IObservable<UnitEntity> OnPresent => present;
        private Subject<UnitEntity> episode = new Subject<UnitEntity>();
        public IObservable<UnitEntity> OnEpisode => episode;
        private Subject<UnitEntity> detail = new Subject<UnitEntity>();
        public IObservable<UnitEntity> OnDetail => detail;
        private Subject<UnitEntity> giftPresent = new Subject<UnitEntity>();
        public IObservable<UnitEntity> OnGiftPresent => giftPresent;

        public void PushPresentButton(UnitEntity unitEntity)
        {
            GeLogger.Debug("PushPresentButton");
            present.OnNext(unitEntity);
        }

        public void PushEpisodeButton(UnitEntity unitEntity) {
            GeLogger.Debug("PushEpisodeButton");
            episode.OnNext(unitEntity);
        }

        public void PushDetailButton(UnitEntity unit) {
            GeLogger.Debug("PushDetailButton");
            detail.OnNext(unit);
        }
        
        public void GiftPresent(UnitEntity unitEntity)
        {
            giftPresent.OnNext(unitEntity);
        }

        /// <summary>
        /// Order matters here. The scene is loaded, the optional callback runs, and the present
        /// event hands the unit to subscribers; only then is the present layer selected.
        /// </summary>
        public async Task TransitionDearPresent(SceneModel model, UnitEntity unitEntity, Action afterLoadAction = null)
        {
            await model.Loader.Load(model, SceneFlag.DearEvent, ViewLayerFlagName.DearEventMain, true);
            afterLoadAction?.Invoke();
            PushPresentButton(unitEntity);
            model.View.LayerFlag = ViewLayerFlagName.DearEventPresentMain;
        }

        public override void Initialize(SceneModel model)
        { }
        public override void Finalize(SceneModel model)
        { }
    }
}
