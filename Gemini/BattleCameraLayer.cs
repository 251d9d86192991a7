/*
 * Drives the main camera from the battle camera model. Bind places the camera at the field center
 * and forwards position, zoom and target changes to a CameraSpringController, but only while
 * Trailed is set. It steps that controller on every main-camera LateUpdate with the battle time
 * delta.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Gemini
{
    public class BattleCameraLayer : DefaultBinder
    {
        private float GetCameraSize(float f)
        {
            // Size falls as zoom or aspect rises: f 1 at aspect 16/9 gives 5, and f 2 gives 2.5.
            return 8.888889f / (f * Camera.main.aspect);
        }

        private Vector3 GetCameraPosition(Vector3 v)
        {
            v = Clip(v);

            // Equal up and back offsets keep the view direction from Bind's one-time LookAt right
            // for every target.
            var y = 35.35534f;
            return new Vector3(v.x, y, v.z - y);
        }

        private Vector3 Clip(Vector3 v)
        {
            // The pan limit is the base size minus the current size. At zoom 1 it is 0, so the
            // view stays centered. At half size, z may move half the base size and x may move that
            // times the aspect.
            float margin = GetCameraSize(1) - Camera.main.orthographicSize;
            v.x = Mathf.Clamp(v.x, -margin * Camera.main.aspect, margin * Camera.main.aspect);
            v.z = Mathf.Clamp(v.z, -margin, margin);
            return v;
        }

        public override void Bind(SceneModel model)
        {
            var battle = model.FindModel<BattleModel>();

            Camera.main.transform.position = GetCameraPosition(Vector3.zero);
            Camera.main.orthographicSize = GetCameraSize(1f);
            Camera.main.transform.LookAt(Vector3.zero, Vector3.up); // カメラ回転
            var mainCtrl = new CameraSpringController(Camera.main);

            // ReactiveProperty replays its current value on subscribe, so each handler also runs
            // once here with the model's current state.
            battle.Camera.OnPosition.Subscribe(p =>
            {
                if (battle.Camera.Trailed)
                {
                    mainCtrl.SetTarget(GetCameraPosition(p));
                }
            }).AddTo(Disposables);
            battle.Camera.OnZoom.Subscribe(f =>
            {
                if (battle.Camera.Trailed)
                {
                    mainCtrl.SetSize(GetCameraSize(f));
                }
            }).AddTo(Disposables);
            battle.Camera.OnTarget.Subscribe(action =>
            {
                if (null != action && battle.Camera.Trailed)
                {
                    mainCtrl.SetTarget(() =>
                    {
                        var p = (null != action) ? action() : Vector3.zero;
                        return GetCameraPosition(p + new Vector3(0, 0, 2f));
                    });
                }
                else
                {
                    // A null target or an untrailed camera sends the camera back to the center.
                    mainCtrl.SetTarget(GetCameraPosition(Vector3.zero));
                }
            }).AddTo(Disposables);

            Camera.main.LateUpdateAsObservable()
                .Subscribe(_ =>
                {
                    mainCtrl.Update(TimeNode.Battle.Delta);
                }).AddTo(Disposables);
        }
    }
}
