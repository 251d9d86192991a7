/*
 * Quantity badge that shows 1 to 99 and adds a plus marker above 99. A quantity of zero or less
 * hides the whole panel, and later calls never show it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class IconPanel : MonoBehaviour
    {
        [SerializeField]
        private Text numText = null;
        
        [SerializeField]
        private Image plus = null;

        public void SetQuantity(int quantity)
        {
            plus.gameObject.SetActive((quantity > 99));
            if (quantity <= 0)
            {
                gameObject.SetActive(false);
                return;
            }
            // For example, 150 shows "99" with the plus marker, and 5 shows "5" without it.
            numText.text = Mathf.Clamp(quantity, 1, 99).ToString();    
        }
        
    }
}
