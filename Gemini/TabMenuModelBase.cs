/*
 * Holds the state of a tab menu: which tab is shown, which was shown before, and how each tab maps
 * to a display item and a view layer. Subclasses fill TabMenuItems, the display order, and
 * tabMenuItemMap, tab key to item; a tab's index is its item's position in TabMenuItems, matched
 * by reference. CurrentTab is backed by a reactive property, so OnCurrentTab subscribers see each
 * change. Two variants share the same logic: one keyed by a value type such as an enum, one keyed
 * by long.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// One tab's label, the view layer it switches to, and its integer key.
    /// </summary>
    public class TabMenuItem
    {
        /// <summary>
        /// タブの表示名
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// タブを選択した時に切り替わる ViewLayer
        /// </summary>
        public ViewLayerFlagName ViewLayerFlagName { get; set; }

        /// <summary>
        /// タブのenumの値
        /// </summary>
        public int EnumValue { get; private set; }

        public TabMenuItem(string label, ViewLayerFlagName viewLayerFlagName, int enumValue)
        {
            Label = label;
            ViewLayerFlagName = viewLayerFlagName;
            EnumValue = enumValue;
        }
    }

    /// <summary>
    /// The constraints admit enums and other value types implementing these interfaces; keys are
    /// compared with Equals and used as dictionary keys.
    /// </summary>
    public abstract class TabMenuModelBase<TabType> : ITabMenuModel where TabType : struct, IComparable, IFormattable, IConvertible
    {
        /// <summary>
        /// 現在表示しているタブ
        /// </summary>
        private readonly ReactiveProperty<TabType> _tabType = new ReactiveProperty<TabType>();

        public List<TabMenuItem> TabMenuItems { get; protected set; }
        /// <summary>
        /// Must hold the same item instances as TabMenuItems, because GetTabIndex and
        /// GetTabType(int) match items between the two by reference.
        /// </summary>
        protected Dictionary<TabType, TabMenuItem> tabMenuItemMap;

        /// <summary>
        /// 1つ前の表示タブ
        /// </summary>
        private TabType _beforeTab;

        /// <summary>
        /// 現在表示しているタブ
        /// </summary>
        public TabType CurrentTab
        {
            get => _tabType.Value;
            set
            {
                // The previous value is saved on every set, even when the new tab equals the
                // current one, so assigning the same tab twice makes BeforeTab equal to it while
                // ReactiveProperty sends no notification for the unchanged value.
                _beforeTab = _tabType.Value;
                _tabType.Value = value;
            }
        }

        /// <summary>
        /// 1つ前の表示タブ
        /// </summary>
        public TabType BeforeTab
        {
            get => _beforeTab;
        }

        /// <summary>
        /// 現在表示しているタブのインデックス
        /// </summary>
        public int CurrentTabIndex
        {
            get => GetTabIndex(CurrentTab);
        }
        /// <summary>
        /// Emits the current tab on subscribe and then each later change.
        /// </summary>
        public IObservable<TabType> OnCurrentTab
        {
            get => _tabType;
        }

        /// <summary>
        /// Invoked by TabMenuPanel with the index of a tab clicked while inactive.
        /// </summary>
        public Action<int> OnTabClick { get; set; }

        /// <summary>
        /// タブの切り替えを行う
        /// </summary>
        /// <param name="tabType">switch to this page.</param>
        public void ChangeTab(TabType tabType)
        {
            CurrentTab = tabType;
        }
        
        // <summary>
        /// タブの切り替えを行う
        /// </summary>
        /// <param name="layerFlag">this viewlayerflag correspond to tab.</param>
        public void ChangeTab(ViewLayerFlagName layerFlag)
        {
            // Takes the first item in map enumeration order whose view layer matches; if that tab
            // is already current it stops without setting CurrentTab, so BeforeTab keeps its
            // value, and if no item matches nothing changes.
            foreach (var pair in tabMenuItemMap)
            {
                if (layerFlag == pair.Value.ViewLayerFlagName)
                {
                    var tab = pair.Key;
                    if (CurrentTab.Equals(tab))
                    {
                        break;
                    }

                    CurrentTab = tab;
                    break;
                }
            }
        }

        /// <summary>
        /// タブが選択された時の画面遷移を行う
        /// </summary>
        /// <param name="sceneModel">ModelScene</param>
        /// <param name="tabType">switch to this page.</param>
        public void SwitchViewLayer(SceneModel sceneModel, TabType tabType)
        {
            // A tab not in the map leaves the scene's layer unchanged.
            if (tabMenuItemMap.ContainsKey(tabType))
            {
                sceneModel.View.LayerFlag = tabMenuItemMap[tabType].ViewLayerFlagName;
            }
        }

        /// <summary>
        /// タブに対応するインデックスを取得する
        /// </summary>
        public int GetTabIndex(TabType tabType)
        {
            TabMenuItem tabMenuItem = null;
            // A tab not in the map gives 0, the same index as the first item; a mapped item
            // missing from TabMenuItems gives -1 from IndexOf.
            return tabMenuItemMap.TryGetValue(tabType, out tabMenuItem) ? TabMenuItems.IndexOf(tabMenuItem) : 0;
        }

        /// <summary>
        /// インデックスに対応するタブを取得する
        /// </summary>
        public TabType? GetTabType(int tabIndex)
        {
            // タブを追加でもしなきゃここのindexで見切れる事なんてまずないはず
            if (tabIndex < TabMenuItems.Count)
            {
                // Reverse lookup by reference: with items A, B, C and index 1, B is fetched and
                // the map is scanned for the key holding B. An index at or past Count, or an item
                // absent from the map, gives null.
                var tabMenuItem = TabMenuItems[tabIndex];
                foreach (var pair in tabMenuItemMap)
                {
                    if (pair.Value == tabMenuItem)
                    {
                        return pair.Key;
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// ViewLayerに対応するタブを取得する
        /// </summary>
        public TabType? GetTabType(ViewLayerFlagName viewLayerFlagName)
        {
            // Returns the first key in enumeration order whose item has this layer, or null when
            // none does.
            foreach (var pair in tabMenuItemMap)
            {
                if (pair.Value.ViewLayerFlagName == viewLayerFlagName)
                {
                    return pair.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// タブに対応する遷移先を取得する
        /// </summary>
        public ViewLayerFlagName GetViewLayerFlagName(TabType tabType)
        {
            TabMenuItem tabMenuItem = null;
            // A tab not in the map gives ViewLayerFlagName.None.
            return tabMenuItemMap.TryGetValue(tabType, out tabMenuItem) ? tabMenuItem.ViewLayerFlagName : ViewLayerFlagName.None;
        }
    }

    /// <summary>
    /// Same behavior as TabMenuModelBase but keyed by long; ChangeTab(ViewLayerFlagName) is virtual
    /// here so subclasses can replace how a layer is mapped to a tab.
    /// </summary>
    public abstract class TabMenuModelBaseWithoutEnum : ITabMenuModel
    {
        /// <summary>
        /// 現在表示しているタブ
        /// </summary>
        private readonly ReactiveProperty<long> _tabType = new ReactiveProperty<long>();

        public List<TabMenuItem> TabMenuItems { get; protected set; }
        protected Dictionary<long, TabMenuItem> tabMenuItemMap;

        /// <summary>
        /// 1つ前の表示タブ
        /// </summary>
        private long _beforeTab;

        /// <summary>
        /// 現在表示しているタブ
        /// </summary>
        public long CurrentTab
        {
            get => _tabType.Value;
            set
            {
                // BeforeTab is overwritten on every set, including a repeat of the current value.
                _beforeTab = _tabType.Value;
                _tabType.Value = value;
            }
        }

        /// <summary>
        /// 1つ前の表示タブ
        /// </summary>
        public long BeforeTab
        {
            get => _beforeTab;
        }

        /// <summary>
        /// 現在表示しているタブのインデックス
        /// </summary>
        public int CurrentTabIndex
        {
            get => GetTabIndex(CurrentTab);
        }
        public IObservable<long> OnCurrentTab
        {
            get => _tabType;
        }

        public Action<int> OnTabClick { get; set; }

        /// <summary>
        /// タブの切り替えを行う
        /// </summary>
        /// <param name="tabType">switch to this page.</param>
        public void ChangeTab(long tabType)
        {
            CurrentTab = tabType;
        }

        /// <summary>
        /// タブの切り替えを行う
        /// </summary>
        /// <param name="layerFlag">this viewlayerflag correspond to tab.</param>
        public virtual void ChangeTab(ViewLayerFlagName layerFlag)
        {
            // Stops at the first matching item; a match that is already current leaves CurrentTab
            // and BeforeTab untouched.
            foreach (var pair in tabMenuItemMap)
            {
                if (layerFlag == pair.Value.ViewLayerFlagName)
                {
                    var tab = pair.Key;
                    if (CurrentTab.Equals(tab))
                    {
                        break;
                    }

                    CurrentTab = tab;
                    break;
                }
            }
        }

        /// <summary>
        /// タブが選択された時の画面遷移を行う
        /// </summary>
        /// <param name="sceneModel">ModelScene</param>
        /// <param name="tabType">switch to this page.</param>
        public void SwitchViewLayer(SceneModel sceneModel, long tabType)
        {
            if (tabMenuItemMap.ContainsKey(tabType))
            {
                sceneModel.View.LayerFlag = tabMenuItemMap[tabType].ViewLayerFlagName;
            }
        }

        /// <summary>
        /// タブに対応するインデックスを取得する
        /// </summary>
        public int GetTabIndex(long tabType)
        {
            TabMenuItem tabMenuItem = null;
            // A key not in the map gives index 0.
            return tabMenuItemMap.TryGetValue(tabType, out tabMenuItem) ? TabMenuItems.IndexOf(tabMenuItem) : 0;
        }

        /// <summary>
        /// インデックスに対応するタブを取得する
        /// </summary>
        public long? GetTabType(int tabIndex)
        {
            // タブを追加でもしなきゃここのindexで見切れる事なんてまずないはず
            if (tabIndex < TabMenuItems.Count)
            {
                // Matched by reference; an out-of-range index or an unmapped item gives null.
                var tabMenuItem = TabMenuItems[tabIndex];
                foreach (var pair in tabMenuItemMap)
                {
                    if (pair.Value == tabMenuItem)
                    {
                        return pair.Key;
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// ViewLayerに対応するタブを取得する
        /// </summary>
        public long? GetTabType(ViewLayerFlagName viewLayerFlagName)
        {
            foreach (var pair in tabMenuItemMap)
            {
                if (pair.Value.ViewLayerFlagName == viewLayerFlagName)
                {
                    return pair.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// タブに対応する遷移先を取得する
        /// </summary>
        public ViewLayerFlagName GetViewLayerFlagName(long tabType)
        {
            TabMenuItem tabMenuItem = null;
            // A key not in the map gives ViewLayerFlagName.None.
            return tabMenuItemMap.TryGetValue(tabType, out tabMenuItem) ? tabMenuItem.ViewLayerFlagName : ViewLayerFlagName.None;
        }
    }
}
