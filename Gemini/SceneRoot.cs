/*
 * Drives scene transitions for the game. At startup it initializes the model, logic, world and
 * view containers, binds and preloads their child components, then asks the model's loader for the
 * initial scene. Each later Load looks up the LoaderData for the old and new scene flags and shows
 * a loading screen. It then removes old layers the new scene does not share, instantiates and
 * binds the new ones, preloads them and runs model loads before hiding the screen. Layer names
 * kept in cachedLayers survive transitions and are reused rather than re-instantiated, and a
 * Progress helper drives the loading bar throughout.
 */
using TORVATRA.Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Gemini.Bootstrap;
using Gemini.Resource;
using Gemini.Scenario;
using GeServerAgent.Utility;

namespace Gemini
{
    public class SceneRoot : MonoBehaviour
    {
        /// <summary>
        /// Feeds the loading bar from two sources: a time-driven curve that keeps moving even when
        /// no layer finishes, and the real fraction Count / CountMax. Start must come before Stop,
        /// because Stop disposes the per-frame subscription that Start creates.
        /// </summary>
        private class Progress
        {
            /// <summary>
            /// Raised by LoadLayers as each layer step finishes; it can also be set directly to
            /// jump ahead.
            /// </summary>
            public int Count { get; set; }

            public int CountMax { get; private set; }

            private SceneViewModel viewModel;
            private IDisposable disposable;

            private float currentTime;

            public Progress(SceneViewModel viewModel, int countMax)
            {
                this.viewModel = viewModel;
                CountMax = countMax;
            }

            public void Start()
            {
                Count = 0;
                currentTime = 0;

                // Update runs once per frame until Stop disposes this subscription.
                disposable = Observable.EveryUpdate().Subscribe(_ => Update());
            }

            /// <summary>
            /// Advances the curve by the frame delta and shows whichever of the curve value t and
            /// the real fraction x is larger. When x is ahead of t, currentTime is recomputed from
            /// x with InvExpDecay, so later frames move the curve on from that point.
            /// </summary>
            public void Update()
            {
                currentTime += TimeNode.Root.Delta;
                var t = CurveUtil.ExpDecay(currentTime);
                var x = (float)Count / CountMax;
                if (x > t)
                {
                    currentTime = CurveUtil.InvExpDecay(x);
                }

                viewModel.SetLoadingProgress(Mathf.Max(t, x));
            }

            public void Stop()
            {
                // Forces the bar to full before the per-frame updates end, so it never stays short
                // of complete.
                viewModel.SetLoadingProgress(1.0f);

                disposable.Dispose();
            }
        }

        /// <summary>
        /// Holds the prefabs of one LoaderData that are absent from a second LoaderData, for each
        /// of the four layer kinds. It also carries the cache and background flags that the Load*
        /// methods apply to every layer in it.
        /// </summary>
        private class LoaderDiff
        {
            public List<GameObject> models;
            public List<GameObject> logics;
            public List<LoaderData.WorldComponent> worlds;
            public List<LoaderData.ViewComponent> views;

            public bool cache;
            public bool background;

            /// <summary>
            /// Compares a against b with the Diff extension. A null a yields an empty list. A null
            /// b returns a as it is, so every entry of a counts as different.
            /// </summary>
            private List<T> Diff<T>(List<T> a, List<T> b)
            {
                // どちらかが NULL だったらスルー
                if (a != null)
                {
                    if (b != null)
                    {
                        return a.Diff(b).ToList();
                    }
                    else
                    {
                        return a;
                    }
                }
                else
                {
                    return new List<T>();
                }
            }

            public LoaderDiff(LoaderData newData, LoaderData oldData, bool cache = false, bool background = false)
            {
                // The argument order decides the meaning. LoaderDiff(newData, oldData) gives
                // layers to add, while UnloadLayers passes (oldData, newData) to get layers to
                // remove.
                models = Diff(newData?.modelComponents, oldData?.modelComponents);
                logics = Diff(newData?.logicComponents, oldData?.logicComponents);
                worlds = Diff(newData?.worldComponents, oldData?.worldComponents);
                views = Diff(newData?.viewComponents, oldData?.viewComponents);

                this.cache = cache;
                this.background = background;
            }

