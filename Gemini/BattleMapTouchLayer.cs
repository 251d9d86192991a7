/*
 * Turns pointer input over a full-screen drag area into battle-map actions: scroll-wheel zoom,
 * picking up and dragging unit groups while the map is Ready, and camera panning. A selected group
 * is tinted and sorted on top, and its position is remembered. On release, or on a switch into or
 * out of two-finger mode, the group is put on the route whose start is nearest, and the route sub
 * window updates. In Auto camera mode, a press with no group selected switches the camera to Mouse
 * mode. In Mouse mode, drags pan the camera and a release returns it to Auto. selectedUnitGroup
 * and its saved position are the state all handlers share.
 */
using UnityEngine;
using static System.Diagnostics.Debug;
using System.Threading.Tasks;
using System.Linq;
using UniRx;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Spine.Unity;
using UniRx.Triggers;

namespace Gemini
{
    /// <summary>
    /// BattleMapのタッチ可能範囲全域を覆い，タッチ操作からイベントの発行を担う層．
    /// 他にタッチを受け取るオブジェクトを置くと操作に支障をきたす．
    /// </summary>
    public class BattleMapTouchLayer : DefaultBinder
    {
        private BattleMapUnitGroup selectedUnitGroup;
        /// <summary>
        /// Restored when the group is deselected. PlaceToStartPosition overwrites it only when the
        /// route changes, so otherwise the group snaps back to where it was picked up.
        /// </summary>
        private Vector3 selectedUnitGroupPosition;
        [SerializeField] private Color selectedUnitColor = new Color(1, 0.0f, 1,1);
        [SerializeField] private Graphic dragArea;
        
        /// <summary>
        /// Returns the nearest living group whose mesh bounds the ray hits. A group whose HP
        /// balloon contains the point overrides any earlier hit and sets the depth to 0, so a later
        /// mesh hit replaces it only at a depth below 0. Returns null when nothing is hit.
        /// </summary>
        public BattleMapUnitGroup FindUnitGroup(BattleMapModel map, Vector2 screenPosition)
        {
            var ray = Camera.main.ScreenPointToRay(screenPosition);
            var minDepth = 0.0f;
            BattleMapUnitGroup unitGroup = null;
            
            // UGの検出
            foreach (var ug in map.UnitGroups.Where(ug=>ug.IsAlive))
            {
                if(ug.Mesh.bounds.IntersectRay(ray, out var depth))
                {
                    if (unitGroup == null || depth < minDepth)
                    {
                        unitGroup = ug;
                        minDepth = depth;
                    }
                }
                // The mesh test uses the main camera's ray, but the balloon is a canvas
                // RectTransform, so the point is converted with the UI camera.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(ug.HpInfo.Balloon,screenPosition,map.Model.Camera.Ui,out var posInCanvas);
                if (ug.HpInfo.Balloon.rect.Contains(posInCanvas))
                {
                    // ドラッグの原点が吹き出しの中だったら取得しておく
                    unitGroup = ug;
                    minDepth = 0.0f;
                }
            }

            return unitGroup;
        }

        /// <summary>
        /// First restores the old group's position, colour and Character sorting at order 0. Then
        /// it tints the new group and raises it to the Screen layer at order 128. Deselecting to
        /// null also ends the drag effects on the old group.
        /// </summary>
        public void SelectUnitGroup(BattleMapModel map, BattleMapUnitGroup newSelection)
        {
            if (selectedUnitGroup == newSelection)
                return;

            var oldSelection = selectedUnitGroup;
            
            // Color切り替え
            if (selectedUnitGroup != null)
            {
                selectedUnitGroup.Node.transform.position = selectedUnitGroupPosition;
            }
            selectedUnitGroup?.Node?.GetComponent<SkeletonAnimation>()?.skeleton.SetColor(Color.white);
            
            // Select解除
            selectedUnitGroup?.SetSortingOrder(SortingLayer.NameToID("Character"), 0);
            
            selectedUnitGroup = newSelection;
            selectedUnitGroup?.Node?.GetComponent<SkeletonAnimation>()?.skeleton.SetColor(selectedUnitColor);

            selectedUnitGroup?.SetSortingOrder(SortingLayer.NameToID("Screen"), 128);

            if (selectedUnitGroup != null)
            {
                selectedUnitGroupPosition = selectedUnitGroup.Node.transform.position;
            }
            else
            {
                EndUnitDrag(map, oldSelection);
            }
        }

        /// <summary>
        /// Picks the route whose start node is nearest the group. Example: distances 3, 1.5 and 2
        /// give index 1. Ties keep the lower index, and at least one route is assumed.
        /// </summary>
        public void PlaceToStartPosition(BattleMapModel map, BattleMapUnitGroup unitGroup)
        {
            var index = 0;
            var distance = Vector2.Distance(map.Resource.GetNodePosition(map.Routes[0].StartPosition), unitGroup.Node.transform.position);
            for (int i = 1; i < map.Routes.Count; i++)
            {
                var newDistance = Vector2.Distance(map.Resource.GetNodePosition(map.Routes[i].StartPosition), unitGroup.Node.transform.position);
                if (newDistance < distance)
                {
                    distance = newDistance;
                    index = i;
                }
            }

            if (unitGroup.RouteIndex != index)
            {
                unitGroup.RouteIndex = index;
                // Saving the current position here means the deselect that follows leaves the
                // group where it was dropped on its new route.
                selectedUnitGroupPosition = unitGroup.Node.transform.position;
            }
        }

