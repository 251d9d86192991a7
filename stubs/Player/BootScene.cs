// Stand-in for the Unity player's loading of the boot scene: builds the scene's objects from the
// game's own classes, with their serialized fields set as the scene holds them. The scene's
// assets (LoaderData of each scene, layer prefabs, cameras' settings) are not here.
using System.Reflection;
using Gemini;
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
