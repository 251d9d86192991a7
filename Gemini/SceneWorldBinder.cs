/*
 * Connects a SceneModel's world event streams to the SceneWorld on the same GameObject, covering
 * particle and common-effect playback, group changes and background sprite display. Every
 * subscription made in Bind is added to Disposables. Running particle systems and effect players
 * are tracked in dictionaries keyed by the caller's id, so later Find, Stop and Clear events can
 * reach them. Entries are dropped by the particle end callback or when an effect player is
 * disposed.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.SceneManagement;
namespace Gemini {
    using static ScreenUtil;
    public class SceneWorldBinder : DefaultBinder {
        [SerializeField] CommonEffectResources commonEffectResources; //共有エフェクトリスト

        //--------------------------------------------------------------------------------
        // private members
        //
        SceneWorld _world;
        SceneModel _sceneModel;

        #region ParticleSystem

        /// <summary>
        /// Particle systems started by OnPlayParticleSystem, keyed by event id; a later play with
        /// the same id replaces the entry.
        /// </summary>
        Dictionary<int, ParticleSystem> psDict = new Dictionary<int, ParticleSystem>();
        /// <summary>
        /// Common-effect players keyed by event id; an entry is removed when its player is
        /// disposed.
        /// </summary>
        Dictionary<int, CommonActionPlayer> playerDict = new Dictionary<int, CommonActionPlayer>();

        #endregion

        //--------------------------------------------------------------------------------
        //
        // definition of method

        //--------
        //
        // binder interface

        // モデルを View にバインドする。
        public override void Bind(SceneModel model) {
            // SceneWorld must be on the same GameObject, since group transforms and background
            // renderers come from it.
            _world = GetComponent<SceneWorld>();
            this._sceneModel = model;
            #region パーティクルシステム

            // パーティクルシステム に Play指示
            model.World.OnPlayParticleSystem.Where(x => x.prefab != null).Subscribe(x => {
                ParticleSystem ps = null;
                // An explicit parent takes priority over the group's transform. The end callback
                // captures the variable ps, so it sees the value assigned by this call.
                ps = x.prefab.PlayOnce(x.localPosition, x.parent ?? _world.GetGroup(x.group).transform, x.timeScale, x.timer,
                    _ => {
                        if (x.onEnd != null) x.onEnd.Invoke(ps);
                        this.psDict.Remove(x.id);
                    }
                );
                // Retags every particle renderer under the system with the group's sorting layer;
                // for example, group Effect gives layer "Effect".
                if (ps != null) {
                    this.psDict[x.id] = ps;
                    var sortingLayerName = SceneWorld.GetSortingLayerName(x.group);
                    foreach (var el in ps.transform.GetComponentsInChildren<ParticleSystemRenderer>())
                        el.sortingLayerName = sortingLayerName;
                }
            }).AddTo(this.Disposables);

            // パーティクルシステム に Find指示
            model.World.OnFindParticleSystem.Subscribe(x => {
                ParticleSystem target;
                // The getter runs only for a tracked id.
                if (this.psDict.TryGetValue(x.id, out target))
                    x.getter(target);
            }).AddTo(this.Disposables);

            // パーティクルシステム に Stop指示
            model.World.OnStopParticleSystem.Subscribe(id => {
                ParticleSystem target;
                // Stop leaves the entry in psDict; only the end callback or Clear removes it.
                if (this.psDict.TryGetValue(id, out target)) {
                    target.Stop();
                }
            }).AddTo(this.Disposables);

            // パーティクルシステム に Clear指示
            model.World.OnClearParticleSystems.Subscribe(_ => {
                foreach (var p in this.psDict.Values) {
                    // Unity's null check skips systems that are already destroyed.
                    if (p == null || p.gameObject == null) continue;
                    GameObject.Destroy(p.gameObject);
                }
                this.psDict.Clear();
            }).AddTo(this.Disposables);

            #endregion

            #region レイヤー操作

            // レイヤーのグループ化を行う
            model.World.OnSetGroup.Subscribe(x => {
                _world.SetGroup(x.transform, x.currentGroup, x.nextGroup, x.setParent);
            }).AddTo(this.Disposables);

            #endregion

            #region エフェクト

            // コモンエフェクト に Play指示
            model.World.OnPlayCommonEffect.Subscribe(async x => {
                // Unknown effect types are ignored. Because the lambda is async, Subscribe starts
                // it without waiting for it.
                var data = commonEffectResources.FindData(x.effectType);
                if (data == null) return;
                // using disposes the player after Play completes, and OnDispose then drops it from
                // playerDict.
                using (var player = new CommonActionPlayer(model, data, x.transform, x.position, x.timer)) {
                    this.playerDict[x.id] = player;
                    player.OnDispose += () => this.playerDict.Remove(x.id);
                    await player.Play();
                }
            }).AddTo(this.Disposables);

            // コモンエフェクト に Stop指示
            model.World.OnStopCommonEffect.Subscribe(id => {
                CommonActionPlayer player;
                // Untracked ids are ignored.
                if (this.playerDict.TryGetValue(id, out player))
                    player?.Stop(0.2f);
            }).AddTo(this.Disposables);

            #endregion

            #region 背景表示処理

            // 背景をバインドする
            model.World.OnChangeBackground.Subscribe(SetBackgroundImage).AddTo(this.Disposables);

            // 背景を指定状態に設定する。
            model.World.OnEnabledBackground.Subscribe(display => {
                _world.BackgroundImage.enabled     = display;
                _world.BackgroundBackImage.enabled = display;
            }).AddTo(this.Disposables);

            #endregion
        }

        // 背景を設定する
        private void SetBackgroundImage(Sprite sprite) {
            // A null sprite skips scaling and the back image entirely and only clears
            // BackgroundImage's sprite at the end.
            if (null != sprite) {
                _world.BackgroundImage.transform.localScale = GetScreenFitScale(sprite);
                // When the screen is taller than the texture's aspect, a black copy of the sprite
                // fills the area behind it. Each axis scale is orthographicSize divided by that
                // extent, so the copy becomes a square 2·orthographicSize wide; for example, size
                // 5 with extents (4, 3) gives scale (1.25, 1.67) and 10×10 units.
                if (ScreenIsTallerAspectThan(sprite.texture.width, sprite.texture.height)) {
                    _world.BackgroundBackImage.sprite           = sprite;
                    _world.BackgroundBackImage.transform.localScale = new Vector3(Camera.main.orthographicSize / sprite.bounds.extents.x, Camera.main.orthographicSize / sprite.bounds.extents.y, 1);
                    _world.BackgroundBackImage.color                = Color.black;
                    _world.BackgroundBackImage.gameObject.SetActive(true);
                }
                else {
                    // SetActive switches the whole object, which is separate from the renderer
                    // enabled flag that OnEnabledBackground toggles.
                    _world.BackgroundBackImage.gameObject.SetActive(false);
                }
            }
            _world.BackgroundImage.sprite = sprite;
        }

    }
}
