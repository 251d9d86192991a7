using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Gemini.Config;
using Gemini.Party;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Player;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>
    /// The pieces of a scene that a page's panels run in, set up as the scene and the prefabs hold
    /// them (the engine's scenes and prefabs are not here). Test classes that use them call Clear
    /// when each test ends.
    /// </summary>
    static class ScenePieces
    {
        static readonly List<GameObject> Made = new List<GameObject>();

        /// <summary>A game object that Clear destroys.</summary>
        public static GameObject Make(string name, params Type[] components)
        {
            var made = new GameObject(name, components);
            Made.Add(made);
            return made;
        }

        /// <summary>
        /// Destroys what was made here, so that no later test (nor the boot) finds it, and leaves the
        /// game running.
        /// </summary>
        public static void Clear()
        {
            Made.ForEach(UnityEngine.Object.DestroyImmediate);
            Made.Clear();
            Resume();
        }

        /// <summary>
        /// An error the game meets stops it (the error handler's abort stops its clocks), as the
        /// scenes' missing assets do after a job is done: each test starts and leaves it running.
        /// </summary>
        public static void Resume()
        {
            Time.timeScale = 1f;
            TimeNode.Root.Paused = false;
        }

        /// <summary>
        /// The scene's frame as the boot scene holds it (root, model, view and loader models), with
        /// no loader data: the boot is not run and loading a scene brings up no layers. The test goes
        /// on on the engine's thread, as the player's scripts run: a game handler's continuations
        /// come back on the frame loop (xunit restores its own context after the test).
        /// </summary>
        public static SceneModel Scene()
        {
            SynchronizationContext.SetSynchronizationContext(EngineLoop.SynchronizationContext);
            var root = Make("SceneRoot");
            root.AddComponent<SceneRoot>().enabled = false;
            var model = Layer<SceneModel>(root.transform);
            ButtonSound();
            Set(model, "view", model.gameObject.AddComponent<SceneViewModel>());
            Set(model, "loader", model.gameObject.AddComponent<SceneLoaderModel>());
            // As the root's start does first: errors are shown on this scene.
            ExceptionHandler.Instance.Initialize(model);
            Resume();
            return model;
        }

        /// <summary>The party page's model in a scene model with its view, as the party scene holds them.</summary>
        public static PartyPageModel PartyPage()
        {
            var page = Make("Party").AddComponent<PartyPageModel>();
            Scene().AddLayer(page.gameObject);
            return page;
        }

        /// <summary>A layer of the scene, a child of the given parent as the loader adds it.</summary>
        public static T Layer<T>(Component parent = null) where T : Component
        {
            var layer = Make(typeof(T).Name, typeof(RectTransform));
            if (parent != null) layer.transform.SetParent(parent.transform, false);
            return layer.AddComponent<T>();
        }

        /// <summary>
        /// Gives a component its serialized objects and components (prefabs as blanks of their kind),
        /// as its prefab holds them.
        /// </summary>
        public static T Fill<T>(T component) where T : Component
        {
            for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetCustomAttribute<SerializeField>() == null || field.GetValue(component) != null) continue;
                    var held = Make(field.Name, typeof(RectTransform));
                    held.transform.SetParent(component.transform, false);
                    if (field.FieldType == typeof(GameObject)) field.SetValue(component, held);
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract) field.SetValue(component, held.AddComponent(field.FieldType));
                }
            }
            return component;
        }

        /// <summary>
        /// A prefab cache of the scene with its prefabs as blanks of their kind, the one the game's
        /// code finds.
        /// </summary>
        public static T Cache<T>() where T : SingletonMonoBehaviour<T>
        {
            return Singleton(Fill(Make(typeof(T).Name).AddComponent<T>()));
        }

        /// <summary>Makes the one given the singleton that the game's code finds, in place of any made before.</summary>
        static T Singleton<T>(T made) where T : SingletonMonoBehaviour<T>
        {
            typeof(SingletonMonoBehaviour<T>).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, made);
            return made;
        }

        /// <summary>The sprite atlas cache with each of its atlases loaded, as blank atlases.</summary>
        public static SpriteAtlasCache Atlases()
        {
            var atlases = Cache<SpriteAtlasCache>();
            foreach (var field in typeof(SpriteAtlasCache).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.FieldType != typeof(SpriteAtlasSetting)) continue;
                var setting = ScriptableObject.CreateInstance<SpriteAtlasSetting>();
                Set(setting, "resource", new SpriteAtlas());
                field.SetValue(atlases, setting);
            }
            return atlases;
        }

        /// <summary>A panel with each of its serialized objects in place, as its prefab holds them.</summary>
        public static T Panel<T>(SceneModel scene) where T : DeployableComponentBase
        {
            var panel = Fill(Layer<T>());
            panel.SceneModel = scene;
            return panel;
        }

        /// <summary>
        /// The icon caches as their prefabs hold them (icon prefabs, icon sets, and blank atlases
        /// in the atlas settings: the art is not here).
        /// </summary>
        public static void IconCaches()
        {
            Atlases();
            BootScene.BlankAssets(Fill(BootScene.BlankAssets(Fill(Make("UnitIconResourceCache").AddComponent<UnitIconResourceCache>())).UnitIconPrefab));
            BootScene.BlankAssets(Fill(Fill(Make("AccessoryIconResourceCache").AddComponent<AccessoryIconResourceCache>()).AccessoryIconPrefab));
        }

        /// <summary>Deploys the panel's own part, as its dialog does once it is placed.</summary>
        public static void Deploy(DeployableComponentBase panel)
        {
            ServerSession.RunFrames((Task)panel.GetType().GetMethod("OnPanelDeploy", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null, null }));
        }

        /// <summary>Sets a serialized field, as the scene file does.</summary>
        public static void Set(object target, string name, object value) => FieldOf(target, name).SetValue(target, value);

        public static T Field<T>(object target, string name) => (T)FieldOf(target, name).GetValue(target);

        static FieldInfo FieldOf(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return field;
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        /// <summary>
        /// The audio manager as its prefab holds it (the boot's, or one made here), with its sound
        /// effects' player and a silent button sound: a click plays it first.
        /// </summary>
        public static void ButtonSound()
        {
            if (UnityEngine.Object.FindObjectOfType(typeof(AudioManager)) == null)
            {
                Make("AudioManager").AddComponent<AudioManager>();
            }
            var audio = AudioManager.Instance;
            if (Field<SoundComponent>(audio, "seComponent") == null)
            {
                var se = audio.gameObject.AddComponent<SoundComponent>();
                se.Initialize(0);
                Set(audio, "seComponent", se);
            }
            if (Field<SystemSESet>(audio, "systemSeSet") == null)
            {
                var sounds = ScriptableObject.CreateInstance<SystemSESet>();
                Set(sounds, "button", ScriptableObject.CreateInstance<SESetting>());
                Set(audio, "systemSeSet", sounds);
            }
        }

        /// <summary>Runs frames until the condition holds (a click's handler has done its work), or fails after five seconds.</summary>
        public static void Until(Func<bool> done)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!done() && DateTime.UtcNow < until)
            {
                EngineLoop.RunFrame(0f);
                Thread.Sleep(1);
            }
            Assert.True(done());
        }

        /// <summary>
        /// The battle screen as its scene joins it, for the fight under way: the quest's model, the
        /// battle model (its resources and field as the prefab holds them, blank) initialized, the
        /// battle logic and the binders of units, link gauge and battle end bound, and the units
        /// loaded onto the field.
        /// </summary>
        public static BattleModel Battle(SceneModel scene)
        {
            // The boot's asset loader and atlases: the art is not here, so every effect and unit loads blank.
            Cache<Gemini.Resource.AssetBundleLoader>();
            Atlases();
            Make("mainCamera", typeof(Camera)).tag = "MainCamera";
            Voices();
            Set(scene, "world", scene.gameObject.AddComponent<SceneWorldModel>());
            Layer<QuestModel>(scene);
            var battle = BootScene.BlankAssets(Layer<BattleModel>(scene));
            var resource = new BattleResourceModel();
            foreach (var field in typeof(BattleResourceModel).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => typeof(ScriptableObject).IsAssignableFrom(f.FieldType)))
            {
                field.SetValue(resource, BootScene.BlankAssets(ScriptableObject.CreateInstance(field.FieldType)));
            }
            Set(battle, "resource", resource);
            battle.Initialize(scene);
            ServerSession.RunFrames(battle.InitializeAsync(scene));
            var characters = Fill(Layer<BattleCharactersBinder>(scene.transform.parent));
            Field<GameObject>(characters, "pivotShadowPrefab").AddComponent<SpriteRenderer>();
            var gauge = Fill(Layer<BattleLinkGaugeLayer>(scene.transform.parent));
            Set(Field<BattleLinkGauge>(gauge, "gauge"), "contents", new Image[0]);
            foreach (var binder in new DefaultBinder[] { characters, Layer<BattleLogic>(scene.transform.parent), gauge, Fill(Layer<BattleEndBinder>(scene.transform.parent)) })
            {
                binder.Bind(scene);
            }
            ServerSession.RunFrames(battle.LoadAsync(scene));
            return battle;
        }

        /// <summary>As Until, with a tenth of a second of game time in each frame: the battle's animations and delays run out.</summary>
        public static void Play(Func<bool> done) => Until(() =>
        {
            EngineLoop.RunFrame(0.1f);
            return done();
        });

        /// <summary>Acts, as a click does, and runs frames until the observable's first value, or fails after five seconds.</summary>
        public static T FirstOf<T>(IObservable<T> source, Action act)
        {
            var first = new TaskCompletionSource<T>();
            using (source.Subscribe(v => first.TrySetResult(v)))
            {
                act();
                ServerSession.RunFrames(Task.WhenAny(first.Task, Task.Delay(5000)));
            }
            Assert.True(first.Task.IsCompleted);
            return first.Task.Result;
        }

        /// <summary>The boot's asset bundle loader: the art is not here, so what it is asked for loads blank.</summary>
        public static void AssetLoader() => Made.Add(Singleton(BootScene.AssetLoader()).gameObject);

        /// <summary>Runs frames of the game's own length, as the time a player takes between clicks.</summary>
        public static void Frames(int count)
        {
            for (var frame = 0; frame < count; frame++)
            {
                EngineLoop.RunFrame();
                Thread.Sleep(10);
            }
        }

        /// <summary>The voice manager with its voice player, as its prefab holds it (the boot's, or one made here), initialized as the boot does.</summary>
        public static void Voices()
        {
            if (UnityEngine.Object.FindObjectOfType(typeof(VoiceManager)) == null)
            {
                Make("VoiceManager").AddComponent<VoiceManager>();
            }
            if (Field<SoundComponent>(VoiceManager.Instance, "voiceComponent") == null)
            {
                Set(VoiceManager.Instance, "voiceComponent", VoiceManager.Instance.gameObject.AddComponent<SoundComponent>());
                ServerSession.RunFrames(VoiceManager.Instance.Initialize());
            }
        }

        /// <summary>
        /// Fills a prefab as Fill does, and the prefabs and parts it holds of the game's own
        /// kinds, to the depth given.
        /// </summary>
        public static T FillDeep<T>(T component, int depth) where T : Component
        {
            Fill(component);
            for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetCustomAttribute<SerializeField>() == null) continue;
                    // An array of parts holds a blank part in each of its places.
                    if (field.GetValue(component) is Component[] parts && !field.FieldType.GetElementType().IsAbstract)
                    {
                        for (var i = 0; i < parts.Length; i++)
                        {
                            if (parts[i] != null) continue;
                            var held = Make(field.Name, typeof(RectTransform));
                            held.transform.SetParent(component.transform, false);
                            parts[i] = held.AddComponent(field.FieldType.GetElementType());
                        }
                    }
                    if (depth > 0 && field.GetValue(component) is Component part && part.GetType().Assembly == typeof(SceneModel).Assembly && part != component)
                    {
                        FillDeep(part, depth - 1);
                    }
                }
            }
            return component;
        }

        /// <summary>
        /// The scenario dialogs as the scenario player manager deploys them on the scene: the dialog
        /// layer, the dialog prefab, its panel and the panels that it deploys as their prefabs hold
        /// them, the scenario canvas that the scene view sends and the scene's cameras and world.
        /// </summary>
        public static Gemini.Resource.ScenarioPlayerManager ScenarioDialogs(SceneModel scene)
        {
            World(scene);
            var canvas = Make("3_5-ScenarioUICanvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
            scene.View.OnCanvasSender.Subscribe(sender => sender.SendCanvas(canvas));
            Make("CharacterGroup");
            Dialogs(scene);
            var dialog = Field<Gemini.Scenario.ScenarioMainDialog>(FillDeep(Cache<Gemini.Resource.Cache.ScenarioDialogPrefabCache>(), 4), "scenarioMainDialogPrefab");
            var panel = Field<Gemini.Scenario.ScenarioMainDialogPanel>(dialog, "scenarioMainDialogPanelPrefab");
            // Each stand image sorts on a canvas of its own; each button shows an image.
            var stands = Field<Gemini.Scenario.ScenarioMainCharacterStandPanel>(panel, "scenarioMainCharacterStandPanelPrefab");
            foreach (var stand in Field<Image[]>(stands, "standImages").Concat(Field<Image[]>(stands, "backStandImages")))
            {
                stand.gameObject.AddComponent<Canvas>();
            }
            foreach (var button in Field<Gemini.Scenario.ScenarioMainButtonPanel>(panel, "scenarioMainButtonPanelPrefab").GetComponentsInChildren<Button>())
            {
                button.targetGraphic = button.gameObject.AddComponent<Image>();
            }
            Sounds();
            Lists();
            // The materials that the fade material manager's prefab holds, as blank materials.
            foreach (var field in typeof(Gemini.Scenario.ScenarioFadeMaterialManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Material)))
            {
                field.SetValue(Gemini.Scenario.ScenarioFadeMaterialManager.Instance, new Material((Shader)null));
            }
            var manager = Cache<Gemini.Resource.ScenarioPlayerManager>();
            manager.Initialized(scene);
            return manager;
        }

        /// <summary>The scenario dialog deployed on the scene, as ScenarioDialogs sets it up.</summary>
        public static Gemini.Scenario.ScenarioMainDialog ScenarioDialog(SceneModel scene)
        {
            var manager = ScenarioDialogs(scene);
            return ServerSession.Run(Gemini.Resource.Cache.ScenarioDialogPrefabCache.Instance.DeployScenarioMainDialog(manager));
        }

        /// <summary>The scene's world and cameras, as the boot scene holds them, for a page that places things in its world.</summary>
        public static void World(SceneModel scene)
        {
            Set(scene, "world", scene.gameObject.AddComponent<SceneWorldModel>());
            Set(scene, "camera", Fill(scene.gameObject.AddComponent<SceneCameraModel>()));
        }

        /// <summary>
        /// A unit's animation as its asset bundle holds it (a blank skeleton), in the animation
        /// manager's cache, where a page that shows the unit loads it from.
        /// </summary>
        public static SkeletonAnimation UnitAnimation(long unitId, int variationNo = 0)
        {
            var animation = Make("unit_" + unitId, typeof(MeshRenderer)).AddComponent<SkeletonAnimation>();
            animation.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            Field<ObjectCache<string, GameObject>>(SpineAnimationManager.Instance, "unitCache").Add(SpineAnimationConfig.UnitAssetName(unitId, variationNo), animation.gameObject);
            return animation;
        }

        /// <summary>
        /// The shooting scene as it holds its manager: the managers wired to it and to each other,
        /// three characters with their images and colliders, a shot and a monster prefab of the
        /// stage's kind (kept under an inactive holder, as prefabs are not in the scene), the
        /// config and the loader data holding the given map and monster.
        /// </summary>
        public static ShootingManager ShootingScene(SceneModel scene, ShootingMapData map, ShootingMonsterSettings monster)
        {
            // As the boot sets it: the stage counts its seconds in frames at this rate.
            Application.targetFrameRate = 30;
            var prefabs = Make("prefabs");
            prefabs.SetActive(false);
            var manager = Layer<ShootingManager>();
            manager.config = ScriptableObject.CreateInstance<ShootingConfig>();
            manager.config.defalutCharas = new ShootingConfig.DefaultSTGCharas();
            manager.playerManager = Layer<ShootingPlayerManager>(manager);
            manager.monsterManager = Layer<ShootingMonsterManager>(manager);
            manager.scoreManager = Layer<ShootingScoreManager>(manager);
            manager.directingManager = Layer<ShootingDirectingManager>(manager);
            manager.inputManager = Layer<ShootingInputManager>(manager);
            manager.dataAccesser = Layer<ShootingDataAccesser>(manager);
            manager.stgResult = Layer<ShootingResult>(manager);
            foreach (var part in manager.GetComponentsInChildren<MonoBehaviour>().Where(part => part != manager))
            {
                foreach (var name in new[] { "shootingManager", "_manager", "_shootingManager" })
                {
                    if (part.GetType().GetField(name) != null) Set(part, name, manager);
                }
            }
            manager.dataAccesser.loadData = ScriptableObject.CreateInstance<ShootingLoadData>();
            manager.dataAccesser.loadData.mapDataList.Add(map);
            manager.dataAccesser.loadData.monsterSettingList.Add(monster);
            manager.dataAccesser.monsterDate = Make("monsterData").AddComponent<ShootingMonsterData>();
            manager.directingManager.bgmSetting = ScriptableObject.CreateInstance<BgmSetting>();
            var background = Layer<ShootingBackGroud>(manager);
            Set(manager.directingManager, "backGround", background);
            background._manager = manager;
            background.subImage = Make("subImage").AddComponent<Image>();
            Fill(background);

            var players = manager.playerManager;
            players.charaConfig = ScriptableObject.CreateInstance<ShootingCharaConfig>();
            var shot = Make("shot", typeof(ShootingBullet), typeof(CapsuleCollider2D));
            shot.tag = "STGBullet";
            shot.transform.SetParent(prefabs.transform, false);
            players.charaList = new List<ShootingChara>();
            for (var i = 0; i < 3; i++)
            {
                var chara = Layer<ShootingChara>(players);
                chara.playerManager = players;
                chara.dataAccesser = manager.dataAccesser;
                chara.playerBasicBullet = chara.playerHomingBullet = shot;
                players.charaList.Add(Fill(chara));
                players.charaConfig.charaConfigList.Add(new ShootingCharaConfig.STGCharaConfig());
            }
            Set(players, "charaIconList", Enumerable.Range(0, 3).Select(_ => Fill(Layer<ShootingCharaIcon>(players))).ToList());
            Set(players, "charaAnimatorList", Enumerable.Range(0, 3).Select(_ => Layer<Animator>(players)).ToList());

            var kind = Layer<ShootingMonster>(prefabs.transform);
            kind.monsterType = monster.monsterType;
            kind.gameObject.tag = "STGMonster";
            kind.monsterManager = manager.monsterManager;
            Set(kind, "shootingManager", manager);
            kind.dataAccesser = manager.dataAccesser;
            kind.gameObject.AddComponent<Rigidbody2D>();
            Set(kind, "capsuleCollider2D", kind.gameObject.AddComponent<CapsuleCollider2D>());
            manager.monsterManager.monsterCloneBaseList.Add(Fill(kind));
            foreach (var part in new Component[] { manager, players, manager.monsterManager, manager.scoreManager, manager.directingManager, manager.inputManager, manager.dataAccesser, manager.stgResult })
            {
                Fill(part);
            }
            Sounds();
            manager.SetModel(scene);
            return manager;
        }

        /// <summary>
        /// The prefab cache made for this test, or a new one as Cache makes it. Its object is held
        /// inactive: its prefabs are assets, which do not run in the scene; what is deployed from
        /// them does.
        /// </summary>
        public static T Cached<T>() where T : SingletonMonoBehaviour<T>
        {
            var cache = Made.Select(made => made.GetComponent<T>()).FirstOrDefault(found => found != null) ?? Cache<T>();
            cache.gameObject.SetActive(false);
            return cache;
        }

        /// <summary>
        /// The list prefab cache with the pieces every list deploys, as their prefabs hold them:
        /// the list body (its wrapping kind filling its list, its viewport as high as the list and
        /// as wide as the layout asks, laid out by its wrapping grid from the viewport's top left),
        /// the counter and the filter. The lists themselves stay blanks of their kind, anchored
        /// along their deployer's left edge and as high as it (the layout's width and margins place them).
        /// </summary>
        public static ListPrefabCache Lists()
        {
            var lists = Cached<ListPrefabCache>();
            FillDeep(lists.ListBodyPrefab, 1);
            var content = Make("viewContentForGrid", typeof(RectTransform));
            content.transform.SetParent(lists.WrapListBodyPrefab.transform, false);
            Set(lists.WrapListBodyPrefab, "viewContentForGrid", content.transform);
            Set(lists.WrapListBodyPrefab, "gridLayoutGroup", content.AddComponent<WrapGridLayoutGroup>());
            var viewPort = (RectTransform)Field<GameObject>(Fill(lists.WrapListBodyPrefab), "viewPort").transform;
            Set(lists.WrapListBodyPrefab.WrapGrid, "_viewport", viewPort);
            var body = (RectTransform)lists.WrapListBodyPrefab.transform;
            body.anchorMin = Vector2.zero;
            body.anchorMax = Vector2.one;
            viewPort.anchorMin = Vector2.zero;
            viewPort.anchorMax = viewPort.pivot = new Vector2(0, 1);
            viewPort.sizeDelta = Vector2.zero;
            var top = (RectTransform)content.transform;
            top.anchorMin = top.anchorMax = top.pivot = new Vector2(0, 1);
            Fill(Field<ListCounter>(lists, "listCounterPrefab"));
            Fill(Field<ListFilterComponent>(lists, "listFilterComponentPrefab"));
            foreach (var list in lists.GetComponentsInChildren<DeployableComponentBase>(true).Where(IsList))
            {
                var rect = (RectTransform)list.transform;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = new Vector2(0, 1);
            }
            return lists;
        }

        static bool IsList(DeployableComponentBase component)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                if (type == typeof(ListBase) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(WrapListBase<>)) return true;
            }
            return false;
        }

        /// <summary>
        /// The dialog prefab cache with the dimmer and frame every dialog deploys, and the scene's
        /// page dialog layer that dialogs are shown on.
        /// </summary>
        public static DialogPrefabCache Dialogs(SceneModel scene)
        {
            var dialogs = Cached<DialogPrefabCache>();
            // The frame draws from the common atlas.
            if (!Made.Any(made => made.GetComponent<SpriteAtlasCache>() != null)) Atlases();
            Fill(Field<DialogDimmerButton>(dialogs, "dialogFrameDimmerButtonPrefab"));
            Fill(Field<DialogFrame>(dialogs, "dialogFramePrefab"));
            dialogs.SetPageDialogViewLayer(Layer<ViewLayer>(scene).gameObject.AddComponent<PageDialogViewLayer>());
            return dialogs;
        }

        /// <summary>
        /// The common component cache's tab menus as their prefabs hold them: the page's tab menu
        /// with its tab (each button drawn by its image) and sets of blank tab sprites, and the
        /// horizontal tab menu with its left, center and right tabs.
        /// </summary>
        public static CommonComponentPrefabCache TabMenus()
        {
            var common = Cached<CommonComponentPrefabCache>();
            var menu = Fill(Field<TabMenuPanel>(common, "tabMenuPanelPrefab"));
            var tab = Fill(Field<TabMenuTabIcon>(menu, "tabIconTemplate"));
            Field<Button>(tab, "tabOnButton").image = Field<Image>(tab, "tabOnImage");
            Field<Button>(tab, "tabOffButton").image = Field<Image>(tab, "tabOffImage");
            Set(menu, "tabOnSpritSet", ScriptableObject.CreateInstance<OrganizationTabImages>());
            Set(menu, "tabOffSpritSet", ScriptableObject.CreateInstance<OrganizationTabImages>());
            var horizontal = Fill(Field<HorizontalTabMenu>(common, "horizontalTabMenuPrefab"));
            foreach (var name in new[] { "leftTab", "centerTabPrefab", "rightTab" }) Fill(Field<HorizontalTabButton>(horizontal, name));
            return common;
        }

        /// <summary>
        /// The scene's loader reports the scene loaded, as it does once the scene's layers are up
        /// (which layers each scene loads is kept in loader data, engine assets that are not here):
        /// the page binders bound to the scene enter their page.
        /// </summary>
        public static void Loaded(SceneModel scene, SceneFlag flag)
        {
            Field<ReactiveProperty<SceneFlag>>(scene.Loader, "_currentScene").Value = flag;
        }

        /// <summary>
        /// The frame window cache with its window as its prefab holds it, named as the game finds it
        /// ("FrameWindow", its frame "Frame"): a panel that uses a frame window deploys one.
        /// </summary>
        public static FrameWindowPrefabCache FrameWindows()
        {
            var windows = Cached<FrameWindowPrefabCache>();
            Fill(windows.FrameWindow).name = "FrameWindow";
            Field<Image>(windows.FrameWindow, "frameImage").name = "Frame";
            return windows;
        }

        /// <summary>
        /// Fills a component (a layer, a dialog) and the panel prefabs it deploys, each as its
        /// prefab holds it, their buttons drawn by their images. The panel prefabs are assets, held
        /// apart and inactive: they do not run, nor are they copied with the component.
        /// </summary>
        public static T FillAll<T>(T component) where T : Component
        {
            Fill(component);
            for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetCustomAttribute<SerializeField>() == null || !typeof(DeployableComponentBase).IsAssignableFrom(field.FieldType)) continue;
                    Drawn(Asset(Fill((Component)field.GetValue(component))));
                }
            }
            return Drawn(component);
        }

        /// <summary>
        /// Holds a prefab apart from the component it was filled in, inactive, as an asset: it does
        /// not run, nor is it copied with that component.
        /// </summary>
        public static T Asset<T>(T prefab) where T : Component
        {
            var assets = Make("assets");
            assets.SetActive(false);
            prefab.transform.SetParent(assets.transform, false);
            return prefab;
        }

        /// <summary>Each button of the component without an image is drawn by one on its object, as a button prefab is.</summary>
        static T Drawn<T>(T component) where T : Component
        {
            foreach (var button in component.GetComponentsInChildren<Button>(true).Where(button => button.image == null)) button.image = button.gameObject.AddComponent<Image>();
            return component;
        }

        /// <summary>
        /// The wrapping unit list prefab with its unit icon, as their prefabs hold them: the icon's
        /// button drawn by its image, its ability badge with a blank atlas, its expedition label.
        /// </summary>
        public static WrapUnitList WrapUnitLists()
        {
            var list = Fill(Field<WrapUnitList>(Lists(), "wrapUnitListPrefab"));
            var icon = Asset(Fill(Field<WrapUnitIcon>(list, "_iconPrefab")));
            var button = Field<Button>(icon, "iconButton");
            button.image = button.gameObject.AddComponent<Image>();
            Badge(Field<UnitIconShowAbility>(icon, "unitIconShowAbilityPrefab"));
            Fill(Field<ExpeditionInfo>(icon, "_expeditionInfo"));
            return list;
        }

        /// <summary>
        /// The icon caches (IconCaches) with the unit icon's prefab as it holds it (its button drawn
        /// by its image, its layout element, its ability badge with a blank atlas), and the
        /// guardian icon's cache with its icon, its button drawn by its image.
        /// </summary>
        public static void Icons()
        {
            IconCaches();
            var icon = Drawn(UnitIconResourceCache.Instance.UnitIconPrefab);
            icon.gameObject.AddComponent<LayoutElement>();
            Badge(Asset(Field<UnitIconShowAbility>(icon, "unitIconShowAbilityPrefab")));
            Drawn(Fill(Cached<GuardianIconResourceCache>().GuardianIconPrefab));
        }

        /// <summary>A unit icon's ability badge, with a blank atlas for its ability marks.</summary>
        static void Badge(UnitIconShowAbility badge) => Set(Fill(badge), "iconAtlas", new SpriteAtlas());

        /// <summary>Clicks a button as a user does, on a frame after the one it was shown in (its handlers are bound on its first frame).</summary>
        public static void Click(Button button)
        {
            EngineLoop.RunFrame(0f);
            button.onClick.Invoke();
        }

        /// <summary>
        /// The audio manager with each system sound of its prefab, as blank settings (the sounds are
        /// not here), and its music's player and controller, and the voice manager with its player,
        /// as the boot leaves them.
        /// </summary>
        public static void Sounds()
        {
            ButtonSound();
            var audio = AudioManager.Instance;
            BootScene.BlankAssets(Field<SystemSESet>(audio, "systemSeSet"));
            if (Field<SoundComponent>(audio, "bgmComponent") == null)
            {
                var bgm = audio.gameObject.AddComponent<SoundComponent>();
                bgm.Initialize(Config.BgmConfig.AudioClipCacheCapacity);
                Set(audio, "bgmComponent", bgm);
            }
            Set(audio, "bgmController", new BgmController(Field<SoundComponent>(audio, "bgmComponent")));
            Voices();
        }

        /// <summary>Clicks a unit's icon in a wrapping unit list under the component, once the list shows it.</summary>
        public static void ClickUnit(Component under, long playerUnitId)
        {
            Func<WrapUnitIcon> icon = () => under.GetComponentsInChildren<WrapUnitIcon>().FirstOrDefault(shown => shown.Data?.Unit?.PlayerUnitId == playerUnitId);
            Until(() => icon() != null);
            Click(Field<Button>(icon(), "iconButton"));
        }

        /// <summary>
        /// The asset bundle loader as the boot makes it, with the game's asset host pointed at the
        /// server stand-in as the player does, and the image manager's worker for images loaded
        /// later: the art is not there, so each image loads blank.
        /// </summary>
        public static void AssetHost(ServerSession session)
        {
            Program.UseServer(session.Server);
            AssetLoader();
            if (Field<object>(Resource.ImageManager.Instance, "_lazyWorker") == null) Resource.ImageManager.Instance.Bind();
        }

        /// <summary>The common component cache's buttons as their prefabs hold them, each drawn by its image: a button holder deploys one.</summary>
        public static CommonComponentPrefabCache Buttons()
        {
            var common = Cached<CommonComponentPrefabCache>();
            foreach (var button in new ButtonBase[] { common.BlueLongButton, common.ShortMediumButton, common.MediumWideButton, common.MediumMediumButton, common.MediumNarrowButton }) Drawn(Fill(button));
            return common;
        }

        /// <summary>The common component cache's item icon as its prefab holds it, its button drawn by its image, and the blank atlases its images come from.</summary>
        public static ItemIcon ItemIcons()
        {
            Atlases();
            return Drawn(Fill(Cached<CommonComponentPrefabCache>().ItemIconPrefab));
        }

        /// <summary>A heart icon's two hearts (100% and 150%), each with its root, value and gauge, as the prefab holds them.</summary>
        public static UnitHeartIcon Hearts(UnitHeartIcon icon)
        {
            var heartType = typeof(UnitHeartIcon).GetNestedType("Heart", BindingFlags.NonPublic);
            var hearts = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(heartType));
            for (var i = 0; i < 2; i++)
            {
                var heart = Activator.CreateInstance(heartType);
                var root = Make("root" + i, typeof(RectTransform));
                root.transform.SetParent(icon.transform, false);
                heartType.GetField("root").SetValue(heart, root);
                foreach (var (name, type) in new[] { ("value", typeof(Text)), ("gauge", typeof(Image)) })
                {
                    var part = Make(name + i, typeof(RectTransform), type);
                    part.transform.SetParent(root.transform, false);
                    heartType.GetField(name).SetValue(heart, part.GetComponent(type));
                }
                hearts.Add(heart);
            }
            Set(icon, "hearts", hearts);
            return icon;
        }

        /// <summary>Runs frames that take the given game time, as an effect or a wait on the game's clock does.</summary>
        public static void Pass(float seconds)
        {
            for (var passed = 0f; passed < seconds; passed += 0.1f) EngineLoop.RunFrame(0.1f);
        }
    }
}
