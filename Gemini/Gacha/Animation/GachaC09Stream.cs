/*
 * Stages the per-result reveal of the C09 gacha animation. Each "c09_tama" position track on the
 * Timeline is matched to one gacha result. The objects for that result (orb, icon, and the
 * optional rank-up cut-in, rank-up particle and stand image) are instantiated hidden. The action
 * returned per track starts a coroutine once the timeline reaches that result's start time. The
 * coroutine may pause the main Timeline while it plays the rank-up and stand sequences, then shows
 * the icon and resumes. Every edited track adds a handler to one shared skip delegate, so
 * SkipOpenAnimation ends all reveals at once.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UniRx;
using System.Collections.Generic;

namespace Gemini.Gacha.Animation
{
    public class GachaC09Stream : GachaC06C09Stream
    {
        /// <summary>
        /// Parent of the numbered c09_tama position slots. SetC09Root keeps the first non-null
        /// value.
        /// </summary>
        private GameObject _c09ObjectRoot;
        /// <summary>
        /// Writes icon, frame and background textures into copied particle materials. One instance
        /// is created per stream object.
        /// </summary>
        private UnitIconSpriteShaderInfo _editParticleMaterial;
        /// <summary>
        /// Scene object named ParticleSystemMainRoot, looked up when the first track is edited.
        /// Created orbs, icons, rank-up particles and stand images are moved under it.
        /// </summary>
        private Transform _particleRoot;
        private GameObject _camera03Obj;

        /// <summary>
        /// Multicast delegate: each unmuted track adds one handler, and SkipOpenAnimation runs all
        /// of them.
        /// </summary>
        private Action skipCallback;

        public GachaC09Stream() : base() {
        }

        public GachaC09Stream(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting)
            : base(timeline, gachaAnimationState, gachaAnimationSetting)
        {
            _editParticleMaterial = new UnitIconSpriteShaderInfo();
        }

        /// <summary>
        /// Every Control Track goes through the same method. Tracks whose name is not a c09_tama
        /// slot get null.
        /// </summary>
        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            return EditC09Stream(track);
        }

        /// <summary>
        /// Fills each root only while it is still null, and returns this for chaining.
        /// </summary>
        public GachaC09Stream SetC09Root(GameObject c09Obj, GameObject camera03Obj)
        {
            if (_c09ObjectRoot == null)
            {
                _c09ObjectRoot = c09Obj;
            }

            if (_camera03Obj == null)
            {
                _camera03Obj = camera03Obj;
            }
            
            return this;
        }

        /// <summary>
        /// 子オブジェクトを指定して検索する
        /// </summary>
        /// <param name="trackStreamName">Timelineタイムラインにある名前</param>
        /// <returns></returns>
        private int? FindStreamIndex(string trackStreamName)
        {
            // Tries slots 1 to 11 in order, and the first slot whose generated name equals the
            // track name wins. A slot whose name generation throws is skipped. Null means the
            // track is not a c09_tama slot.
            const int start = 1;
            const int end = 11;
            for (int i = start; i <= end; i++)
            {
                try
                {
                    var streamName = GachaTimelineConfig.GetC06C09StreamName("c09_tama", "pos", i);
                    if (trackStreamName == streamName)
                    {
                        return i;
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        private Action<float> EditC09Stream(PlayableBinding track)
        {
            if (_particleRoot == null)
            {
                // Looked up once by name and reused by the Make methods of this object. The scene
                // must contain this object when the first track is edited.
                _particleRoot = GameObject.Find("ParticleSystemMainRoot").transform;
            }
            var index = FindStreamIndex(track.streamName);
            if (index == null)
            {
                return null;
            }

            // Slots beyond the number of results are muted and get no action. For example, with
            // _gachaCount 1, slot 1 gives 0 >= 1 (false), so it plays; slot 2 gives 1 >= 1 and is
            // muted.
            var isMute = index - 1 >= _gachaCount;
            _editControl.TargetTrack(track, track.streamName).SetMute(isMute);
            if (isMute)
            {
                return null;
            }
            
            //ガチャデータ
            var gachaIconList = _gachaIconList;
            //賞品が１個だけだったらガチャ番号0(固定)、１０連だったらガチャ番号-1した時のガチャ上標
            var gachaDataIndex = gachaIconList.Count == 1 ? 0 : index.Value - 1; 
        
            //GachaIconListInfoを生成
            var item = gachaIconList[gachaDataIndex];
        
            
            // The slot transform is passed as parent, so each created object first takes that
            // slot's position.
            var parent = _c09ObjectRoot.transform.Find(GachaTimelineConfig.GetC06C09StreamName("c09_tama","pos",index.Value));
            
            const float itemEnableTime = 26f - 2f;//Timelineの24秒から開始
            // Each result starts 0.33 s after the previous one: result 0 starts at 24 s, and
            // result 3 starts at 24 + 0.99 = 24.99 s.
            var startTime = itemEnableTime + (gachaDataIndex * 0.33f);//賞品毎に表示するまでの間隔
            // A fake SSR result ends as UR, so showTama is built for UR while showFakeTama shows
            // an SSR orb first. The optional pieces stay null when unused, and they are
            // null-checked before use.
            var showTama       = MakeTama(item.IsFakeSsr ? GeServerAgent.Model.Entity.Define.Rarity.UR : item.Rarity, parent);
            var showIcon       = MakeIcon(item, parent);
            var showFakeTama   = item.IsFakeSsr ? MakeTama(GeServerAgent.Model.Entity.Define.Rarity.SSR, parent) : null;
            var showRankUpCutin= item.IsFakeSsr ? MakeRankUpCutIn() : null;
            var showRankUpParticleSystem = item.IsFakeSsr ? MakeRankUpParticleSystem(parent) : null;
            var showStandImage = item.StandTexture != null ? MakeStandImage(item) : null;
            
            //表示/非表示切り替えオブジェクトを非表示にして作る
            if (item.IsFakeSsr)
            {
                // Before the reveal, only the first orb is visible: the SSR decoy for a fake SSR,
                // otherwise the real orb.
                showFakeTama.Invoke(true);
            }
            else
            {
                showTama.Invoke(true);
            }

            // disposable doubles as a started flag for the coroutine. skipped belongs to this
            // track only and stops its action for good.
            IDisposable disposable = null;
            bool skipped = false;
            // Skipping does four things. It stops this track's coroutine, shows the icon without
            // pausing its particle, and hides every other piece. It also resumes the main
            // Timeline, even if this track never paused it.
            skipCallback += () =>
            {
                skipped = true;
                disposable?.Dispose();
                showIcon?.Invoke(true, false);
                showTama?.Invoke(false);
                showFakeTama?.Invoke(false);
                showRankUpCutin?.Invoke(false);
                showRankUpParticleSystem?.Invoke(false);
                showStandImage?.Invoke(false);
                _mainTimeline.Resume();
            };

            // Called with the current timeline time. The coroutine starts at most once, on the
            // first call at or after startTime.
            return (float time) =>
            {
                if (skipped)
                {
                    return;
                }

                if (startTime <= time && disposable == null)
                {
                    // The false argument means the observable does not publish on each yield.
                    // Disposing the subscription stops the coroutine.
                    disposable = Observable.FromCoroutine(() => MakeAnimation(
                            item, startTime, 
                            showIcon, showStandImage, showTama, 
                            showFakeTama, showRankUpCutin, showRankUpParticleSystem), false)
                        .Subscribe();
                }
            };
        }

        /// <summary>
        /// Runs one result's reveal. For UR, fake SSR or stand-image results it pauses the main
        /// Timeline. It first sets the Timeline's time to startTime, then plays three stages in
        /// order. The fake-SSR rank-up runs the cut-in with se_576 for 2.5 s, waits 1 s, shows the
        /// rank-up particles, waits 0.5 s, swaps the decoy for the real orb and waits 1.5 s, 5.5 s
        /// in all. The stand image follows for 1.5 s, and finally the icon appears with se_579.
        /// showRankUpCutin and showRankUpParticleSystem are non-null whenever showFakeTama is,
        /// since all three depend on IsFakeSsr.
        /// </summary>
        private IEnumerator MakeAnimation(
            GachaIconListInfo.GachaIcon item, float startTime, 
            Action<bool, bool> showIcon, Action<bool> showStandImage, Action<bool> showTama, 
            Action<bool> showFakeTama, Action<bool> showRankUpCutin, Action<bool> showRankUpParticleSystem)
        {
            //ウルトラレア演出有り、仮想SSR演出有り、スタンド演出有りはタイムライン演出を止める
            bool pause = item.Rarity == GeServerAgent.Model.Entity.Define.Rarity.UR || item.IsFakeSsr || showStandImage != null;
            if (pause)
            {
                _mainTimeline.Pause();
            }
            
            // Puts the Timeline exactly at this result's start. While paused, the Timeline stays
            // there until Resume.
            _mainTimeline.time = startTime;
            if (showFakeTama != null)
            {
                showRankUpCutin.Invoke(true);

                SingletonMonoBehaviour<Resource.Sound.AudioManager>.Instance.PlaySe("se_576", 1f, false);

                yield return new WaitForSeconds(2.5f);

                showRankUpCutin.Invoke(false);

                yield return new WaitForSeconds(1f);

                showRankUpParticleSystem.Invoke(true);

                yield return new WaitForSeconds(0.5f);

                showFakeTama.Invoke(false);
                showTama.Invoke(true);

                yield return new WaitForSeconds(1.5f);
            }
            if (showStandImage != null)
            {
                showStandImage.Invoke(true);
                // UR and fake SSR results get the jingle; other stand-image results get the
                // ordinary sound effect.
                if (item.Rarity == GeServerAgent.Model.Entity.Define.Rarity.UR || item.IsFakeSsr)
                {
                    SingletonMonoBehaviour<Resource.Sound.AudioManager>.Instance.PlayJingle("se_809.mp3", 1f);
                }
                else
                {
                    SingletonMonoBehaviour<Resource.Sound.AudioManager>.Instance.PlaySe("se_505", 1f, false);
                }
                yield return new WaitForSeconds(1.5f);
                showStandImage.Invoke(false);
            }

            showTama.Invoke(false);
            // The icon appears with its particle running. The second call, 1 s later, pauses that
            // particle so it stops at its current state.
            showIcon.Invoke(true, false);
            SingletonMonoBehaviour<Resource.Sound.AudioManager>.Instance.PlaySe("se_579", 1f, false);
            yield return new WaitForSeconds(1f);
            showIcon.Invoke(true, true);
            
            //ウルトラレア演出有り、仮想SSR演出有り、スタンド演出有りはタイムライン演出を再開する
            if (pause)
            {
                _mainTimeline.Resume();
            }
        }
        
        /// <summary>
        /// レアリティ毎のエフェクトを作る
        /// </summary>
        /// <param name="rarity">ガチャ結果のレアリティ</param>
        /// <param name="parent">レアリティ毎のエフェクトの親</param>
        /// <returns>作ってから非表示にして返す</returns>
        private Action<bool> MakeTama(GeServerAgent.Model.Entity.Define.Rarity rarity, Transform parent)
        {
            // The first entry of the rarity's c09_tama prefab list is used as the orb; MakeIcon
            // takes the last entry of the same list.
            var tamaObj = GetGachaAnimationPrefab(rarity)["c09_tama"].FirstOrDefault();
            // Instantiated under the slot to take its position, then moved under _particleRoot
            // with its world position kept.
            var tama = UnityEngine.Object.Instantiate(tamaObj, parent);
            tama.name = tamaObj.name;
            
            //ゲーム終わる時までにParticleSystemMainRootを消す処理しないようにする
            tama.transform.SetParent(_particleRoot, true);
            tama.gameObject.SetActive(false);
            return show =>
            {
                tama.gameObject.SetActive(show);
            };
        }
        
        /// <summary>
        /// 賞品のアイコンを作る
        /// </summary>
        /// <returns></returns>
        private Action<bool, bool> MakeIcon(GachaIconListInfo.GachaIcon item, Transform parent)
        {
            //ウルトラレアの[last]と[[フェイク]SSR]で[last]しか使わないもの
            var urTamaObj = GetGachaAnimationPrefab(GeServerAgent.Model.Entity.Define.Rarity.UR)["c09_tama"].LastOrDefault();
            //[last]じゃないパターン
            var otherTamaObj = GetGachaAnimationPrefab(item.Rarity)["c09_tama"].LastOrDefault();
            
            // A fake SSR takes its icon from the UR list, matching the UR orb it ends as. Other
            // results use their own rarity. Either way, the last prefab of the list is used.
            var tamaObj = item.IsFakeSsr ? urTamaObj : otherTamaObj;
            //演出対象の大元
            GameObject c09TamaIconObj = UnityEngine.Object.Instantiate(
                tamaObj,
                parent);
            c09TamaIconObj.name = tamaObj.name;
            //ゲーム終わる時までにParticleSystemMainRootを消す処理しないようにする
            c09TamaIconObj.transform.SetParent(_particleRoot, true);
            c09TamaIconObj.SetActive(false);
            
            //編集対象を使いやすいように編集
            var statementName = c09TamaIconObj.name.Replace("gacha_", "");
            // Both icon particles are shrunk to 80 percent.
            var scale = Vector3.one * 0.8f;
            //前段
            //文言statement
            Transform c09IconStatement = c09TamaIconObj.transform.Find(statementName ?? "");
            EditIconParticleMaterial(c09IconStatement, item);
            c09IconStatement.transform.localScale = scale;
            //後段
            //文言statement2
            Transform c09IconStatement2 = c09TamaIconObj.transform.Find(statementName + "_2");
            EditIconParticleMaterial(c09IconStatement2, item);
            c09IconStatement2.transform.localScale = scale;
            
            // The returned action pauses only this first particle; the _2 particle keeps playing.
            var iconParticle = c09IconStatement.GetComponent<ParticleSystem>();
            
            // show toggles the whole icon object. paused = true also freezes iconParticle, and
            // passing false does not unpause it.
            return (bool show, bool paused) =>
            {
                c09TamaIconObj.gameObject.SetActive(show);
                if (paused)
                {
                    iconParticle.Pause();
                }
            };
        }
        
        /// <summary>
        /// ランクアップオブジェクトを作って非表示にして返す。
        /// </summary>
        /// <returns></returns>
        private Action<bool> MakeRankUpCutIn()
        {
            // Mirrored on X. Every cut-in piece sits at (0, 0, -18.5) plus 1.5 forward, that is
            // (0, 0, -17), in the root's local space.
            var scale = new Vector3(-1, 1, 1);
            var pos = GetC09CutinLocalPos() + Vector3.forward * 1.5f;
        
            // The root is found again by name here rather than taken from _particleRoot. All four
            // pieces become children of that object.
            var particleRoot = GameObject.Find("ParticleSystemMainRoot");
            GameObject c11Cutin = UnityEngine.Object.Instantiate(_gachaAnimationSetting.GachaC11Cutin, particleRoot.transform);
            c11Cutin.transform.localPosition = pos;
            c11Cutin.transform.localScale = scale;
            
            GameObject c11CutinBg = UnityEngine.Object.Instantiate(_gachaAnimationSetting.GachaC11CutinBg, particleRoot.transform);
            c11CutinBg.transform.localPosition = pos;
            c11CutinBg.transform.localScale = scale;
            
            GameObject c11CutinChara = UnityEngine.Object.Instantiate(_gachaAnimationSetting.GachaC11CutinChara,particleRoot.transform);
            c11CutinChara.transform.localPosition = pos;
            c11CutinChara.transform.localScale = scale;

            GameObject c11CutinEff = UnityEngine.Object.Instantiate(_gachaAnimationSetting.GachaC11CutinEff,particleRoot.transform);
            c11CutinEff.transform.localPosition = pos;
            c11CutinEff.transform.localScale = scale;

            // One switch for all four pieces. They are hidden right away, and only MakeAnimation
            // or the skip handler shows or hides them afterwards.
            var showRankUpCutin = new Action<bool>(show =>
            {
                c11Cutin.SetActive(show);
                c11CutinBg.SetActive(show);
                c11CutinChara.SetActive(show);
                c11CutinEff.SetActive(show);
            });
            showRankUpCutin.Invoke(false);
            
            return showRankUpCutin;
        }

        /// <summary>
        /// ウルトラタマゴレアを作って非表示にして返す
        /// </summary>
        /// <returns></returns>
        private Action<bool> MakeRankUpParticleSystem(Transform parent)
        {
            // Placed at the slot, then moved under _particleRoot with its world position kept, and
            // hidden until MakeAnimation shows it.
            GameObject c05UrTama = UnityEngine.Object.Instantiate(
                _gachaAnimationSetting.GachaC05RankupTamaUr,
                parent
            );
            c05UrTama.name = c05UrTama.name;
            //ゲーム終わる時までにParticleSystemMainRootを消す処理しないようにする
            c05UrTama.transform.SetParent(_particleRoot, true);
            c05UrTama.gameObject.SetActive(false);
            
            return show =>
            {
                c05UrTama.gameObject.SetActive(show);
            };
        }

        /// <summary>
        /// スタンド画像表示するエフェクトを作る
        /// </summary>
        /// <param name="item">ガチャ結果のアイテム</param>
        /// <returns>作ってから非表示にして返す</returns>
        private Action<bool> MakeStandImage(GachaIconListInfo.GachaIcon item)
        {
            // The aspect ratio of the stand texture sets the X scale. A 512×1024 texture gives
            // rate 0.5 and scale (1.75, 3.5, 3.5), so the picture keeps its proportions at height
            // 3.5.
            float rate = (float)item.StandTexture.width / item.StandTexture.height;
            
            var scale = new Vector3(3.5f * rate, 3.5f, 3.5f);
            
            // The object found here is GachaTimelineMainRoot. The local position is set relative
            // to it, and SetParent keeps the world position when the cut-in moves under
            // _particleRoot.
            GameObject particleSystemMainRoot = GameObject.Find("GachaTimelineMainRoot");
            var c09Cutin1 = UnityEngine.Object.Instantiate(_gachaAnimationSetting.GachaC09Cutin1, particleSystemMainRoot.transform);
            c09Cutin1.transform.localPosition = GetC09CutinLocalPos();
            c09Cutin1.transform.SetParent(_particleRoot);
            c09Cutin1.SetActive(false);

            var c09CutinRoot = c09Cutin1.transform;
            // Both character particles must exist at these paths. Each one gets its own material
            // copy with the stand texture.
            Transform c09CutinCharacter1 = c09CutinRoot.Find("c09_cutin_pos/c09_cutin_character_null/c09_cutin_character");
            EditStandParticleMaterial(c09CutinCharacter1, item.StandTexture);
            c09CutinCharacter1.transform.localScale = scale;

            Transform c09CutinCharacter2 = c09CutinRoot.Find("c09_cutin_pos/c09_cutin_character_null/c09_cutin_character_2");
            EditStandParticleMaterial(c09CutinCharacter2, item.StandTexture);
            c09CutinCharacter2.transform.localScale = scale;

            // The true argument includes inactive children, so every renderer in the hidden cut-in
            // gets sorting order 5.
            var renderes = c09Cutin1.GetComponentsInChildren<ParticleSystemRenderer>(true);

            foreach (var particleRenderer in renderes)
            {
                particleRenderer.sortingOrder = 5;
            }

            return (bool show) =>
            {
                c09Cutin1.SetActive(show);
            };
        }
        
        /// <summary>
        /// カットインの位置合わせ用の座標
        /// </summary>
        /// <returns>カットインのLocalPosition</returns>
        private Vector3 GetC09CutinLocalPos()
        {
            // Shared by the rank-up cut-in (which adds 1.5 forward) and the stand-image cut-in.
            return new Vector3(0, 0, -18.5f);
        }
              
        /// <summary>
        /// 賞品アイコンを表示するエフェクトのマテリアルを編集する
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="item"></param>
        private void EditIconParticleMaterial(Transform trans, GachaIconListInfo.GachaIcon item)
        {
            // trans must carry a ParticleSystem. Each material is copied with Instantiate before
            // editing, so the renderer's original material asset is left unchanged and each icon
            // gets its own textures.
            ParticleSystem targetParticleSystem = trans.GetComponent<ParticleSystem>();
            ParticleSystem.MainModule main = targetParticleSystem.main;

            //絵に反映するだけだったら必要のないUV情報を初期化しておく。
            ParticleSystem.TextureSheetAnimationModule textureSheetAnimationModule = targetParticleSystem.textureSheetAnimation;
            textureSheetAnimationModule.numTilesX = 1;
            textureSheetAnimationModule.numTilesY = 1;
            
            var targetParticleRender = targetParticleSystem.GetComponent<ParticleSystemRenderer>();
            if (targetParticleRender?.sharedMaterial != null)
            {
                var sharedMat = UnityEngine.Object.Instantiate(targetParticleRender.sharedMaterial);
                _editParticleMaterial.SetIconFrameTexture(sharedMat, item.IconFrame.Texture, item.IconFrame.Rect);
                _editParticleMaterial.SetMainIconTexture(sharedMat, item.MainIcon.Texture, item.MainIcon.Rect);
                _editParticleMaterial.SetIconBgTexture(sharedMat, item.IconBg.Texture, item.IconBg.Rect);
                _editParticleMaterial.SetIconBorderLine(sharedMat, CalcBorderValue(sharedMat, item.IconBg.Rect, item));
                targetParticleRender.sharedMaterial = sharedMat;
            }

            // The trail material gets the same four settings as the main material.
            if (targetParticleRender?.trailMaterial != null)
            {
                var trailMat = UnityEngine.Object.Instantiate(targetParticleRender.trailMaterial);
                _editParticleMaterial.SetIconFrameTexture(trailMat, item.IconFrame.Texture, item.IconFrame.Rect);
                _editParticleMaterial.SetMainIconTexture(trailMat, item.MainIcon.Texture, item.MainIcon.Rect);
                _editParticleMaterial.SetIconBgTexture(trailMat, item.IconBg.Texture, item.IconBg.Rect);
                _editParticleMaterial.SetIconBorderLine(trailMat, CalcBorderValue(trailMat, item.IconBg.Rect, item));
                targetParticleRender.trailMaterial = trailMat;
            }
        }
        
        /// <summary>
        /// Only N-rarity icons get a border value; every other rarity returns zero. The margin is
        /// how far the scaled icon exceeds 110 units, halved per side and divided by 110. Example:
        /// 128 pixels at scale 1 give (128 − 110) × 0.5 / 110 ≈ 0.082, so left ≈ −0.064, right ≈
        /// −0.1 and top = bottom ≈ −0.082. For an enhance item, bottom becomes 0 and top ≈ −0.164.
        /// </summary>
        private Vector4 CalcBorderValue(Material mat, Rect rect, GachaIconListInfo.GachaIcon item)
        {
            if (item.Rarity != GeServerAgent.Model.Entity.Define.Rarity.N)
            {
                return new Vector4(0, 0, 0, 0);
            }

            var itemIconInfo = GetItemIconInfo(mat, rect);
            var itemRect = itemIconInfo.ItemRect;
            var bgRect = itemIconInfo.BgRect;
            
            var shaderPixels = _editParticleMaterial.GetTexturePixels(mat, BaseTextureType.Icon);
            var shaderScale  = _editParticleMaterial.GetScaling(mat, BaseTextureType.Icon);
            

            float originWidth = shaderPixels.x * shaderScale.x;
            float originHeight = shaderPixels.y * shaderScale.y;
            
            float newWidth = 110;
            
            float marginX = (originWidth - newWidth) * 0.5f / newWidth;
            float marginY = (originHeight - newWidth) * 0.5f / newWidth;

            float left = -marginX;
            float right = -marginX;
            float top = -marginY;
            float bottom = -marginY;

            left += 2 / newWidth;
            right -= 2 / newWidth;

            if (item.IsEnhanceItem)
            {
                bottom += 9 / newWidth;
                top -= 9 / newWidth;
            }
            
            return new Vector4(left, right, top, bottom);
        }
        
        /// <summary>
        /// Reads the icon and background rectangles for the given rect from the material.
        /// </summary>
        private ItemIconInfo GetItemIconInfo(Material mat, Rect rect)
        {
            var itemRect = _editParticleMaterial.GetTexureRect(mat, rect, BaseTextureType.Icon);
            var bgRect = _editParticleMaterial.GetTexureRect(mat, rect, BaseTextureType.Background);
            
            return new ItemIconInfo()
            {
                ItemRect = itemRect,
                BgRect = bgRect
            };
        }
        /// <summary>
        /// Pairs the icon and background rectangles read by GetItemIconInfo.
        /// </summary>
        public class ItemIconInfo
        {
            public Vector4 ItemRect { get; set; }
            public Vector4 BgRect { get; set; }
        }

        /// <summary>
        /// Reduces the texture sheet to one tile, then puts imageTex on copies of the main and
        /// trail materials. The main copy is assigned through material, and the trail copy through
        /// trailMaterial.
        /// </summary>
        private void EditStandParticleMaterial(Transform trans, Texture imageTex)
        {
            ParticleSystem.TextureSheetAnimationModule textureSheetAnimationModule = trans.GetComponent<ParticleSystem>().textureSheetAnimation;
            textureSheetAnimationModule.numTilesX = 1;
            textureSheetAnimationModule.numTilesY = 1;
            
            var targetParticleRender = trans.GetComponent<ParticleSystemRenderer>();
            if (targetParticleRender?.sharedMaterial != null)
            {
                var sharedMat = UnityEngine.Object.Instantiate(targetParticleRender.sharedMaterial);
                sharedMat.mainTexture = imageTex;
                targetParticleRender.material = sharedMat;
            }

            if (targetParticleRender?.trailMaterial != null)
            {
                var trailMat = UnityEngine.Object.Instantiate(targetParticleRender.trailMaterial);
                trailMat.mainTexture = imageTex;
                targetParticleRender.trailMaterial = trailMat;
            }
        }

        /// <summary>
        /// Runs every handler added so far by EditC09Stream. Tracks edited after this call are not
        /// affected.
        /// </summary>
        public void SkipOpenAnimation()
        {
            skipCallback?.Invoke();
        }

        private void UrAnimationaRoot()
        {
        }

        private void EditCutin()
        {
            
        }
    }
}
