/*
 * On/off tab button that adds a label, a disabled state and an optional new-item badge to
 * OnOffButton. Disabled switches off the inherited button component and shows an overlay image,
 * and Enabled reverses both. setNewIcon does nothing when no badge image is assigned, so prefabs
 * without one work.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class HorizontalTabButton : OnOffButton
    {
        [SerializeField] private Text text = null;
        [SerializeField] private Image disabledImage = null;
        [SerializeField] private Image newIcon = null;

        public void SetText(string value)
        {
            text.text = value;
        }

        /// <summary>
        /// 無効にする。 
        /// </summary>
        public void Disabled()
        {
            // Turning off the component rather than the GameObject keeps the tab visible while
            // stopping clicks.
            button.enabled = false;
            disabledImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// 有効にする。 
        /// </summary>
        public void Enabled()
        {
            button.enabled = true;
            disabledImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// 新着アイコン表示設定。
        /// </summary>
        /// <param name="val">新着アイコン表示設定フラグ（表示：true, 非表示：false）</param>
        public void setNewIcon(bool val)
        {
            if (newIcon != null)
            {
                newIcon.gameObject.SetActive(val);
            }
        }
    }
}
