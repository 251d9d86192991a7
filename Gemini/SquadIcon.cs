/*
 * Shows one squad as a selectable icon: player name, unit and guardian icons, power, activity, and
 * a mask that says why the squad can't be used. Initialize stores the squad and shows a
 * player-level mask when the squad is locked. Bind attaches the click handlers once. The SetMask
 * methods add a raid or numbers mask only when no player-level lock is in force. Callers supply
 * behaviour through OnClick and the button action properties, which are read at click time.
 */
using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using static GeServerAgent.ServerProvider;
using Gemini;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class SquadIcon : QuestIconBase
    {
        public string Key { get; set; }

        [SerializeField]
        private Text playerName;
        public string Name
        {
            get { return playerName.text; }
            set { playerName.text = value; }
        }
        [SerializeField]
        private HorizontalLayoutGroup unitList;

        [SerializeField]
        private UnitIcon[] unitIconList;

        /// <summary>
        /// Returns a new list on each access, so adding or removing entries does not change the
        /// serialized array.
        /// </summary>
        public List<UnitIcon> UnitIconList => new List<UnitIcon>(unitIconList);


        [SerializeField]
        private GameObject guardian;

        [SerializeField]
        private GameObject frame;
        public GameObject Frame => frame;

        [SerializeField]
        private GameObject guestFrame;
        public GameObject GuestFrame => guestFrame;

        [SerializeField]
        private Image testUnit;

        [SerializeField]
        private Text totalPower;

        [SerializeField]
        private Button partyEditStateButton;
        public Button PartyEditStateButton => partyEditStateButton;
        public Action PartyEditStateButtonOnClick { get; set; }

        [SerializeField]
        private Button guardianEditButton;
        public Button GuardianEditButton => guardianEditButton;
        public Action GuardianEditButtonOnClick { get; set; }

        [SerializeField]
        private GameObject maskRoot;

        private bool _isLockedByPlayerLevel;
        public bool IsLockedByPlayerLevel => _isLockedByPlayerLevel;

        public bool ExistExpeditionUnit;

        [SerializeField]
        private Text maskMessage;

        [SerializeField]
        private GameObject episodeGuestIcon;
        public GameObject EpisodeGuestIcon => episodeGuestIcon;

        [SerializeField]
        private GameObject friendIcon;
        public GameObject FriendIcon => friendIcon;

        [SerializeField]
        private GameObject nonFriendIcon;
        public GameObject NonFriendIcon => nonFriendIcon;

        public string TotalPower
        {
            get { return totalPower.text; }
            set { totalPower.text = value; }
        }

        [SerializeField]
        private Text activity;
        public string Activity
        {
            get { return activity.text; }
            set { activity.text = value; }
        }

        [SerializeField]
        private Button informationButton;
        public Button InformationButton => informationButton;

        private const string maskMessageFormatForRaid = "{0}RPで出撃可能";
        private const string maskMessageFormatForPlayerLevel = "プレイヤーレベル{0}で解放";
        private const string maskMessageFormatForVsNumbers = "制限がかかっています";

        public ISquadEntity Squad { get; set; }

        public override string GetIconKey()
        {
            // A null Key gives an empty key, so every icon without a Key shares that same empty
            // key.
            return Key ?? "";
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }

        public void AddUnitIcon(UnitIcon unitIcon)
        {
            // Passing false keeps the icon's local position, rotation and scale instead of its
            // world placement.
            unitIcon.transform.SetParent(unitList.transform, false);
        }

        public void DeleteUnitIcon()
        {
            // Unity destroys these objects at the end of the frame, so they stay children until
            // then.
            foreach (Transform child in unitList.transform)
            {
                Destroy(child.gameObject);
            }
        }

        public void AddGuardianIcon(GuardianIcon unitIcon)
        {
            // Parents the guardian icon and shows the guardian container; HideGuardianIcon only
            // hides the container and leaves its children in place.
            unitIcon.transform.SetParent(guardian.transform, false);
            guardian.SetActive(true);
        }

        public void HideGuardianIcon()
        {
            guardian.SetActive(false);
        }

        private bool _binded;

        public Action<ISquadEntity, SquadIcon> OnClick { get; set; }

        public void Initialize(ISquadEntity squad)
        {
            this.Squad = squad;
            UseWideFrameOnSelect = true;

            _isLockedByPlayerLevel = squad.IsLock();
            if (_isLockedByPlayerLevel)
            {
                int unlockPlayerLevel = 0;
                // Only squad numbers 4 and 5 have an unlock level to show. Any other locked squad,
                // or a lookup returning 0 or less, keeps _isLockedByPlayerLevel true but shows no
                // mask, and the mask is never turned off here. For example, squad 4 with an unlock
                // level of 20 shows the player-level format filled with 20.
                switch (squad.SquadNumber)
                {
                    case 4:
                        unlockPlayerLevel = GeServerAgent.ServerProvider.Model.Player.GetContentsUnlockPlayerLevel(GeServerAgent.Model.Entity.Define.ContentsType.SquadNumber4);
                        break;
                    case 5:
                        unlockPlayerLevel = GeServerAgent.ServerProvider.Model.Player.GetContentsUnlockPlayerLevel(GeServerAgent.Model.Entity.Define.ContentsType.SquadNumber5);
                        break;
                }
                if (0 < unlockPlayerLevel)
                {
                    maskRoot.SetActive(true);
                    maskMessage.text = string.Format(maskMessageFormatForPlayerLevel, unlockPlayerLevel);
                }
            }
        }

        public void Bind()
        {
            // Stops the handlers from being registered twice when Bind is called more than once.
            if (_binded)
            {
                return;
            }

            _binded = true;
            IconButton.OnClick((button) =>
                {
                    // OnClick is read at click time, so it can be set or replaced after Bind.
                    OnClick?.Invoke(this.Squad, this);
                }
            );

            // Each handler invokes the matching action property, which may be left null.
            partyEditStateButton?.OnClick(async _ =>
                {
                    PartyEditStateButtonOnClick?.Invoke();
                }
            );

            guardianEditButton?.OnClick(async _ =>
                {
                    GuardianEditButtonOnClick?.Invoke();
                }
            );

        }

        public void SetMaskForRaid(int raidPoint)
        {
            // A player-level lock takes priority: its message stays and the raid-point mask is not
            // applied. For raidPoint 30 the raid format is filled with 30.
            if (_isLockedByPlayerLevel)
            {
                return;
            }
            maskRoot.SetActive(true);
            maskMessage.text = string.Format(maskMessageFormatForRaid, raidPoint);
        }

        public void SetMaskForVsNumbers()
        {
            if (_isLockedByPlayerLevel)
            {
                return;
            }
            maskRoot.SetActive(true);
            maskMessage.text = maskMessageFormatForVsNumbers;
        }
    }
}
