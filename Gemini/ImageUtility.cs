/*
 * Sets a stand sprite onto a UI Image at the sprite's pixel size and applies the pivot and offset
 * from a view setting. A static counter shared by every call releases unused assets through
 * Resources.UnloadUnusedAssets on every tenth call that allows it. The other methods load enemy
 * stand and face sprites by choosing an image-setting factory based on UnitType. For faces, the
 * EnemyEntity overload sends Enemy units to the id-and-variation overload, which reads a cached
 * sprite. It sends every other type to the string overload, where only Monster loads anything.
 */
using System;
using System.Threading.Tasks;
using Gemini.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Enemy;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// Image関係でUIMasterプロジェクトに依存するUtilityクラス
    /// </summary>
    public static class ImageUtility
    {

        #region 定数

        /// <summary>
        /// キャラ立ち絵表示倍率
        /// </summary>
        public const float characterPerspective = 220.0f;

        /// <summary>
        /// リソースアンロード最大回数
        /// </summary>
        private const int ResourceUnloadCount = 10;

        #endregion

        #region フィールド

        /// <summary>
        /// リソース解放回数
        /// </summary>
        private static int _resourceUnloadCount = 0;

        #endregion

        #region メソッド

        /// <summary>
        /// キャラ立ち絵 UIにセットする ResourceViewSettingを設定
        /// </summary>
        public static void SetStandImage(this Image standImage, Sprite standSprite, ResourceViewSettingEntity unitResourceViewSetting, bool isAnotherOffset = false, bool allowResourceUnload = true, Vector2? pivot = null, bool isProfileOffset= false)
        {
            // When no sprite is passed, the one already on the image is reused, so a null call
            // reapplies size and pivot to the current sprite. If both are null, an error is logged
            // and the method returns before the unload counter is touched.
            if (standSprite == null)
            {
                standSprite = standImage.sprite;
                if (null == standSprite)
                {
                    GeLogger.Error("standSprite and standImage.sprite is null");
                    return;
                }
            }

            //アセットから取得したスプライトのサイズを適用
            var w = standSprite.rect.width;
            // These are the sprite's pixel rect dimensions, which become the final size of the
            // RectTransform.
            var h = standSprite.rect.height;

            // RTの中に基準の大きさのアセットをはりこんで、それを中心に180をかけた値を表示するという技法
            var uiHeight = standImage.rectTransform.rect.height;
            standImage.sprite = standSprite;
            standImage.SetNativeSize();
            // Setting sizeDelta after SetNativeSize overrides whatever SetNativeSize produced, so
            // a 512x1024 sprite always ends up with sizeDelta (512, 1024).
            standImage.rectTransform.sizeDelta = new Vector2(w, h);
            // Pivot and offset from the view setting are applied last, after the size is fixed;
            // isAnotherOffset and isProfileOffset are only passed through to the config.
            ImageUtilityConfig.SetResourceViewSettingPivot(unitResourceViewSetting, standImage, isAnotherOffset, isProfileOffset);

            //リソース解放回数をカウントして一定値で解放するようにしてモッサリを防止する。
            ++_resourceUnloadCount;
            // The counter grows on every successful call, even when unloading is not allowed.
            // Unloading waits for a call that allows it, so nine calls with false followed by one
            // with true reach 10 and unload on that last call.
            if (allowResourceUnload && _resourceUnloadCount >= ImageUtility.ResourceUnloadCount)
            {
                // Reset happens before the unload, so the next unload needs another ten counted
                // calls; the operation returned by UnloadUnusedAssets is not awaited.
                _resourceUnloadCount = 0;
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// 敵用の立ち絵を取ってくる
        /// </summary>
        /// <returns>The enemy stand async.</returns>
        /// <param name="enemyEntity">Enemy entity.</param>
        public static async Task<Sprite> LoadEnemyStandAsync(EnemyEntity enemyEntity)
        {
            // Enemy uses the enemy id with variation 0, Monster uses the resource id plus the
            // enemy id, and Guardian uses the resource id alone; any other type returns null
            // without loading.
            switch (enemyEntity.UnitType)
            {
                case UnitType.Enemy:
                    {
                        return await UnitStandImageSetting.CreateInstance((long)enemyEntity.EnemyId, 0).Load(true);
                    }
                case UnitType.Monster:
                    {
                        return await MonsterStandImageSetting.CreateInstance(enemyEntity.ResourceId, (long)enemyEntity.EnemyId).Load(true);;
                    }
                case UnitType.Guardian:
                    {
                        return await GuardianStandImageSetting.CreateInstance(enemyEntity.ResourceId).Load(true);;
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// 敵用の顔抜きを取ってくる
        /// </summary>
        /// <returns>The enemy face async.</returns>
        /// <param name="unitType">Unit type.</param>
        /// <param name="unitId">Unit id.</param>
        /// <param name="variationNumber">Variation number.</param>
        public static async Task<Sprite> LoadEnemyFaceAsync(UnitType unitType, long unitId, int variationNumber)
        {
            switch (unitType)
            {
                case UnitType.Enemy:
                {
                    // Enemy faces come from the cache synchronously, so this branch finishes
                    // without an asynchronous load.
                    return UnitFaceImageSetting.CreateInstance(unitId, variationNumber).GetCachedSprite();
                }
                default:
                {
                    // Non-Enemy types pass the numeric id as a string to the resource-id overload,
                    // where only Monster produces a sprite.
                    return await LoadEnemyFaceAsync(unitType, unitId.ToString());
                }
            }
        }

        /// <summary>
        /// 敵用の顔抜きを取ってくる
        /// </summary>
        /// <returns>The enemy face async.</returns>
        /// <param name="unitType">Unit type.</param>
        /// <param name="resourceId">Resource id.</param>
        public static async Task<Sprite> LoadEnemyFaceAsync(this UnitType unitType, string resourceId)
        {
            // Only Monster is loaded here; Enemy, Guardian and every other type get null.
            switch (unitType)
            {
                case UnitType.Monster:
                    {
                        return await MonsterFaceImageSetting.CreateInstance(resourceId).Load(true);
                    }
                default:
                    {
                        return null;
                    }
            }
        }
        /// <summary>
        /// 敵用の顔抜きを取ってくる
        /// </summary>
        /// <returns>The enemy face async.</returns>
        /// <param name="enemyEntity">Enemy entity.</param>
        public static async Task<Sprite> LoadEnemyFaceAsync(EnemyEntity enemyEntity)
        {
            switch (enemyEntity.UnitType)
            {
                case UnitType.Enemy:
                    {
                        // Enemy faces always use variation 0, which leads to the cached lookup
                        // keyed by EnemyId.
                        var variationNumber = 0;
                        return await LoadEnemyFaceAsync(enemyEntity.UnitType, (long)enemyEntity.EnemyId, variationNumber);
                    }
                case UnitType.Monster:
                    {
                        return await LoadEnemyFaceAsync(enemyEntity.UnitType, enemyEntity.ResourceId);
                    }
                default:
                    {
                        // Guardian and other types also take the resource-id overload, which
                        // returns null for everything except Monster.
                        return await LoadEnemyFaceAsync(enemyEntity.UnitType, enemyEntity.ResourceId);
                    }
            }
        }

        #endregion
    }
}
