/*
 * Builds a paged row of numbered toggles: a fixed set of toggle objects shows a sliding window
 * over a larger range of indices, labelled from one. SetIndex, ToLeft and ToRight move the
 * selection and scroll the window just far enough to keep it visible. A user click sets the index
 * from the toggle's position in the window. Changes are published through a ReactiveProperty.
 * Initialize must run, either from Start or by hand, before the index is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public class CommonNumberToggleGroup : MonoBehaviour
    {
        [SerializeField] private int count = 12;
        [SerializeField] private int togglesCount = 6;
        [SerializeField] private CommonNumberToggle togglePrefab;

        private List<CommonNumberToggle> toggles = new List<CommonNumberToggle>();
        
        /// <summary>
        /// The first index the window shows; toggle i displays number displayIndex + i + 1.
        /// </summary>
        private int displayIndex = 0;
        
        private int currentToggleIndex = 0;
        
        private ReactiveProperty<int> index = new ReactiveProperty<int>(0);
        public IObservable<int> OnIndexChanged => index;

        public int Index
        {
            get
            {
                return index.Value;
            }
            set
            {
                SetIndex(value);
            }
        }

        [SerializeField] private bool autoInitialize = true;

        public void ToLeft()
        {
            SetIndex(Index - 1);
        }

        public void ToRight()
        {
            SetIndex(Index + 1);
        }

        private void SetIndex(int newIndex)
        {
            // Out-of-range values are ignored, so ToLeft at 0 and ToRight at count - 1 do nothing.
            if (newIndex < 0 || count <= newIndex)
            {
                return;
            }
            if (newIndex < displayIndex)
            {
                SetDisplayIndex(newIndex);
            }
            else if (displayIndex + togglesCount <= newIndex)
            {
                // With 6 toggles showing indices 0 to 5, moving to 6 sets the window start to 6 -
                // 6 + 1 = 1, so labels read 2 to 7 and toggle 5 is selected.
                SetDisplayIndex(newIndex - togglesCount + 1);
            }
            SetToggleIndex(newIndex - displayIndex);
        }

        private void SetDisplayIndex(int newDisplayIndex)
        {
            displayIndex = newDisplayIndex;
            for(var i = 0; i < toggles.Count; ++i)
            {
                toggles[i].SetNumber(displayIndex + i + 1);
            }
        }

        private void SetToggleIndex(int toggleIndex)
        {
            // Turning the toggle on fires its listener, which writes the same index, and
            // ReactiveProperty emits only once for it.
            toggles[toggleIndex].GetComponent<Toggle>().isOn = true;
            currentToggleIndex = toggleIndex;
            // When the window scrolls but the same toggle stays on, no toggle event fires, so this
            // line is what reports the new index.
            index.Value = currentToggleIndex + displayIndex;
        }

        private void OnToggleValueChanged(int toggleIndex)
        {
            currentToggleIndex = toggleIndex;
            index.Value = currentToggleIndex + displayIndex;
        }

        public void Initialize(int count, int togglesCount)
        {
            this.count = count;
            // The toggle count is capped at count, e.g. count 3 with 6 requested creates 3
            // toggles.
            this.togglesCount = Mathf.Min(count, togglesCount);

            var group = gameObject.AddComponent<ToggleGroup>();
            for(var i = 0; i < this.togglesCount; ++i)
            {
                var toggleIndex = i;
                var toggle = Instantiate(togglePrefab, transform);
                var toggleComponent = toggle.GetComponent<Toggle>();
                // Only the first toggle starts on, matching the initial index of 0.
                toggleComponent.isOn = (toggleIndex == 0);
                toggleComponent.group = group;
                toggleComponent.onValueChanged.AddListener((isOn) =>
                {
                    if(isOn)
                        OnToggleValueChanged(toggleIndex);
                });

                toggles.Add(toggle);
            }
            SetDisplayIndex(0);

            transform.GetChild(1)?.SetAsLastSibling();
        }

        private void Start()
        {
            // With autoInitialize off, a caller supplies its own counts through Initialize;
            // running both would create a second set of toggles.
            if (autoInitialize)
                Initialize(count, togglesCount);
        }
    }
}
