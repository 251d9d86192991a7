/*
 * A header of eight year tabs, shown in pages of tab groups. Left and right buttons move between
 * pages, and the selected tab is published as a ButtonType through OnActiveTabIndex. initialize
 * must run before any click or SetTab call, because it builds _tabList and subscribes the page
 * index. Each ButtonType's numeric value equals its tab's position in _tabList, so the int-to-enum
 * casts rely on both having the same order. SetTab derives the page as the type divided by three.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ReprintRegularYearTab : ListHeaderBase
    {
        /// <summary>
        /// This order must match the _tabList order in initialize, because OnTabClick casts a list
        /// index directly to this enum.
        /// </summary>
        public enum ButtonType
        {
            Year2018_01,
            Year2019_01,
            Year2019_02,
            Year2020_01,
            Year2020_02,
            Year2021_01,
            Year2021_02,
            Year2022_01,

        }

        [SerializeField]
        private HorizontalTabButton Year2018_01Tab;
        [SerializeField]
        private HorizontalTabButton Year2019_01Tab;
        [SerializeField]
        private HorizontalTabButton Year2019_02Tab;
        [SerializeField]
        private HorizontalTabButton Year2020_01Tab;
        [SerializeField]
        private HorizontalTabButton Year2020_02Tab;
        [SerializeField]
        private HorizontalTabButton Year2021_01Tab;
        [SerializeField]
        private HorizontalTabButton Year2021_02Tab;
        [SerializeField]
        private HorizontalTabButton Year2022_01Tab;

        [SerializeField]
        private GameObject LeftButtonParent;
        [SerializeField]
        private GameObject RightButtonParent;

        [SerializeField]
        private OnOffButton LeftButton;
        [SerializeField]
        private OnOffButton RightButton;

        [SerializeField]
        private GameObject buttonsArea;

        private System.Collections.Generic.List<HorizontalTabButton> _tabList = new System.Collections.Generic.List<HorizontalTabButton>();
        private ButtonType activeButtonType = ButtonType.Year2018_01;

        /// <summary>
        /// OnChangeTabGroup indexes entries 0 to MaxTabGroup - 1, so this list needs at least three
        /// objects.
        /// </summary>
        [SerializeField]
        private System.Collections.Generic.List<GameObject> TabGroupObjects = new System.Collections.Generic.List<GameObject>();

        /// <summary>
        /// The visible page. Clicking the paging buttons and calling SetTab both change it, and the
        /// subscription in initialize redraws the pages.
        /// </summary>
        private IntReactiveProperty CurrentTabGroupIndex = new IntReactiveProperty(0);
        /// <summary>
        /// With three tabs per page, pages cover indices 0-2, 3-5 and 6-7.
        /// </summary>
        private int MaxTabGroup = 3;

        /// <summary>
        /// A UniRx ReactiveProperty skips notification when set to its current value. Re-clicking
        /// the active tab therefore refreshes the tab visuals but publishes nothing.
        /// </summary>
        private ReactiveProperty<ButtonType> _activeButtonType = new ReactiveProperty<ButtonType>();
        public System.IObservable<ButtonType> OnActiveTabIndex => _activeButtonType;

        /// <summary>
        /// Lists the tabs in ButtonType order and wires the tabs, the paging buttons and the group
        /// index; called once, after the header is made.
        /// </summary>
        public void initialize()
        {
            _tabList = new System.Collections.Generic.List<HorizontalTabButton>
            {
                Year2018_01Tab, Year2019_01Tab, Year2019_02Tab, Year2020_01Tab,
                Year2020_02Tab, Year2021_01Tab, Year2021_02Tab, Year2022_01Tab,
            };
            for (int i = 0; i < _tabList.Count; i++)
            {
                // The loop variable is copied so each click handler captures its own index rather
                // than the final value of i.
                var index = i;
                _tabList[i].Button.OnClick(_ => OnTabClick(index));
            }
            LeftButton.Button.OnClick(OnLeftButtonClick);
            RightButton.Button.OnClick(OnRightButtonClick);
            // UniRx delivers the current value on subscribe, so page 0 is drawn immediately. AddTo
            // ties the subscription's lifetime to this component's GameObject.
            CurrentTabGroupIndex.Subscribe(OnCurrentTabGroupIndexChanged).AddTo(this);
        }

        /// <summary>
        /// タブ選択トグルクリック時
        /// </summary>
        /// <param name="index">タブのインデックス</param>
        private void OnTabClick(int index)
        {
            // The tab visuals are switched before the new type is published, so subscribers see
            // the tabs already updated.
            ActivateTab(index);
            _activeButtonType.Value = (ButtonType)index;
        }

        public void SetTab(GeServerAgent.Model.Entity.Define.ReprintRegularYearType type)
        {
            // Any year type not matched below falls back to the first tab.
            var buttonType = ButtonType.Year2018_01;

            switch (type)
            {
                case GeServerAgent.Model.Entity.Define.ReprintRegularYearType.Year_2018_01:
                    buttonType = ButtonType.Year2018_01;
                    break;
                case GeServerAgent.Model.Entity.Define.ReprintRegularYearType.Year_2019_01:
                    buttonType = ButtonType.Year2019_01;
                    break;
                case GeServerAgent.Model.Entity.Define.ReprintRegularYearType.Year_2019_02:
                    buttonType = ButtonType.Year2019_02;
                    break;
                case GeServerAgent.Model.Entity.Define.ReprintRegularYearType.Year_2020_01:
                    buttonType = ButtonType.Year2020_01;
                    break;
                case GeServerAgent.Model.Entity.Define.ReprintRegularYearType.Year_2020_02:
                    buttonType = ButtonType.Year2020_02;
                    break;
                case GeServerAgent.Model.Entity.Define.ReprintRegularYearType.Year_2021_01:
                    buttonType = ButtonType.Year2021_01;
                    break;
                case GeServerAgent.Model.Entity.Define.ReprintRegularYearType.Year_2021_02:
                    buttonType = ButtonType.Year2021_02;
                    break;
                case GeServerAgent.Model.Entity.Define.ReprintRegularYearType.Year_2022_01:
                    buttonType = ButtonType.Year2022_01;
                    break;
            }

            OnTabClick((int)buttonType);
            // The page is derived from the enum value. For example, Year2020_02 is 4 and 4 / 3 =
            // 1, the second page, while Year2022_01 is 7 and 7 / 3 = 2, the last page.
            CurrentTabGroupIndex.Value = (int)buttonType / 3;
        }
        /// <summary>
        /// 指定のタブをアクティブ化
        /// </summary>
        /// <param name="index">タブのインデックス</param>
        private void ActivateTab(int index)
        {
            // The counter tracks each tab's position so that only the tab at index is turned on.
            int i = 0;
            foreach (HorizontalTabButton tab in _tabList)
            {
                if (index == i)
                {
                    tab.TurnOn();
                }
                else
                {
                    tab.TurnOff();
                }
                i++;
            }
        }

        private void OnChangeTabGroup(int tabGroupIndex)
        {
            // Out-of-range pages are clamped. For example, -1 becomes 0 and 5 becomes MaxTabGroup
            // - 1 = 2.
            if(tabGroupIndex < 0)
            {
                tabGroupIndex = 0;
            }
            else if(MaxTabGroup <= tabGroupIndex)
            {
                tabGroupIndex = MaxTabGroup - 1;
            }

            // Exactly one page object stays active.
            for (int i = 0; i < MaxTabGroup; ++i)
            {
                TabGroupObjects[i].SetActive(i == tabGroupIndex);
            }

            // Left is enabled on every page but the first, and right on every page but the last.
            // On page 2, left is on and right is off.
            if (0 < tabGroupIndex)
            {
                LeftButton.TurnOn();
            }
            else
            {
                LeftButton.TurnOff();
            }

            if (tabGroupIndex < MaxTabGroup - 1)
            {
                RightButton.TurnOn();
            }
            else
            {
                RightButton.TurnOff();
            }
        }

        private void OnCurrentTabGroupIndexChanged(int tabGroupIndex)
        {
            OnChangeTabGroup(tabGroupIndex);
        }

        private void OnLeftButtonClick(Button button)
        {
            // The guard keeps the value at 0 or above, so repeated left clicks on the first page
            // do nothing.
            if (0 < CurrentTabGroupIndex.Value)
            {
                CurrentTabGroupIndex.Value--;
            }
        }

        private void OnRightButtonClick(Button button)
        {
            // The guard caps the value at MaxTabGroup - 1, so repeated right clicks on the last
            // page do nothing.
            if (CurrentTabGroupIndex.Value < MaxTabGroup - 1)
            {
                CurrentTabGroupIndex.Value++;
            }
        }
    }
}
