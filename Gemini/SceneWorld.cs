/*
 * Builds the per-scene world hierarchy. A fixed set of serialized parent objects, one per Group,
 * holds named layer objects that can be registered, moved and destroyed, and two background
 * SpriteRenderers are created during Initialize. Layers live in a dictionary keyed by name, so
 * MoveLayer, RemoveLayer, GetLayer and Clear look them up by name, and AddLayer must run first for
 * any of them to act. GetGroup maps a Group to its parent transform and GetSortingLayerName maps
 * it to a renderer sorting layer; SetGroup uses both to reparent a subtree and retag its
 * renderers. The background properties stay null until InitializeBackground has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Timeline;
using UniRx;
namespace Gemini {
    /// <summary>
    /// シーン毎に生成/破棄される世界オブジェクトに付けるベース。
    /// シーンを跨いでいくオブジェクトは ViewUtility->RootCanvas 以下に配置することに注意。
    /// 母艦UIはView階層の中で直下にあるため、それ以外のオブジェクトはRoot以下の階層に置く必要がある。
    /// </summary>
    public class SceneWorld : MonoBehaviour {
        /// <summary>
        /// Base name for the two background objects; the back one gets "_Back" appended to it.
        /// </summary>
        public String WorldBackgroundName { get; private set; } = "WorldBackground";
        //
        // serialized object
        
        [SerializeField] GameObject backgroundGroup;
        /// <summary>
        /// Parent objects for each Group as returned by GetGroup; cashGroup is the parent for
        /// Group.Cache.
        /// </summary>
        [SerializeField] GameObject backgroundEffectGroup;
        [SerializeField] GameObject characterGroup;
        [SerializeField] GameObject effectGroup;
        [SerializeField] GameObject uiMainEffectGroup;
        [SerializeField] GameObject uiMiddleEffectGroup;
        [SerializeField] GameObject uiFrontEffectGroup;
        [SerializeField] GameObject uiDialogEffectGroup;
        [SerializeField] GameObject cashGroup;
        //
        // parameter

        public SpriteRenderer BackgroundBackImage { get; private set; }
        /// <summary>
        /// Both background renderers stay null until InitializeBackground runs; the back image
        /// draws behind the main one through sortingOrder -1.
        /// </summary>
        public SpriteRenderer BackgroundImage    { get; private set; }

        //
        // private members

        public enum Group {
            /// <summary>
            /// Values are partly explicit: Effect = 3 makes the following members count on to Cache
            /// = 8, so ActiveCharacter = 9 does not collide, and Default is 99. The aliases below
            /// share values, so a switch case for ActiveCharacter or Character also matches
            /// PlayerMotion, UnitActive and UnitDeactive.
            /// </summary>
            Background,
            BackgroundEffect,
            Character,
            ActiveCharacter = 9,
            Effect = 3,
            MainCanvasEffect,
            MiddleCanvasEffect,
            FrontCanvasEffect,
            DialogCanvasEffect,
            Cache,
            Default = 99,
            // The names the unit nodes use for the acting and the resting characters.
            PlayerMotion = ActiveCharacter,
            UnitActive = ActiveCharacter,
            UnitDeactive = Character,
        }

        /// <summary>
        /// Registry entry that pairs a layer object with the Group it was last placed in; AddLayer
        /// and MoveLayer compare against group to skip reparenting when nothing changes.
        /// </summary>
        public class World {
            public GameObject gameObject { get; set; }
            public Group group { get; set; }
            public World (GameObject obj, Group group) {
                this.gameObject = obj;
                this.group = group;
            }

            /// <summary>
            /// Reparents this entry's object under the given object without updating group.
            /// </summary>
            public void SetGroup (GameObject obj) {
                this.gameObject.transform.SetParent(obj.transform);
            }
        }

        // 世界にあるオブジェクト一覧
        Dictionary<string, World> layerDict = new Dictionary<string, World>();

        //--------------------------------------------------------------------------------
        //
        // definition of method

        // シーンが読み込まれた時にの基本的な処理を行う。
        // 端末が BGMを再生すると SEやボイス再生ができなくなる。そのため、背景フローは端末標準の再生機能を利用する
        public void Initialize(SceneModel model) {
            // 背景レイヤー登録(背景ブラー効果との相性を加味して レイヤー管理を行う)
            InitializeBackground();
            // ビルトイン動画で再生する。Androidのフックは2重で入らないようゲームオブジェクトで処理しない方式を採用
            model.OnMoviePlayingForAndroid.Subscribe(isPlaying => { if (this && this.gameObject) this.gameObject.SetActive(!isPlaying); }).AddTo(this).AddTo(model);
        }

        /// <summary>
        /// Each call creates two new background renderers under backgroundGroup; both start
        /// disabled and are shown later through the renderer enabled flag.
        /// </summary>
        public void InitializeBackground() {
            // シーン生成時の必要なオブジェクト生成を行う。
            // 背景レイヤー登録(背景ブラー効果との相性を加味して レイヤー管理を行う)
            BackgroundBackImage = new GameObject(WorldBackgroundName + "_Back").AddComponent<SpriteRenderer>();
            BackgroundBackImage.transform.SetParent(backgroundGroup.transform, false);
            BackgroundBackImage.sortingOrder = -1;
            // SetParent was called with false so the local transform is kept; the world position
            // is then forced to z = 1 for both images.
            BackgroundBackImage.transform.position = new Vector3(0, 0, 1);
            BackgroundBackImage.enabled = false;

            // 背景
            BackgroundImage = new GameObject(WorldBackgroundName).AddComponent<SpriteRenderer>();
            BackgroundImage.transform.SetParent(backgroundGroup.transform, false);
            BackgroundImage.sortingOrder = 0;
            BackgroundImage.transform.position = new Vector3(0, 0, 1);
            BackgroundImage.enabled = false;
        }

        #region AddLayer, RemoveLayer, Clear

        //--------------------------------------------------------------------------------
        //
        // レイヤー登録のインターフェース

        public void AddLayer(GameObject layer, Group group) {
            // Null layers are ignored. Entries are keyed by the object's name, so objects that
            // share a name share one entry.
            if (layer == null) return;
            World oldLayer;
            if (layerDict.TryGetValue(layer.name, out oldLayer)) {
                // 追加されたレイヤーと同一 (ただ、ソートの更新のみ)
                if (oldLayer.group == group) return;
                // The name is already registered in a different group: only the stored group
                // changes, then the object passed in is reparented below.
                oldLayer.group = group;
            }
            else {
                layerDict[layer.name] = new World(layer, group);
            }
            // SetParent keeps the world position here. GetGroup returns null for Default, and a
            // null parent makes the layer a scene root.
            layer.transform.SetParent(this.GetGroup(group));
        }

        /// <summary>
        /// Does nothing for an unknown name or when the layer is already in the target group.
        /// </summary>
        public void MoveLayer(string name, Group group) {
            World world;
            if (!layerDict.TryGetValue(name, out world)) return;
            // 追加されたレイヤーと同一 (ただ、ソートの更新のみ)
            if (world.group == group) return;
            world.group = group;
            world.gameObject.transform.SetParent(this.GetGroup(group));
        }

        // 登録されているレイヤーを削除する
        public void RemoveLayer(string name) {
            World world;
            if (!layerDict.TryGetValue(name, out world)) return;
            // レイヤーが持っているバインダがあれば、動作を解除する。
            // 仕掛けた処理を終了する。
            var sceneBinder = world.gameObject.GetComponent<ISceneBinder>();
            // Unbind runs before Destroy so the binder's work ends while the object still exists;
            // Unity defers Destroy to the end of the frame, but the entry leaves layerDict at
            // once.
            sceneBinder?.Unbind();
            GameObject.Destroy(world.gameObject);
            layerDict.Remove(name);
        }

        // すべての世界からオブジェクトを消す
        public void Clear(IEnumerable<String> exclusions = null) {
            // The keys are copied into a list first because RemoveLayer removes entries from
            // layerDict, and changing a Dictionary while enumerating it throws. A null exclusions
            // removes every layer.
            foreach (var key in (new List<String>(layerDict.Keys)).Where(key => exclusions == null || !exclusions.Contains(key))) {
                RemoveLayer(key);
            }
        }

        // 世界を取得する
        public Transform GetGroup(Group group) {
            // Character and ActiveCharacter share characterGroup and differ only in sorting layer;
            // Default and any unlisted value return null.
            switch (group) {
                case Group.Background:         return this.backgroundGroup.transform;
                case Group.BackgroundEffect:   return this.backgroundEffectGroup.transform;
                case Group.Character:          return this.characterGroup.transform;
                case Group.ActiveCharacter:    return this.characterGroup.transform;
                case Group.Effect:             return this.effectGroup.transform;
                case Group.MainCanvasEffect:   return this.uiMainEffectGroup.transform;
                case Group.MiddleCanvasEffect: return this.uiMiddleEffectGroup.transform;
                case Group.FrontCanvasEffect:  return this.uiFrontEffectGroup.transform;
                case Group.DialogCanvasEffect: return this.uiDialogEffectGroup.transform;
                case Group.Cache:              return this.cashGroup.transform;
            }
            return null;
        }

        #endregion

        public static String GetSortingLayerName(Group group) {
            // Unlisted values fall back to "Default"; Cache maps to the layer name "Cash".
            switch (group) {
                case Group.Background:         return "Background";
                case Group.BackgroundEffect:   return "BackgroundEffect";
                case Group.Character:          return "Character";
                case Group.ActiveCharacter:    return "ActiveCharacter";
                case Group.Effect:             return "Effect";
                case Group.MainCanvasEffect:   return "MainCanvasEffect";
                case Group.MiddleCanvasEffect: return "MiddleCanvasEffect";
                case Group.FrontCanvasEffect:  return "FrontCanvasEffect";
                case Group.DialogCanvasEffect: return "DialogCanvasEffect";
                case Group.Cache:              return "Cash";
                case Group.Default:            return "Default";
            }
            return "Default";
        }

        public GameObject GetLayer(String layerName) {
            // Returns null when the name is not registered.
            if (layerDict.ContainsKey(layerName)) return layerDict[layerName].gameObject;
            return null;
        }

        // オブジェクトのグループを設定する
        public void SetGroup(Transform transform, Group? currentGroup, Group nextGroup, Boolean setParent) {
            // When setParent is false, only the sorting layers change.
            if (setParent) transform.SetParent(GetGroup(nextGroup));

            // With no currentGroup, every renderer is retagged. Otherwise only renderers still on
            // the current group's layer are retagged: for example, current Character and next
            // ActiveCharacter moves renderers on "Character" to "ActiveCharacter" and leaves those
            // on "Effect" untouched.
            Predicate<String> pred = _ => true;
            if (currentGroup != null) {
                var currentSortingLayerName = GetSortingLayerName(currentGroup.Value);
                pred = name => name == currentSortingLayerName;
            }
            // GetComponentsInChildren includes the transform's own components but skips inactive
            // children.
            var nextSortingLayerName = GetSortingLayerName(nextGroup);
            // MeshRenderer
            foreach (var el in transform.GetComponentsInChildren<MeshRenderer> ().Where(r => pred(r.sortingLayerName))) el.sortingLayerName = nextSortingLayerName;
            // SpriteRenderer
            foreach (var el in transform.GetComponentsInChildren<SpriteRenderer> ().Where(r => pred(r.sortingLayerName))) el.sortingLayerName = nextSortingLayerName;
            // ParticleSystemRenderer
            foreach (var el in transform.GetComponentsInChildren<ParticleSystemRenderer> ().Where(r => pred(r.sortingLayerName))) el.sortingLayerName = nextSortingLayerName;
            // TrailRenderer
            foreach (var el in transform.GetComponentsInChildren<TrailRenderer> ().Where(r => pred(r.sortingLayerName))) el.sortingLayerName = nextSortingLayerName;
            // SortingGroup
            foreach (var el in transform.GetComponentsInChildren<UnityEngine.Rendering.SortingGroup> ().Where(r => pred(r.sortingLayerName))) el.sortingLayerName = nextSortingLayerName;
        }
    }
}
