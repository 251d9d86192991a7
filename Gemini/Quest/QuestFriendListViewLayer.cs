/*
 * Shows the guest squads available for the current quest stage as a row of selectable icons and
 * stores the player's pick in PageModel.currentGuestSquad, where null means no guest. Slot 0 of
 * icons is always the "no guest" choice, and friendSquads starts with a null entry so each guest
 * lines up with the icon slot of the same index. Entering the layer refreshes friend squads,
 * rebuilds that list and starts a coroutine that fills the icons a frame later. Leaving hides
 * every slot but the first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using System.Linq;
using UnityEngine;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using UniRx;

namespace Gemini.Quest
{
    public class QuestFriendListViewLayer : QuestListLayerBase
    {
        [SerializeField] private QuestIconBase _notSelectedIcon;
        [SerializeField] private Button _okButton;
        /// <summary>
        /// Slot 0 is the "no guest" icon and slots from 1 hold guests in friendSquads order, so
        /// there must be at least as many slots as friendSquads entries or MakeSquadIcons indexes
        /// past the end.
        /// </summary>
        [SerializeField] private SquadIcon[] icons;
        [SerializeField] private GameObject questIconList;

        public override ViewLayerFlagName MyLayerFlagName
        {
            get
            {
                return ViewLayerFlagName.QuestFriend;
            }
        }

        protected override UiSceneType? MySceneType
        {
            get
            {
                return UiSceneType.Quest;
            }
        }

        protected override DestinationPageType MyPageType
        {
            get
            {
                return DestinationPageType.None;
            }
        }
        protected override void ViewLayerBind(SceneModel model)
        {
            // The choice is already written to PageModel on each icon click, so the OK button only
            // switches to the party layer.
            _okButton.OnClick((Button button) =>
            {
                this.SceneModel.View.LayerFlag = ViewLayerFlagName.QuestParty;
            });

            // フレンドのSquadアイコン一覧を作成
            for (int i = 0; i < icons.Count(); i++)
            {
                var icon = icons[i];
                icon.Bind();

                //「指定なし」アイコンの処理
                if (i == 0)
                {
                    // A null currentGuestSquad stands for "no guest"; MakeSquadIconList relies on
                    // that null to select this icon again on the next entry.
                    icon.OnClick = (squad, _icon) =>
                    {
                        UnselectAll();
                        icon.Select();

                        PageModel.currentGuestSquad.Value = null;
                    };
                }
                else
                {
                    // Guest slots only get their detail button here, because their click handlers
                    // depend on the squad later assigned in MakeSquadIcons; the null check covers
                    // a slot that was never filled.
                    icon.InformationButton.OnClick(async (_) =>
                    {
                        if (icon.Squad != null)
                        {
                            await SquadDetailDialog.ShowDialog((GuestSquadEntity)icon.Squad, this);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Resets SelectedOrder to 0 on every selected icon, slot 0 included, so callers can select
        /// one icon afterwards.
        /// </summary>
        public virtual void UnselectAll()
        {
            foreach (var icon in icons)
            {
                if (icon.IsSelected)
                {
                    icon.SelectedOrder = 0;
                    icon.Unselect();
                }
            }
        }

        // ViewLayerで使うデータを作成して、ボタンにイベントを登録
        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            this.SceneModel.View.NonAnimationBlock = true;

            // On screens wider than 16:9 the layer is scaled down by the shared wide-screen
            // factor.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            await MakeSquadIconList();

            // NonAnimationBlock is cleared only after the list has been rebuilt and the dimmer
            // hidden.
            PageModel.DimmerSetActive.OnNext(false);

            this.SceneModel.View.NonAnimationBlock = false;
        }

        protected override Task OnLeaveViewLayer()
        {
            // Slot 0 is skipped so the "no guest" icon stays active; guest slots drop their unit
            // sprites and are hidden until the next fill.
            int i = 0;
            foreach (var icon in icons)
            {
                if (i != 0)
                {
                    foreach (var unit in icon.UnitIconList)
                    {
                        unit.RemoveSprite();
                        unit.gameObject.SetActive(false);
                    }
                    icon.gameObject.SetActive(false);
                }
                i++;
            }
            return Task.CompletedTask;
        }

        protected async Task MakeSquadIconList()
        {
            var iconPrefab = Gemini.Resource.Cache.QuestComponentPrefabCache.Instance.SquadIcon;

            // Passes true only when no friend squads are cached yet.
            await FriendService.Instance.RefreshFriendSquads(!FriendService.Instance.FriendSquads.Any());

            SquadIcon icon = icons[0];
            icons[0].gameObject.SetActive(true);
            icon.UseWideFrameOnSelect = true;

            // Index 0 is a null placeholder for the "no guest" slot; for example, three guests
            // give a list of four, filling icons 1 to 3.
            friendSquads.Clear();
            friendSquads.Add(null);
            friendSquads.AddRange(CommonQuestService.Instance.GetGuestSquads(PageModel.currentStage.Value.QuestType, PageModel.currentStage.Value.StageId));

            if (PageModel.currentGuestSquad.Value == null)
            {
                UnselectAll();
                icon.Select();
            }

            // The coroutine is not awaited, so this method goes on before the icons are filled,
            // while friendSquads is already complete for the check below.
            Observable.FromCoroutine(_ => MakeSquadIcons()).Subscribe();

            // A stored guest whose key is not among this stage's guests is cleared back to null.
            if (PageModel.currentGuestSquad.Value != null && !friendSquads.Any((s) => s != null && s.Key.Equals(PageModel.currentGuestSquad.Value.Key)))
            {
                PageModel.currentGuestSquad.Value = null;
                return;
            }
        }

        List<GuestSquadEntity> friendSquads = new List<GuestSquadEntity>();
        /// <summary>
        /// Hides the guest slots, waits one frame, then fills one slot per guest, skipping the
        /// placeholder at index 0.
        /// </summary>
        IEnumerator MakeSquadIcons()
        {
            int squadIndex = 0;

            AllHide();

            yield return null;

            foreach (var squad in friendSquads)
            {
                if (squadIndex == 0)
                {
                    squadIndex++;
                    continue;
                }
                var icon = icons[squadIndex];

                icon.Squad = squad;
                icon.UseWideFrameOnSelect = true;

                // An empty string replaces a missing primary key.
                icon.Key = squad.GetPrimaryKey() ?? "";
                icon.Name = squad.GetName();
                icon.TotalPower = squad.GetTotalPower().ToString();
                icon.Activity = squad.GetActivityAdjust().ToString();

                icon.EpisodeGuestIcon.gameObject.SetActive(false);
                icon.FriendIcon.gameObject.SetActive(false);
                icon.NonFriendIcon.gameObject.SetActive(false);
                // At most one badge is shown per squad; a type not listed here shows none.
                if (squad.GuestSquadType == GuestSquadType.EpisodeGuest)
                {
                    icon.EpisodeGuestIcon.gameObject.SetActive(true);
                }
                else if (squad.GuestSquadType == GuestSquadType.FriendSquad)
                {
                    icon.FriendIcon.gameObject.SetActive(true);
                }
                else if (squad.GuestSquadType == GuestSquadType.OtherFriend)
                {
                    icon.NonFriendIcon.gameObject.SetActive(true);
                }

                icon.PartyEditStateButton.gameObject.SetActive(false);

                int unit_edit_state_index = 0;
                // Units fill UnitIconList in order, so a squad with more units than unit icons
                // would index past the list.
                foreach (UnitEntity unit in squad.GetAllUnits())
                {
                    var unit_icon = icon.UnitIconList[unit_edit_state_index];

                    unit_icon.PreferredSize = new Vector2(50f, 50f);
                    unit_icon.UnitIconWidth = 50f;
                    unit_icon.Refresh(unit);
                    unit_icon.UnitIconImage.raycastTarget = false;
                    unit_icon.ShowGoodAt();
                    unit_icon.SetUnitAbilityFadeMode(UnitAbilityIconFadeMode.DoNotFade);

                    unit_icon.gameObject.SetActive(true);
                    unit_edit_state_index++;
                }

                icon.HideGuardianIcon();
                if (squad.GetGuardian() != null)
                {
                    var guardianIcon = GuardianIcon.GetInstance(squad.GetGuardian(), GuardianIcon.UsingSituation.Quest);
                    guardianIcon.LongClickAble = false;
                    icon.AddGuardianIcon(guardianIcon);
                }
                // Restores the earlier choice by matching primary keys, so the stored guest shows
                // as selected after a rebuild.
                if (PageModel.currentGuestSquad.Value != null && PageModel.currentGuestSquad.Value.GetPrimaryKey() == squad.GetPrimaryKey())
                {
                    icon.Select();
                }

                // The handler reads the squad and icon from its arguments, so every slot shares
                // the same logic.
                icon.OnClick = (_squad, _icon) =>
                {
                    UnselectAll();
                    _icon.Select();

                    PageModel.currentGuestSquad.Value = (GuestSquadEntity)_squad;
                };

                icon.gameObject.SetActive(true);
                squadIndex++;
            }
        }

        /// <summary>
        /// Every slot except the "no guest" icon at index 0 is hidden.
        /// </summary>
        private void AllHide()
        {
            int i = 0;
            foreach (var icon in icons)
            {
                if (i != 0)
                {
                    icon.gameObject.SetActive(false);
                }
                i++;
            }
        }
    }
}
