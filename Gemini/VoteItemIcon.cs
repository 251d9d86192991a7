/*
 * Vote cell for an item: it keeps a reference to the ItemIcon built under IconRoot and shows a
 * vote quantity in its point text. Initialize stores the icon and sets the quantity, and
 * SetQuantity can update the number later without touching the icon.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Security;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class VoteItemIcon : IconBase
    {
        [SerializeField]
        private Transform iconRoot;
        public Transform IconRoot { get { return iconRoot; } }

        [SerializeField]
        private Text point;

        public ItemIcon ItemIcon
        {
            get;
            private set;
        }

        public void Initialize(ItemIcon icon,long quantity)
        {
            this.ItemIcon = icon;
            SetQuantity(quantity);
        }

        public void SetQuantity(long quantity)
        {
            point.text = quantity.ToString();
        }

        protected override void OnSelect() { }

        protected override void OnUnselect() { }
    }
}
