/*
 * Resolves item, present, reward and shop images for Unity UI. Most paths take an ItemType and a
 * resource id. GetSpriteAtlas picks a cached atlas from the SpriteAtlasCache singleton,
 * GetSpriteName maps the id to a sprite name in that atlas, and GetImageSetting is the fallback
 * when the atlas is null. Present and reward loaders first find a resource id through ItemService,
 * and the shop helpers use the shop item's own id or fall back to the item master. GetImageUrl
 * instead builds a CDN URL from AssetBundleConfig and a directory chosen per item type.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Present;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using Gemini.Config;
using Gemini.Resource.Cache;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public static class ItemUtil
    {
        /// <summary>
        /// アイテムの画像を設定する
        /// </summary>
        public static void LoadItemImage(Image image, IItemEntity item, bool enableCache = true)
        {
            // Delegates with the entity's own type and resource id, so item must not be null.
            LoadItemImage(image, item.ItemType, item.ResourceId, enableCache);
        }

        /// <summary>
        /// アイテムの画像を設定する
        /// </summary>
        public static void LoadItemImage(Image image, ItemType itemType, string resourceId, bool enableCache = true)
        {
            // Clearing the sprite first leaves the image blank while a lazy load is pending, and
            // keeps it blank if neither an atlas nor a setting is found.
            image.sprite = null;

            var atlas = GetSpriteAtlas(itemType);
            if (atlas != null)
            {
                // With an atlas the sprite is looked up synchronously and the method returns; a
                // name missing from the atlas gives a null sprite.
                image.sprite = atlas.GetSprite(GetSpriteName(itemType, resourceId));
                return;
            }

            // アトラスが無い場合は個別の画像設定を取得
            var setting = GetImageSetting(itemType, resourceId);
            // The caller's cache flag is passed on, with no completion callback.
            setting?.LazyLoadTo(image, enableCache, null);
        }

        /// <summary>
        /// Async counterpart that returns the sprite instead of assigning it, and yields null when
        /// neither an atlas nor an image setting is available.
        /// </summary>
        public static async Task<Sprite> LoadItemImageAsync(ItemType itemType, string resourceId)
        {
            var atlas = GetSpriteAtlas(itemType);
            if (atlas != null)
            {
                return atlas.GetSprite(GetSpriteName(itemType, resourceId));
            }

            // アトラスが無い場合は個別の画像設定を取得
            var setting = GetImageSetting(itemType, resourceId);
            return setting != null ? await setting.Load() : null;
        }

        public static SpriteAtlas GetSpriteAtlas(ItemType itemType)
        {
            // Trading and HP recovery items share one atlas; CommonFrame and every unlisted type
            // use the general icon atlas.
            return itemType switch
            {
                ItemType.Accessory => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.AccessoryIconAtlas,
                ItemType.Guardian => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.GuardianIconAtlas,
                ItemType.EnhanceItem => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.EnhanceIconAtlas,
                ItemType.TradingItem => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.ItemIconAtlas,
                ItemType.RecoveryHpItem => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.ItemIconAtlas,
                ItemType.CommonFrame => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas,
                ItemType.RecoveryStaminaItem => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.FoodIconAtlas,
                ItemType.Seafood => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.SeafoodIconAtlas,
                ItemType.FishingBait => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.FishingBaitIconAtlas,
                ItemType.StaminaExpansionItem => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.ExpansionItemIconAtlas,
                ItemType.StatusRaisingItem => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.StatusRaisingIconAtlas,
                _ => SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas
            };
        }

        public static string GetSpriteName(ItemType itemType, string resourceId)
        {
            // Must stay in step with GetSpriteAtlas, since this name is looked up in the atlas
            // that method picks. CommonFrame uses the id itself, or "item_unknown" when the id is
            // null, and unlisted types use the id unchanged.
            return itemType switch
            {
                ItemType.Accessory => AccessoryImageConfig.GetFaceSpriteName(resourceId),
                ItemType.Guardian => GuardianImageConfig.GetFaceSpriteName(resourceId),
                ItemType.EnhanceItem => EnhanceItemImageConfig.GetSpriteName(resourceId),
                ItemType.TradingItem => ItemImageConfig.GetSpriteName(resourceId),
                ItemType.RecoveryHpItem => ItemImageConfig.GetSpriteName(resourceId),
                ItemType.CommonFrame => resourceId ?? "item_unknown",
                ItemType.RecoveryStaminaItem => FoodImageConfig.GetSpriteName(resourceId),
                ItemType.Seafood => SeafoodImageConfig.GetSpriteName(resourceId),
                ItemType.FishingBait => FishingBaitImageConfig.GetSpriteName(resourceId),
                ItemType.StaminaExpansionItem => ExpansionItemImageConfig.GetSpriteName(resourceId),
                ItemType.StatusRaisingItem => StatusRaisingItemImageConfig.GetSpriteName(resourceId),
                _ => resourceId
            };
        }

        private static IImageSetting GetImageSetting(ItemType itemType, string resourceId)
        {
            return itemType switch
            {
                ItemType.Accessory => null,
                ItemType.Guardian => null,
                ItemType.EnhanceItem => null,
                ItemType.TradingItem => null,
                ItemType.RecoveryHpItem => null,
                ItemType.CommonFrame => null,
                ItemType.RecoveryStaminaItem => null,
                ItemType.Seafood => null,
                ItemType.FishingBait => null,
                ItemType.StaminaExpansionItem => null,
                ItemType.StatusRaisingItem => null,
                _ => null
            };
        }

        /// <summary>
        /// プレゼントの画像を設定する
        /// </summary>
        public static void LoadPresentImage(Image image, PresentEntity present)
        {
            // resourceId stays null when the present has no SubId or the master lookup returns
            // null, and the type's atlas is then searched with a null id.
            string resourceId = null;
            if (present.SubId != null)
            {
                // Quantity is cast to int for the master lookup.
                var presentItem = ItemService.Instance.GetMasterItem(present.ItemType, present.SubId.Value, (int)present.Quantity);
                if (presentItem != null)
                {
                    resourceId = presentItem.ResourceId;
                }
            }
            LoadItemImage(image, present.ItemType, resourceId);
        }

        /// <summary>
        /// 報酬の画像を設定する
        /// </summary>
        public static async Task<Sprite> LoadRewardImageAsync(long rewardId)
        {
            // Looks the reward up by id and passes it on; a null result gives a null sprite.
            return await LoadRewardImageAsync(ItemService.Instance.GetReward(rewardId));
        }

        public static async Task<Sprite> LoadRewardImageAsync(RewardEntity reward)
        {
            if (reward == null)
                return null;

            // Without its own resource id the reward shows its first item's image: a reward with
            // an empty ResourceId and items [A, B] shows A's icon, and no items gives null.
            if (string.IsNullOrEmpty(reward.ResourceId))
            {
                var item = reward.Items.FirstOrDefault();
                if (item == null)
                    return null;

                return await LoadItemImageAsync(item.ItemType, item.ResourceId);
            }
            // A reward with its own resource id uses RewardImageSetting instead of the item
            // atlases.
            return await RewardImageSetting.CreateInstance(reward.ResourceId).Load();
        }

        public static void LoadRewardImage(Image image, long rewardId)
        {
            var reward = ItemService.Instance.GetReward(rewardId);
            LoadRewardImage(image, reward);
        }

        /// <summary>
        /// 報酬の画像を設定する
        /// </summary>
        public static void LoadRewardImage(Image image, RewardEntity reward)
        {
            // Running the async load inside a subscription keeps this method void. The sprite is
            // assigned only when the load finishes, and the null check covers an Image destroyed
            // in the meantime, because Unity objects compare equal to null after destruction.
            Observable.ReturnUnit().Subscribe(async _ =>
            {
                var sprite = await LoadRewardImageAsync(reward);
                if (image != null)
                {
                    image.sprite = sprite;
                }
            });
        }

        /// <summary>
        /// ショップのアイテムの画像を設定する
        /// </summary>
        public static void LoadShopItemImage(Image itemImage, ShopItemEntity shopItem, Action loadFinishAction = null)
        {
            // ShopItem 管理の ResourceId が空だったらItem マスターの ResourceId を使う
            if (string.IsNullOrEmpty(shopItem.ResourceId))
            {
                // The master item's type and resource id replace the shop item's. The callback
                // fires at once, even when the image is still lazy loading.
                var masterItem = Model.Item.GetMasterItem(shopItem.ItemType, shopItem.SubId);
                LoadItemImage(itemImage, masterItem.ItemType, masterItem.ResourceId);
                loadFinishAction?.Invoke();
                return;
            }
            // Otherwise the shop icon is lazy loaded with caching on, and the callback runs from
            // the load's completion handler.
            var setting = ShopItemIconImageSetting.CreateInstance(shopItem.ResourceId);
            setting.LazyLoadTo(itemImage, true, _ => loadFinishAction?.Invoke());
        }

        /// <summary>
        /// Shopで使用するアイテムの画像URLを返却する
        /// </summary>
        public static string GetImageUrl(ShopItemEntity ItemPrice)
        {
            // A shop item with its own resource id goes to the ShopItem directory, with the id as
            // the file name.
            if (!string.IsNullOrEmpty(ItemPrice.ResourceId))
            {
                return GetOriginalImageUrl(ImageDirectoryType.ShopItem, ItemPrice.ResourceId);
            }

            // Otherwise the URL comes from the master item; this lookup passes Quantity, unlike
            // the one in LoadShopItemImage.
            var item = Model.Item.GetMasterItem(ItemPrice.ItemType, ItemPrice.SubId, ItemPrice.Quantity);
            ImageDirectoryType imageDirectoryType = GetCorrespondingImageDirectoryType(item.ItemType);
            string resourceId = item.ResourceId;

            // Only files in the common item directory get ".png" appended here. A Coin with
            // resource id "x" becomes ".../CommonItem/x.png", while other directories use the id
            // as given.
            if (imageDirectoryType == ImageDirectoryType.CommonItem)
            {
                resourceId += ".png";
            }
            return GetOriginalImageUrl(imageDirectoryType, resourceId);
        }

        private static ImageDirectoryType GetCorrespondingImageDirectoryType(ItemType itemType)
        {
            // Unlisted types fall back to the Item directory, the same one trading and HP recovery
            // items use.
            switch (itemType)
            {
                case ItemType.Checkmark:
                case ItemType.FavoriteIcon:
                case ItemType.Coin:
                case ItemType.CommonFrame:
                case ItemType.LotteryTicket:
                    return ImageDirectoryType.CommonItem;
                case ItemType.TradingItem:
                case ItemType.RecoveryHpItem:
                    return ImageDirectoryType.Item;
                case ItemType.Accessory:
                    return ImageDirectoryType.Accessory;
                case ItemType.Guardian:
                    return ImageDirectoryType.Guardian;
                case ItemType.EnhanceItem:
                    return ImageDirectoryType.Enhance;
                case ItemType.RecoveryStaminaItem:
                    return ImageDirectoryType.Food;
                case ItemType.Seafood:
                    return ImageDirectoryType.Seafood;
                case ItemType.FishingBait:
                    return ImageDirectoryType.FishingBait;
                case ItemType.StaminaExpansionItem:
                    return ImageDirectoryType.ExpansionItem;
                case ItemType.StatusRaisingItem:
                    return ImageDirectoryType.StatusRaisingItem;
                default:
                    return ImageDirectoryType.Item;
            }
        }

        private static string GetOriginalImageUrl(ImageDirectoryType imageDirectoryType, string resourceId)
        {
            var bundleRoot = Config.AssetBundleConfig.GetCdnRoot();

            // The enum member's name is the directory segment, so renaming a member changes the
            // URLs. For example, root R, Food and id "a" give
            // R/public/original_assets/image/Food/a.
            return bundleRoot + "/public/original_assets/image/" + imageDirectoryType.ToString() + "/" + resourceId;
        }

        public static Sprite GetFrame(Rarity? rarity)
        {
            // Null and unlisted rarities fall back to the bronze frame, and the sprite comes from
            // the general icon atlas in every case.
            var frame = rarity switch
            {
                Rarity.Bronze => "item_bronze_frame",
                Rarity.Silver => "item_silver_frame",
                Rarity.Gold => "item_gold_frame",
                Rarity.Rainbow => "item_rainbow_frame",
                _ => "item_bronze_frame"
            };
            return SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas.GetSprite(frame);
        }

        public static Sprite GetBack(Rarity? rarity, bool isReward=false)
        {
            // Uses the same rarity mapping and bronze fallback as GetFrame, but picks background
            // sprites.
            var frame = rarity switch
            {
                Rarity.Bronze => "item_bronze_bg",
                Rarity.Silver => "item_silver_bg",
                Rarity.Gold => "item_gold_bg",
                Rarity.Rainbow => "item_rainbow_bg",
                _ => "item_bronze_bg"
            };
            return SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas.GetSprite(frame);
        }

        public static bool IsItemTypeEquipmentIcon(ItemType itemType)
        {
            // Only accessories and guardians count as equipment icons.
            return itemType == ItemType.Accessory || itemType == ItemType.Guardian;
        }

        /// <summary>
        /// Member names double as URL directory names in GetOriginalImageUrl.
        /// </summary>
        public enum ImageDirectoryType
        {
            Accessory,
            Guardian,
            Enhance,
            ExpansionItem,
            FishingBait,
            Food,
            Item,
            Seafood,
            ShopItem,
            CommonItem,
            StatusRaisingItem,
        }
    }
}
