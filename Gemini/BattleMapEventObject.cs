/*
 * Displays a map event marker made of a main sprite, a speech balloon holding a content icon, an
 * outline sprite, an optional animation, and a numeric trigger count with outline copies.
 * SetSprite stores both the normal and the completed main sprite. Complete later switches to the
 * completed sprite and hides every other part. SetColor and SetAlpha affect only the main sprite
 * and the balloon content.
 */
using UnityEngine;

namespace Gemini
{
    public class BattleMapEventObject : MonoBehaviour
    {
        public SpriteRenderer balloonSprite;
        public SpriteRenderer mainSprite;
        public SpriteRenderer balloonContentSprite;
        public SpriteRenderer outlineSprite;
        public GameObject animationObject;
        public TextMesh triggerCount;
        public Transform triggerCountOutline;

        Sprite sprite;
        Sprite completedSprite;

        /// <summary>
        /// The content is scaled by the inverse of the balloon scale (2 gives 0.5), which cancels
        /// the balloon's scale if the content sits under it. The count text is placed at (0.14,
        /// −0.14) from the content, and its outline is moved onto the text's world position.
        /// </summary>
        public void SetBalloon(Sprite balloon, Vector3 balloonPos, float balloonScale, Vector3 balloonContentPos)
        {
            balloonSprite.sprite = balloon;
            balloonSprite.transform.localPosition = balloonPos;
            balloonSprite.transform.localScale = balloonScale * Vector3.one;
            balloonContentSprite.transform.localPosition = balloonContentPos;
            balloonContentSprite.transform.localScale = (1 / balloonScale) * Vector3.one;
            triggerCount.transform.localPosition = balloonContentSprite.transform.localPosition + new Vector3(0.14f, -0.14f);
            triggerCountOutline.position = triggerCount.transform.position;
        }

        public void SetSprite(Sprite sprite, Sprite completedSprite, Sprite balloonContentSprite, Sprite outlineSprite)
        {
            this.sprite = sprite;
            this.completedSprite = completedSprite;

            mainSprite.sprite = sprite;

            this.balloonContentSprite.sprite = balloonContentSprite;
            // The balloon is shown only when a content sprite is given.
            balloonSprite.gameObject.SetActive(balloonContentSprite != null);

            this.outlineSprite.sprite = outlineSprite;
        }

        public void SetSpriteOrder(int order)
        {
            mainSprite.sortingOrder = order;
        }

        public void SetColor(Color color)
        {
            mainSprite.color = color;
            balloonContentSprite.color = color;
        }

        public void SetAlpha(float alpha)
        {
            mainSprite.SetAlpha(alpha);
            balloonContentSprite.SetAlpha(alpha);
        }

        public void SetAnimation(GameObject animationPrefab)
        {
            // The instance is kept so that Complete can deactivate it.
            animationObject = GameObject.Instantiate(animationPrefab, transform);
        }

        public void SetTriggerCount(int count)
        {
            this.triggerCount.text = count.ToString();
            this.triggerCount.gameObject.SetActive(true);
            // Every TextMesh under the outline transform gets the same number, so the outline
            // copies match the main text.
            var triggerCountOutlines = triggerCountOutline.GetComponentsInChildren<TextMesh>();
            foreach (var outline in triggerCountOutlines)
            {
                outline.text = count.ToString();
            }
            this.triggerCountOutline.gameObject.SetActive(true);
        }

        public void Complete()
        {
            mainSprite.sprite = completedSprite;
            balloonSprite.gameObject.SetActive(false);
            balloonContentSprite.gameObject.SetActive(false);
            outlineSprite.gameObject.SetActive(false);
            triggerCount.gameObject.SetActive(false);
            triggerCountOutline.gameObject.SetActive(false);
            // The animation is optional, so it is hidden only if SetAnimation created one.
            if (animationObject != null)
            {
                animationObject.SetActive(false);
            }
        }
    }
}
