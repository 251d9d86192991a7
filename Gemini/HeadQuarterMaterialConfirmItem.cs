/*
 * Renders one requirement row. The size-70 icon is built from either a sprite and rarity or an
 * item entity. The row then shows the name, the required and held counts, and a shortfall warning.
 */
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{

    public class HeadQuarterMaterialConfirmItem : MonoBehaviour
	{
		[SerializeField] MaterialRarityIconSet iconSet;

		[SerializeField] RectTransform iconTransform;

		[SerializeField] Text itemNameText;

		[SerializeField] Text warningText;

		[SerializeField] Text requiredCountText;

		[SerializeField] Text countText; // ユニットレベリングでは所持数 拠点施設工事では所持金

		public void Initialize(Sprite sprite, Rarity rarity, string itemName, int requiredCount, int count)
		{
			iconSet.MakeIcon(iconTransform, sprite, rarity, size: 70f);

			Initialize(itemName, requiredCount, count);
		}

		public void Initialize(GeServerAgent.Model.Entity.ViewModel.Item.BaseItemEntity entity, int requiredCount, long possessionItemQuantity)
		{
			iconSet.MakeIcon(iconTransform, entity, size: 70f);

			Initialize(entity.Name, requiredCount, possessionItemQuantity);
		}

		private void Initialize(string itemName, int requiredCount, long count)
		{
			itemNameText.text = itemName;
			requiredCountText.text = requiredCount.ToString();
			countText.text = count.ToString();

			// The shortfall is required minus held; e.g. required 5 and held 3 asks for 2 more,
			// while held 5 or more hides the warning object.
			if (requiredCount > count)
			{
				warningText.text = $"あと{requiredCount - count}個必要です";
			}
			else
			{
				warningText.gameObject.SetActive(false);
			}
		}
	}

}
