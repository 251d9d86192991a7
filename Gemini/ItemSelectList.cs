/*
 * Builds the selectable item icons: each added item entity gets an icon instantiated from the
 * prefab, goes into the item list, and is stored in the list body under a key.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// アイテム選択依頼リストクラス（初期表示のプレイヤー所持アイテム一覧など）
    /// </summary>
    public class ItemSelectList : ItemList
    {
        [SerializeField]
        protected ItemSelectIcon iconPrefab;

        public override string DefaultEmptyText
        {
            get { return "アイテムがありません"; }
        }

        public ItemSelectIcon AddIcon(
            BaseItemEntity itemEntity, string key = "")
        {
            var newIcon = Instantiate(iconPrefab);
            newIcon.Initialize(itemEntity);
            _itemList.Add(itemEntity);
            // An empty key falls back to the entity Id as text, so an entity with Id 42 is stored
            // under "42".
            key = (key == string.Empty) ? itemEntity.Id.ToString() : key;
            _listBody.Add(key, newIcon);
            return newIcon;
        }
    }
}
