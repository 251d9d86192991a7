/*
 * Ties headquarters audio to scene events: the BGM plays when the loader reports that the
 * headquarters scene has finished loading, a jingle plays on each successful construction, and
 * both subscriptions are added to Disposables.
 */
using UnityEngine;
using UniRx;

using Gemini.Resource.Sound;

namespace Gemini
{
    public class HeadQuarterAudioLogic : DefaultBinder
    {
        [SerializeField]
        private BgmSetting bgm;

        public override void Bind(SceneModel model)
        {
            var hqModel = model.FindModel<HeadQuarterModel>();
            model.Loader.OnLoadCompleted
                .Where(f => f == SceneFlag.HeadQuarter)
                    .Subscribe(_ =>
                    {
                        bgm?.Play(true, false);
                    }).AddTo(Disposables);

            hqModel.OnSuccessConstruction
                .Subscribe(_ =>
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlayJingle("se_806.mp3", 1f);
                })
                .AddTo(Disposables);
        }
    }
}
