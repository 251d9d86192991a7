/*
 * Shows one gacha banner as a clickable, fadeable icon with an optional info mark and a live
 * countdown. Initialize stores the gacha view id and sprite, and wires the inherited button so
 * that a click raises OnClick with that id. SetRemainingTime hooks Unity's per-frame update, so
 * the countdown text is recomputed against server time on every frame. The countdown is shown in
 * whole days, hours or minutes, and the hours case uses a separate text block from the other
 * cases.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using UniRx;
using UniRx.Triggers;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using static GeServerAgent.ServerProvider;
using Time = GeServerAgent.ServerProvider.Model.Time;

namespace Gemini.Gacha
{
    public class GachaBannerIconPanel : IconBase
    {
        [SerializeField] private Image bannerImage;
        [SerializeField] private Image InfoMark;
        [SerializeField] private GameObject RemainingTimeObject;
        [SerializeField] private GameObject RemainingTimeS;
        [SerializeField] private Text RemainingTimeSText;
        [SerializeField] private Text RemainingTimeSUnitText;
        [SerializeField] private GameObject RemainingTimeL;
        [SerializeField] private Text RemainingTimeLText;
        [SerializeField] private Text RemainingTimeLUnitText;

        /// <summary>
        /// Called with the stored gacha view id when the banner is clicked; when it is null, clicks
        /// do nothing.
        /// </summary>
        public Action<long> OnClick { get; set; }

        private long _gachaViewId;

        /// <summary>
        /// ガチャバナー画像読み込み
        /// </summary>
        public void Initialize(
            long gachaViewId,
            Sprite sprite)
        {
            this._gachaViewId = gachaViewId;
            this.bannerImage.sprite = sprite;

            // The handler reads _gachaViewId when the click happens, not when it is registered.
            this.iconButton.OnClick(_ =>
            {
                OnClick?.Invoke(this._gachaViewId);
            });
        }

        public void SetBannerImageAlpha(float alpha)
        {
            // Unity's Color is a struct, so the alpha is changed on a copy and the copy is
            // assigned back; setting bannerImage.color.a directly would not compile.
            var color = this.bannerImage.color;
            color.a = alpha;
            this.bannerImage.color = color;
        }

        public void setMark(bool b)
        {
            this.InfoMark.gameObject.SetActive(b);
        }

        SingleAssignmentDisposable remainingTimeDisposable = new SingleAssignmentDisposable();
        public void SetRemainingTime(DateTime endAt)
        {
            // UpdateAsObservable fires once per frame while the component is active, and each
            // frame recomputes the text from the captured endAt.
            this.UpdateAsObservable().Subscribe(_ =>
            {
                CountDownRemainingTime(endAt);
            });

            // Makes the countdown container visible once per-frame updates are running.
            SwitchRemainingTime(true);
        }

        public void SwitchRemainingTime(bool isActive)
        {
            RemainingTimeObject.SetActive(isActive);
        }

        protected override void OnSelect() { }

        protected override void OnUnselect() { }

        private void CountDownRemainingTime(DateTime endAt)
        {
            // Days, Hours and Minutes are TimeSpan components, not totals. For example, 1 day 5 h
            // shows "1日", 5 h 30 min shows "5時間" and 45 min shows "45分".
            var remainingTime = endAt - Time.NowOnServer;
            if (remainingTime.Days > 0)
            {
                RemainingTimeSText.text = $"{remainingTime.Days}";
                RemainingTimeSUnitText.text = "日";
                RemainingTimeS.SetActive(true);
                RemainingTimeL.SetActive(false);
            }
            else if (remainingTime.Hours > 0)
            {
                RemainingTimeLText.text = $"{remainingTime.Hours}";
                RemainingTimeLUnitText.text = "時間";
                RemainingTimeS.SetActive(false);
                RemainingTimeL.SetActive(true);
            }
            else if (remainingTime.Minutes > 0)
            {
                RemainingTimeSText.text = $"{remainingTime.Minutes}";
                RemainingTimeSUnitText.text = "分";
                RemainingTimeS.SetActive(true);
                RemainingTimeL.SetActive(false);
            }
            else
            {
                RemainingTimeSText.text = $"0";
                RemainingTimeSUnitText.text = "分";
                RemainingTimeS.SetActive(true);
                RemainingTimeL.SetActive(false);
            }
        }
    }
}
