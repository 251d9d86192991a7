/*
 * Acts as a request hub for the world scene. The particle, grouping and common-effect methods pack
 * their arguments into a struct or value and push it through a private UniRx Subject, and whatever
 * subscribes to the matching public IObservable does the actual work. Effect ids come from one
 * counter shared by particle systems and common effects. Lookups get their answer back through a
 * callback that a subscriber runs synchronously during OnNext. The background sprite and its
 * visibility flag are held in ReactiveProperties, and a background change loads the sprite
 * asynchronously while isChangedBackground reads false.
 */
using UnityEngine;
using System;
using UniRx;
using System.Threading.Tasks;

namespace Gemini {

    /// <summary>
    /// SceneWorldでModelを担当するクラス
    /// </summary>
    public class SceneWorldModel : MonoBehaviour {

        #region public

        /// <summary>
        /// パーティクルシステムの再生で発行するメッセージ引数
        /// </summary>
        public struct PlayParticleSystemArgs {

            public int id;
            public ParticleSystem prefab;
            public Vector3 localPosition;
            public Transform parent;
            public TimeNode timer;
            public float timeScale;
            public SceneWorld.Group group;
            public Action<ParticleSystem> onEnd;

            /// <summary>
            /// Carries every argument of PlayParticleSystem unchanged, along with the id the caller
            /// has already received, so later find and stop requests, which carry only that id, can
            /// refer to the same system.
            /// </summary>
            public PlayParticleSystemArgs(int id, ParticleSystem prefab, Vector3 localPosition, Transform parent, TimeNode timer, float timeScale, SceneWorld.Group group, Action<ParticleSystem> onEnd) {
                this.id = id;
                this.prefab = prefab;
                this.localPosition = localPosition;
                this.parent = parent;
                this.timer = timer;
                this.timeScale = timeScale;
                this.group = group;
                this.onEnd = onEnd;
            }
        }

        /// <summary>
        /// パーティクルシステムの検索で発行するメッセージ引数
        /// </summary>
        public struct FindParticleSystemArgs {

            public int id;
            public Action<ParticleSystem> getter;

            /// <summary>
            /// getter is the only way an answer reaches FindParticleSystem: a subscriber that knows
            /// the id calls it with the matching system.
            /// </summary>
            public FindParticleSystemArgs(int id, Action<ParticleSystem> getter) {
                this.id = id;
                this.getter = getter;
            }
        }

        /// <summary>
        /// グループの設定で発行するメッセージ引数
        /// </summary>
        public struct SetGroupArgs {

            public Transform transform;
            public SceneWorld.Group? currentGroup;  //null の場合は全グループを走査して transform を探す
            public SceneWorld.Group nextGroup;
            public bool setParent;

            /// <summary>
            /// Built with currentGroup null by the three-argument SetGroup and with a concrete
            /// group by the four-argument overload.
            /// </summary>
            public SetGroupArgs(Transform transform, SceneWorld.Group? currentGroup, SceneWorld.Group nextGroup, bool setParent) {
                this.transform = transform;
                this.currentGroup = currentGroup;
                this.nextGroup = nextGroup;
                this.setParent = setParent;
            }
        }

        /// <summary>
        /// 共通エフェクトの再生で発行するメッセージ引数
        /// </summary>
        public struct PlayCommonEffectArgs {

            public int id;
            public CommonEffectType effectType;
            public Transform transform;
            public Vector3 position;
            public TimeNode timer;

            /// <summary>
            /// When built by PlayCommonEffect, timer is not null, because a missing timer is
            /// replaced with TimeNode.Root there.
            /// </summary>
            public PlayCommonEffectArgs(int id, CommonEffectType effectType, Transform transform, Vector3 position, TimeNode timer) {
                this.id = id;
                this.effectType = effectType;
                this.transform = transform;
                this.position = position;
                this.timer = timer;
            }
        }

        /// <summary>
        /// パーティクルシステムの再生リクエスト
        /// </summary>
        public IObservable<PlayParticleSystemArgs> OnPlayParticleSystem { get { return playParticleSystem; } }

        /// <summary>
        /// パーティクルシステムの検索リクエスト
        /// </summary>
        public IObservable<FindParticleSystemArgs> OnFindParticleSystem { get { return findParticleSystem; } }

        /// <summary>
        /// パーティクルシステムの停止リクエスト
        /// </summary>
        public IObservable<int> OnStopParticleSystem { get { return stopParticleSystem; } }

        /// <summary>
        /// パーティクルシステムの全破棄リクエスト
        /// </summary>
        public IObservable<Unit> OnClearParticleSystems { get { return clearParticleSystems; } }

        /// <summary>
        /// SceneWorld に登録されているオブジェクトのグループ分けリクエスト
        /// </summary>
        public IObservable<SetGroupArgs> OnSetGroup { get { return setGroup; } }

