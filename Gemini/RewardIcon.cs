/*
 * Fills a reward slot with one icon chosen from the reward. With no ResourceId it builds a unit,
 * guardian or item icon from the first reward item. With a ResourceId it loads the reward image
 * asynchronously and shows it in a tap-disabled item icon. Load returns at once and the icon
 * appears later, so IconRectTransform stays null until then, and also when a null reward or an
 * empty item list leaves the slot blank. Each Load call adds another child icon.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using System.Linq;
using GeServerAgent.Utility;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UniRx;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// 素材などの報酬が入るアイコン
    /// </summary>
    public class RewardIcon : MonoBehaviour
    {
        [SerializeField]
        RectTransform rectTransform;

        private RectTransform _iconRectTransform;

        public RectTransform IconRectTransform
        {
            get { return this._iconRectTransform; }
        }

        public void Load(RewardEntity reward)
        {
            if (reward == null)
            {
                return;
            }
            // Loading runs through a subscription tied to this object so its lifetime is linked to
            // the component.
            Observable.ReturnUnit().Subscribe(async _ =>
            {
                await LoadAsync(reward);
            }).AddTo(this);
        }

        private async Task LoadAsync(RewardEntity reward)
        {
            Sprite sprite = null;
            // Only the image path uses this rarity; the entity-based icons pick their own.
            var rewardRarity = Rarity.Gold;
            // 報酬画像が登録されてない場合はモンスターやアイテム等のアイコンを表示
            if (string.IsNullOrEmpty(reward.ResourceId))
            {
                // Only the first reward item is shown, and with no items the slot stays empty.
                var item = reward.Items.FirstOrDefault();
                if (item ==  null)
                {
                    return;
                }
                
                if(item.ItemType == ItemType.Unit)
                {
                    // The unit icon goes under the serialized rectTransform, not under this
                    // object's own transform.
                    var unitIcon = UnitIcon.GetInstance(UnitService.Instance.CreateEmptyUnitEntity(item.Id, 0, 1), rectTransform, true, false);
                    var iconRectTransform= unitIcon.gameObject.GetComponent<RectTransform>();
                    iconRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                    iconRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                    // Unit icons are centred and fixed at 110 by 110 inside the slot.
                    iconRectTransform.sizeDelta = new Vector2(110, 110);
                    unitIcon.gameObject.SetActive(true);
                    this._iconRectTransform = unitIcon.transform as RectTransform;
                }
                else if(item.ItemType == ItemType.Guardian)
                {
                    var guardianEntity = GuardianService.Instance.MakeGuestGuardianEntity(item.Id, 0, 0);
                    // Guardian icons also go under rectTransform and are not resized here, unlike
                    // unit icons.
                    var guardianIcon = GuardianIcon.GetInstance(guardianEntity, rectTransform, GuardianIcon.UsingSituation.Quest);
                    guardianIcon.gameObject.SetActive(true);
                    this._iconRectTransform = guardianIcon.transform as RectTransform;
                }
                else
                {
                    if (item.ItemType == ItemType.FriendPoint)
                    {
                        // Overwrites the item's description so the popup shows the friend point
                        // cap.
                        item.Description = ("フレンドポイント" + string.Format("\r\n上限 {0}", LimitInfoService.Instance.LimitInfo.FriendPointLimit));
                    }
                    // Item icons are parented to this object's transform, unlike unit and guardian
                    // icons.
                    var itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(this.transform, item);
                    if (item.hasEquipmentPlusValue())
                    {
                        var maxPlusValue = AccessoryService.Instance.GetAccessoryMaxPlusValue(item.Id);
                        // An item at or above the accessory's maximum plus value keeps the default
                        // outline, and a lower value switches colour.
                        itemIcon.SetPulsValue(item.PlusValue, item.PlusValue >= maxPlusValue);
                    }
                    itemIcon.ShowItemQuantity(true);
                    this._iconRectTransform = itemIcon.transform as RectTransform;
                }
                return;
            }
            else
            {
                var baseItem = reward.Items.FirstOrDefault();
                sprite = await RewardImageSetting.CreateInstance(reward.ResourceId).Load();
                // The component may be destroyed while the image loads, so the icon is created
                // only if it still exists.
                if (this != null)
                {
                    var instance = Instantiate(CommonComponentPrefabCache.Instance.ItemIconPrefab, this.transform);
                    // Image rewards always use the Gold frame and have no entity, so their icons
                    // cannot be tapped.
                    instance.Refresh(sprite, rewardRarity);
                    this._iconRectTransform = instance.transform as RectTransform;

                    // The countdown comes from the first reward item when there is one; otherwise
                    // the date text is left as the prefab set it.
                    if (baseItem != null)
                    {
                        instance.SetLimitedDate(baseItem.StartAt, baseItem.EndAt);
                    }
                }

                return;
            }
        }
    }
}
