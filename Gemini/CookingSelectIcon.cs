/*
 * Shows one cooking choice as a quest-style icon. Initialize takes an item entity, builds its item
 * icon under the root object through the shared prefab cache, and copies the item's Id and Name
 * onto this icon. The icon key is that Id as a decimal string.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class CookingSelectIcon : QuestIconBase
    {
        [SerializeField]
        Text _cookingName;

        [SerializeField]
        GameObject itemIconRoot;

        [SerializeField]
        Button detailButton;

        public string CookingName
        {
            get
            {
                return _cookingName.text;
            }
            set
            {
                _cookingName.text = value;
            }
        }

        public GameObject ItemIconRoot
        {
            get
            {
                return itemIconRoot;
            }
        }

        public Button DetailButton
        {
            get
            {
                return detailButton;
            }
        }

        public override string GetIconKey()
        {
            return string.Format("{0}", Id);
        }

        /// <summary>
        /// After the icon is created it is refreshed with the same entity and its quantity label is
        /// turned on. Id is set here, and GetIconKey reads it, so a key taken before Initialize
        /// holds the default Id.
        /// </summary>
        public void Initialize(BaseItemEntity item)
        {
            ItemIcon icon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(
                itemIconRoot.transform,
                item,
                false,
                true
            );
            Id = item.Id;
            CookingName = item.Name;
            icon.Refresh(item);
            icon.ShowItemQuantity(true);
        }

        protected override void OnSelect() { }

        protected override void OnUnselect() { }
    }
}
