/*
 * Shows a unit's status badges and squad label. `Initialize` stores the statuses and picks the
 * squad text. It makes the graphics transparent, then collects one badge object per recognized
 * status and shows them one at a time, swapping every two seconds through a UniRx interval bound
 * to this object's lifetime. A separate private path, `PlayFade`, `FadeUpdate` and
 * `ToNextStatusType`, steps a current status through the values 0 to 3. It indexes `Graphics` by
 * that status and fades the previously shown graphic. It also hides the squad label.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UniRx;

namespace Gemini
{
	public class UnitStatusPanel : MonoBehaviour
	{
		private const string squadNumberFormat = "第{0}部隊";

		private const string inSquadText = "編成中";

		[SerializeField]
		private Graphic[] graphics = new Graphic[3];

		[SerializeField]
		private Text squadNumberText;

		private const float TIME_LIMIT = 2f;

		private IconStatusType _currentStatus { get; set; }

		private Graphic prevGraphic { get; set; }

		private float timer { get; set; }

		[SerializeField]
		private GameObject newIcon;

		[SerializeField]
		private GameObject supportIcon;

		[SerializeField]
		private GameObject squadIcon;

		[SerializeField]
		private GameObject leaderIcon;

		private List<GameObject> _activeIcons;

		private int _currentIconIndex;

		public Graphic[] Graphics
		{
			get
			{
				return graphics;
			}
		}

		public IconStatusType[] IconTypes { get; private set; }

		private void ToNextStatusType()
		{
			// Steps to the next status value and wraps after 3; for example 3 becomes (3 + 1) % 4
			// = 0.
			_currentStatus = (IconStatusType)((int)(_currentStatus + 1) % 4);
		}

		private float AlphaCurve(float inFrom, float inTo, float t)
		{
			// Linear blend; `Mathf.Lerp` clamps t to 0..1, so t = 0.25 from 1 to 0 gives 0.75.
			return Mathf.Lerp(inFrom, inTo, t);
		}

		public void Initialize(IconStatusType[] statuses, int squadNumber = 0)
		{
			IconTypes = statuses;
			// Any positive number shows the numbered squad label; zero or a negative number shows
			// the plain in-squad text instead.
			if (0 < squadNumber)
			{
				squadNumberText.text = string.Format(squadNumberFormat, squadNumber);
			}
			else
			{
				squadNumberText.text = inSquadText;
			}
			// Reads the first entry, so `statuses` must hold at least one element or this throws.
			_currentStatus = statuses[0];
			timer = 0f;
			foreach (Graphic graphic in Graphics)
			{
				Color color = graphic.color;
				color.a = 0f;
				graphic.color = color;
			}
			_activeIcons = new List<GameObject>();
			// A status listed twice adds the same badge twice, so it is shown twice per cycle;
			// statuses outside the four cases add nothing.
			foreach (IconStatusType iconStatusType in statuses)
			{
				switch (iconStatusType)
				{
					case IconStatusType.New:
						_activeIcons.Add(newIcon);
						newIcon.SetActive(false);
						break;
					case IconStatusType.InSquad:
						_activeIcons.Add(squadIcon);
						squadIcon.SetActive(false);
						break;
					case IconStatusType.Support:
						_activeIcons.Add(supportIcon);
						supportIcon.SetActive(false);
						break;
					case IconStatusType.Leader:
						_activeIcons.Add(leaderIcon);
						leaderIcon.SetActive(false);
						break;
				}
			}
			_currentIconIndex = 0;
			if (0 < _activeIcons.Count)
			{
				_activeIcons[_currentIconIndex].SetActive(true);
				// Every 2000 ms the active badge is hidden and the next one shown, wrapping at the
				// end; with three badges the index runs 0, 1, 2, 0. `AddTo` disposes the timer
				// when this GameObject is destroyed.
				Observable.Interval(TimeSpan.FromMilliseconds(2000.0)).Subscribe(delegate
				{
					_activeIcons[_currentIconIndex].SetActive(false);
					_currentIconIndex++;
					if (_activeIcons.Count <= _currentIconIndex)
					{
						_currentIconIndex = 0;
					}
					_activeIcons[_currentIconIndex].SetActive(true);
				}).AddTo(base.gameObject);
			}
		}

		private void SetTextAlpha(float prevAlpha, float nowAlpha)
		{
			// Gives each `Graphic` on the squad label's object the alpha `nowAlpha`.
			Graphic[] components = squadNumberText.GetComponents<Graphic>();
			foreach (Graphic graphic in components)
			{
				Color color = graphic.color;
				color.a = nowAlpha;
				graphic.color = color;
			}
		}

		private void FadeUpdate(Graphic inGraphic)
		{
			// t is the elapsed time held in 0..1, used as the fade position of the previous
			// graphic.
			float t = Mathf.Clamp(timer, 0f, 1f);
			if (inGraphic != null)
			{
				Color color = inGraphic.color;
				color.a = 1f;
				inGraphic.color = color;
			}
			if (prevGraphic != null)
			{
				Color color = prevGraphic.color;
				color.a = AlphaCurve(1f, 0f, t);
				prevGraphic.color = color;
			}
			if (_currentStatus != IconStatusType.InSquad)
			{
				Graphic[] components = squadNumberText.GetComponents<Graphic>();
				foreach (Graphic graphic in components)
				{
					Color color = graphic.color;
					color.a = 0f;
					graphic.color = color;
				}
			}
			// After the status check, every `Graphic` on the squad label's object ends up
			// transparent, whatever the current status.
			Graphic[] squadNumberGraphics = squadNumberText.GetComponents<Graphic>();
			foreach (Graphic graphic in squadNumberGraphics)
			{
				Color color = graphic.color;
				color.a = 0f;
				graphic.color = color;
			}
		}

		private void PlayFade()
		{
			timer += Time.deltaTime;
			// The current status value selects the graphic, e.g. status 2 uses `Graphics[2]`.
			Graphic inGraphic = Graphics[(int)_currentStatus];
			bool isIconStatus = false;
			foreach (IconStatusType iconStatusType in IconTypes)
			{
				if (iconStatusType == _currentStatus)
				{
					isIconStatus = true;
					FadeUpdate(inGraphic);
				}
			}
			if (isIconStatus)
			{
				prevGraphic = inGraphic;
			}
			// The timer is reset after each step, so the next `FadeUpdate` sees only one frame's
			// delta: at 0.016 s the previous graphic gets alpha 1 − 0.016 = 0.984.
			timer = 0f;
			ToNextStatusType();
		}
	}
}
