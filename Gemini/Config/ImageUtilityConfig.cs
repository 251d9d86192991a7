/*
 * Places a unit's stand image in a UI window using the per-unit offsets from its view settings.
 * SetResourceViewSettingPivot writes the pivot and anchoredPosition directly onto an Image's
 * RectTransform. GetImageCenter and GetImagePivot only compute values: first the center in window
 * space, then that point divided by the texture size to give a pivot. All three use the fixed
 * window values 802 and -303, and the Sprite overload is an extension method that passes on the
 * sprite texture's pixel size.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Resource;

namespace Gemini.Config
{
    /// <summary>
    /// Imageユーティリティ設定値を扱うクラス
    /// </summary>
    public static class ImageUtilityConfig
    {
        /// <summary>
        /// ユニット表示設定の管理画面のウィンドウの横サイズ
        /// </summary>
        private const float ManageWindowWidth  = 802;

        /// <summary>
        /// ユニット表示設定の管理画面のウィンドウの高さサイズ
        /// </summary>
        private const float ManageWindowHeight = -303;

        /// <summary>
        /// ユニット表示設定の基準座標
        /// </summary>
        public static Vector2 ViewSettingPivotCenter = new Vector2(0.5f, 1.0f);

        /// <summary>
        /// ユニット表示設定をイメージのピボットや位置座標に反映させる
        /// </summary>
        /// <param name="unitViewEntity">対象ユニットの表示設定情報</param>
        /// <param name="image">処理対象のイメージ</param>
        /// <param name="isAnotherOffset">位置設定のタイプ</param>
        /// <param name="isProfileOffset">位置設定タイプ2</param>
        /// <param name="correctionX">X座標を補正するなら補正値</param>
        /// <param name="correctionY">Y座標を補正するなら補正値</param>
        public static void SetResourceViewSettingPivot(ResourceViewSettingEntity unitViewEntity, Image image, bool isAnotherOffset, bool isProfileOffset, float correctionX = 1.0f, float correctionY = 1.0f)
        {
            // x and y stay zero when the entity is null, so the image is then placed from the
            // window constants alone.
            float x = 0;
            float y = 0;

            //補正値のかけ合わせ
            if (unitViewEntity != null)
            {
                int offsetX;
                int offsetY;

                // isProfileOffset takes priority and selects the third pair; isAnotherOffset alone
                // selects the second pair; if neither is set, the first pair is used.
                if(isAnotherOffset  && !isProfileOffset)
                {
                    offsetX = unitViewEntity.StandImageOffsetX2;
                    offsetY = unitViewEntity.StandImageOffsetY2;
                }
                else
                {
                    if(isProfileOffset)
                    {
                        offsetX = unitViewEntity.StandImageOffsetX3;
                        offsetY = unitViewEntity.StandImageOffsetY3;
                    }
                    else
                    {
                        offsetX = unitViewEntity.StandImageOffsetX;
                        offsetY = unitViewEntity.StandImageOffsetY;
                    }
                }

                // The corrections scale the integer offsets here and also scale the window terms
                // below.
                x = offsetX * correctionX;
                y = offsetY * correctionY;
            }
            Vector2 anchor = ViewSettingPivotCenter;
            float halfWidth = image.rectTransform.sizeDelta.x / 2.0f;
            // Example with corrections of 1: sizeDelta.x 400 gives halfWidth 200 and centerOffsetX
            // (802 - 200) / 2 = 301, so an offsetX of 50 ends at x = -251 and an offsetY of 20
            // ends at y = -283.
            float centerOffsetX = ((ManageWindowWidth  - halfWidth) / 2.0f) * correctionX;
            y += ManageWindowHeight * correctionY;
            // The pivot comes from the public, mutable ViewSettingPivotCenter, so reassigning that
            // field changes every later call.
            image.rectTransform.pivot = anchor;
            image.rectTransform.anchoredPosition =new Vector2((x - centerOffsetX), y);
        }

        /// <summary>
        /// ユニット表示設定のシークバーを元にイメージサイズを取得する
        /// </summary>
        /// <param name="unitViewEntity">対象ユニットの表示設定情報</param>
        /// <param name="textureWidth">テクスチャの横幅</param>
        /// <param name="isAnotherOffset">位置設定のタイプ</param>
        /// <returns>イメージ中央移動分の座標</returns>
        public static Vector2 GetImageCenter(ResourceViewSettingEntity unitViewEntity, float textureWidth, bool isAnotherOffset)
        {
            // Only the first and second offset pairs can be reached here. The entity is read
            // without a null check, so it must be non-null.
            int offsetX = isAnotherOffset ? unitViewEntity.StandImageOffsetX2 : unitViewEntity.StandImageOffsetX;
            int offsetY = isAnotherOffset ? unitViewEntity.StandImageOffsetY2 : unitViewEntity.StandImageOffsetY;
            // Example: textureWidth 400, offsetX 50 and offsetY 20 give x = 0.5 * (802 + 200) - 50
            // = 451 and y = 20 + 303 = 323.
            return new Vector2(0.5f * (ManageWindowWidth + 0.5f * textureWidth) - offsetX, offsetY - ManageWindowHeight);
        }

        /// <summary>
        /// ユニット表示設定のシークバーを元にイメージピボットを取得する
        /// </summary>
        /// <param name="unitViewEntity">対象ユニットの表示設定情報</param>
        /// <param name="textureWidth">テクスチャの横幅</param>
        /// <param name="textureHeight">テクスチャの高さ</param>
        /// <param name="isAnotherOffset">位置設定のタイプ</param>
        /// <returns>イメージの中央座標</returns>
        public static Vector2 GetImagePivot(ResourceViewSettingEntity unitViewEntity, float textureWidth, float textureHeight, bool isAnotherOffset)
        {
            var center = GetImageCenter(unitViewEntity, textureWidth, isAnotherOffset);
            // With textureHeight 600 the example gives (451 / 400, 1 - 323 / 600), about (1.13,
            // 0.46). A zero width or height yields infinity or NaN, because float division does
            // not throw.
            return new Vector2(center.x / textureWidth, 1.0f - center.y / textureHeight);
        }
        /// <summary>
        /// Uses the first offset pair by default and takes the size of the whole texture, not the
        /// sprite's own rect.
        /// </summary>
        public static Vector2 GetImagePivot(this ResourceViewSettingEntity unitViewEntity, Sprite sprite, bool isAnotherOffset = false)
        {
            return GetImagePivot(unitViewEntity, sprite.texture.width, sprite.texture.height, isAnotherOffset);
        }
    }
}
