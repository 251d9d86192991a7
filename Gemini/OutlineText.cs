/*
 * Makes a UI Text that, on Start, gives its own GameObject two Outline effects in one shared color
 * at two different offsets, so the text is drawn with a layered outline.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class OutlineText : Text
    {
        static Color outlineColor = new Color(0.0157f, 0.0745f, 0.2118f);
        static Vector2 outline1Distance = new Vector2(0.5f, -0.5f);
        static Vector2 outline2Distance = new Vector2(0.8f, -0.8f);

        protected override void Start()
        {
            ApplyEffect(this.gameObject);
        }

        static void ApplyEffect(GameObject gameObject)
        {
            // Outlines are added only when the object has none yet, so a repeated Start or a
            // prefab that already carries an Outline gets no duplicates.
            if (null == gameObject.GetComponent<Outline>())
            {
                var outline1 = (Shadow) gameObject.AddComponent<Outline>();
                outline1.effectColor = outlineColor;
                outline1.effectDistance = outline1Distance;

                var outline2 = (Shadow) gameObject.AddComponent<Outline>();
                outline2.effectColor = outlineColor;
                outline2.effectDistance = outline2Distance;
            }
        }
    }
}
