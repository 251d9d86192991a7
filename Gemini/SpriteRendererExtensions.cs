/*
 * Extension methods that swap a SpriteRenderer's texture and that set or animate its color and
 * alpha through CoroutineUtil.Move. SetTexture builds a new sprite over the whole texture. TintTo
 * and FadeTo take their start value at call time.
 */
using UnityEngine;
using System.Collections;
using static Gemini.CurveUtil;

namespace Gemini
{
    public static class SpriteRendererExtensions
    {
        public static void SetTexture(this SpriteRenderer obj, Texture2D texture)
        {
            // sprite.pivot is in pixels, so dividing by the rect size gives the normalized pivot
            // that Sprite.Create takes: pivot (32, 16) in a 64 by 64 sprite becomes (0.5, 0.25).
            // With no sprite yet, the center is used.
            var pivot = obj.sprite == null ? new Vector2(0.5f, 0.5f) :
                new Vector2(obj.sprite.pivot.x / obj.sprite.rect.width, obj.sprite.pivot.y / obj.sprite.rect.height);
            obj.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), pivot);
        }

        public static void SetTexture(this SpriteRenderer obj, Texture2D texture, Vector2 pivot)
        {
            obj.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), pivot);
        }

        public static void SetAlpha(this SpriteRenderer obj, float alpha)
        {
            // Color is a struct, so it is changed in a copy and then assigned back.
            Color color = obj.color;
            color.a = alpha;
            obj.color = color;
        }

        public static IEnumerator Tint(this SpriteRenderer obj, Curve<Color> curve, float time, TimeNode timeNode)
        {
            return CoroutineUtil.Move(c => obj.color = c, curve, time, () => timeNode.Delta);
        }

        public static IEnumerator TintTo(this SpriteRenderer obj, Color to, float time, TimeNode timeNode)
        {
            // obj.color is read here at call time as the start of the line.
            return obj.Tint(CurveUtil.MakeLine(obj.color, to), time, timeNode);
        }

        public static IEnumerator Fade(this SpriteRenderer obj, Curve<float> curve, float time, TimeNode timeNode)
        {
            return CoroutineUtil.Move(a => obj.SetAlpha(a), curve, time, () => timeNode.Delta);
        }

        public static IEnumerator FadeTo(this SpriteRenderer obj, float to, float time, TimeNode timeNode)
        {
            // Only alpha is animated; RGB keeps whatever it is on each step.
            return obj.Fade(CurveUtil.MakeLine(obj.color.a, to), time, timeNode);
        }
    }
}
