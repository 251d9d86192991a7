/*
 * Image helpers that change one part of the color while keeping the rest, and swap in a texture as
 * a new sprite. They also build coroutines that tint or fade over time via CoroutineUtil.Move,
 * stepped by a TimeNode's Delta and optionally cancelled by a token. The To variants start their
 * line from the color or alpha read when they are called.
 */
using System.Collections;
using System.Threading;

using UnityEngine;
using UnityEngine.UI;

using GeServerAgent.Utility;

namespace Gemini
{
    public static class ImageExtensions
    {
        public static void SetAlpha(this Image image, float alpha)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
        }

        public static void SetRGB(this Image image, float r, float g, float b)
        {
            image.color = new Color(r, g, b, image.color.a);
        }

        public static void SetRGB(this Image image, Color color)
        {
            image.color = new Color(color.r, color.g, color.b, image.color.a);
        }

        public static void SetTexture2D(this Image image, Texture2D texture)
        {
            // Sprite.pivot is in pixels but Sprite.Create wants a 0..1 fraction, so the old pivot
            // is normalized: pivot (50, 25) in a 100x100 rect gives (0.5, 0.25). With no sprite
            // the pivot is the bottom-left corner.
            var pivot = image.sprite != null
                ? new Vector2(image.sprite.pivot.x / image.sprite.rect.width, image.sprite.pivot.y / image.sprite.rect.height)
                : Vector2.zero;
            image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), pivot);
        }

        public static IEnumerator Tint(this Image obj, CurveUtil.Curve<Color> curve, float time, TimeNode timeNode, CancellationToken? token = null)
        {
            return CoroutineUtil.Move(c => obj.color = c, curve, time, () => timeNode.Delta, token);
        }

        public static IEnumerator TintTo(this Image obj, Color to, float time, TimeNode timeNode, CancellationToken? token = null)
        {
            return Tint(obj, CurveUtil.MakeLine(obj.color, to), time, timeNode, token);
        }

        public static IEnumerator Fade(this Image obj, CurveUtil.Curve<float> curve, float time, TimeNode timeNode, CancellationToken? token = null)
        {
            return CoroutineUtil.Move(a => obj.SetAlpha(a), curve, time, () => timeNode.Delta, token);
        }

        public static IEnumerator FadeTo(this Image obj, float to, float time, TimeNode timeNode, CancellationToken? token = null)
        {
            return Fade(obj, CurveUtil.MakeLine(obj.color.a, to), time, timeNode, token);
        }
    }
}
