/*
 * Icon for one option item: Refresh writes the item's quantity and limit date into two text
 * fields, and selection changes do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    // OptionItemのIconクラス
    public class OptionItemIcon : IconBase
    {
        [SerializeField] private Text Quantity = null;
        [SerializeField] private Text Limit = null;

        // 再描画
        public void Refresh(OptionItemEntity item)
        {
            Initialize(item);
        }

        private void Initialize(OptionItemEntity item)
        {
            Quantity.text = $"神霊石　　{item.Quantity}個";
            // ToShortDateString follows the current culture, so the date format depends on device
            // settings.
            Limit.text = $"{item.LimitDate.ToShortDateString()}まで";
        }

        // 破棄
        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