        /// <summary>
        /// 共通エフェクトの再生リクエスト
        /// </summary>
        public IObservable<PlayCommonEffectArgs> OnPlayCommonEffect { get { return playCommonEffect; } }

        /// <summary>
        /// 共通エフェクトの停止リクエスト
        /// </summary>
        public IObservable<int> OnStopCommonEffect { get { return stopCommonEffect; } }

        /// <summary>
        /// エフェクトの再生リクエスト
        /// </summary>
        public int PlayParticleSystem(ParticleSystem prefab, Vector3 localPosition, Transform parent = null, TimeNode timer = null, float timeScale = 1f, SceneWorld.Group group = SceneWorld.Group.Effect, Action<ParticleSystem> onEnd = null) {
            // A missing prefab is reported at once: onEnd receives null, no request is published,
            // and -1 is returned instead of an id.
            if (null == prefab) {
                onEnd?.Invoke(null);
                return -1;
            }

            // Post-increment, so the first request gets 0 and the next gets 1. PlayCommonEffect
            // draws from the same counter, so ids run across both kinds, e.g. particle 0, common
            // effect 1, particle 2.
            var id = nextEffectId++;
            // The id is assigned before publishing, so subscribers receive the same value the
            // caller gets back.
            playParticleSystem.OnNext(new PlayParticleSystemArgs(id, prefab, localPosition, parent, timer, timeScale, group, onEnd));
            return id;
        }

        public int PlayCommonParticleSystem(string resourceId, Vector3 localPosition, Transform parent = null, TimeNode timer = null, float timeScale = 1f, SceneWorld.Group group = SceneWorld.Group.Effect, Action<ParticleSystem> onEnd = null) {

            // Resolves the prefab through the shared ParticleSystemManager. If FindCommon yields
            // null, PlayParticleSystem takes its null-prefab path and this returns -1.
            ParticleSystem prefab = SingletonMonoBehaviour<Gemini.Resource.ParticleSystemManager>.Instance.FindCommon(resourceId);
            return PlayParticleSystem(prefab, localPosition, parent, timer, timeScale, group, onEnd);
        }

        /// <summary>
        /// エフェクトの検索リクエスト
        /// </summary>
        public ParticleSystem FindParticleSystem(int id) {
            ParticleSystem ps = null;
            // Subjects deliver OnNext synchronously, so a subscriber that calls the getter has set
            // ps by the time OnNext returns. With no subscriber, or none that knows the id, ps
            // stays null.
            findParticleSystem.OnNext(new FindParticleSystemArgs(id, (value) => ps = value));
            return ps;
        }

        /// <summary>
        /// エフェクトの停止リクエスト
        /// </summary>
        public void StopParticleSystem(int id) {
            // Only publishes the id; what happens for an unknown or already stopped id is decided
            // by the subscriber.
            stopParticleSystem.OnNext(id);
        }

        /// <summary>
        /// パーティクルシステム破棄リクエスト
        /// </summary>
        public void ClearParticleSystems() {
            // Unit.Default carries no data; the notification itself is the command.
            clearParticleSystems.OnNext(Unit.Default);
        }

        /// <summary>
        /// グループの設定リクエスト (currentGroup は走査して探す)
        /// </summary>
        public void SetGroup(Transform transform, SceneWorld.Group group, bool setParent = true) {
            // Passes null as currentGroup, which selects the scan described on
            // SetGroupArgs.currentGroup.
            setGroup.OnNext(new SetGroupArgs(transform, null, group, setParent));
        }

        /// <summary>
        /// グループの設定リクエスト
        /// </summary>
        public void SetGroup(Transform transform, SceneWorld.Group currentGroup, SceneWorld.Group nextGroup, bool setParent = true) {
            setGroup.OnNext(new SetGroupArgs(transform, currentGroup, nextGroup, setParent));
        }

        /// <summary>
        /// 共通エフェクトの再生リクエスト
        /// </summary>
        public int PlayCommonEffect(CommonEffectType effectType, Transform transform, Vector3 position, TimeNode timer = null) {
            var id = nextEffectId++;
            // Unlike PlayParticleSystem, a missing timer is replaced with TimeNode.Root, so
            // subscribers to this stream get a non-null timer from this method.
            playCommonEffect.OnNext(new PlayCommonEffectArgs(id, effectType, transform, position, timer ?? TimeNode.Root));
            return id;
        }

        /// <summary>
        /// 共通エフェクトの再生リクエスト
        /// </summary>
        public int PlayCommonEffect(CommonEffectType effectType, Transform transform, TimeNode timer = null) {
            // Reads transform.position at call time, so transform must not be null here, and the
            // effect starts where the transform is now.
            return PlayCommonEffect(effectType, transform, transform.position, timer);
        }

