/*
 * Item list for voting. AddIcon builds a vote cell, makes the item icon inside its IconRoot, and
 * records both the item and the cell, keyed by the item Id as text.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Item;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class VoteItemList : ItemList
    {
        [SerializeField]
        private VoteItemIcon iconPrefab;

        public VoteItemIcon AddIcon(IItemEntity itemEntity,long voteQuantity)
        {
           
            var icon = Instantiate(iconPrefab,null);
            var itemIcon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(icon.IconRoot, itemEntity);
            icon.Initialize(itemIcon,voteQuantity);
            // The item icon's own quantity is hidden because the cell shows the vote quantity
            // instead.
            itemIcon.IsItemQuantityShow = false;
            _itemList.Add(itemEntity);
            _listBody.Add(itemEntity.Id.ToString(), icon);

            return icon;
        }
    }
}
