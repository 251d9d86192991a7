/*
 * Lists the items a construction requires, one row per requirement, each showing the required
 * count and how many the player holds. Money requirements are compared with the player's gold and
 * other items with the held quantity. A requirement whose entity cannot be found gets no row.
 */
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{

	public class HeadQuarterMaterialConfirmComponent : MonoBehaviour
	{

		[SerializeField] private ScrollRect scroll;

		[SerializeField] HeadQuarterMaterialConfirmItem itemPrefab;

        public void MakeItem(Sprite sprite,Rarity rarity, string name,int requiredCount,int count)
		{
			var item = Instantiate(itemPrefab, scroll.content);
			item.Initialize(sprite, rarity, name, requiredCount, count);
		}

		public void MakeItem(GeServerAgent.Model.Entity.ViewModel.Item.BaseItemEntity entity,int requiredCount,long possessionItemQuantity)
		{
			var item = Instantiate(itemPrefab, scroll.content);
			item.Initialize(entity, requiredCount, possessionItemQuantity);
		}

		public void Initialize(HeadQuarterModel hq, GeServerAgent.Model.Entity.ViewModel.HeadQuarter.HeadQuarterConstructionEntity construction)
		{
			foreach (var req in construction.RequiredItems)
			{
				GeServerAgent.Model.Entity.ViewModel.Item.BaseItemEntity entity;
				long count = 0;
				// For money, the row entity comes from master data and the held count is the gold
				// balance.
				if (req.ItemType == ItemType.MONEY)
				{
					entity = GeServerAgent.ServerProvider.Model.Item.GetMasterItem(req.ItemType, req.ItemId, 0);
					count = GeServerAgent.Model.Service.MoneyService.Instance.GetMoneyEntity().Gold;
				}
				else
				{
					// Non-money requirements must carry an ItemId, because Value is read directly.
					// A null entity gives a count of 0 and then produces no row.
					entity = GeServerAgent.ServerProvider.Model.Item.GetItem(req.ItemType, req.ItemId.Value, null);
					count = entity != null ? entity.Quantity : 0;
				}
				if (entity != null)
				{
					MakeItem(entity, req.Count, count);
				}
			}
		}
	}
}
