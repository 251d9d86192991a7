/*
 * Drives a toggle-style button whose lit state is shown by an overlay image, and holds a second,
 * alternate set of images and sprites that can be swapped in. SetButton wires the click handler
 * and, when isChangeSprite is set, the hover handlers. SetAprilEventImage switches the button to
 * the alternate look and sets isAprilEvent, which those handlers read on every event. Callers can
 * read or force the normal overlay through GetImageOnActive and OnChangeImageButton.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioButtonPanel : MonoBehaviour
    {
        [SerializeField] private bool isChangeSprite = true;

        [SerializeField] private Button button;
        public Button Button => button;

        [SerializeField] private Image buttonOnImage;

        [SerializeField] private Sprite activeSprite;

        [SerializeField] private Sprite activeHoverSprite;
        
        [SerializeField] private Sprite aprilActiveSprite;
        
        [SerializeField] private Sprite aprilActiveHoverSprite;
        
        [SerializeField] private Sprite aprilHighlightSprite;
        
        [SerializeField] private Sprite aprilPressSprite;

        [SerializeField] private Image aprilButtonImage;

        [SerializeField] private Image aprilButtonOnImage;

        private bool isChangeImage;
        /// <summary>
        /// Set only by SetAprilEventImage, and only when an alternate button image is assigned;
        /// nothing here sets it back to false.
        /// </summary>
        private bool isAprilEvent = false;

        /// <summary>
        /// isChangeImage picks the behaviour. When true, each click flips the lit overlay and
        /// reports its new state. When false, every click reports true and no image changes.
        /// </summary>
        public void SetButton(bool isChangeImage, Action<bool> onClick)
        {
            this.isChangeImage = isChangeImage;

            // ボタンイベント
            button.OnClick(_ =>
            {
                if (this.isChangeImage)
                {
                    // In the alternate mode the alternate overlay carries the lit state and the
                    // normal overlay is forced off. For example, if the alternate overlay is off,
                    // it turns on and onClick gets true.
                    if (isAprilEvent && aprilButtonOnImage != null)
                    {
                        bool wasOn = aprilButtonOnImage.gameObject.activeSelf;
                        aprilButtonOnImage.gameObject.SetActive(!wasOn);
                        buttonOnImage.gameObject.SetActive(false);
                        onClick(!wasOn);
                    }
                    else
                    {
                        bool wasOn = buttonOnImage.gameObject.activeSelf;
                        buttonOnImage.gameObject.SetActive(!wasOn);
                        // In normal mode the alternate overlay is kept hidden, so at most one
                        // overlay shows.
                        if (aprilButtonOnImage != null)
                        {
                            aprilButtonOnImage.gameObject.SetActive(false);
                        }
                        onClick(!wasOn);
                    }
                }
                else
                {
                    onClick(true);
                }
            }
            );

            // Hover swaps only the overlay's sprite, not its visibility, so the hover sprite is
            // seen only while that overlay is active.
            if (isChangeSprite)
            {
                button.OnPointerEnterAsObservable().Subscribe(_ =>
                {
                    if (isAprilEvent)
                    {
                        aprilButtonOnImage.sprite = aprilActiveHoverSprite;
                    }
                    else
                    {
                        buttonOnImage.sprite = activeHoverSprite;
                    }
                });

                button.OnPointerExitAsObservable().Subscribe(_ =>
                {
                    if (isAprilEvent)
                    {
                        aprilButtonOnImage.sprite = aprilActiveSprite;
                    }
                    else
                    {
                        buttonOnImage.sprite = activeSprite;
                    }
                });
            }
        }

        /// <summary>
        /// Reads only the normal overlay. In the alternate mode clicks keep that overlay off, so
        /// this reports false unless OnChangeImageButton turned it on.
        /// </summary>
        public bool GetImageOnActive()
        {
            return buttonOnImage.gameObject.activeSelf;
        }

        /// <summary>
        /// Forces the normal overlay on or off without calling onClick. It does nothing unless
        /// SetButton enabled toggling.
        /// </summary>
        public void OnChangeImageButton(bool active)
        {
            if (isChangeImage && buttonOnImage.gameObject.activeSelf != active)
            {
                buttonOnImage.gameObject.SetActive(active);
            }
        }

        public void SetAprilEventImage(bool isApril)
        {
            // The swap happens only when an alternate button image exists. Otherwise isAprilEvent
            // stays false and only the sprite-state step below may apply.
            if (isApril && aprilButtonImage != null)
            {
                // The old target graphic is hidden before the button is retargeted, so only the
                // alternate image draws the button and receives its transitions.
                button.targetGraphic.enabled = false;
                
                aprilButtonImage.gameObject.SetActive(true);
                button.targetGraphic = aprilButtonImage;
                
                buttonOnImage.gameObject.SetActive(false);
                isAprilEvent = isApril;
            }
            
            if (isApril && button.transition == Selectable.Transition.SpriteSwap)
            {
                // SpriteState is a struct, so the current state is copied, its highlighted and
                // pressed sprites are edited, and the copy is assigned back. This runs even
                // without an alternate image.
                var spriteState = new SpriteState();
                spriteState = button.spriteState;
                spriteState.highlightedSprite = aprilHighlightSprite;
                spriteState.pressedSprite = aprilPressSprite;
                button.spriteState = spriteState;
            }
        }
    }
}
