/*
 * Holds inspector references for one status-raising material row: the item, its icon, its name,
 * plus and minus buttons, and the selected and possessed counts; it has no behaviour of its own.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{

    /// <summary>
    /// ステータスアップの素材アイテムを表示
    /// </summary>
    public class PartyStatusRaisingMaterialPanel : MonoBehaviour
    {
        public StatusRaisingItemEntity itemEntity;
        public ItemIcon itemIcon;
        public Text nameText;
        public Button plusButton;
        public Button minusButton;
        public Text selectedCountText;
        public Text possessionCountText;
    }
}
