/*
 * Converts a pixel rectangle inside a material's texture into UV offset and scale, so the material
 * shows one region of an atlas. Each conversion divides by the size of the texture in the named
 * property, so the rectangle must be given in that texture's pixels.
 */
using UnityEngine;
namespace Gemini
{ 
    public class CalcSpriteAtlasTextureOffset 
    {
        /// <summary>
        /// Sets the offset first and then the scale. Each half reads the texture size on its own.
        /// </summary>
        public void SetOffsetScaling(Material mat,  string propertyTextureName, Rect rect)
        {
            SetOffset( mat,propertyTextureName,rect.x, rect.y);
            SetScaling( mat,propertyTextureName,rect.width, rect.height);
        }

        private void SetOffset(Material mat, string propertyTextureName, float x, float y) 
        {
            Vector2 pixels = GetTexturePixels(mat, propertyTextureName);
            // Example: x = 128 on a 512-pixel-wide texture gives an offset of 0.25.
            float offsetX = x/ pixels.x ;
            float offsetY =  y/ pixels.y;
            mat.SetTextureOffset(propertyTextureName, new Vector2(offsetX, offsetY));
        }

        public Vector2 GetOffset(Material mat,string propertyTextureName)
        {
            return mat.GetTextureOffset(propertyTextureName);
        }

        public Vector2 GetScaling(Material mat, string propertyTextureName)
        {
            return mat.GetTextureScale(propertyTextureName);
        }

        private void SetScaling(Material mat,string propertyTextureName, float width, float height)
        {
            Vector2 pixels = GetTexturePixels(mat, propertyTextureName);
            // Example: a rect 256 pixels wide on a 512-pixel-wide texture gives a scale of 0.5, so
            // half the texture's width is shown.
            float scaleX = width / pixels.x;
            float scaleY = height / pixels.y;
            mat.SetTextureScale(propertyTextureName, new Vector2(scaleX, scaleY));
        }
        
        public Vector2 GetTexturePixels(Material mat, string propertyTextureName)
        {
            // When the property holds no texture, each axis falls back to 110 instead of throwing.
            var textureWidth = mat.GetTexture(propertyTextureName)?.width ?? 110;
            var textureHeight = mat.GetTexture(propertyTextureName)?.height ?? 110;
            return new Vector2(textureWidth, textureHeight);
        } 

        /// <summary>
        /// Returns the same normalized values the setters would apply, packed as x, y, width,
        /// height, and leaves the material unchanged.
        /// </summary>
        public Vector4 GetTextureRect(Material mat, Rect rect, string propertyTextureName)
        {
            Vector2 pixels = GetTexturePixels(mat, propertyTextureName);
            var x = rect.x / pixels.x;
            var y = rect.y / pixels.y;
            float width = rect.width / pixels.x;
            float height = rect.height / pixels.y;
            return new Vector4(x, y, width, height);
        }
    }
}