        public override void Bind(SceneModel model)
        {
            model.FindModel<BattleMapPreloader>().PushPreloader(async () =>
            {
                await Load(model);
            });
        }

        public Task Load(SceneModel model)
        {
            var map = model.FindModel<BattleMapModel>();

            // scroll zoom
            dragArea.OnScrollAsObservable().Subscribe(d =>
            {
                // A scroll delta of 1 adds 0.1 to the zoom, clamped to 0..1.
                map.Camera.Zoom = Mathf.Clamp(map.Camera.Zoom + d.scrollDelta.y * 0.1f, 0,1);
            }).AddTo(Disposables);

            // ユニット移動ロジック
            map.OnState.Where(s => s == BattleMapState.Start).Subscribe(_ => {
                // Deselecting on Start puts a held group back and clears the drag effects.
                SelectUnitGroup(map, null);
            }).AddTo(Disposables);
            // Any change in two-finger mode while a group is held drops it just as a release
            // would.
            TwoFingersZoomControl.Instance.ObserveIsInTwoFingerMode.Where(_=>selectedUnitGroup != null).Subscribe(_ => {
                PlaceToStartPosition(map, selectedUnitGroup);
                map.View.UpdateRouteSubWindow(selectedUnitGroup.Index);
                SelectUnitGroup(map, null);
            }).AddTo(Disposables);
            
            // Group dragging works only in Ready, outside Mouse camera mode and outside two-finger
            // mode.
            dragArea.OnPointerMoveAsObservable().Where(_ => map.State == BattleMapState.Ready)
                .Where(_ => map.Camera.Mode != BattleMapCameraModel.ModeType.Mouse)
                .Where(_ => TwoFingersZoomControl.Instance.IsInTwoFingerMode == false)
                .Subscribe(d => {
                    if(d.PressDown)
                    {
                        if (selectedUnitGroup == null)
                        {
                            var unitGroup = FindUnitGroup(map, d.TouchPosition);
                            SelectUnitGroup(map, unitGroup);
                        }

                        if (selectedUnitGroup != null)
                        {
                            map.View.UpdateRouteSubWindow(selectedUnitGroup.Index);
                            StartUnitDrag(map, selectedUnitGroup);
                        }
                    } 
                    if(selectedUnitGroup != null && d.Dragging)
                    {
                        // UGを追従させる
                        var current = Camera.main.ScreenToWorldPoint(d.DraggingDelta);
                        var zero = Camera.main.ScreenToWorldPoint(Vector2.zero);
                        var delta = current - zero;
                        selectedUnitGroup.Node.transform.position += delta;
                    }
                    if(selectedUnitGroup != null && d.ReleaseUp)
                    {
                        PlaceToStartPosition(map, selectedUnitGroup);
                        map.View.UpdateRouteSubWindow(selectedUnitGroup.Index);
                        SelectUnitGroup(map, null);
                    }
                    // With no press, the selection follows the group under the mouse, so hovering
                    // highlights a group; this uses Input.mousePosition, not the event position.
                    if (!d.CurrentlyDown && !d.ReleaseUp)
                    {
                        var unitGroup = FindUnitGroup(map, Input.mousePosition);
                        SelectUnitGroup(map, unitGroup);
                    }
                }).AddTo(Disposables);

            // mouse button
            dragArea.OnPointerMoveAsObservable()
                .Where(d => d.PressDown)
                .Where(d => selectedUnitGroup == null)
                .Where(_ => map.Camera.Mode == BattleMapCameraModel.ModeType.Auto)
                .Subscribe(d => {
                    map.Camera.Mode = BattleMapCameraModel.ModeType.Mouse;
                }).AddTo(Disposables);

            dragArea.OnPointerMoveAsObservable()
                .Where(_ => map.Camera.Mode == BattleMapCameraModel.ModeType.Mouse)
                .Subscribe(d => {
                    if (d.CurrentlyDown)
                    {
                        map.Camera.Drag(d.DraggingDelta);
                    }
                    else if (d.ReleaseUp)
                    {
                        // Releasing hands the camera back to Auto mode.
                        map.Camera.Mode = BattleMapCameraModel.ModeType.Auto;
                    }
                }).AddTo(Disposables);
            return Task.CompletedTask;
        }

        private void StartUnitDrag(BattleMapModel map, BattleMapUnitGroup unitGroup)
        {
            // Dims the background to 25% while a group is held; EndUnitDrag resets it to white.
            map.ChangeBackgroundColor(new Color(0.25f, 0.25f, 0.25f, 1));
            unitGroup.LoopAnimation = BattleMapUnitAnimationType.PickUp;
        }

        private void EndUnitDrag(BattleMapModel map, BattleMapUnitGroup unitGroup)
        {
            map.ChangeBackgroundColor(new Color(1, 1, 1, 1));
            unitGroup.LoopAnimation = BattleMapUnitAnimationType.Wait;
        }

    }
}