            /// <summary>
            /// Used only to size the Progress total, one unit per layer across all four kinds.
            /// </summary>
            public int LayerCount => models.Count + logics.Count + worlds.Count + views.Count;
        }

        [SerializeField]
        private SceneModel model;

        [SerializeField]
        private SceneLogic logic;

        [SerializeField]
        private SceneWorld world;

        [SerializeField]
        private SceneView view;

        [SerializeField]
        private SceneFlag initialScene;

        [SerializeField]
        private DebugSystemShowStats debugSystem;

        [SerializeField]
        private NavigationDrawer navigationDrawerPrefab;

        /// <summary>
        /// Scene configurations, matched by Flag with FirstOrDefault, so if two entries share a
        /// flag, the first one wins.
        /// </summary>
        [SerializeField]
        private List<LoaderData> loaders = new List<LoaderData>();

        /// <summary>
        /// Loaders that completed a CacheLoad transition; GetTransitionType turns a later load of
        /// any of them into NoLoad.
        /// </summary>
        private HashSet<LoaderData> cachedLoaders = new HashSet<LoaderData>();

        /// <summary>
        /// Names of layers kept across transitions. Lookups go by name, so each instance is renamed
        /// to its prefab's name after Instantiate.
        /// </summary>
        private HashSet<string> cachedLayers = new HashSet<string>();

        public SceneFlag BeforeScene { get; private set; }

        public SceneFlag CurrentScene { get; private set; }

        /// <summary>
        /// Counts ordinary transitions since the last Resources.UnloadUnusedAssets; UnloadLayers
        /// compares it against 4.
        /// </summary>
        private int sceneChangeCount;

        bool IsCached(GameObject obj)
        {
            return cachedLayers.Contains(obj.name);
        }

        /// <summary>
        /// The subscription lambda is async void, but InitializeAsync catches everything itself, so
        /// no exception escapes it.
        /// </summary>
        void Start()
        {
            // 例外ハンドラの初期化( この UI 生成が一番最初にいる )
            ExceptionHandler.Instance.Initialize(model);

            // デバッグ UI の生成
            Instantiate(navigationDrawerPrefab);

            // ローディング画面表示
            // -> ローディング中はレイアウトが更新されないので強制的に1Frame待つ必要.
            Observable
                .ReturnUnit()
                .Subscribe(async _ =>
                {
                    await InitializeAsync();
                });
        }

        /// <summary>
        /// The order matters: containers get the model before child components initialize, binders
        /// run after models exist, and preloaders run after GameInitializer. Any exception in these
        /// steps skips the remaining steps and goes to HandleOnGameStart.
        /// </summary>
        private async Task InitializeAsync()
        {
            try
            {
                GameInitializer.Instance.Inject();
                model.Initialize();
                logic.Initialize(model);
                world.Initialize(model);
                view.Initialize(model);

                // Only children of the model container are initialized here; logic, world and view
                // children are bound and preloaded but not initialized as models.
                await InitializeSceneModelsAsync(model.transform);

                Bind(logic.transform);
                Bind(world.transform);
                Bind(view.transform);

                model.View.SetLoadingMessage("Initializing game.");
                await GameInitializer.Instance.Initialize(model);

                model.View.SetLoadingMessage("Loading graphic..");
                await PreloadOnInitialize(model.transform);
                await PreloadOnInitialize(logic.transform);
                await PreloadOnInitialize(world.transform);
                await PreloadOnInitialize(view.transform);

                model.View.SetLoadingMessage("Loading graphic...");

                ScenarioPlayerManager.Instance.Initialized(model);
                ScenarioFadeMaterialManager.Instance.Initialized(model);
                
                model.View.SetLoadingMessage("Synchronizing server...");
                // Runs last, after all binding and preloading, with initialScene from the
                // inspector.
                await model.Loader.Load(initialScene);
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.HandleOnGameStart(e);
            }
        }
        
