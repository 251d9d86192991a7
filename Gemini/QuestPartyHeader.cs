/*
 * Header for the quest party screen. Left and right arrows and a row of numbered pager buttons
 * move through parties 1 to 12, keeping the shown numbers, the highlighted slot and the quest
 * model's selected party in step. It also shows buttons chosen by quest type and the current meal.
 * OnDeploy must run first, because it collects the pager number components and wires every button.
 * Each party change goes through ChangeParty, which slides the pager window and publishes the
 * party to the model. The handler then sets the shared active party number and the party name
 * display.
 */
#pragma warning disable 649

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent;
using Gemini.Quest;

namespace Gemini
{
    public class QuestPartyHeader : ListHeaderBase
    {
        [SerializeField] private Button automaticButton;
        [SerializeField] private Button supportButton;
        [SerializeField] private Button stageInfoButton;
        [SerializeField] private Button raidRewardInfoButton;
        [SerializeField] private Button leftButton;
        [SerializeField] private Button rightButton;
        /// <summary>
        /// _pagerButtons holds the number components found under this header, and pagerButtons
        /// holds the clickable buttons. Both are indexed by the same position, so their order and
        /// count must match.
        /// </summary>
        List<QuestPartyNumber> _pagerButtons = new List<QuestPartyNumber>();
        [SerializeField] private List<Button> pagerButtons;
        
        [SerializeField] private Button cookingButton;
        [SerializeField] private Image cookingIconImage;
        [SerializeField] private Image cookingCheckImage;
        [SerializeField] private Text cookingQuantity;
        
        /// <summary>
        /// The 1-based slot of the highlighted pager button. It may move one past either end until
        /// ChangeParty clamps it.
        /// </summary>
        private int _currentButtonNumber = 1;
        private readonly UniRx.ReactiveProperty<int> _currentPageNumber = new UniRx.ReactiveProperty<int>();
        internal Action OnCookingButton { get; set; }

        [SerializeField] private PartyNameComponent partyNameComponentPrefab;
        private PartyNameComponent _partyNameComponent;

        [SerializeField] private UnitIconListDialog unitIconListDialogPrefab;
        [SerializeField] private Text numberText;

        [SerializeField] private RaidRewardListDialog raidRewardListDialogPrefab;

        public QuestModel PageModel{ get; internal set; }
        /// <summary>
        /// Party numbers run from 1 to 12 and wrap at both ends.
        /// </summary>
        private const int MaxPartyCount = 12;

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Must come first, because every pager handler and ChangeParty read _pagerButtons.
            GetInstance();

            _currentPageNumber.Value = 1;

            leftButton.OnClick(button =>
            {
                // Wraps from party 1 back to 12, judged by the model's selected party; otherwise
                // it steps the page number down by one.
                if (PageModel.selectedPartyNumber.Value - 1 == 0)
                {
                    _currentPageNumber.Value = MaxPartyCount;
                }
                else
                {
                    _currentPageNumber.Value--;
                }
                // Moves the highlight left; ChangeParty shifts the window if the highlight leaves
                // the first slot.
                _currentButtonNumber -= 1;
                ChangeParty();
                GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber = _currentPageNumber.Value;
                _partyNameComponent.Show(_currentPageNumber.Value);
            });

            rightButton.OnClick(button =>
            {
                // Wraps from party 12 to 1; otherwise it steps the page number up by one.
                if (PageModel.selectedPartyNumber.Value + 1 > MaxPartyCount)
                {
                    _currentPageNumber.Value = 1;
                }
                else
                {
                    _currentPageNumber.Value++;
                }
                _currentButtonNumber += 1;
                ChangeParty();
                GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber = _currentPageNumber.Value;
                _partyNameComponent.Show(_currentPageNumber.Value);
            });

            // Calls OnCookingButton directly, so it must be set before the button can be pressed.
            cookingButton.OnClick(button => { OnCookingButton(); });

            supportButton.OnClick(async button =>
            {
                await ViewSupportUnitIconList();
            });

            stageInfoButton.OnClick(button =>
            {
                PageModel.ShowStageInfo();
            });

            raidRewardInfoButton.OnClick(async button =>
            {
                var raidRewardListDialog = await RaidRewardListDialog.DeployAsDialog(raidRewardListDialogPrefab, this);
                // Uses the raid currently held by the page model.
                var param = new RaidRewardListDialog.DialogArgs(PageModel.currentRaidQuest.Value);

                raidRewardListDialog.Show(param);
            });

            // The party name component is deployed only once and starts on party 1.
            if (null == _partyNameComponent)
            {
                _partyNameComponent = await partyNameComponentPrefab.Deploy(partyNameComponentPrefab, this, new LayoutOption()
                {
                    MarginLeft = 430,
                    MarginTop = 0
                });
                GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber = 1;
                _partyNameComponent.Show(1);
            }
            int buttonNumber = 1;
            // Each deploy resets the active party number to 1.
            GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber = 1;
            foreach (var button in pagerButtons)
            {
                // Copied each iteration, so each handler keeps its own 1-based slot.
                var changeNo = buttonNumber;
                button.OnClick(b =>
                {
                    _currentButtonNumber = changeNo;
                    // Takes the party number this slot shows now, which changes as the window
                    // slides.
                    _currentPageNumber.Value = _pagerButtons[changeNo - 1].PartyNo;
                    ChangeParty();
                    GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber = _currentPageNumber.Value;
                    _partyNameComponent.Show(_currentPageNumber.Value);
                });
                buttonNumber++;
            }
        }

