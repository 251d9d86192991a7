/*
 * Row icon for one player in a member list. It holds name, damage and level texts, a friend and
 * non-friend image pair and a unit icon slot. It also exposes request and profile buttons and a
 * profile dialog prefab for callers to wire up. Its key is Id as a decimal string, and selecting
 * it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;


namespace Gemini
{
	public class JoinMemberIcon : QuestIconBase
	{
		[SerializeField]
		Image friendImage;

		[SerializeField]
		Image notFriendImage;

		[SerializeField]
		Text playerName;

		[SerializeField]
		Text damage;

		[SerializeField]
		Image discoverIcon;

		[SerializeField]
		GameObject unitIcon;
		[SerializeField]
		Button requestButton;

		[SerializeField]
		GameObject userIcon;

		[SerializeField]
		Button profileButton;

		[SerializeField]
		Text playerLevel;

		[SerializeField]
		ProfilePageDialog profilePageDialogPrefab;

		public ProfilePageDialog profilePageDialog;

		public string PlayerName
		{
			get { return playerName.text; }
			set { playerName.text = value; }
		}

		public string Damage
		{
			get { return damage.text; }
			set { damage.text = value; }
		}

		public Image DiscoverIcon
		{
			get
			{
				return discoverIcon;
			}
		}

		public UnitIcon UnitIcon
		{
			set
			{
				// Passing false keeps the unit icon's local position, rotation and scale, so it
				// sits in the slot as laid out rather than keeping its world placement.
				value.transform.SetParent(unitIcon.transform, false);
			}
		}

		public Button RequestButton
		{
			get
			{
				return requestButton;
			}
		}

		public GameObject UserIcon
		{
			get
			{
				return userIcon;
			}
		}

		public Button ProfileButton
		{
			get
			{
				return profileButton;
			}
		}

		public Text PlayerLevel
		{
			get
			{
				return playerLevel;
			}
		}

		public ProfilePageDialog ProfilePageDialogPrefab
		{
			get
			{
				return profilePageDialogPrefab;
			}
		}

		public override string GetIconKey()
		{
			return string.Format("{0}", Id);
		}

		public void Initilize()
		{

		}

		/// <summary>
		/// Exactly one of the friend and non-friend images shows.
		/// </summary>
		public void SwitchFriendState(bool state)
		{
			friendImage.gameObject.SetActive(state);
			notFriendImage.gameObject.SetActive(!state);
		}

		protected override void OnSelect() { }

		protected override void OnUnselect() { }
	}
}
