/*
 * Builds a dropdown from plain UI parts. A main button opens an animated list panel over a
 * blocker, and each item is a button instantiated from a prefab. Choosing an item updates the
 * label, recolors the items and raises the change event. Selection is reported both through the
 * onValueChanged event and through a Subject that Awake wires to it. InitItems replaces the list
 * and reapplies the stored index, so it can be called again at runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gemini.Resource.Sound;
using Gemini.UI.Anim;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public class CommonDropdown : MonoBehaviour
    {
        private Color selectedColor
        {
            get{
                return Color.red;
            }
        }

        private Color unselectedColor
        {
            get
            {
                return Color.white;
            }
        }

        [SerializeField] private Button button;
        [SerializeField] private Text label;
        [SerializeField] private Graphic blocker;
        [SerializeField] private Button closeButton;
        [SerializeField] private CanvasGroup listPanel;
        [SerializeField] private Button listButtonPrefab;
        [SerializeField] private string[] items;
        [SerializeField] private int selectedIndex;
        /// <summary>
        /// True opens the list below the control; false opens it above.
        /// </summary>
        [SerializeField] private bool dropToBottom = true;

        private List<Text> listTexts = new List<Text>();
        /// <summary>
        /// Fed only by the handler Awake adds to onValueChanged; OnValueChangedAsObservable exposes
        /// this same stream.
        /// </summary>
        public Subject<int> onValueChangedAsObservable = new Subject<int>();
        
        
        public event Action<int> onValueChanged;
        public IObservable<int> OnValueChangedAsObservable => onValueChangedAsObservable;

        private void Awake()
        {
            button.onClick.AddListener(OnClickButton);
            closeButton.onClick.AddListener(OnClickCloseButton);
            
            // Added before InitItems raises the event for the first time; it also keeps
            // onValueChanged non-null, which SetSelectedIndex relies on when it invokes the event
            // directly.
            onValueChanged += (i) =>
            {
                onValueChangedAsObservable.OnNext(i);
            };

            InitItems(items);
        }

        public void InitItems(IEnumerable<string> items)
        {
            this.items = items.ToArray();
            // The old item objects are destroyed and the list is cleared before rebuilding, so
            // repeated calls do not stack duplicates.
            foreach(var listText in listTexts)
            {
                Destroy(listText.gameObject);
            }
            listTexts.Clear();
            int i = 0;
            foreach(var item in items)
            {
                // Copies the counter so that each click lambda captures its own index instead of
                // the shared loop variable.
                var index = i++;
                var listButton = Instantiate(listButtonPrefab, listPanel.transform);
                listButton.onClick.AddListener(() =>
                {
                    SelectedIndex = index;

                    HidePanel();
                });
                var listText = listButton.GetComponent<Text>();
                listText.text = item;
                listTexts.Add(listText);
            }
            // Bypasses the equality check in SelectedIndex, so the label, the colors and the
            // change event all refresh even when the index is unchanged.
            SetSelectedIndex(selectedIndex);
        }

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                // Picking the item that is already selected changes nothing and raises no event.
                if (selectedIndex != value)
                {
                    SetSelectedIndex(value);
                }
            }
        }

        private void SetSelectedIndex(int index)
        {
            selectedIndex = index;
            label.text = items[index];
            UpdateItemColors ();
            // Listeners are notified only after the label and colors already show the new choice.
            onValueChanged(selectedIndex);
        }

        private void UpdateItemColors()
        {
            for(var i= 0; i< listTexts.Count; i++)
            {
                listTexts[i].color = (selectedIndex == i)? selectedColor : unselectedColor;
            }
        }

        private void OnClickButton()
        {
            var se = SingletonMonoBehaviour<Gemini.Resource.Sound.AudioManager>.Instance;
            se.PlaySe(SystemSE.Button);
            
            ShowPanel();
        }

        private void OnClickCloseButton()
        {
            var se = SingletonMonoBehaviour<Gemini.Resource.Sound.AudioManager>.Instance;
            se.PlaySe(SystemSE.Button);
            
            HidePanel();
        }

        private void ShowPanel()
        {
            var camera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
            
#region 对方が言うには3.0fで良いが、それだと小さすぎるので、妥協して1.3fする
            var blockerRect =blocker.GetComponent<RectTransform>();
            blockerRect.SetWorldCornersToScreen(camera);
            blockerRect.SetWidth(blockerRect.rect.width * 1.3f);
            blockerRect.SetHeight(blockerRect.rect.height * 1.3f);
#endregion
            
            
            // 获取按下的按钮的矩形
            var buttonRect = transform as RectTransform;

            Vector3[] v = new Vector3[4];
            // 获取画布坐标
            buttonRect.GetWorldCorners(v);

            var listPanelRect = listPanel.GetComponent<RectTransform>();
            if (dropToBottom)
            {
                listPanelRect.anchorMin = listPanelRect.anchorMax = new Vector2(0.5f, 0f);
                listPanelRect.pivot = new Vector2(0.5f, 1f);
                // Corners 0, 1 and 2 are bottom-left, top-left and top-right, so centre minus half
                // the height is the midpoint of the bottom edge. For example, y values of 100 and
                // 140 give (100 + 140 - 40) / 2 = 100, and with the pivot at its top the panel
                // hangs below.
                listPanelRect.position = (v[0] + v[2] - (v[1] - v[0])) * 0.5f;
            }
            else
            {
                listPanelRect.anchorMin = listPanelRect.anchorMax = new Vector2(0.5f, 1f);
                listPanelRect.pivot = new Vector2(0.5f, 0f);
                // Adds half the height instead, which puts the panel's bottom pivot on the
                // control's top edge.
                listPanelRect.position = (v[0] + v[2] + (v[1] - v[0])) * 0.5f;
            }




            blocker.gameObject.SetActive(true);
            listPanel.gameObject.SetActive(true);
            // The list and close button stay non-interactable until the open animation completes
            // and its subscription turns them back on.
            listPanel.interactable = false;
            closeButton.interactable = false;

            blocker.Anim()
                .FadeTo(0.25f, 0.15f)
                .Subscribe();
            // The vertical animation offset is mirrored to match the drop direction.
            var y = dropToBottom ? -25 : 25;
            listPanel.Anim()
                .XformIn(new Vector2(0, y), 0, new Vector2(1f, 1.5f), 0.15f, easing: CurveUtil.Easing.QuintEaseInOut)
                .Subscribe(_ =>
                {
                    listPanel.interactable = true;
                    closeButton.interactable = true;
                });
        }

        private void HidePanel()
        {
            // Input is cut off at once, and the blocker and list are deactivated only when the
            // close animation finishes.
            listPanel.interactable = false;
            closeButton.interactable = false;

            blocker.Anim()
                .FadeTo(0f, 0.15f)
                .Subscribe();
            var y = dropToBottom ? 25 : -25;
            listPanel.Anim()
                .XformOut(new Vector2(0f, y), 0f, new Vector2(1f, 0.75f), 0.15f, CurveUtil.Easing.QuintEaseInOut)
                .Subscribe(_ =>
                {
                    blocker.gameObject.SetActive(false);
                    listPanel.gameObject.SetActive(false);
                });
        }
    }
}
