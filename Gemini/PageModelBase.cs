/*
 * Base model for a page, shared between the page binder and its view layers. Its enter, leave and
 * BGM events are exposed only as observables, so outside code can subscribe to them but must call
 * InvokeEnterPage, InvokeLeavePage or PlayBgm to raise them. PageBinderBase raises the enter and
 * leave events, and PageViewLayerBase listens to them.
 */
using System;
using UniRx;
using UnityEngine;

namespace Gemini
{
    /// <summary>基本Model</summary>
    public abstract class PageModelBase : MonoBehaviour, ISceneModel
    {
        public abstract void Initialize(SceneModel model);

        /// <summary>
        /// binderにあるpageだけ終わらす
        /// </summary>
        public abstract void Finalize(SceneModel model);

        /// <summary>Subject・外からは新しくイベントが起こったしらせを受け取る事しかできません
        /// PageBinderで射出する</summary>

        protected Subject<Unit> _enterPage = new Subject<Unit>();

        public IObservable<Unit> OnEnterPage { get { return _enterPage; } }

        protected Subject<Unit> _leavePage = new Subject<Unit>();

        public IObservable<Unit> OnLeavePage { get { return _leavePage; } }



        public void InvokeEnterPage()
        {
            _enterPage.OnNext(Unit.Default);
        }
        public void InvokeLeavePage()
        {
            _leavePage.OnNext(Unit.Default);
        }


        /// <summary>
        /// Does nothing here; subclasses override it when they have something to load.
        /// </summary>
        public virtual void Load(SceneModel model)
        {
        }

        private Subject<Unit> _playBgm = new Subject<Unit>();

        public IObservable<Unit> OnPlayBgm { get { return _playBgm; } }

        public void PlayBgm()
        {
            _playBgm.OnNext(Unit.Default);
        }
    }
}
