/*
 * Fades an AudioSource's volume over time with a UniRx micro-coroutine that advances by the
 * scenario time delta each frame. FadeVolume stores the start volume, target and duration in a
 * shared TimerInfo, then starts PlayVolumeFading, which lerps the volume each frame and reports
 * progress through UpdateTimeValue. Only one fade runs at a time: while _volumeStream is set,
 * later calls can only retarget the timer, and only when they pass isOverwrite. The completion
 * action disposes and clears the stream so that the next FadeVolume can start.
 */
namespace Gemini.Scenario {
	using UnityEngine; 
	using Gemini; 
	using System; 
	using System.Collections; 
	using System.Collections.Generic; 
	using UniRx; 

	public class ScenarioBgvVolumeController {
		AudioSource _audioSource;
		IDisposable _volumeStream;
		Action _onCompleted;
		public Action<float> UpdateTimeValue { get; set; }
		TimerInfo _timerInfo = new TimerInfo();

		public ScenarioBgvVolumeController(AudioSource audioSource) {
			if (audioSource != null) {
				_audioSource = audioSource;
			}
		}

		public void FadeVolume(float nextVolume, float fadeTime, Action onCompleted, bool isOverwrite = false) {
			// During a running fade, isOverwrite restarts the timer from the current volume toward
			// the new target, and the running coroutine picks this up because it reads the shared
			// TimerInfo.
			if (isOverwrite && _audioSource != null) {
				SetTimerParam(nextVolume, fadeTime);
			}
			if (_volumeStream != null) {
				return;
			}

			_onCompleted = () => {
				_volumeStream?.Dispose();
				_volumeStream = null;
				onCompleted?.Invoke();
				onCompleted = null;
				return;
			};

			// Without an AudioSource, completion runs at once so the caller still gets its
			// callback.
			if (_audioSource == null) {
				_onCompleted?.Invoke();
				return;
			}

			SetTimerParam(nextVolume, fadeTime);

			_volumeStream = Observable.FromMicroCoroutine((token) => {
				return PlayVolumeFading(_onCompleted);
			}).Subscribe(
				(x) => { });
		}

		void SetTimerParam(float nextVolume, float fadeTime) {
			// A source that is not playing leaves the previous timer values in place.
			if (!_audioSource.isPlaying) {
				return;
			}
			_timerInfo.Volume = _audioSource.volume;
			_timerInfo.NextVolume = nextVolume;
			_timerInfo.FadeTime = fadeTime;
			_timerInfo.FadeTimeCount = 0;
		}

		/// <summary>
		/// Ends the fade without running the completion callback.
		/// </summary>
		public void StopFadeVolumeCoroutine() {
			_volumeStream?.Dispose();
			_volumeStream = null;
		}

		public class TimerInfo {
			public float NextVolume { get; set; }
			public float Volume { get; set; }
			public float FadeTime { get; set; }
			public float FadeTimeCount { get; set; }
		}

		IEnumerator PlayVolumeFading(Action onCompleted) {
			Action<float> setBgvVolume = val => {
				if (!_audioSource.isPlaying) {
					return;
				}
				// When the start volume equals the target, the target is written directly with no
				// lerp.
				if (Mathf.Approximately(_timerInfo.Volume, _timerInfo.NextVolume)) {
					_audioSource.volume = _timerInfo.NextVolume;
					return;
				}

				// For example, Volume 0.2, NextVolume 1 and val 0.5 give 0.6.
				float value = Mathf.Lerp(_timerInfo.Volume, _timerInfo.NextVolume, val);
				if (float.IsInfinity(value)) {
					value = 0;
				} else if (float.IsNaN(value)) {
					value = 0;
				}
				_audioSource.volume = value;
			};
			while (_timerInfo.FadeTimeCount <= _timerInfo.FadeTime) {
				// A destroyed source ends the coroutine without the final volume or the completion
				// callback, unlike the break below, which falls through to them.
				if (_audioSource == null || _audioSource.gameObject == null) {
					yield break;
				}
				if (!_audioSource.isPlaying) {
					break;
				}
				float t = 0;
				try {
					// For example, FadeTimeCount 0.5 and FadeTime 2 give t = 0.25.
					t = _timerInfo.FadeTimeCount / _timerInfo.FadeTime;
					setBgvVolume?.Invoke(t);
					UpdateTimeValue?.Invoke(t);
				} catch (DivideByZeroException) {
					break;
				}
				_timerInfo.FadeTimeCount += TimeNode.Scenario.Delta;
				yield return null;
			}

			// After the loop both callbacks get 1, so the fade lands exactly on the target even
			// when the last frame stopped short of it.
			UpdateTimeValue?.Invoke(1);
			setBgvVolume?.Invoke(1);
			onCompleted?.Invoke();
		}
	}
}
