/*
 * Controls one item category tab. SetTab stores the category and writes its name into both the on
 * and off labels. Switch shows exactly one of the two buttons. The quantity calls go to an
 * IconPanel badge, which hides itself for zero or negative counts, or is hidden directly through
 * HideQuantity.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using Gemini.Resource.Sound;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// アイテムカテゴリプレハブの表示を制御するコンポーネント
    /// </summary>
    public class ItemCategoryTabPrefab : MonoBehaviour
    {
        [SerializeField]
        private IconPanel iconPanel = null;

        [SerializeField]
        private Button onButton = null;

        [SerializeField]
        private Button offButton = null;
        
        [SerializeField]
        private Text tabNameOn = null;
        
        // TabNameのOff
        [SerializeField]
        private Text tabNameOff = null;

        public Button OffButton { get { return offButton; } }

        /// <summary>
        /// This stays null until SetTab is called, and ItemCategory returns it as it is.
        /// </summary>
        private ItemCategoryEntity itemCategory;

        public ItemCategoryEntity ItemCategory { get { return itemCategory;} }

        public void SetTab(ItemCategoryEntity category)
        {
            itemCategory = category;
            tabNameOn.text = category.Name;
            tabNameOff.text = category.Name;
        }

        public void SetQuantity(int quantity)
        {
            iconPanel.SetQuantity(quantity);
        }
        
        public void HideQuantity()
        {
            // Deactivates the badge object directly, unlike SetQuantity, which lets IconPanel
            // decide.
            iconPanel.gameObject.SetActive(false);
        }
        
        public void Switch(bool isOn)
        {
            // The on and off buttons are always set to opposite states, so only one is visible
            // after each call.
            onButton.gameObject.SetActive(isOn);
            offButton.gameObject.SetActive(!isOn);
        }
    }
}