        /// <summary>
        /// 共通エフェクトの再生リクエスト
        /// </summary>
        public int PlayCommonEffect(CommonEffectType effectType, Vector3 position, TimeNode timer = null) {
            // Passes a null transform, so only the given position tells subscribers where the
            // effect plays.
            return PlayCommonEffect(effectType, null, position, timer);
        }

        /// <summary>
        /// 共通エフェクトの停止リクエスト
        /// </summary>
        public void StopCommonEffect(int id) {
            // Ids share one counter with particle systems but travel on a separate stream, so an
            // id must be stopped through the method that matches how it was played.
            stopCommonEffect.OnNext(id);
        }

        /// <summary>
        /// 背景変更
        /// </summary>
        public Sprite Background { get { return background.Value; } }
        /// <summary>
        /// A ReactiveProperty replays its latest value to each new subscriber, so a view that
        /// subscribes late still receives the current background.
        /// </summary>
        public IObservable<Sprite> OnChangeBackground { get { return background; } }
        public async Task ChangeBackground(string bgResourceId) {
            
            // A repeat request for the resource already recorded skips loading entirely and only
            // restores the camera size.
            if (BgResourceId == bgResourceId) {
                // 違う画面に行って背景が変わらないままここに来ると歪んで表示されるので
                Camera.main.orthographicSize = Mathf.Lerp(2.0f, 3.5f, 1.0f);
                return;
            }

            // The id is recorded before the load starts, so a second call with the same id made
            // while the first is still loading takes the early return above.
            BgResourceId = bgResourceId;
            var bgSetting = BackgroundImageSetting.CreateInstance(BgResourceId);
            await ChangeBackground(bgSetting);
        }

        private async Task ChangeBackground(BackgroundImageSetting bgSetting) {
            
            // A null setting leaves the background, the camera and isChangedBackground untouched.
            if (bgSetting != null) {
                isChangedBackground = false;
                // Mathf.Lerp with t = 1 returns its second bound, so the orthographic size becomes
                // 3.5, the same value the early-return path sets.
                Camera.main.orthographicSize = Mathf.Lerp(2.0f, 3.5f, 1.0f);

                // Sprite読み込み
                background.Value = await LoadBackground(bgSetting);

                // Reached only after the sprite has been assigned and pushed to OnChangeBackground
                // subscribers, so the flag turns true after listeners have seen the new
                // background.
                isChangedBackground = true;
            }
        }

        private async Task<Sprite> LoadBackground(BackgroundImageSetting bgSetting) {
            // The cached sprite is preferred; Load(true) is awaited only when the cache has none.
            var result = bgSetting.GetCachedSprite();
            if (result == null) {
                result = await bgSetting.Load(true);
            }
            
            return result;
        }

        /// <summary>
        /// 背景表示切替
        /// </summary>
        public IObservable<bool> OnEnabledBackground { get { return isBgEnabled; } }
        public void DisplayedBackground(bool display) {
            // Only the flag is stored; showing or hiding the background is left to subscribers of
            // OnEnabledBackground.
            isBgEnabled.Value = display;
        }

        #endregion

        #region private

        /// <summary>
        /// 共通エフェクトID採番用
        /// </summary>
        private int nextEffectId = 0;

        /// <summary>
        /// パーティクルシステムの再生要求通知
        /// </summary>
        private Subject<PlayParticleSystemArgs> playParticleSystem = new Subject<PlayParticleSystemArgs>();

        /// <summary>
        /// パーティクルシステムの検索要求通知
        /// </summary>
        private Subject<FindParticleSystemArgs> findParticleSystem = new Subject<FindParticleSystemArgs>();

        /// <summary>
        /// パーティクルシステムの停止要求通知
        /// </summary>
        private Subject<int> stopParticleSystem = new Subject<int>();

        /// <summary>
        /// パーティクルシステムの破棄要求通知
        /// </summary>
        private Subject<Unit> clearParticleSystems = new Subject<Unit>();

        /// <summary>
        /// SceneWorld に登録されているオブジェクトのグループ分けリクエスト通知
        /// </summary>
        private Subject<SetGroupArgs> setGroup = new Subject<SetGroupArgs>();

        /// <summary>
        /// 共通エフェクトの再生要求通知
        /// </summary>
        private Subject<PlayCommonEffectArgs> playCommonEffect = new Subject<PlayCommonEffectArgs>();

        /// <summary>
        /// 共通エフェクトの停止要求通知
        /// </summary>
        private Subject<int> stopCommonEffect = new Subject<int>();

        /// <summary>
        /// 背景変更完了
        /// </summary>
        public bool isChangedBackground = true;

        /// <summary>
        /// 背景
        /// </summary>
        private ReactiveProperty<Sprite> background = new ReactiveProperty<Sprite>();
        // リソースID
        private string BgResourceId = "";

        // 背景表示
        private ReactiveProperty<bool> isBgEnabled = new ReactiveProperty<bool>();

        public bool isChangeSameScreenBackground;

        #endregion
    }
}
