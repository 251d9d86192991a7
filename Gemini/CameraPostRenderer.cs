/*
 * Applies material as a full-screen effect to the camera image through Graphics.Blit, but only
 * when a material is assigned.
 */
using UnityEngine;

namespace Gemini
{
    public class CameraPostRenderer : MonoBehaviour
    {
        public Material material;
        private void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            if (material != null)
                Graphics.Blit(src, dest, material);
        }
    }
}
