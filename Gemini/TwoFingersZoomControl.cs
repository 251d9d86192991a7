/*
 * Tracks a two-finger pinch from Unity touch input each frame and publishes it as reactive values.
 * Update runs a two-state machine. When two or more touches appear, it records the first two
 * finger ids and the distance between them. On each later frame it measures the same two fingers
 * again and turns the change in distance into scaled deltas. When the touches drop to one or none,
 * the mode ends and both deltas return to zero.
 */
using UnityEngine;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// 2本指のピンチインアウトを検知するコントローラー
    /// </summary>
    public class TwoFingersZoomControl : MonoBehaviour
    {
        #region Singleton
        static TwoFingersZoomControl _instance;
        public static TwoFingersZoomControl Instance
        {
            get
            {
                if (_instance == null)
                {
                    // _instance is assigned only here, so the first access creates a dedicated
                    // GameObject carrying this component.
                    _instance = new GameObject("TwoFingersZoomControl").AddComponent<TwoFingersZoomControl>();
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Scales pixel distance into zoom units. With 0.003, fingers spreading from 200 to 300
        /// pixels give a DeltaFromInitial of 0.3.
        /// </summary>
        [SerializeField] float _zoomCoefficient = 0.003f;

        #region EnableFunction
        /// <summary>2本指フラグ : true:2本指以上で動かしているフレーム, false : それ以外のフレーム</summary>
        public bool IsInTwoFingerMode { get { return _isInTwoFingerMode.Value; } }
        /// <summary>2本指フラグの監視可能なもの</summary>
        public IReadOnlyReactiveProperty<bool> ObserveIsInTwoFingerMode { get { return _isInTwoFingerMode; } }
        /// <summary>2本指フラグ</summary>
        ReactiveProperty<bool> _isInTwoFingerMode = new ReactiveProperty<bool>(false);
        /// <summary>2本指接触時に処理された比較の基準となった指2本のFingerId</summary>
        int[] _fingerId = new int[2];
        /// <summary>1本指から2本指になった瞬間の2本指間の距離</summary>
        float _initialDistanceBetweenTwoFingers;
        /// <summary>現在の2本指間の距離</summary>
        float _currentDistanceBetweenTwoFingers;

        /// <summary>
        /// 初期の距離に対しての差の値
        /// 2本指で画面に触っている間だけ
        /// </summary>
        public float DeltaFromInitial { get { return _deltaFromInitial.Value; } }
        ReactiveProperty<float> _deltaFromInitial = new ReactiveProperty<float>(0);

        /// <summary>
        /// 前回の距離に対しての差の値
        /// 2本指で画面に触っている間だけ
        /// </summary>
        public float DeltaFromLastFrame { get { return _deltaFromLastFrame.Value; } }
        ReactiveProperty<float> _deltaFromLastFrame = new ReactiveProperty<float>(0);
        /// <summary>前回の距離に対しての差の値の監視可能なもの</summary>
        public IReadOnlyReactiveProperty<float> ObserveDeltaFromLastFrame { get { return _deltaFromLastFrame; } }

        /// <summary>ズーム量の係数</summary>
        public float ZoomCoefficient { get { return _zoomCoefficient; } set { _zoomCoefficient = value; } }
        #endregion
        #region PrivateFunction
        private void Update()
        {
            var touchCount = Input.touchCount;
            if (_isInTwoFingerMode.Value == true) // 2本指モード中
            {
                if (touchCount <= 1) // 1本以下
                {
                    // Observers of ObserveIsInTwoFingerMode receive false here, and both deltas
                    // are reset to 0 in the same frame.
                    _isInTwoFingerMode.Value = false;
                    _deltaFromInitial.Value = _deltaFromLastFrame.Value = 0;
                }
                else if (touchCount >= 2) // 2本以上
                {
                    UpdateInTwoFingerMode();
                }
            }
            else // 2本指モード中ではない
            {
                if (touchCount >= 2) // 2本以上
                {
                    _isInTwoFingerMode.Value = true;
                    // The flag is raised before the baseline is recorded, so its subscribers run
                    // before the deltas are reset.
                    SwitchInTwoFingerMode();
                }
            }
        }
        /// <summary>2本指時のモードに変わった時の処理</summary>
        private void SwitchInTwoFingerMode()
        {
            var touch1 = Input.GetTouch(0);
            var touch2 = Input.GetTouch(1);
            // Only touches 0 and 1 are tracked; a third finger never changes the measured pair.
            _fingerId[0] = touch1.fingerId;
            _fingerId[1] = touch2.fingerId;
            _currentDistanceBetweenTwoFingers = _initialDistanceBetweenTwoFingers = Vector2.Distance(touch1.position, touch2.position);
            _deltaFromLastFrame.Value = _deltaFromInitial.Value = 0;
        }
        /// <summary>2本指の触っている間の処理</summary>
        private void UpdateInTwoFingerMode()
        {
            // Fingers are found again by id because touch indices can shift when other fingers
            // lift.
            var touch1 = GetTouchByFingerId(_fingerId[0]);
            var touch2 = GetTouchByFingerId(_fingerId[1]);
            if (touch1 == null || touch2 == null) // どっちかnullになっていたら戻す
            {
                // If a tracked finger has lifted while two or more touches remain, both deltas
                // stay at their last values until the count drops to one.
                return;
            }
            var touch1_value = touch1.Value;
            var touch2_value = touch2.Value;
            _currentDistanceBetweenTwoFingers = Vector2.Distance(touch1_value.position, touch2_value.position);

            var oldDeltaFromInitial = _deltaFromInitial.Value;
            _deltaFromInitial.Value = (_currentDistanceBetweenTwoFingers - _initialDistanceBetweenTwoFingers) * _zoomCoefficient;
            // DeltaFromLastFrame is the change in DeltaFromInitial since the previous frame: going
            // from 0.24 to 0.3 yields 0.06.
            _deltaFromLastFrame.Value = _deltaFromInitial.Value - oldDeltaFromInitial;
        }
        /// <summary>
        /// FingerIdによってTouchを返す関数
        /// </summary>
        /// <param name="fingerId">Unityで認識されている指のID</param>
        /// <returns></returns>
        private Touch? GetTouchByFingerId(int fingerId)
        {
            foreach (var it in Input.touches)
            {
                if (it.fingerId == fingerId)
                {
                    return it;
                }
            }
            // Null tells UpdateInTwoFingerMode that this finger is no longer on the screen.
            return null;
        }
        #endregion
    }
}
