/*
 * Shows a hit count and a total damage number built from per-digit sprites, on either the unit
 * side or the enemy side, then fades them out and destroys itself. Show is a coroutine: it waits a
 * speed-scaled delay, builds digit images with MakeImages and GetNumberLists, parents them under
 * that side's hit and total containers, sizes the background to the digit count and scales the
 * group in. Fade-in, stay and fade-out phases then advance on TimeNode.Battle.Delta, with each
 * digit's fade-in staggered by its index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UniRx;
using Gemini.UI.Anim;

namespace Gemini
{
    public class BattleTotalNumberImageItem : MonoBehaviour
    {
        /// <summary>
        /// Indexed by digit value 0–9; numbers draw the damage total and hitNumbers draw the hit
        /// count.
        /// </summary>
        [SerializeField] Sprite[] numbers = new Sprite[10];
        [SerializeField] Sprite[] hitNumbers = new Sprite[10];
        [SerializeField] float cellWidth = 40;
        [SerializeField] float cellHeight = 80;
        [SerializeField] float numberScale = 0.85f;

        [SerializeField] float displayTime = 0.5f;
        [SerializeField] float displayDelayTime = 0.05f;
        [SerializeField] float fadeInTime = 0.05f;
        [SerializeField] float fadeOutTime = 0.2f;
        [SerializeField] float stayTime = 0.40f;
        /// <summary>
        /// Not serialized: the background grows 44 per digit plus a fixed 70, and scaleInFrame and
        /// hitWaitTime are divided by battle speed when used.
        /// </summary>
        float dameageBgGrid = 44f;
        float dameageBgMargin = 70f;
        float scaleInFrame = 0.29f;
        float hitWaitTime = 0.43f;
        [SerializeField] RectTransform unitObjs;
        [SerializeField] GameObject hitParent;
        [SerializeField] GameObject totalParent;
        [SerializeField] Image hitImage;
        [SerializeField] Image totalImage;
        [SerializeField] Image unDameageBg;
        [SerializeField] RectTransform enemyObjs;
        [SerializeField] GameObject enemyHitParent;
        [SerializeField] GameObject enemyTotalParent;
        [SerializeField] Image enemyHitImage;
        [SerializeField] Image enemyTotalImage;
        [SerializeField] Image enemyDameageBg;

        /// <summary>
        /// Pairs a digit image with its local offset from MakeImages; Show applies the offset only
        /// after reparenting.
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

        /// <summary>
        /// Creates a bare GameObject under this item at unit scale with the sprite's native size;
        /// Show later moves it to a hit or total container.
        /// </summary>
        ImageData MakeImageData(Sprite sprite)
        {
            var imageObject = new GameObject();
            imageObject.transform.SetParent(gameObject.transform);
            imageObject.transform.localScale = Vector3.one;
            var image = imageObject.AddComponent<Image>();
            image.sprite = sprite;
            image.SetNativeSize();
            return new ImageData(image);
        }

        /// <summary>
        /// i is the digit value, used directly as the sprite index.
        /// </summary>
        ImageData MakeImageData(int i, bool isDamage)
        {
            return MakeImageData(isDamage ? numbers[i] : hitNumbers[i]);
        }

        public IEnumerator Show(BattleModel battle, int hitCount = 0, long totalCount = 0, bool IsUnitComand = false)
        {
            var battleSpeed = battle.CurrentBattleSpeed;//バトル速度
            //待機フレーム/バトル速度
            yield return new WaitForSeconds(hitWaitTime / battleSpeed);
            // Hit digits are right-aligned and end at the container origin, while total digits
            // start at the origin and extend right.
            var hitSprites = MakeImages(value: hitCount, isRightOrder: true, isDamage: false);
            foreach (var hitSprite in hitSprites)
            { //ヒット数の親定義
                // Reparenting comes before positions are set, because the localPosition assigned
                // below is relative to the new parent.
                hitSprite.image.gameObject.transform.parent = (IsUnitComand) ? hitParent.transform : enemyHitParent.transform;
            }
            var totalSprites = MakeImages(value: totalCount, isRightOrder: false, isDamage: true);
            foreach (var totalSprite in totalSprites)
            { //累計ダメージ数の親定義
                totalSprite.image.gameObject.transform.parent = (IsUnitComand) ? totalParent.transform : enemyTotalParent.transform;
            }


            for (int i = 0; i < hitSprites.Count; ++i)
            {
                hitSprites[i].image.transform.localPosition = Vector3.zero + hitSprites[i].initialPosition;
            }

            for (int i = 0; i < totalSprites.Count; ++i)
            {
                totalSprites[i].image.transform.localPosition = Vector3.zero + totalSprites[i].initialPosition;
            }

            if (IsUnitComand)
            {
                // Width is one grid per digit of both numbers plus the margin and the hit label
                // width; e.g. 2 hit digits, 4 total digits and a 100-wide label give 6 * 44 + 70 +
                // 100 = 434.
                float dameageBgWidth = (hitSprites.Count + totalSprites.Count) * dameageBgGrid + (dameageBgMargin + hitImage.rectTransform.rect.width); //ダメージ背景横幅
                // GetNumberLists always returns at least one digit, so the last hit digit exists
                // even for a zero count; its own rect x, not its position, plus half the margin
                // sets the background x.
                unDameageBg.rectTransform.localPosition = new Vector3(hitSprites[hitSprites.Count - 1].image.rectTransform.rect.x + (dameageBgMargin / 2), unDameageBg.transform.localPosition.y, unDameageBg.transform.localPosition.z); //ダメージ背景位置調整
                unDameageBg.rectTransform.sizeDelta = new Vector2(dameageBgWidth, unDameageBg.rectTransform.sizeDelta.y); //ダメージ背景横幅調整
                unitObjs.gameObject.SetActive(true);
                // Scales the group in from half size over a speed-scaled duration; AddTo ties the
                // subscription to unitObjs so it ends when that object is destroyed.
                unitObjs.Anim().ScaleIn(startScale: 0.5f * Vector2.one, frame: scaleInFrame / battleSpeed, easing: CurveUtil.Easing.QuartEaseInOut).Subscribe().AddTo(unitObjs);
            }
            else
            {
                float dameageBgWidth = (hitSprites.Count + totalSprites.Count) * dameageBgGrid + (dameageBgMargin + enemyHitImage.rectTransform.rect.width); //ダメージ背景横幅
                enemyDameageBg.rectTransform.localPosition = new Vector3(hitSprites[hitSprites.Count - 1].image.rectTransform.rect.x + (dameageBgMargin / 2), enemyDameageBg.transform.localPosition.y, enemyDameageBg.transform.localPosition.z); //ダメージ背景位置調整
                enemyDameageBg.rectTransform.sizeDelta = new Vector2(dameageBgWidth, enemyDameageBg.rectTransform.sizeDelta.y); //ダメージ背景横幅調整
                enemyObjs.gameObject.SetActive(true);
                enemyObjs.Anim().ScaleIn(startScale: 0.5f * Vector2.one, frame: scaleInFrame / battleSpeed, easing: CurveUtil.Easing.QuartEaseInOut).Subscribe().AddTo(enemyObjs);
            }

            // Adds one delay step per extra total digit so the last staggered digit finishes
            // fading in; e.g. 4 digits give 0.5 + 3 * 0.05 = 0.65 s.
            var totalDisplayTime = displayTime + (totalSprites.Count - 1) * displayDelayTime;
            var t = 0f;
            while (t < totalDisplayTime)
            {
                for (int i = 0; i < hitSprites.Count; ++i)
                {
                    hitSprites[i].image.color = FadeInCurve(i, t);
                }

                for (int i = 0; i < totalSprites.Count; ++i)
                {
                    totalSprites[i].image.color = FadeInCurve(i, t);
                }

                if (IsUnitComand)
                {
                    // Labels and background use index 1, so they fade in with the second digit's
                    // delay.
                    hitImage.color = FadeInCurve(1, t);
                    totalImage.color = FadeInCurve(1, t);
                    unDameageBg.color = FadeInCurve(1, t);
                }
                else
                {
                    enemyHitImage.color = FadeInCurve(1, t);
                    enemyTotalImage.color = FadeInCurve(1, t);
                    enemyDameageBg.color = FadeInCurve(1, t);
                }

                // The first frame draws at t = 0 and time advances only after each yield.
                yield return null;
                t += TimeNode.Battle.Delta;
            }

            t = 0;
            // Holds everything at full alpha for stayTime.
            while (t < stayTime)
            {
                yield return null;
                t += TimeNode.Battle.Delta;
            }

            t = 0;
            while (t < fadeOutTime)
            {
                for (int i = 0; i < hitSprites.Count; ++i)
                {
                    // Alpha falls linearly from 1 toward 0 over fadeOutTime.
                    hitSprites[i].image.color = new Color(1, 1, 1, 1 - t / fadeOutTime);
                }

                for (int i = 0; i < totalSprites.Count; ++i)
                {
                    totalSprites[i].image.color = new Color(1, 1, 1, 1 - t / fadeOutTime);
                }

                if (IsUnitComand)
                {
                    hitImage.color = new Color(1, 1, 1, 1 - t / fadeOutTime);
                    totalImage.color = new Color(1, 1, 1, 1 - t / fadeOutTime);
                    unDameageBg.color = new Color(1, 1, 1, 1 - t / fadeOutTime);
                }
                else
                {
                    enemyHitImage.color = new Color(1, 1, 1, 1 - t / fadeOutTime);
                    enemyTotalImage.color = new Color(1, 1, 1, 1 - t / fadeOutTime);
                    enemyDameageBg.color = new Color(1, 1, 1, 1 - t / fadeOutTime);
                }
                yield return null;
                t += TimeNode.Battle.Delta;
            }

            // Both side groups are turned off before the item destroys itself.
            unitObjs.gameObject.SetActive(false);
            enemyObjs.gameObject.SetActive(false);
            Destroy(gameObject);
        }

        List<ImageData> MakeImages(long value, bool isRightOrder, bool isDamage)
        {
            List<ImageData> datas = new List<ImageData>();
            float imageScale = isDamage ? numberScale : 1f;
            var numberLists = GetNumberLists(value);
            for (int i = 0; i < numberLists.Count; i++)
            {
                var data = MakeImageData(numberLists[i], isDamage);
                // Digits come least significant first, so index 0 sits rightmost; e.g. 3 digits at
                // width 40 give x = 100, 60, 20, shifted by -120 to -20, -60, -100 for right-order
                // hit counts.
                float totalWidth = numberLists.Count * cellWidth;
                float x = totalWidth - (i + 0.5f) * cellWidth;
                if (isRightOrder)
                {
                    //桁数逆
                    data.initialPosition = imageScale * new Vector3(x - totalWidth, 0, 0);
                }
                else
                {
                    // Totals keep positive offsets and are scaled by numberScale, e.g. 100 becomes
                    // 85 at 0.85.
                    data.initialPosition = imageScale * new Vector3(x, 0, 0);
                }
                data.image.transform.localScale = imageScale * Vector3.one;
                datas.Add(data);
            }
            return datas;
        }

        /// <summary>
        /// Returns digits least significant first, e.g. 305 gives [5, 0, 3]; zero gives a single 0,
        /// and negative values are drawn by magnitude.
        /// </summary>
        List<int> GetNumberLists(long number)
        {
            if (number == 0)
            {
                return new List<int>() { 0 };
            }

            number = System.Math.Abs(number);

            List<int> list = new List<int>();
            while (number > 0)
            {
                list.Add((int)(number % 10));
                number /= 10;
            }
            return list;
        }
        /// <summary>
        /// Alpha is clamp((time - i * displayDelayTime) / fadeInTime, 0, 1); e.g. i = 2 at t =
        /// 0.125 gives (0.125 - 0.1) / 0.05 = 0.5.
        /// </summary>
        Color FadeInCurve(int i, float time)
        {
            var a = Mathf.Clamp((time - i * displayDelayTime) / fadeInTime, 0, 1);
            return new Color(1, 1, 1, a);
        }
    }
}
