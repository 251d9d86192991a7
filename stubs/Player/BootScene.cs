// Stand-in for the Unity player's loading of the boot scene: builds the scene's objects from the
// game's own classes, with their serialized fields set as the scene holds them. The scene's
// assets (LoaderData of each scene, layer prefabs, cameras' settings) are not here.
using System.Reflection;
using Gemini;
using Gemini.Config;
using UnityEngine;

namespace Player
{
    public class BootScene
    {
        public SceneRoot Root { get; }
        public SceneModel Model { get; }

        BootScene(SceneRoot root, SceneModel model)
        {
            Root = root;
            Model = model;
        }

        /// <summary>
        /// The boot scene: SceneRoot with its model (loader, world, view and camera models), logic,
        /// world and view. Start runs on the first frame.
        /// </summary>
        public static BootScene Create(SceneFlag initialScene)
        {
            // The game's initializer stands in the boot scene ahead of SceneRoot, so that its Start
            // catches the main thread for the server requests that SceneRoot's start sends.
            new GameObject("GameInitializer").AddComponent<Gemini.Bootstrap.GameInitializer>();
            CreatePrefabs();
            var rootObject = new GameObject("SceneRoot");
            rootObject.SetActive(false);
            var root = rootObject.AddComponent<SceneRoot>();

            var modelObject = Child(rootObject, "Model");
            var model = modelObject.AddComponent<SceneModel>();
            var events = Child(modelObject, "Events").AddComponent<SceneEventModel>();
            var viewModel = modelObject.AddComponent<SceneViewModel>();
            Set(viewModel, "events", events);
            Set(model, "loader", modelObject.AddComponent<SceneLoaderModel>());
            Set(model, "world", modelObject.AddComponent<SceneWorldModel>());
            Set(model, "view", viewModel);
            var cameraModel = modelObject.AddComponent<SceneCameraModel>();
            foreach (var name in new[] { "mainCamera", "uiBackgroundCamera", "uiCamera", "scenarioUiCamera", "shootingCamera" })
            {
                Set(cameraModel, name, Child(rootObject, name).AddComponent<Camera>());
            }
            Set(model, "camera", cameraModel);

            var logic = Child(rootObject, "Logic").AddComponent<SceneLogic>();

            var worldObject = Child(rootObject, "World");
            var world = worldObject.AddComponent<SceneWorld>();
            foreach (var name in new[] { "backgroundGroup", "backgroundEffectGroup", "characterGroup", "effectGroup", "uiMainEffectGroup", "uiMiddleEffectGroup", "uiFrontEffectGroup", "uiDialogEffectGroup", "cashGroup" })
            {
                Set(world, name, Child(worldObject, name));
            }

            var viewObject = Child(rootObject, "View");
            var view = viewObject.AddComponent<SceneView>();
            var canvases = new Canvas[(int)SceneView.Order.DpiFixCanvas + 2];
            for (var i = 0; i < canvases.Length; i++)
            {
                canvases[i] = Child(viewObject, ((SceneView.Order)(i - 1)).ToString()).AddComponent<Canvas>();
            }
            Set(view, "canvases", canvases);
            var background = Child(viewObject, "CommonBackground");
            Set(view, "commonBackgroundCanvas", background.AddComponent<Canvas>());
            Set(view, "commonBackgroundImage", Child(background, "Image").AddComponent<UnityEngine.UI.Image>());

            Set(root, "model", model);
            Set(root, "logic", logic);
            Set(root, "world", world);
            Set(root, "view", view);
            Set(root, "initialScene", initialScene);
            var drawer = new GameObject("NavigationDrawer");
            drawer.SetActive(false);
            Set(root, "navigationDrawerPrefab", drawer.AddComponent<NavigationDrawer>());

            rootObject.SetActive(true);
            return new BootScene(root, model);
        }

        /// <summary>
        /// The game's singletons that the boot brings from prefabs in Resources (engine assets), built
        /// from the game's classes with the fields the prefabs set; each singleton finds its object in
        /// the scene.
        /// </summary>
        static void CreatePrefabs()
        {
            CreateAssetBundleLoader();
            var audioObject = new GameObject("AudioManager");
            var audio = audioObject.AddComponent<Gemini.Resource.Sound.AudioManager>();
            Set(audio, "bgmComponent", Child(audioObject, "Bgm").AddComponent<Gemini.Resource.Sound.SoundComponent>());
            Set(audio, "seComponent", Child(audioObject, "Se").AddComponent<Gemini.Resource.Sound.SoundComponent>());
            var systemSounds = ScriptableObject.CreateInstance<SystemSESet>();
            BlankAssets(systemSounds);
            Set(audio, "systemSeSet", systemSounds);
            var voiceObject = new GameObject("VoiceManager");
            Set(voiceObject.AddComponent<Gemini.Resource.Sound.VoiceManager>(), "voiceComponent", Child(voiceObject, "Voice").AddComponent<Gemini.Resource.Sound.SoundComponent>());
            BlankAssets(new GameObject("SpriteAtlasCache").AddComponent<Gemini.Resource.Cache.SpriteAtlasCache>());
        }

        /// <summary>The asset bundle loader with its five loaders, one for each kind of asset.</summary>
        public static Gemini.Resource.AssetBundleLoader CreateAssetBundleLoader()
        {
            var loaderObject = new GameObject("AssetBundleLoader");
            var loader = loaderObject.AddComponent<Gemini.Resource.AssetBundleLoader>();
            foreach (var (field, type) in new[]
            {
                ("loaderForDefaultAssets", AssetBundleConfig.AssetType.Default),
                ("loaderForAnimationAssets", AssetBundleConfig.AssetType.Animation),
                ("loaderForSoundAssets", AssetBundleConfig.AssetType.Sounds),
                ("loaderForEncryptedDefaultAssets", AssetBundleConfig.AssetType.EncryptedDefault),
                ("loaderForEncryptedAnimationAssets", AssetBundleConfig.AssetType.EncryptedAnimation),
            })
            {
                var core = Child(loaderObject, field).AddComponent<Gemini.Resource.AssetBundleLoaderCore>();
                Set(core, "assetType", type);
                Set(loader, field, core);
            }
            return loader;
        }

        /// <summary>The prefab's settings assets (ScriptableObject), as blank placeholders: the art they name is not here.</summary>
        public static T BlankAssets<T>(T prefab) where T : Object
        {
            for (var type = prefab.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (typeof(ScriptableObject).IsAssignableFrom(field.FieldType) && field.GetValue(prefab) as Object == null)
                    {
                        field.SetValue(prefab, ScriptableObject.CreateInstance(field.FieldType));
                    }
                }
            }
            return prefab;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>Sets a serialized field, as the scene file does.</summary>
        static void Set(object target, string field, object value)
        {
            var type = target.GetType();
            FieldInfo info = null;
            while (info == null && type != null)
            {
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                type = type.BaseType;
            }
            if (info == null)
            {
                throw new System.MissingFieldException(target.GetType().Name, field);
            }
            info.SetValue(target, value);
        }
    }
}
