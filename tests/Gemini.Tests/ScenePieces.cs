using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Gemini.Party;
using Gemini.Resource.Sound;
using UniRx;
using UnityEngine;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>
    /// The pieces of a scene that a page's panels run in, set up as the scene and the prefabs hold
    /// them (the engine's scenes and prefabs are not here).
    /// </summary>
    static class ScenePieces
    {
        static readonly System.Collections.Generic.List<GameObject> Made = new System.Collections.Generic.List<GameObject>();

        /// <summary>A game object that Clear destroys.</summary>
        public static GameObject Make(string name, params Type[] components)
        {
            var made = new GameObject(name, components);
            Made.Add(made);
            return made;
        }

        /// <summary>Destroys what was made here, so that no later test (nor the boot) finds it.</summary>
        public static void Clear()
        {
            Made.ForEach(UnityEngine.Object.DestroyImmediate);
            Made.Clear();
        }

        /// <summary>The party page's model in a scene model with its view, as the party scene holds them.</summary>
        public static PartyPageModel PartyPage()
        {
            var page = Make("Party").AddComponent<PartyPageModel>();
            Scene().AddLayer(page.gameObject);
            return page;
        }

        /// <summary>The scene model with its view model, as the boot scene holds them.</summary>
        public static SceneModel Scene()
        {
            var scene = Make("Model").AddComponent<SceneModel>();
            Set(scene, "view", scene.gameObject.AddComponent<SceneViewModel>());
            return scene;
        }

        /// <summary>Deploys the panel's own part, as its dialog does once it is placed.</summary>
        public static void Deploy(DeployableComponentBase panel)
        {
            panel.GetType().GetMethod("OnPanelDeploy", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null, null });
        }

        /// <summary>A panel with each of its serialized objects in place, as its prefab holds them.</summary>
        public static T Panel<T>(SceneModel scene) where T : DeployableComponentBase
        {
            var panel = Filled<T>();
            panel.SceneModel = scene;
            return panel;
        }

        /// <summary>A component with each of its serialized objects in place.</summary>
        public static T Filled<T>() where T : Component
        {
            var component = Make(typeof(T).Name, typeof(RectTransform)).AddComponent<T>();
            for (var type = typeof(T); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(f => f.IsDefined(typeof(SerializeField), false)))
                {
                    if (field.FieldType == typeof(GameObject))
                    {
                        field.SetValue(component, Make(field.Name));
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                    {
                        field.SetValue(component, Make(field.Name, typeof(RectTransform)).AddComponent(field.FieldType));
                    }
                }
            }
            return component;
        }

        public static void Set(object target, string field, object value)
        {
            var type = target.GetType();
            while (type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance) == null)
            {
                type = type.BaseType;
            }
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        public static object Get(object target, string field) => target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        /// <summary>
        /// The audio manager as its prefab holds it (the boot's, or one made here), with a silent
        /// button sound: a click plays it first.
        /// </summary>
        public static void ButtonSound()
        {
            if (UnityEngine.Object.FindObjectOfType(typeof(AudioManager)) == null)
            {
                var made = Make("AudioManager");
                Set(made.AddComponent<AudioManager>(), "seComponent", made.AddComponent<SoundComponent>());
            }
            var audio = SingletonMonoBehaviour<AudioManager>.Instance;
            if (Get(audio, "systemSeSet") == null)
            {
                var sounds = ScriptableObject.CreateInstance<SystemSESet>();
                Set(sounds, "button", ScriptableObject.CreateInstance<SESetting>());
                Set(audio, "systemSeSet", sounds);
            }
        }

        /// <summary>
        /// Acts on the engine's thread, as a click does, and runs frames until the observable's
        /// first value, or fails after five seconds.
        /// </summary>
        public static T FirstOf<T>(IObservable<T> source, Action act)
        {
            var first = new TaskCompletionSource<T>();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(EngineLoop.SynchronizationContext);
            try
            {
                using (source.Subscribe(v => first.TrySetResult(v)))
                {
                    act();
                    ServerSession.RunFrames(Task.WhenAny(first.Task, Task.Delay(5000)));
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.True(first.Task.IsCompleted);
            return first.Task.Result;
        }
    }
}
