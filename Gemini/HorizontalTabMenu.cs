/*
 * Builds a row of tab buttons from a label list: fixed left and right tabs frame as many center
 * tabs, cloned from a prefab, as there are labels beyond two. Clicking a tab sets ActiveTabIndex.
 * That stores the index in a reactive property outside code can observe, then turns that tab on
 * and all others off. Initialize may be called again to rebuild; it destroys the old center clones
 * and rewires the click handlers. OnUndeploy clears and drops the list, leaving Tabs null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class HorizontalTabMenu : DeployableComponentBase
    {
        [SerializeField] private HorizontalTabButton leftTab = null;
        [SerializeField] private HorizontalTabButton centerTabPrefab = null;
        [SerializeField] private HorizontalTabButton rightTab = null;
        [SerializeField] private GameObject buttonsArea = null;

        public List<HorizontalTabButton> Tabs
        {
            get { return _tabs; }
        }

        private List<HorizontalTabButton> _tabs = new List<HorizontalTabButton>();
        /// <summary>
        /// -1 means no tab is active; ActivateTab then only turns every tab off.
        /// </summary>
        private ReactiveProperty<int> _activeTabIndex = new ReactiveProperty<int>(-1);
        /// <summary>
        /// Holds the click subscriptions from the latest Initialize and is replaced on each
        /// rebuild.
        /// </summary>
        CompositeDisposable disposable = new CompositeDisposable();

        public int ActiveTabIndex
        {
            get
            {
                return _activeTabIndex.Value;
            }
            set
            {
                // Observers are notified before the visuals change. Setting the current index
                // again raises no notification because ReactiveProperty skips equal values, but
                // ActivateTab still runs.
                _activeTabIndex.Value = value;
                ActivateTab(value);
            }
        }

        public ReactiveProperty<int> OnActiveTabIndex
        {
            get
            {
                return _activeTabIndex;
            }
        }

        public void Initialize(List<string> tabLabels)
        {
            // The left and right tabs always exist, so fewer than two labels cannot be laid out.
            if (tabLabels.Count < 2)
            {
                throw new ArgumentException("tabs count must be greater or equal 2");
            }

            // Destroys only the center clones at indices Count-2 down to 1, leaving the fixed left
            // tab at 0 and right tab at the end. Example: a previous list of 5 destroys indices 3,
            // 2 and 1.
            for (int i = _tabs.Count - 2; i >= 1; --i)
            {
                UnityEngine.GameObject.Destroy(_tabs[i].gameObject);
            }
            _tabs.Clear();

            _tabs.Add(leftTab);
            // Example: 4 labels add 2 center clones, giving left, center, center, right, with
            // label i on tab i.
            if (2 < tabLabels.Count)
            {
                for (int i = 0; i < tabLabels.Count - 2; ++i)
                {
                    var newTab = Instantiate(centerTabPrefab, buttonsArea.transform);
                    _tabs.Add(newTab);
                }
            }
            _tabs.Add(rightTab);
            // Clones are appended under buttonsArea; moving the right tab to the last sibling
            // keeps it after them.
            rightTab.transform.SetAsLastSibling();

            // Disposing the previous subscriptions before rewiring leaves the reused left and
            // right tabs with only the new handler.
            disposable.Dispose();
            disposable = new CompositeDisposable();
            for (int i = 0; i < _tabs.Count; ++i)
            {
                var tab = _tabs[i];
                // Every tab starts off, but _activeTabIndex keeps its old value, so a caller sets
                // ActiveTabIndex to highlight one.
                tab.TurnOff();
                tab.SetText(tabLabels[i]);
                tab.Button.OnClick(OnTabClick, i, disposable);

                tab.setNewIcon(false);
            }
        }

        private void OnTabClick(int tabIndex)
        {
            ActiveTabIndex = tabIndex;
        }

        private void ActivateTab(int tabIndex)
        {
            foreach (var tab in _tabs)
            {
                tab.TurnOff();
            }
            if (0 <= tabIndex)
            {
                _tabs[tabIndex].TurnOn();
            }
        }

        /// <summary>
        /// The null-conditional only covers a null element; an index outside the list still throws.
        /// </summary>
        public void EnabledTab(int tabIndex, bool enabled)
        {
            if (enabled)
            {
                _tabs[tabIndex]?.Enabled();
            }
            else
            {
                _tabs[tabIndex]?.Disabled();
            }
        }

        public void SetSize(Vector2 size)
        {
            foreach (var tab in _tabs)
            {
                tab.GetComponent<RectTransform>().sizeDelta = size;
            }
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
            _tabs.Clear();
            _tabs = null;
        }
    }
}