        /// <summary>
        /// All synchronous ISceneModel components are initialized first, then each ISceneAsyncModel
        /// is awaited one at a time. Inactive children are included. Failures are logged and
        /// rethrown so that InitializeAsync reports them.
        /// </summary>
        async Task InitializeSceneModelsAsync(Transform transform)
        {
            try
            {
                foreach (var noAsyncModel in transform.GetComponentsInChildren<ISceneModel>(true))
                {
                    noAsyncModel.Initialize(model);
                }

                foreach (var asyncModel in transform.GetComponentsInChildren<ISceneAsyncModel>(true))
                {
                    await asyncModel.InitializeAsync(model);
                }
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Binds every ISceneBinder under the container, inactive ones included. A failure is
        /// logged and rethrown, which stops the rest of InitializeAsync.
        /// </summary>
        void Bind(Transform transform)
        {
            try
            {
                foreach (var sceneBinder in transform.GetComponentsInChildren<ISceneBinder>(true))
                {
                    sceneBinder.Bind(model);
                }
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Preloaders are awaited one after another with no catch here, so one failure aborts
        /// startup through InitializeAsync's handler.
        /// </summary>
        async Task PreloadOnInitialize(Transform transform)
        {
            var preloaders = transform.GetComponentsInChildren<IScenePreloader>(true);
            foreach (var preloader in preloaders)
            {
                await preloader.Preload(model);
            }
        }

        /// <summary>
        /// If no loader matches flag, the method returns before touching any state. Otherwise
        /// BeforeScene and CurrentScene are updated before the work starts, and they stay updated
        /// even if a later step throws. On the first load oldData is null: nothing is unloaded, and
        /// every layer of newData is loaded.
        /// </summary>
        public async Task Load(SceneFlag flag, Action OnLoadStart, Action OnLoadCompleted, float? cameraSize = null, bool isBgEnable = false, ViewLayerFlagName? layerName = null)
        {
            try
            {
                LoaderData oldData = loaders.FirstOrDefault(l => l.Flag == CurrentScene);
                LoaderData newData = loaders.FirstOrDefault(l => l.Flag == flag);
                
                if (newData == null)
                {
                    return;
                }
                BeforeScene = CurrentScene;
                CurrentScene = flag;
                
                // 読み込みの遷移方法
                var type = GetTransitionType(newData);

                // 適用後のレイヤー
                var layerFlag = layerName.HasValue ? layerName.Value : (ViewLayerFlagName)Enum.Parse(typeof(ViewLayerFlagName), newData.initialViewLayerFlag);

                // Only a Title to Home transition forces the loading screen, even when the
                // transition type is NoLoad.
                bool isShowLoading = BeforeScene == SceneFlag.Title && CurrentScene == SceneFlag.Home;

                // ローディング画面に遷移
                await MoveToLoadingScene(type,true, isShowLoading);

                OnLoadStart();

                model.Camera.Reset(cameraSize);
                model.World.DisplayedBackground(isBgEnable);
                

                // Removal runs before LoadLayers, so a prefab shared by both scenes is kept, not
                // removed and rebuilt.
                await UnloadLayers(oldData, newData, type, layerFlag, BeforeScene, CurrentScene);

                await LoadLayers(oldData, newData, type);

                await MoveToLoadedScene(type, OnLoadCompleted, layerFlag, isShowLoading);

                // Recorded only after the whole transition succeeds, so a failed CacheLoad stays
                // CacheLoad on the next try.
                if (type == LoaderData.TransitionType.CacheLoad)
                {
                    cachedLoaders.Add(newData);
                }
            }
            catch (Exception e)
            {
                // Errors outside the title scene go through the game-start handler; on Title the
                // general handler is used.
                if (CurrentScene != SceneFlag.Title)
                {
                    ExceptionHandler.Instance.HandleOnGameStart(e);
                }
                else
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            }
        }

        /// <summary>
        /// Only DiffLoad is reloaded. For other types, and on the title screen, this does nothing.
        /// Passing null as one side of each diff removes and then re-adds every layer of the
        /// current scene.
        /// </summary>
        public async Task ReLoad(Action OnLoadCompleted, ViewLayerFlagName? layerName = null)
        {
            try
            {
                if (CurrentScene == SceneFlag.Title)
                {
                    return;
                }

                // The loader is looked up by CurrentScene as it stands; scene flags are not
                // changed by a reload.
                LoaderData data = loaders.FirstOrDefault(l => l.Flag == CurrentScene);

                // 読み込みの遷移方法
                var type = GetTransitionType(data);

                // 適用後のレイヤー
                var layerFlag = layerName.HasValue ? layerName.Value : (ViewLayerFlagName)Enum.Parse(typeof(ViewLayerFlagName), data.initialViewLayerFlag);

                switch (type)
                {
                    case LoaderData.TransitionType.DiffLoad:
                        // ローディング画面に遷移
                        await MoveToLoadingScene(type, false);

                        await UnloadLayers(data, null, type, layerFlag);

                        // A short pause separates removing the layers from adding them again.
                        await TaskUtil.Delay(100);

                        await LoadLayers(null, data, type);

                        await MoveToLoadedScene(type, OnLoadCompleted, layerFlag);
                        break;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.Handle(e);
            }
        }

        /// <summary>
        /// A loader found in cachedLoaders maps to NoLoad. Otherwise its configured transitionType
        /// is used.
        /// </summary>
        private LoaderData.TransitionType GetTransitionType(LoaderData newData)
        {
            // キャッシュされていたら通信のみに遷移方法変更
            return cachedLoaders.Contains(newData) ? LoaderData.TransitionType.NoLoad : newData.transitionType;
        }

        /// <summary>
        /// SceneLoadingBlock is set before the NoLoad early return, so input is blocked on every
        /// path, and MoveToLoadedScene clears it. When isInitialized is true, the loading screen is
        /// swapped in under a screen mask. ReLoad passes false and shows the screen without the
        /// mask.
        /// </summary>
        private async Task MoveToLoadingScene(LoaderData.TransitionType type, bool isInitialized, bool isShowLoading = false)
        {
            model.View.SceneLoadingBlock = true;
            if (type == LoaderData.TransitionType.NoLoad && !isShowLoading)
            {
                return;
            }
            else
            {
                model.View.SetLoadingProgress(0);

                if (isInitialized)
                {
                    await model.View.ShowScreenMaskAsync(false);
                }
                model.View.ShowLoadingScreen();
                if (isInitialized)
                {
                    await model.View.HideScreenMaskAsync(false);
                }
            }
        }

        /// <summary>
        /// Each old layer missing from the new scene is removed unless its name is cached. Cached
        /// world layers move to the Cache group and cached views only have their canvas
        /// deactivated. After that, unused assets are unloaded according to the target view layer.
        /// </summary>
        private async Task UnloadLayers(LoaderData oldData, LoaderData newData, LoaderData.TransitionType type, ViewLayerFlagName layerFlag, SceneFlag? beforeSceneFlag = null, SceneFlag? afterSceneFlag = null)
        {
            var diff = new LoaderDiff(oldData, newData);

            foreach (var layer in diff.models)
            {
                if (!IsCached(layer))
                {
                    model.RemoveLayer(layer.name);
                }
            }

            foreach (var layer in diff.logics)
            {
                if (!IsCached(layer))
                {
                    logic.RemoveLayer(layer.name);
                }
            }

            foreach (var layer in diff.worlds)
            {
                if (IsCached(layer.prefab))
                {
                    world.MoveLayer(layer.prefab.name, SceneWorld.Group.Cache);
                }
                else
                {
                    world.RemoveLayer(layer.prefab.name);
                }
            }

            foreach (var layer in diff.views)
            {
                if (IsCached(layer.prefab))
                {
                    view.DeactivateCanvas(layer.prefab.name);
                }
                else
                {
                    view.RemoveLayer(layer.prefab.name);
                }
            }
            // Battle, battle map and pre-expedition targets always unload assets, and gacha
            // targets never do. Any other target raises sceneChangeCount and unloads once it
            // exceeds 4, or when leaving Title, Battle, BattleMap, Gacha or Expedition for a
            // different scene. For example, four plain transitions bring the count to 4 without
            // unloading, and the fifth makes it 5 and unloads.
            switch (layerFlag) {
                case ViewLayerFlagName.BattleStart :
                case ViewLayerFlagName.BattleMapStart :
                case ViewLayerFlagName.PreExpedition :
                    await UnloadUnusedAssets();
                    break;
                case ViewLayerFlagName.GachaLimitedMain:
                case ViewLayerFlagName.GachaGemMain:
                case ViewLayerFlagName.GachaFriendPointlMain:
                case ViewLayerFlagName.GachaTicketMain:
                    // ガシャのときはなにもなし
                    break;
                default:
                    sceneChangeCount++;
                    if (sceneChangeCount > 4)
                    {
                        await UnloadUnusedAssets();
                    }
                    else
                    {
                        // ReLoad passes no scene flags, so it can only reach an unload through the
                        // counter.
                        if (beforeSceneFlag != null && afterSceneFlag != null)
                        {
                            if(beforeSceneFlag != afterSceneFlag)
                            {
                            switch (beforeSceneFlag)
                            {
                                case SceneFlag.Title:
                                case SceneFlag.Battle:
                                case SceneFlag.BattleMap:
                                case SceneFlag.Gacha:
                                case SceneFlag.Expedition:
                                await UnloadUnusedAssets();
                                break;    
                            }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Every unload resets the counter, so the next four ordinary transitions skip it again.
        /// </summary>
        private async Task UnloadUnusedAssets()
        {
            await Resources.UnloadUnusedAssets();
            sceneChangeCount = 0;
        }

        /// <summary>
        /// Loads each cacheLoader sub-loader first with cache and background set, then the scene's
        /// own diff. Layers already loaded as cached from a sub-loader are skipped by the main
        /// diff, or for world layers moved back to their group.
        /// </summary>
        private async Task LoadLayers(LoaderData oldData, LoaderData newData, LoaderData.TransitionType type)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            var newLayers = new HashSet<GameObject>();

            var diffs = new List<LoaderDiff>();

            if (newData.cacheLoader != null)
            {
                diffs.AddRange(newData.cacheLoader.loaderList.Select(l => new LoaderDiff(l, oldData, true, true)));
            }

            var diff = new LoaderDiff(newData, oldData, cache: type == LoaderData.TransitionType.CacheLoad);

            diffs.Add(diff);

            // The total counts two steps per layer in every diff plus one per main-diff model. For
            // example, one diff with 2 models, 1 logic, 1 world and 2 views gives 2 × 6 + 2 = 14.
            var progress = new Progress(model.View, 2 * diffs.Sum(d => d.LayerCount) + diff.models.Count);

            progress.Start();

            foreach (var d in diffs)
            {
                newLayers.UnionWith(await LoadDiffAsync(d, () =>
                {
                    ++progress.Count;
                }));
            }

            // Cached layers come back as null and are not preloaded, so Count jumps ahead by that
            // amount. In the example, if all 6 layers are new, Count becomes 14 − 6 = 8, and the
            // six preloads bring it to 14.
            progress.Count = progress.CountMax - newLayers.Count;

            foreach(var layer in newLayers)
            {
                await PreloadForLayer(layer);
                ++progress.Count;
            }

            // Load runs on every model in the main diff, including cached ones that LoadModelAsync
            // skipped, as long as FindModel finds them.
            foreach (var layer in diff.models)
            {
                await LoadSceneModelAsync(layer.name);
                ++progress.Count;
            }

            progress.Stop();

            // The hierarchy is reordered and history cleared only after all layers are loaded and
            // preloaded.
            view.ChangeLayerHierarchy(newData);

            view.RemoveAllHistory();
        }

        /// <summary>
        /// When the loading screen was shown, a mask hides the switch. The history is cleared, the
        /// view layer flag is set and the completion callback runs while the screen is masked, and
        /// then the mask fades out. SceneLoadingBlock is cleared last on every path.
        /// </summary>
        private async Task MoveToLoadedScene(LoaderData.TransitionType type, Action OnLoadCompleted, ViewLayerFlagName layerFlag, bool isShowLoading = false)
        {
            if (type != LoaderData.TransitionType.NoLoad || isShowLoading)
            {
                
                await model.View.ShowScreenMaskAsync(false);
            }

            model.View.ViewLayerHistories.Clear();
            model.View.LayerFlag = layerFlag;

            OnLoadCompleted?.Invoke();

            if (type != LoaderData.TransitionType.NoLoad|| isShowLoading)
            {
                model.View.HideLoadingScreen();
                 
                // 見た目 1 秒ルーチンだと2秒
                await model.View.HideScreenMaskAsync(SceneViewModel.HideScreenMaskTime, false);
            }

            model.View.SceneLoadingBlock = false;
        }

        /// <summary>
        /// Loads models, logic, worlds and views in that order, collecting only non-null new
        /// layers. The callback runs for every entry, cached ones included, so progress advances
        /// once per layer.
        /// </summary>
        private async Task<HashSet<GameObject>> LoadDiffAsync(LoaderDiff diff, Action OnLoadLayer)
        {
            var newLayers = new HashSet<GameObject>();

            Action<GameObject> addNewLayer = newLayer =>
            {
                if (newLayer != null)
                {
                    newLayers.Add(newLayer);
                }
                OnLoadLayer();
            };

            foreach (var model in diff.models)
            {
                addNewLayer(await LoadModelAsync(model, diff.cache, diff.background));
            }

            foreach (var logic in diff.logics)
            {
                addNewLayer(LoadLogic(logic, diff.cache, diff.background));
            }

            foreach (var world in diff.worlds)
            {
                addNewLayer(LoadWorld(world, diff.cache, diff.background));
            }

            foreach (var view in diff.views)
            {
                addNewLayer(LoadView(view, diff.cache, diff.background));
            }

            return newLayers;
        }

        /// <summary>
        /// Unlike MakeLayer, this does not copy the prefab's local position. The instance's
        /// synchronous and async model components are initialized before it is added to the model.
        /// A prefab is cached when the diff requests caching or it has the Cached tag.
        /// </summary>
        private async Task<GameObject> LoadModelAsync(GameObject prefab, bool cache, bool background)
        {
            if (IsCached(prefab))
            {
                return null;
            }

            var layer = Instantiate(prefab);
            // Instantiate appends a clone suffix to the name, so the prefab's name is restored to
            // keep IsCached and RemoveLayer lookups working.
            layer.name = prefab.name;

            var noAsyncComponent = layer.GetComponent<ISceneModel>();

            noAsyncComponent?.Initialize(model);

            var asyncComponent = layer.GetComponent<ISceneAsyncModel>();

            if (asyncComponent != null)
            {
                await asyncComponent.InitializeAsync(model);
            }

            model.AddLayer(layer);

            if (cache || prefab.tag == "Cached")
            {
                cachedLayers.Add(layer.name);
            }

            return layer;
        }

        private GameObject LoadLogic(GameObject prefab, bool cache, bool background)
        {
            if (IsCached(prefab))
            {
                return null;
            }

            var layer = MakeLayer(prefab, cache);

            logic.AddLayer(layer);

            BindForLayer(layer);

            return layer;
        }

        /// <summary>
        /// Background layers from cacheLoader sub-loaders go to the Cache group. An already cached
        /// layer is moved to the requested group instead of being instantiated again.
        /// </summary>
        private GameObject LoadWorld(LoaderData.WorldComponent c, bool cache, bool background)
        {
            var group = background ? SceneWorld.Group.Cache : c.group;

            if (IsCached(c.prefab))
            {
                world.MoveLayer(c.prefab.name, group);
                return null;
            }

            var layer = MakeLayer(c.prefab, cache);
            world.AddLayer(layer, group);

            BindForLayer(layer);

            return layer;
        }

        private GameObject LoadView(LoaderData.ViewComponent c, bool cache, bool background)
        {
            if (IsCached(c.prefab))
            {
                return null;
            }

            var layer = MakeLayer(c.prefab, cache);

            view.AddLayer(layer.GetComponent<ViewLayer>(), c.order);

            BindForLayer(layer);

            return layer;
        }

        /// <summary>
        /// Instantiates the prefab with its name and local position, reports slow instantiation,
        /// and records the name when the layer is to be cached.
        /// </summary>
        private GameObject MakeLayer(GameObject prefab, bool cache)
        {
            var instantiateStopwatch = new Stopwatch();
            instantiateStopwatch.Start();
            var layer = Instantiate(prefab);
            instantiateStopwatch.StopAndReportWhenSlow($"   Instantiate finish(time: {instantiateStopwatch.ElapsedMilliseconds} ms)");
            layer.name = prefab.name;
            layer.transform.localPosition = prefab.transform.localPosition;

            if (cache || prefab.tag == "Cached")
            {
                cachedLayers.Add(layer.name);
            }

            return layer;
        }

        /// <summary>
        /// The GetComponent lookup and the Bind call are timed separately; Restart zeroes the watch
        /// between them. Failures are logged and rethrown, aborting the current load.
        /// </summary>
        private void BindForLayer(GameObject layer)
        {
            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var binder = layer.GetComponent<ISceneBinder>();
                stopwatch.Stop();
                stopwatch.StopAndReportWhenSlow("GetComponent layer: "+ layer.name);
                stopwatch.Restart();
                binder?.Bind(model);
                stopwatch.StopAndReportWhenSlow("BindForLayer layer: " + layer.name);
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Unlike PreloadOnInitialize, a failure here is passed to the exception handler and
        /// swallowed, so the remaining layers still preload.
        /// </summary>
        private async Task PreloadForLayer(GameObject layer)
        {
            try
            {
                var preloader = layer.GetComponent<IScenePreloader>();
                if (preloader != null)
                {
                    await preloader.Preload(model);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.Handle(e);
            }
        }

        /// <summary>
        /// Finds the model layer by name and runs its synchronous Load, then awaits its async
        /// LoadAsync. A name that FindModel cannot resolve is skipped.
        /// </summary>
        private async Task LoadSceneModelAsync(string modelName)
        {
            var layer = model.FindModel(modelName);
            if (layer == null)
            {
                return;
            }

            var noAsyncComponent = layer.GetComponent<ISceneModel>();

            noAsyncComponent?.Load(model);

            var asyncComponent = layer.GetComponent<ISceneAsyncModel>();

            if (asyncComponent != null)
            {
                await asyncComponent.LoadAsync(model);
            }
        }

        public ViewLayer GetLayer(string layerName)
        {
            return view.GetLayer(layerName);
        }

        /// <summary>
        /// Searches the world container's children, returning the first match found by
        /// GetComponentInChildren.
        /// </summary>
        public T GetWorldComponent<T>()
        {
            return world.GetComponentInChildren<T>();
        }
    }
}
