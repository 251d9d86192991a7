/*
 * Drives one draw button for a box-style gacha. Refresh stores the draw count and friend flag,
 * lays out the price icon and its text, and shows one of three label tiers by count. It enables
 * the button when the count is positive. SetTextColor then recolors every label and outline and
 * swaps the on/off images to match that state. Bind wires the click to caller callbacks that
 * receive the values from the latest Refresh, so Refresh must run before a click reports
 * meaningful values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
namespace Gemini.Gacha
{
    public class BoxGachaButton : MonoBehaviour
    {
        [SerializeField] Image requirePointImage;
        [SerializeField] Image bg;
        [SerializeField] Image onButtonImage;
        [SerializeField] Image offButtonImage;
        [SerializeField] Text requirePointText;
        /// <summary>
        /// Both arrays are indexed 0 to 2 by Refresh as tiers for counts under 10, 10 to 99, and
        /// 100 or more, so each needs at least three entries.
        /// </summary>
        [SerializeField] Text[] buttonTexts;
        [SerializeField] Text[] buttonCountTexts;
        [SerializeField] Button drawButton;
        private bool _isFriendGacha;
        /// <summary>
        /// This is read at click time, so a click always reports the count from the most recent
        /// Refresh.
        /// </summary>
        int _drawCount { get; set; }

        public Button DrawButton { get => drawButton; }

        Func<int, bool> IsAnyButton { get => (int count) => { return count >= 100; }; }

        /// <summary>
        /// 呼び出し先の処理と紐付けます。
        /// </summary>
        public void Bind(Func<int, Task> callBuck, Func<bool, Task> isFriendGachaCallBack)
        {
            drawButton.OnClick(async (Button _) =>
            {
                // The friend callback runs only after the draw callback's task completes, and it
                // receives the flag from the latest Refresh.
                await callBuck(_drawCount);

                if (isFriendGachaCallBack != null)
                {
                    await isFriendGachaCallBack(_isFriendGacha);
                }
            });
        }

        public void SetIconImage(Sprite sprite)
        {
            requirePointImage.sprite = sprite;
        }

        public void SetTextColor(bool interactable)
        {
            ///アウトラインの色が変更できないため、ここで無理やり対応
            List<Text> texts = new List<Text>(buttonCountTexts);
            texts.AddRange(buttonTexts);
            foreach (var item in texts)
            {
                foreach (var outLine in item.gameObject.GetComponents<Outline>())
                {
                    // Maps the outline's 0 to 1 alpha onto a byte so only the RGB part changes; an
                    // alpha of 0.5 gives 127 after the cast truncates 127.5.
                    byte alpha = (byte)Mathf.Lerp(0, 255, outLine.effectColor.a);
                    var color = interactable ? new Color32(0x6a, 0x34, 0, alpha) : new Color32(0x2e, 0x2e, 0x2d, alpha);
                    outLine.effectColor = color;
                }
                item.color = interactable ? new Color32(0xfe, 0xfe, 0xfe, 0xff) : new Color32(0x85, 0x85, 0x85, 0xff);
            }

            onButtonImage.gameObject.SetActive(interactable);
            offButtonImage.gameObject.SetActive(!interactable);

            // Points the button's image at whichever image stays active, so the button's
            // transitions act on the visible graphic.
            drawButton.image = interactable ? onButtonImage : offButtonImage;
        }

        public void Refresh(int drawCount, int requirePoint, bool isFriendGachaTenDraw = false)
        {
            _drawCount = drawCount;
            _isFriendGacha = isFriendGachaTenDraw;

            requirePointText.text = "×" + requirePoint.ToString();

            var requirePointRect = requirePointImage.GetComponent<RectTransform>();
            var bgRect = bg.GetComponent<RectTransform>();

            var requirePointWidth = requirePointText.preferredWidth;
            var textRect = requirePointText.GetComponent<RectTransform>();

            // X is half the background width left over after the icon and the text; the icon sits
            // at X and the text right after it. With bg 200, icon 40 and text 60, X is 50 and the
            // text starts at 90.
            var X = (bgRect.sizeDelta.x - requirePointRect.sizeDelta.x - requirePointWidth) / 2;

            requirePointRect.anchoredPosition = new Vector3(X, requirePointRect.localPosition.y);
            // Uses the icon's y that was just assigned, so the text and the icon share a row.
            textRect.anchoredPosition = new Vector3(X + requirePointRect.sizeDelta.x, requirePointRect.anchoredPosition.y);

            foreach (var text in buttonCountTexts)
            {
                text.text = drawCount.ToString();
            }

            // Exactly one tier is active for any count: 150 shows index 2, 25 shows index 1, and 3
            // or 0 shows index 0.
            buttonTexts[2].gameObject.SetActive(drawCount >= 100);
            buttonTexts[1].gameObject.SetActive(!buttonTexts[2].gameObject.activeSelf ? !(drawCount < 10) : false);
            buttonTexts[0].gameObject.SetActive(!buttonTexts[1].gameObject.activeSelf ? drawCount < 10 : false);

            buttonCountTexts[2].gameObject.SetActive(drawCount >= 100);
            buttonCountTexts[1].gameObject.SetActive(!buttonCountTexts[2].gameObject.activeSelf ? !(drawCount < 10) : false);
            buttonCountTexts[0].gameObject.SetActive(!buttonCountTexts[1].gameObject.activeSelf ? drawCount < 10 : false);

            // Zero or negative counts disable the button; callers may override interactable
            // afterwards.
            drawButton.interactable = drawCount > 0;

            SetTextColor(drawButton.interactable);
        }
    }
}
