/*
 * Adds ProfileIcon rows keyed by the caller's count as a string rather than by the text; the
 * empty-list text is blank.
 */
using UnityEngine;

namespace Gemini
{
	public class ProfileList : ListBase
	{
		[SerializeField] private ProfileIcon profileIcon;

		public override string DefaultEmptyText => string.Empty;

		/// <summary>
		///     アイコンを追加する
		/// </summary>
		public ProfileIcon AddIcon(string profile, int count)
		{
			ProfileIcon icon = Instantiate(profileIcon);

			icon.Refresh(profile);
			_listBody.Add(count.ToString(), icon);

			return icon;
		}
	}
}
