/*
 * Two- or three-tab menu built on a fixed array of Unity toggles: with two labels the first and
 * third toggles are used, with three all of them. Turning a toggle on reports its index through
 * ActiveTabIndex, which outside code observes via OnActiveTabIndex. Setting ActiveTabIndex from
 * code turns on the matching toggle, whose listener sets the same index back. Initialize must run
 * before any tab is set, since activeToggles is chosen there.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class HorizontalTabToggleMenu : DeployableComponentBase
    {
        [SerializeField] private ToggleGroup toggleGroup = null;
        [SerializeField] private Toggle[] toggles = null;
        [SerializeField] private Toggle[] activeToggles = null;

        public int ActiveTabIndex
        {
            get
            {
                return _activeTabIndex.Value;
            }
            set
            {
                // The old value is captured before storing so the check below can tell whether the
                // index actually changed.
                var tabIndex = _activeTabIndex.Value;
                _activeTabIndex.Value = value;
                // Setting toggles[i].isOn fires onValueChanged, which sets this again; the
                // inequality and isOn checks end that loop.
                if (tabIndex != value
                    || (value >= 0 && value < activeToggles.Length && !activeToggles[value].isOn))
                {
                    ActivateTab(value);
                }
            }
        }

        private ReactiveProperty<int> _activeTabIndex = new ReactiveProperty<int>(-1);

        public IObservable<int> OnActiveTabIndex
        {
            get { return _activeTabIndex; }
        }

        public void Initialize(System.Collections.Generic.IEnumerable<string> tabLabels)
        {
            // Listeners are removed before isOn is cleared, so resetting reports no tab and
            // re-initializing does not stack handlers.
            foreach (var toggle in toggles)
            {
                toggle.onValueChanged.RemoveAllListeners();
                toggle.isOn = false;
                toggle.gameObject.SetActive(false);
            }
            
            // Example: labels "A" and "B" use toggles 0 and 2, so tab index 1 refers to
            // toggles[2]; the toggles array needs at least three entries.
            if(tabLabels.Count() == 2)
            {
                activeToggles = new Toggle[] { toggles[0], toggles[2] };
            }
            else if (tabLabels.Count() == 3)
            {
                activeToggles = toggles;
            }
            else
            {
                throw new ArgumentException("tabs count must be equal 2 or 3");
            }
            
            for (int i = 0; i < activeToggles.Length; ++i)
            {
                // Copied per iteration so each listener captures its own index instead of the
                // shared loop variable.
                int tabIndex = i;
                activeToggles[i].GetComponentInChildren<Text>().text = tabLabels.ElementAt(i);
                activeToggles[i].gameObject.SetActive(true);
                activeToggles[i].onValueChanged.AddListener(
                        (b) =>
                        {
                            // Only the turn-on event reports a tab; the off event of the
                            // previously selected toggle is ignored.
                            if (b)
                            {
                                OnTabClick(tabIndex);
                            }
                        }
                );
            }
        }

        private void OnTabClick(int tabIndex)
        {
            ActiveTabIndex = tabIndex;
        }

        private void ActivateTab(int tabIndex)
        {
            // Indexes activeToggles, not toggles, so the index must be within the active set of
            // two or three.
            activeToggles[tabIndex].isOn = true;
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
