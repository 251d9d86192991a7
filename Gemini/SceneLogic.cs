/*
 * Keeps scene logic layers as child GameObjects of its own transform and finds them by name. It
 * also hides itself while the given model reports a movie playing on Android. Removing a layer
 * needs an ISceneBinder on that layer: the binder is unbound and the layer destroyed, and children
 * without one stay in place.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UniRx.Triggers;
using UniRx;

namespace Gemini {
    public class SceneLogic : MonoBehaviour {
        public void Initialize(SceneModel model) {
            model.OnMoviePlayingForAndroid.Subscribe(isPlaying => {
                // The Unity null check skips SetActive once this component has been destroyed,
                // since the subscription can outlive it through the model.
                if (this != null && gameObject != null) {
                    gameObject.SetActive(!isPlaying);
                }
            }).AddTo(this).AddTo(model);
        }

        public void AddLayer(GameObject layer) {
            if (layer == null) {
                return;
            }

            layer.transform.SetParent(transform);
        }

        public void RemoveLayer(string name) {
            // Only the first child with that name is removed; any duplicates stay.
            var transform = this.transform.Children().FirstOrDefault(x => x.name == name);
            if (transform != null) {
                RemoveLayer(transform.gameObject);
            }
        }

        private void RemoveLayer(GameObject layer) {
            var binder = layer.GetComponent<ISceneBinder>();
            if (binder == null) {
                return;
            }

            binder.Unbind();
            GameObject.Destroy(layer);
        }

        public bool IsCreated(string logicName) {
            return transform.Children().Any(x => x.name == logicName);
        }

        public void Clear(System.Collections.Generic.ICollection<string> exclusions = null) {
            // ToArray takes a snapshot of the children before any are removed; a null exclusions
            // list clears every child that has a binder.
            foreach (var child in transform.Children().Where(x => exclusions == null || !exclusions.Contains(x.name)).ToArray()) {
                RemoveLayer(child.gameObject);
            }
        }
    }
}
