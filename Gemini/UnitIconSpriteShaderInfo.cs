/*
 * Configures a material whose shader has icon, frame and background texture slots and four
 * icon-border floats. Each setter assigns a texture to its slot and passes the sprite's rect to
 * the CalcSpriteAtlasTextureOffset helper, so the slot shows only that sprite's part of the atlas.
 * The getters map a BaseTextureType to the matching property name and ask the same helper for
 * rect, pixel size, offset or scaling. Each instance owns one helper, created in the constructor.
 */
using UnityEngine;

namespace Gemini
{
    public class UnitIconSpriteShaderInfo
    {
        private const string IconTexture = "_IconTex";
        /// <summary>
        /// The frame uses _MainTex, the property Unity treats as a material's main texture.
        /// </summary>
        private const string FrameTexture = "_MainTex";
        private const string BackgroundTexture = "_BgTex";
        private const string IconBorderLeft = "_IconLeft";
        private const string IconBorderRight = "_IconRight";
        private const string IconBorderTop = "_IconTop";
        private const string IconBorderBottom = "_IconBottom";

        private static Vector4 defaultValue = new Vector4(0, 0, 0, 0);

        private CalcSpriteAtlasTextureOffset _calc;

        public UnitIconSpriteShaderInfo()
        {
            _calc = new CalcSpriteAtlasTextureOffset();
        }

        public void SetMainIconTexture(Material mat, Texture tex, Rect rect)
        {
            mat.SetTexture(IconTexture, tex);
            _calc.SetOffsetScaling(mat, IconTexture, rect);
        }

        public void SetIconFrameTexture(Material mat, Texture tex, Rect rect)
        {
            mat.SetTexture(FrameTexture, tex);
            _calc.SetOffsetScaling(mat, FrameTexture, rect);
        }

        public void SetIconBgTexture(Material mat, Texture tex, Rect rect)
        {
            mat.SetTexture(BackgroundTexture, tex);
            _calc.SetOffsetScaling(mat, BackgroundTexture, rect);
        }

        /// <summary>
        /// The Vector4 packs the borders as x left, y right, z top and w bottom.
        /// </summary>
        public void SetIconBorderLine(Material mat, Vector4 val)
        {
            mat.SetFloat(IconBorderLeft, val.x);
            mat.SetFloat(IconBorderRight, val.y);
            mat.SetFloat(IconBorderTop, val.z);
            mat.SetFloat(IconBorderBottom, val.w);
        }

        public Vector4 GetTexureRect(Material mat, Rect rect, BaseTextureType textureType)
        {
            // The mapped property name selects which slot's texture the helper measures.
            return _calc.GetTextureRect(mat, rect, GetName(textureType));
        }

        public Vector2 GetTexturePixels(Material mat, BaseTextureType textureType)
        {
            return _calc.GetTexturePixels(mat, GetName(textureType));
        }

        public Vector2 GetOffset(Material mat, BaseTextureType textureType)
        {
            return _calc.GetOffset(mat, GetName(textureType));
        }

        public Vector2 GetScaling(Material mat, BaseTextureType textureType)
        {
            return _calc.GetScaling(mat, GetName(textureType));
        }

        private string GetName(BaseTextureType baesTexture)
        {
            // Background and any value that is not Icon or Frame both resolve to the background
            // slot.
            switch (baesTexture)
            {
                case BaseTextureType.Icon:
                    return IconTexture;

                case BaseTextureType.Frame:
                    return FrameTexture;

                case BaseTextureType.Background:
                default:
                    return BackgroundTexture;
            }
        }
    }
}
