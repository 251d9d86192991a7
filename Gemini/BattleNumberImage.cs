/*
 * Builds and animates a floating battle number or label from sprites under this component. Show
 * asks MakeImages for one Image per digit, or a single label image, each with a resting offset. It
 * then runs three timed phases in battle time: a staggered jump with fade-in, a hold, and a shared
 * fade-out. Finally it destroys the images it created. Each Show call creates and owns its own
 * images, so overlapping calls do not share state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleNumberImage : MonoBehaviour
    {
        /// <summary>
        /// Pairs a created Image with its resting offset from the group origin; Show adds the
        /// caller's position and the jump offset on top of it each frame.
        /// </summary>
        private class ImageData
        {
            public Image image { get; }
            public Vector3 initialPosition { get; set; } = Vector3.zero;

            public ImageData(Image image)
            {
                this.image = image;
            }
        }

        public enum NumberType
        {
            None,
            Positive,
            Negative,
            NegativeWeak,
            Miss,
            NoDamage,
            Resist
        }

        /// <summary>
        /// Both arrays are indexed by digit value 0 to 9. positiveNumbers is used for Positive, and
        /// numbers for Negative and NegativeWeak.
        /// </summary>
        [SerializeField] private Sprite[] numbers = new Sprite[10];
        [SerializeField] private Sprite[] positiveNumbers = new Sprite[10];
        [SerializeField] private Sprite miss;
        [SerializeField] private Sprite noDamage;
        [SerializeField] private Sprite resist;
        [SerializeField] private Sprite weak;

        /// <summary>
        /// Digit spacing uses cellWidth before the number scale is applied; cellHeight only places
        /// the weak label.
        /// </summary>
        [SerializeField] private float cellWidth = 40f;
        [SerializeField] private float cellHeight = 80f;
        [SerializeField] private float numberScale = 0.6f;
        [SerializeField] private float weakNumberScale = 0.8f;
        [SerializeField] private float weakLabelScale = 0.75f;

        /// <summary>
        /// Timing values are compared against sums of TimeNode.Battle.Delta, so they follow the
        /// battle clock.
        /// </summary>
        [SerializeField] private float jumpHeight = 25f;
        [SerializeField] private float jumpTime = 0.5f;
        [SerializeField] private float jumpDelayTime = 0.05f;
        [SerializeField] private float fadeInTime = 0.05f;
        [SerializeField] private float fadeOutTime = 0.2f;
        [SerializeField] private float stayTime = 0.4f;

        private RectTransform rectTransform_;
        /// <summary>
        /// The cast result is cached; if this object has no RectTransform the field stays null and
        /// the cast is retried on each access.
        /// </summary>
        public RectTransform rectTransform => rectTransform_ != null ? rectTransform_ : (rectTransform_ = transform as RectTransform);

        private ImageData MakeImageData(Sprite sprite)
        {
            // The new object is parented here with unit scale and native sprite size, so callers
            // only need to set position and scale.
            var imageObject = new GameObject();
            imageObject.transform.SetParent(transform);
            imageObject.transform.localScale = Vector3.one;
            var image = imageObject.AddComponent<Image>();
            image.sprite = sprite;
            image.SetNativeSize();
            return new ImageData(image);
        }

        /// <summary>
        /// i must be a digit from 0 to 9 to index the sprite arrays.
        /// </summary>
        private ImageData MakeImageData(int i, bool positive) => MakeImageData(positive ? positiveNumbers[i] : numbers[i]);

        public IEnumerator Show(NumberType numberType, long value = 0L) => Show(Vector3.zero, numberType, value);

        public IEnumerator Show(Vector3 localPosition, NumberType numberType, long value = 0L)
        {
            // None shows nothing, and the coroutine ends at once.
            if (numberType == NumberType.None) yield break;
            var sprites = MakeImages(numberType, value);
            // Each image starts jumpDelayTime after the previous one, so the phase lasts until the
            // last one lands: with three images and the defaults, 0.5 + 2 × 0.05 = 0.6.
            var totalJumpTime = jumpTime + (sprites.Count - 1) * jumpDelayTime;
            var t = 0f;

            while (t < totalJumpTime)
            {
                for (var i = 0; i < sprites.Count; i++)
                {
                    sprites[i].image.transform.localPosition = localPosition + sprites[i].initialPosition + JumpCurve(i, t);
                    sprites[i].image.color = FadeInCurve(i, t);
                }
                yield return null;
                // Time advances after the yield, so the first frame is drawn at t = 0 with every
                // image at its resting spot and fully transparent.
                t += TimeNode.Battle.Delta;
            }

            t = 0f;
            while (t < stayTime)
            {
                yield return null;
                t += TimeNode.Battle.Delta;
            }

            t = 0f;
            while (t < fadeOutTime)
            {
                for (var i = 0; i < sprites.Count; i++)
                {
                    // Every image shares the same alpha, falling linearly from 1 toward 0 over
                    // fadeOutTime.
                    sprites[i].image.color = new Color(1f, 1f, 1f, 1f - t / fadeOutTime);
                }
                yield return null;
                t += TimeNode.Battle.Delta;
            }

            // Cleanup only happens when the coroutine runs to the end; if it is stopped early, the
            // images stay under this object.
            sprites.ForEach(imageData => Destroy(imageData.image.gameObject));
        }

        private List<ImageData> MakeImages(NumberType numberType, long value)
        {
            var images = new List<ImageData>();
            // Number types yield one image per digit, plus a label for NegativeWeak. Miss,
            // NoDamage and Resist each yield one label image.
            switch (numberType)
            {
                case NumberType.Negative:
                case NumberType.NegativeWeak:
                case NumberType.Positive:
                    AddNumber(images, numberType, value);
                    break;
                case NumberType.Miss:
                    images.Add(MakeImageData(miss));
                    break;
                case NumberType.NoDamage:
                    images.Add(MakeImageData(noDamage));
                    break;
                case NumberType.Resist:
                    images.Add(MakeImageData(resist));
                    break;
            }
            return images;
        }

        private void AddNumber(List<ImageData> images, NumberType numberType, long number)
        {
            var positive = numberType == NumberType.Positive;
            var isWeak = numberType == NumberType.NegativeWeak;
            var scale = isWeak ? weakNumberScale : numberScale;
            var list = GetNumberLists(number);
            // Digits are centred on the origin, with list index 0 (the ones digit) on the right.
            // For 123 the list is [3,2,1] and offset is 60, giving x = 40, 0 and -40, or 24, 0 and
            // -24 at scale 0.6.
            var offset = list.Count * cellWidth * 0.5f;
            for (var i = 0; i < list.Count; i++)
            {
                var imageData = MakeImageData(list[i], positive);
                imageData.initialPosition = scale * new Vector3(offset - (i + 0.5f) * cellWidth, 0f, 0f);
                imageData.image.transform.localScale = scale * Vector3.one;
                images.Add(imageData);
            }
            if (isWeak)
            {
                var imageData = MakeImageData(this.weak);
                // The label sits half a cell height above centre and is not multiplied by the
                // digit scale. Being added last, it jumps after every digit.
                imageData.initialPosition = new Vector3(0f, 0.5f * cellHeight);
                imageData.image.transform.localScale = Vector3.one * weakLabelScale;
                images.Add(imageData);
            }
        }

        private List<int> GetNumberLists(long number)
        {
            // Zero is handled separately because the loop below would otherwise return an empty
            // list.
            if (number == 0L) return new List<int> {0};
            number = Math.Abs(number);
            var list = new List<int>();
            // Digits are collected least significant first, and the sign is dropped: -305 gives
            // [5,0,3].
            for (; number > 0L; number /= 10L)
            {
                list.Add((int) (number % 10L));
            }
            return list;
        }

        private Vector3 JumpCurve(int i, float time)
        {
            // Progress is clamped to 0..1 after the per-image delay. The height follows one cosine
            // cycle, from 0 up to 2 × jumpHeight (50 by default) at the midpoint and back to 0.
            var t = Mathf.Clamp((time - i * jumpDelayTime) / jumpTime, 0f, 1f);
            var y = jumpHeight * (1 - Mathf.Cos(2 * Mathf.PI * t));
            return new Vector3(0f, y, 0f);
        }

        private Color FadeInCurve(int i, float time)
        {
            // Alpha ramps from 0 to 1 over fadeInTime, starting after the same per-image delay
            // used by JumpCurve.
            var t = Mathf.Clamp((time - i * jumpDelayTime) / fadeInTime, 0f, 1f);
            return new Color(1f, 1f, 1f, t);
        }
    }
}
