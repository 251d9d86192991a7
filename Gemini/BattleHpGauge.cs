/*
 * Draws HP as two overlapping bars whose widths are anchorMax.x values in the range 0 to 1.
 * Setting Value moves the front bar (fill1) toward the target with damped easing. The back bar
 * (fill0) trails it: when fill1 rises, fill0 jumps up to it at once; when fill1 falls, fill0 waits
 * 0.25 s after the latest set and then slides down at its own linear speed. Every frame reports
 * fill0's width to GaugeEffectAction.
 */
using UnityEngine;
using System;

namespace Gemini {
	/// <summary>
	/// HPゲージ
	/// </summary>
	public class BattleHpGauge : MonoBehaviour {
		[SerializeField]
		private RectTransform fill0;

		[SerializeField]
		private RectTransform fill1;

		public Action<float> GaugeEffectAction { get; set; }

		/// <summary>
		/// HPゲージ保持クラス
		/// </summary>
		public class LerpValue {
            
            /// <summary>
            /// 現在の値
            /// </summary>
			public float Value { get; private set; }

            /// <summary>
            /// 目標値
            /// </summary>
			public float TargetValue { get; set; }

            /// <summary>
            /// ゲージの変化の早さ
            /// </summary>
			public float Velocity { get; set; } = 1;

            /// <summary>
            /// ダンピング
            /// </summary>
			public bool Damping { get; set; } = true;
			/// <summary>
			/// With damping on, the step is scaled by Clamp(DampingFactor × diff², 0.1, 1). At 800,
			/// full speed applies while |diff| is about 0.035 or more. Closer in, the step shrinks
			/// but never drops below 10%; for example, diff 0.01 gives 0.08, which is raised to
			/// 0.1.
			/// </summary>
			public float DampingFactor { get; set; } = 800;

			public LerpValue(float value, float velocity, bool damping) {
				Value = TargetValue = value;
				Velocity = velocity;
				Damping = damping;
			}

            /// <summary>
            /// リセット
            /// </summary>
            /// <param name="value"></param>
			public void Reset(float value) {
				Value = TargetValue = value;
			}

            /// <summary>
            /// 更新処理
            /// </summary>
            /// <param name="deltaTime"></param>
			public void Update(float deltaTime) {
				if (TargetValue == Value) {
					return;
				}

				var diff = TargetValue - Value;
				var dv = Velocity * deltaTime * (Damping ? Mathf.Clamp(DampingFactor * diff * diff, 0.1f, 1) : 1);
				
				// Snaps to the target when the remaining distance is no larger than one step, so
				// Value never overshoots.
				if (Mathf.Abs(diff) <= dv) {
					Value = TargetValue;
				} else {
					Value += Mathf.Sign(diff) * dv;
				}
			}
		}

		/// <summary>
		/// The trailing bar moves linearly at 0.75 units per second. The front bar is damped at 1
		/// unit per second.
		/// </summary>
		LerpValue lerpValue0 = new LerpValue(0, 0.75f, false);
		LerpValue lerpValue1 = new LerpValue(0, 1, true);

		float waitingTime;

        /// <summary>
        /// HPゲージの値
        /// </summary>
		public float Value {
			get => lerpValue1.TargetValue;
			set {
				lerpValue1.TargetValue = Mathf.Clamp(value, 0, 1);
				// Each new value restarts the delay before the trailing bar starts draining.
				waitingTime = 0.25f;
			}
		}

        /// <summary>
        /// ゲージの変化を遅くする
        /// </summary>
        /// <param name="ratio">遅くする比率</param>
        public void SlowDown(float ratio) {
		    // The ratio compounds on repeated calls. ChangeTheSpeed instead recomputes both speeds
		    // from base values.
		    lerpValue0.Velocity *= ratio;
		    lerpValue1.Velocity *= ratio;
        }

        /// <summary>
        /// 各ゲージのスピードを変更する
        /// </summary>
        /// <param name="lerpValue0Ratio">ゲージ0の速度の変化比率</param>
        /// <param name="lerpValue1Ratio">ゲージ1の速度の変化比率</param>
        /// <param name="lerpValue0Velocity">ゲージ0の基本速度</param>
        /// <param name="lerpValue1Velocity">ゲージ1の基本速度</param>
        public void ChangeTheSpeed(float lerpValue0Ratio = 1, float lerpValue1Ratio = 1, float lerpValue0Velocity = 0.75f, float lerpValue1Velocity = 1) {
	        lerpValue0.Velocity = lerpValue0Velocity * lerpValue0Ratio;
	        lerpValue1.Velocity = lerpValue1Velocity * lerpValue1Ratio;
        }

        /// <summary>
        /// 値のリセット
        /// </summary>
        /// <param name="value">リセットする値（0～1のfloat）</param>
        public void ResetValue(float value) {
	        lerpValue0.Reset(value);
	        lerpValue1.Reset(value);
        }

        /// <summary>
        /// 毎フレームの更新処理
        /// </summary>
        private void Update() {
			var dt = Time.deltaTime;
			lerpValue1.Update(dt);
			// When HP rises, the trailing bar is raised immediately instead of animating.
			if (lerpValue0.Value < lerpValue1.Value) {
				lerpValue0.Reset(lerpValue1.Value);
			} else {
				if (waitingTime > 0) {
					waitingTime -= Time.deltaTime;
				} else {

					lerpValue0.TargetValue = lerpValue1.Value;
					lerpValue0.Update(dt);
				}
			}
			SetFillWidth(fill0, lerpValue0.Value, true);
			SetFillWidth(fill1, lerpValue1.Value, false);
		}

        /// <summary>
        /// ゲージの座標
        /// </summary>
        /// <param name="target"></param>
        /// <param name="value"></param>
        /// <param name="isFill0"></param>
		private void SetFillWidth(RectTransform target, float value, bool isFill0) {
			target.anchorMax = new Vector2(value, 1);

            // Only the trailing bar's width is reported to the callback.
            if (GaugeEffectAction != null && isFill0) {
                GaugeEffectAction?.Invoke(value);
            }
        }
	}
}
