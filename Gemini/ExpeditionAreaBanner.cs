/*
 * Banner icon exposing its banner, new-marker and lock images. Its key is Id as a decimal string,
 * and selecting it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class ExpeditionAreaBanner : QuestIconBase
	{
		[SerializeField]
		Image _banner;

		public Image Banner
		{
			get { return _banner; }
			set { _banner = value; }
		}

		[SerializeField]
		Image newImage;
		public Image NewImage
		{
			get { return newImage; }
		}

		[SerializeField]
		Image lockImage;
		public Image LockImage
		{
			get { return lockImage; }
		}

		protected override void OnSelect() { }

		protected override void OnUnselect() { }

		public override string GetIconKey()
		{
			return string.Format("{0}", Id);
		}
	}
}
