/*
 * Base for text-scroller items that render one Text: Refresh writes the info's text, Width reports
 * its preferred width and SetAlpha sets its opacity. FadeTo is built on SetAlpha, so a subclass
 * that overrides SetAlpha fades its extra parts too.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    abstract class BaseScrolleObject : MonoBehaviour, IScrolleObject
    {
        [SerializeField] public Text text;

        public virtual GameObject[] MakeObject(Material mat)
        {
            throw new System.NotImplementedException();
        }

        public virtual void Refresh(TextScroller.ScrolleObjectInfo info)
        {
            text.text = info.Text;
        }

        public virtual void SetAlpha(float alpha)
        {
            text.SetAlpha(alpha);
        }

        public virtual IEnumerator FadeTo(float to, float fadeTime)
        {
            // Moves alpha in a straight line from the text's current alpha to the target over
            // fadeTime, timed by TimeNode.UI.Delta.
            return CoroutineUtil.Move(a =>
                {
                    SetAlpha(a);
                },
                CurveUtil.MakeLine(text.color.a, to),
                fadeTime,
                () =>
                {
                    return TimeNode.UI.Delta;
                }
           );
        }

        public virtual float Width()
        {
            return text.preferredWidth;
        }
    }
}
