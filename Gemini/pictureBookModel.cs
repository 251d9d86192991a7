/*
 * Holds the picture-book selection state shared across the scene. The selected unit and guardian
 * are ReactiveProperties exposed both as plain get and set and as observables, so assigning a
 * value notifies subscribers. ViewZoom pushes zoom requests through a Subject, and the ISceneModel
 * lifecycle methods do nothing.
 */
using System;
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// シーンで使用するデータと描画処理を扱う。
    /// </summary>
    public class PictureBookModel : MonoBehaviour, ISceneModel
    {
        ReactiveProperty<UnitEntity> _selectedUnit = new ReactiveProperty<UnitEntity>();
        ReactiveProperty<GuardianEntity> _selectedGuardian = new ReactiveProperty<GuardianEntity>();
        /// <summary>
        /// A Subject keeps no value, so only subscribers present when ViewZoom is called receive
        /// the entity.
        /// </summary>
        Subject<ZoomEntity> viewZoom = new Subject<ZoomEntity>();

        public IObservable<ZoomEntity> OnViewZoom { get { return viewZoom; } }

        public void ViewZoom(ZoomEntity entity)
        {
            viewZoom.OnNext(entity);
        }

        
        public UnitEntity SelectedUnit
        {
            get { return _selectedUnit.Value; }
            set { _selectedUnit.Value = value; }
        }

        /// <summary>
        /// New subscribers receive the current value at once and then later changes; assigning an
        /// equal value publishes nothing.
        /// </summary>
        public IObservable<UnitEntity> OnSelectedUnit { get { return _selectedUnit; } }

        
        public GuardianEntity SelectedGuardian
        {
            get { return _selectedGuardian.Value; }
            set { _selectedGuardian.Value = value; }
        }

        public IObservable<GuardianEntity> OnSelectedGuardian { get { return _selectedGuardian; } }
        
        public void Finalize(SceneModel model)
        {

        }

        public void Initialize(SceneModel model)
        {

        }

        public void Load(SceneModel model)
        {

        }

    }
}
