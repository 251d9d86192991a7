/*
 * List of option item icons: AddIcon clones the serialized icon prefab, fills it from an entity
 * and registers it under the entity's Id as a string.
 */
using System;
using UnityEngine;

namespace Gemini
{
    // OptionItemのListクラス
    public class OptionItemList : ListBase
    {
        [SerializeField] private OptionItemIcon itemIcon;

        public override string DefaultEmptyText
        {
            get
            {
                return string.Empty;
            }
        }

        // アイテムアイコン追加
        public OptionItemIcon AddIcon(OptionItemEntity item)
        {
            var itemIcon = UnityEngine.Object.Instantiate(this.itemIcon);
            itemIcon.Refresh(item);
            _listBody.Add(item.Id.ToString(), itemIcon);
            return itemIcon;
        }
    }
}