        public void ChangeViewParty(int partyNumber)
        {
            // Jumps straight to a party. The highlighted slot stays, so the window keeps its start
            // and the party is highlighted only if it is already shown.
            _currentPageNumber.Value = partyNumber;
            ChangeParty();
            GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber = _currentPageNumber.Value;
            _partyNameComponent.Show(_currentPageNumber.Value);
            PageModel.selectedPartyNumber.Value = _currentPageNumber.Value;
        }

        private void Refresh(int pageStartNumber)
        {
            // A start just outside 1 to 12 wraps: 0 becomes 12 and 13 becomes 1.
            if (pageStartNumber == 0)
            {
                pageStartNumber = MaxPartyCount;
            }
            else if (pageStartNumber > MaxPartyCount)
            {
                pageStartNumber = 1;
            }
            var number = pageStartNumber;
            // Numbers the slots one after another from the start, wrapping after 12, and
            // highlights the slot equal to the current page. Example: five slots starting at 10
            // show 10, 11, 12, 1 and 2.
            for (var i = 0; i < pagerButtons.Count; i++)
            {
                if (number > MaxPartyCount)
                {
                    number = 1;
                }

                _pagerButtons[i].PartyNo = number;
                _pagerButtons[i].ChangeState(number == _currentPageNumber.Value);
                number++;
            }
        }

        public void BindCookingPanel()
        {
            // PageModel must be set before this call; AddTo ties the subscription to this
            // component's lifetime.
            PageModel.OnChangeMeal
                .Subscribe(meal =>
                {
                    var item = meal?.Item;
                    cookingIconImage.gameObject.SetActive(item != null);

                    // No meal, or a meal without an item, hides the icon and clears the quantity.
                    if (null == item)
                    {
                        cookingQuantity.text = string.Empty;
                        return;
                    }

                    ItemUtil.LoadItemImage(cookingIconImage, item);
                    cookingQuantity.text = $"×{item.Quantity}";
                })
                .AddTo(this);
        }

        private async Task ViewSupportUnitIconList()
        {
            var dialog = await UnitIconListDialog.DeployAsDialog(unitIconListDialogPrefab, this);
            // Opens the list in view mode with a refresh callback that does nothing, and flags
            // dungeon quests.
            dialog.Show(new UnitIconListDialog.ShowParameterType()
            {
                OnRefresh = icon => { },
                Mode = UnitIconListDialog.Mode.View,
                IsDungeon = PageModel.SelectedQuestType == QuestType.Dungeon,
            });
        }

        public override void OnUndeploy()
        {
        }

        private void GetInstance()
        {
            // Passing true includes inactive children, so hidden number components are collected
            // too.
            _pagerButtons = new List<QuestPartyNumber>(transform.GetComponentsInChildren<QuestPartyNumber>(true));
        }

        private void ChangeParty()
        {
            // The highlight went before the first slot, so it is clamped to slot 1 and the window
            // starts one number lower. Example: a window starting at 1 restarts at 12 through
            // Refresh's wrap.
            if (_currentButtonNumber < 1)
            {
                _currentButtonNumber = 1;
                Refresh(_pagerButtons[0].PartyNo - 1);
            }
            else if (_currentButtonNumber > pagerButtons.Count)
            {
                _currentButtonNumber = pagerButtons.Count;
                Refresh(_pagerButtons[0].PartyNo + 1);
            }
            else
            {
                Refresh(_pagerButtons[0].PartyNo);
            }
            // Publishes the chosen party to the page model.
            PageModel.selectedPartyNumber.Value = _currentPageNumber.Value;
        }

        public void SetHeaderButton()
        {
            // Raid shows only the reward-info button. Dungeon shows only support. Stage shows
            // stage info and hides support when IsVsNumbers holds for the current stage's parent.
            // Any other type shows support and stage info.
            switch (PageModel.SelectedQuestType)
            {
                case QuestType.Raid:
                    supportButton.gameObject.SetActive(false);
                    stageInfoButton.gameObject.SetActive(false);
                    raidRewardInfoButton.gameObject.SetActive(true);
                    break;
                case QuestType.Dungeon:
                    supportButton.gameObject.SetActive(true);
                    stageInfoButton.gameObject.SetActive(false);
                    raidRewardInfoButton.gameObject.SetActive(false);
                    break;
                case QuestType.Stage:
                    supportButton.gameObject.SetActive(!QuestService.Instance.IsVsNumbers(PageModel.SelectedQuestType, PageModel.currentStage.Value?.ParentId));
                    stageInfoButton.gameObject.SetActive(true);
                    raidRewardInfoButton.gameObject.SetActive(false);
                    break;
                default:
                    supportButton.gameObject.SetActive(true);
                    stageInfoButton.gameObject.SetActive(true);
                    raidRewardInfoButton.gameObject.SetActive(false);
                    break;
            }
        }
    }
}
