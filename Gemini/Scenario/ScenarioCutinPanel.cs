/*
 * Lays out one cut-in from three parts: a frame, a background and a scaled character sprite. The
 * position and image setters work independently, and the rect transforms are looked up once and
 * cached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioCutinPanel : MonoBehaviour
    {
        [SerializeField] private RectTransform frameTransform;

        [SerializeField] private Image background;

        [SerializeField] private Image characterImage;

        public bool IsLeft { get; set; } = true;

        private RectTransform bgRect;
        private RectTransform characterRect;

        public void SetCutinPosition(Vector3 localPosition)
        {
            frameTransform.localPosition = localPosition;
            if (bgRect == null)
            {
                bgRect = background.transform as RectTransform;
            }

            // The background gets the negated frame offset, so the two offsets sum to zero. For
            // example, a frame at (100, 0) puts the background at (-100, 0).
            bgRect.localPosition = -localPosition;
        }

        public void SetBackgroundImage(Sprite sp, Color col)
        {
            // A null sprite hides the background by making it fully transparent and keeps the
            // previous sprite.
            if (sp == null)
            {
                background.color = Color.clear;
                return;
            }

            background.sprite = sp;
            background.color = col;
        }

        public void SetCharacterImage(Sprite sp,Color col, Vector2 pivot)
        {
            characterImage.sprite = sp;
            characterImage.color = col;
            if (characterRect == null)
            {
                characterRect = characterImage.transform as RectTransform;
            }

            // Native size is taken only after the new sprite is assigned. The fixed 0.6 scale
            // applies on top of it, so a 1000×800 sprite shows at 600×480.
            characterImage.SetNativeSize();
            var texture = characterImage.sprite.texture;
            characterRect.pivot = pivot;
            // Zeroing the anchored position after the pivot change puts the given pivot point of
            // the sprite on the anchor.
            characterRect.anchoredPosition = new Vector2(0, 0);

            characterRect.localScale = new Vector3(1.0f, 1.0f, 1.0f) * 0.6f;
        }
    }
}
