using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
	/// <summary>
	/// Shows a scenario text on its Text one character at a time, with rubies written
	/// "【base:reading】" shown as their base. A text that is all shown, by time or by End, completes
	/// (OnComplete) a frame later, once the talk that set it runs; in auto play, after its voice
	/// when it waits for voices.
	/// </summary>
	public class RubyModifyManager : MonoBehaviour
	{
		static readonly Regex RubyFormat = new Regex(@"【(.*?)\:(.*?)】");

		[SerializeField] private Text text;
		[SerializeField] private Color[] outlineColors = { Color.black };

		public Action OnComplete;

		/// <summary>
		/// Seconds per character; zero or less shows the whole text at once.
		/// </summary>
		public float WaitTime { get; set; }

		/// <summary>
		/// Outline colours of the rubies, the first for their text.
		/// </summary>
		public Color[] OutlineColors => outlineColors;

		private string _fullText = string.Empty;
		private int _shown;
		private bool _running;
		private bool _completed;
		private bool _isAutoPlay;
		private bool _isPlayingVoice;
		private bool _waitsForVoice;

		private Text Target => text != null ? text : (text = GetComponent<Text>());

		public void SetText(string scenario)
		{
			Stop();
			_fullText = RubyFormat.Replace(scenario ?? string.Empty, m => m.Groups[1].Value);
			_shown = 0;
			_completed = false;
			Show();
			OnRunCoroutine();
		}

		public void ClearText()
		{
			Stop();
			_fullText = string.Empty;
			_shown = 0;
			Show();
		}

		/// <summary>
		/// Shows all of the running text at once.
		/// </summary>
		public void End()
		{
			_shown = _fullText.Length;
			Show();
		}

		/// <summary>
		/// Completes the text now, as a system command asks.
		/// </summary>
		public void InvokeSystem()
		{
			OnComplete?.Invoke();
		}

		/// <summary>
		/// Runs the text on again, e.g. after its object was hidden, which stops it.
		/// </summary>
		public void OnRunCoroutine()
		{
			if (_running || !isActiveAndEnabled)
			{
				return;
			}
			_running = true;
			StartCoroutine(Run());
		}

		/// <summary>
		/// Whether auto play waits for the voice of the text to end.
		/// </summary>
		public void SetPlayingVoiceFlagFromTo(bool waitsForVoice)
		{
			_waitsForVoice = waitsForVoice;
		}

		/// <summary>
		/// Whether the text's voice is playing.
		/// </summary>
		public void OnPlayScenarioText(bool play)
		{
			_isPlayingVoice = play;
		}

		public void SetAutoPlayFlag(bool isAuto)
		{
			_isAutoPlay = isAuto;
			if (isAuto)
			{
				OnRunCoroutine();
			}
		}

		private void OnDisable()
		{
			Stop();
		}

		private void Stop()
		{
			StopAllCoroutines();
			_running = false;
		}

		private void Show()
		{
			if (Target != null)
			{
				Target.text = _fullText.Substring(0, _shown);
			}
		}

		private IEnumerator Run()
		{
			var timer = 0f;
			do
			{
				if (WaitTime <= 0f)
				{
					_shown = _fullText.Length;
				}
				else
				{
					timer += Time.deltaTime;
					for (; timer >= WaitTime && _shown < _fullText.Length; timer -= WaitTime)
					{
						_shown++;
					}
				}
				Show();
				yield return null;
			}
			while (_shown < _fullText.Length);
			while (!_completed)
			{
				if (_isAutoPlay && _waitsForVoice && _isPlayingVoice)
				{
					yield return null;
					continue;
				}
				_completed = true;
				OnComplete?.Invoke();
			}
			_running = false;
		}
	}
}
