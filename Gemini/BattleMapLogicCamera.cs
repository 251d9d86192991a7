/*
 * Drives the main camera through a CameraSpringController that reads a target-position delegate
 * and a size delegate. Load runs in the preloader: it computes the map bounds, places the camera
 * at InitialCameraPosition and picks the followed unit group, and rebuilds both delegates on every
 * camera mode change. Drags move a stored mouse-mode target clamped to the bounds, Ready resets
 * that target to the start node, and Start forces Auto. BattleStart saves the camera position so a
 * later load resumes there, and each LateUpdate advances the controller unless the camera is
 * paused.
 */
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// マップのカメラロジック
    /// </summary>
    public class BattleMapLogicCamera : DefaultBinder
    {
        private CameraSpringController mainCtrl;

        // オート時にフォーカスする先行集団
        private BattleMapUnitGroup targetUnitGroup;

        // マニュアルモードのときも保持しておく
        private Vector3 targetInMouseMode = Vector3.zero;

        /// <summary>
        /// スタートノードの座標
        /// </summary>
        public Vector2 GetStartNodePoint(BattleMapModel map)
        {
            // Finds the event node named by the literal and converts its graph position to world
            // space through the map resource.
            return map.Resource.GetNodePosition(map.Graph.Map.FindEventNode("スタート0").Value.Position.toUnity());
        }

        public Rect CalcStartNodeBounds(BattleMapModel map, float margin)
        {
            // Starts as an inverted rect so the first node position united into it sets the
            // initial bounds.
            var rect = Rect.MinMaxRect(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            foreach (var node in map.Graph.EventNodes(BattleMapEventType.Start))
            {
                rect = rect.Unites(map.Resource.GetNodePosition(node.Value.Position.toUnity()));
            }

            return rect.AddMargin(margin);
        }

        public Rect CalcMapBounds(BattleMapModel map, float margin)
        {
            // The four graph corners are mapped to world space and united, then padded by the
            // margin to form the camera's movement range.
            return RectUtil.Unites(new Vector2[]
            {
                map.Resource.GetNodePosition(new Vector2(0, 0)),
                map.Resource.GetNodePosition(new Vector2(map.Graph.Width, 0)),
                map.Resource.GetNodePosition(new Vector2(0, map.Graph.Height)),
                map.Resource.GetNodePosition(new Vector2(map.Graph.Width, map.Graph.Height)),
            }).AddMargin(margin);
        }

        /// <summary>
        /// 追従対象のユニットグループを更新する
        /// </summary>
        public void UpdateTargetUnitGroup(BattleMapModel map)
        {
            // First throws if no unit group is alive with a view node, so at least one such group
            // must exist when this runs.
            targetUnitGroup = map.UnitGroups.First(u => !u.IsDead && u.Node != null);
        }

        /// <summary>
        /// モードに応じた注視対象を指定するデリゲートを生成する
        /// </summary>
        private System.Func<Vector3> MakeTarget(BattleMapModel map, Camera camera,
            BattleMapCameraModel.ModeType mode)
        {
            // The camera's depth is captured once, so targets built here keep the camera at that
            // z.
            var z = camera.transform.position.z;

            switch (mode)
            {
                case BattleMapCameraModel.ModeType.Auto:
                    return new System.Func<Vector3>(() =>
                    {
                        // During Ready the units have not started, so Auto looks at the mouse-mode
                        // target, which Ready sets to the start node.
                        return map.State == BattleMapState.Ready
                            ? targetInMouseMode
                            : VectorUtil.Make((Vector2) targetUnitGroup.Node.transform.position, z);
                    });
                case BattleMapCameraModel.ModeType.Manual:
                    // Only x and y of ManualPosition are used here; its z is read as the camera
                    // size in MakeSize.
                    return new System.Func<Vector3>(() => { return VectorUtil.Make((Vector2) map.Camera.ManualPosition, z); });
                case BattleMapCameraModel.ModeType.Mouse:
                    return new System.Func<Vector3>(() => { return targetInMouseMode; });
                default:
                    return null;
            }
        }

        /// <summary>
        /// モードに応じたカメラのズームを指定するデリゲートを生成する
        /// </summary>
        private System.Func<float> MakeSize(BattleMapModel map, Camera camera,
            BattleMapCameraModel.ModeType mode)
        {
            var defaultSize = 10.0f;
            var magMin = 0.5f;
            var magMax = 1.5f;

            switch (mode)
            {
                case BattleMapCameraModel.ModeType.Auto:
                case BattleMapCameraModel.ModeType.Mouse:
                    return new System.Func<float>(() =>
                    {
                        // Higher zoom gives a smaller size: zoom 0 gives 15, 1 gives 5 and 0.6
                        // gives 9, and Mathf.Lerp clamps zoom to 0..1.
                        return defaultSize * Mathf.Lerp(magMax, magMin, map.Camera.Zoom);
                    });

                case BattleMapCameraModel.ModeType.Manual:
                    return new System.Func<float>(() => { return map.Camera.ManualPosition.z; });
                default:
                    return null;
            }
        }

        public override void Bind(SceneModel model)
        {
            var preloader = model.FindModel<BattleMapPreloader>();
            // Camera setup is deferred to the preloader so it runs with the other map loading.
            preloader.PushPreloader(async () => { await Load(model); });
        }

        public Task Load(SceneModel model)
        {
            var map = model.FindModel<BattleMapModel>();

            // カメラ移動できる範囲
            var mapBounds = CalcMapBounds(map, 10.0f);

            // カメラの初期座標
            Camera.main.transform.SetXY(map.Camera.InitialCameraPosition);

            // 注視対象の初期化
            UpdateTargetUnitGroup(map);

            // カメラ制御ロジック
            mainCtrl = new CameraSpringController(Camera.main);

            map.Camera.OnMode
                .Subscribe(mode =>
                {
                    // Mouse mode starts from the camera's current position, so the switch causes
                    // no jump.
                    if (mode == BattleMapCameraModel.ModeType.Mouse)
                    {
                        // マウスに切り替えたらマニュアル座標は最後に追従していた対象のままにしておく
                        targetInMouseMode = Camera.main.transform.position;
                    }

                    // A ReactiveProperty delivers its current value on subscribe, so the Auto
                    // delegates are installed right away.
                    mainCtrl.SetTarget(MakeTarget(map, Camera.main, mode));
                    mainCtrl.SetSize(MakeSize(map, Camera.main, mode));
                })
                .AddTo(Disposables);

            map.Camera.OnDrag
                .Subscribe(d =>
                {
                    // The world distance between screen points 0 and d converts the drag into
                    // world units. Subtracting it moves the target against the drag, so the map
                    // follows the pointer, and the result is clamped to the padded map bounds.
                    targetInMouseMode = RectExtensions.Clamp(mapBounds,
                        targetInMouseMode + Camera.main.ScreenToWorldPoint(Vector2.zero) -
                        Camera.main.ScreenToWorldPoint(d));
                }).AddTo(Disposables);

            map.OnState.Where(f => f == BattleMapState.Ready)
                .Subscribe(_ =>
                    {
                        // Ready points the mouse-mode target at the start node at the camera's
                        // depth.
                        targetInMouseMode = GetStartNodePoint(map).Make(Camera.main.transform.position.z);
                    }
                ).AddTo(Disposables);

            map.OnState.Where(f => f == BattleMapState.Start)
                .Subscribe(_ => { map.Camera.Mode = BattleMapCameraModel.ModeType.Auto; }
                ).AddTo(Disposables);

            map.OnState.Where(f => f == BattleMapState.BattleStart)
                .Subscribe(_ =>
                {
                    // 戦闘開始したらカメラの初期座標を現在の座標に更新する
                    map.Camera.InitialCameraPosition = (Vector2) Camera.main.transform.localPosition;
                }).AddTo(Disposables);

            Camera.main.LateUpdateAsObservable()
                .Subscribe(_ =>
                {
                    // While paused, the controller is not advanced and the camera stays frozen.
                    if (map.Camera.Paused)
                    {
                        return;
                    }

                    // UI time is used, so camera motion does not depend on map time.
                    mainCtrl.Update(TimeNode.UI.Delta);
                })
                .AddTo(Disposables);

            return Task.CompletedTask;
        }
    }
}
