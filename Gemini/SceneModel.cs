/*
 * Root model of a scene. It parents model layers under its transform and finds and removes them by
 * name, and it exposes serialized sub-models for loading, world, view and camera. It also relays
 * movie, Android download and common dialog events as observable streams. Initialize must run
 * before movie state reaches OnMoviePlayingForAndroid subscribers such as SceneLogic, which hides
 * itself while a movie plays. The subjects do not replay, so a subscriber sees only the events
 * sent after it subscribed.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini {
    public class SceneModel : MonoBehaviour {
        /// <summary>
        /// Starts false; a ReactiveProperty sends its current value on subscribe and then only real
        /// changes, so calling PlayMovieAnimation twice emits true once.
        /// </summary>
        private ReactiveProperty<bool> _moviePlaying = new ReactiveProperty<bool>(false);
        private Subject<bool> _moviePlayingForAndroid = new Subject<bool>();
        private Subject<bool> _moviePlayingForWebGL = new Subject<bool>();

        private Subject<bool> _resourceDownloadForAndroid = new Subject<bool>();

        private Subject<CommonDialogLayer.CommonDialogSiblingState> _commonDialogSibling = new Subject<CommonDialogLayer.CommonDialogSiblingState>();

        [SerializeField]
        private SceneLoaderModel loader;

        public SceneLoaderModel Loader {
            get { return loader; }
        }

        [SerializeField]
        private SceneWorldModel world;

        public SceneWorldModel World {
            get { return world; }
        }

        [SerializeField]
        private SceneViewModel view;

        public SceneViewModel View {
            get { return view; }
        }

        [SerializeField]
        private SceneCameraModel camera;

        public SceneCameraModel Camera {
            get { return camera; }
        }

        public void Initialize() {
            // Subscribing sends the current value (false) at once, and each further Initialize
            // call adds another forwarder, which doubles every event.
            _moviePlaying.Subscribe(isPlaying => {
                _moviePlayingForAndroid.OnNext(isPlaying);
            }).AddTo(this);
        }

        public T FindModel<T>() where T : Component {
            // Includes inactive objects and this object itself, returning the first match in
            // search order or null.
            return transform.GetComponentInChildren<T>(true);
        }

        public GameObject FindModel(string name) {
            var transform = this.transform.Children().FirstOrDefault(x => x.name == name);
            // Unity's bool conversion also treats a destroyed Transform as absent.
            return transform ? transform.gameObject : null;
        }

        public void AddLayer(GameObject layer) {
            // A null layer throws NullReferenceException here because there is no null check.
            layer.transform.SetParent(transform);
        }

        public void RemoveLayer(string name) {
            var transform = this.transform.Children().FirstOrDefault(x => x.name == name);
            if (transform != null) {
                RemoveLayer(transform.gameObject);
            }
        }

        private void RemoveLayer(GameObject layer) {
            if (layer == null) {
                return;
            }

            // Layers without ISceneModel are never finalized or destroyed, even by Clear.
            var model = layer.GetComponent<ISceneModel>();
            if (model == null) {
                return;
            }

            // The preloader is disposed before the model finalizes, so Finalize runs after
            // preloading has been released.
            var preloader = layer.GetComponent<IScenePreloader>();
            if (preloader != null) {
                preloader.Dispose();
            }

            model.Finalize(this);
            GameObject.Destroy(layer.gameObject);
        }

        public void Clear(IEnumerable<string> exclusions = null) {
            // Contains runs over the exclusions for each child, so a large list is best passed as
            // a set.
            foreach (var child in transform.Children().Where(x => exclusions == null || !exclusions.Contains(x?.name)).ToArray()) {
                RemoveLayer(child.gameObject);
            }
        }

        public bool IsCreated(string modelName) {
            return transform.Children().Any(t => t.name == modelName);
        }

        public IObservable<bool> OnMoviePlayingForAndroid {
            get { return _moviePlayingForAndroid; }
        }

        public IObservable<bool> OnMoviePlayingForWebGL {
            get { return _moviePlayingForWebGL; }
        }

        public void PlayMovieAnimation() {
            _moviePlaying.Value = true;
        }

        public void CompletedMovieAnimation() {
            _moviePlaying.Value = false;
        }

        #region for Android

        public IObservable<bool> OnResourceDownloadForAndroid {
            get { return _resourceDownloadForAndroid; }
        }

        /// <summary>
        /// Emits true and EndResourceDownloadForAndroid emits false; a subscriber that joins later
        /// sees neither.
        /// </summary>
        public void TryResourceDownloadForAndroid() {
            OnDownloadForAndroid(true);
        }

        public void EndResourceDownloadForAndroid() {
            OnDownloadForAndroid(false);
        }

        private void OnDownloadForAndroid(bool next) {
            _resourceDownloadForAndroid.OnNext(next);
        }
        #endregion

        public IObservable<CommonDialogLayer.CommonDialogSiblingState> OnCommonDialogSibling {
            get { return _commonDialogSibling; }
        }

        /// <summary>
        /// Sends the state only to the subscribers present now; nothing is stored for later ones.
        /// </summary>
        public void InvokeCommonDialogSibling(CommonDialogLayer.CommonDialogSiblingState siblingState) {
            _commonDialogSibling.OnNext(siblingState);
        }
    }
}
