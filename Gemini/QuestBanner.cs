/*
 * Quest banner with a banner image, a challenge label shown or hidden through Challenging, and a
 * challengeable image.
 */
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class QuestBanner : QuestIconBase
	{
		QuestType _questType;
		public QuestType QuestType
		{
			get { return _questType; }
			set { _questType = value; }
		}

		[SerializeField]
		Image _banner;

		public Image Banner
		{
			get { return _banner; }
			set { _banner = value; }
		}

		[SerializeField]
		Text _challenging;

		public bool Challenging
		{
			set
			{
				_challenging.gameObject.SetActive(value);
			}
		}

		[SerializeField]
		Image challengeable;

		public Image Challengeable
		{
			get
			{
				return challengeable;
			}
		}

		protected override void OnSelect() { }

		protected override void OnUnselect() { }

		/// <summary>
		/// Type and Id together make the key, so banners of different quest types with the same Id
		/// stay apart; for example, Event with Id 5 gives Event_5.
		/// </summary>
		public override string GetIconKey()
		{
			return string.Format("{0}_{1}", QuestType, Id);
		}
	}
}
