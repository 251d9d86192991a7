/*
 * A list row that only shows the given profile string in its text field; its selection hooks do
 * nothing.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Gemini
{
	public class ProfileIcon : IconBase
	{
		[SerializeField] private Text episodeName;

		public void Refresh(string profile)
		{
			Initialize(profile);
		}

		private void Initialize(string profile)
		{
			episodeName.text = profile;
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override void OnSelect()
		{
		}

		protected override void OnUnselect()
		{
		}
	}
}
