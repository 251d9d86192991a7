/*
 * Carries the request data for the detail dialog and relays close, zoom and bring-to-front signals
 * to DetailLayer through UniRx subjects. It also holds the activeDialog callback, which
 * DetailLayer fills with its close routine.
 */
using System;
using UniRx;
using UnityEngine;
using GeServerAgent.Utility;

namespace Gemini
{
    /// <summary>
    /// The show request payload. DetailLayer changes editable and isHideProfileTab on it and keeps
    /// it in its history, so a back navigation reuses the changed values.
    /// </summary>
    public class DetailDialogArgs
    {
        public long dataId;
        public GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity unit;
        public DetailDataType dataType;
        public bool editable;
        public long? playerUnitIdForAccessory;
        public Action<GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity> lockClickCollback;
        public Action<GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity> changeSDImageClickCollback;
        public int initializeTabindex = 0;
        public bool redisplay = false;
        public bool isHideProfileTab = false;
        public int plusValue = 0;
        public bool isOnlyProfileTab = false;
        public bool isMaxStatusCautionVisible = false;
    }

    public class DetailModel : PageModelBase
    {
        private Subject<Unit> closeDialog = new Subject<Unit>();
        public IObservable<Unit> OnCloseDialogType
        {
            get { return closeDialog; }
        }
        public void CloseDialog()
        {
            closeDialog.OnNext(Unit.Default);
        }
        /// <summary>
        /// Set false while a detail dialog is shown and true after it closes.
        /// </summary>
        public bool isViewDetailDialog = true;
        public Subject<ZoomEntity> viewZoom = new Subject<ZoomEntity>();

        public IObservable<ZoomEntity> OnViewZoom
        {
            get { return viewZoom; }
        }
        public void ViewZoom(ZoomEntity entity)
        {
            viewZoom.OnNext(entity);
        }
        private Subject<bool> viewFront = new Subject<bool>();
        public IObservable<bool> OnViewFront
        {
            get { return viewFront; }
        }
        public void ViewFront()
        {
            // The emitted value carries no meaning; DetailLayer ignores it.
            viewFront.OnNext(false);
        }
        public Action activeDialog;
        /// <summary>
        /// Invoke has no null check, so this throws unless activeDialog has been assigned, as
        /// DetailLayer.Bind does.
        /// </summary>
        public void ActiveDialog()
        {
            activeDialog.Invoke();
        }

        public override void Initialize(SceneModel model)
        {
            // Deactivates this model's object while the stream reports a movie playing and
            // reactivates it afterwards; the subscription ends with either this model or the scene
            // model.
            model.OnMoviePlayingForAndroid
                .Subscribe((isPlaying) =>
                {
                    if (this != null && this.gameObject != null)
                    {
                        this.gameObject.SetActive(!isPlaying);
                    }
                })
                .AddTo(this)
                .AddTo(model);
        }
        public override void Finalize(SceneModel model)
        {
        }
    }
}
