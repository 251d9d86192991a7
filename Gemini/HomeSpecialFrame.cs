/*
 * Shows one limited-time product inside the home screen's special frame. Initialize stores the
 * product, loads its event icon keyed by resource id and start date, and subscribes to the
 * per-frame update so the remaining-time label is refreshed every frame while the object lives.
 * The countdown shows a single unit: days or minutes go into the "S" text pair, hours into the "L"
 * pair, and only one of the two objects is active at a time. The carousel later reads NhpModel to
 * navigate to the product's destination.
 */
namespace Gemini 
{
    using Gemini.Resource.Cache;
    using GeServerAgent.Model.Entity.Define;
    using Newtonsoft.Json;
    using System.Threading.Tasks;
    using UnityEngine;
    using UnityEngine.UI;
    using GeServerAgent.Model.Service;
    using GeServerAgent.Model.Entity.ViewModel.Shop;
    using GeServerAgent.Model.Entity.ViewModel;
    using System;
    using UniRx;
    using UniRx.Triggers;

    /// <summary>
    /// home画面特別枠制御
    /// </summary>
    public class HomeSpecialFrame : MonoBehaviour
    {
        /// <summary>
        /// イベントIcon
        /// </summary>
        [SerializeField]
        private Image Image;

        /// <summary>
        /// ボタン
        /// </summary>
        [SerializeField]
        private Button Button;

        /// <summary>
        /// 残り時間 秒用オブジェクト
        /// </summary>
        [SerializeField]
        private GameObject RemainingTimeSObject;

        /// <summary>
        /// 残り時間 秒用テキスト
        /// </summary>
        [SerializeField]
        private Text RemainingTimeSText;

        /// <summary>
        /// 残り時間 秒用ユニットテキスト
        /// </summary>
        [SerializeField]
        private Text RemainingTimeSUnitText;

        /// <summary>
        /// 残り時間 時間用オブジェクト
        /// </summary>
        [SerializeField]
        private GameObject RemainingTimeLObject;

        /// <summary>
        /// 残り時間 時間用テキスト
        /// </summary>
        [SerializeField]
        private Text RemainingTimeLText;

        /// <summary>
        /// 残り時間 時間用ユニットテキスト
        /// </summary>
        [SerializeField]
        private Text RemainingTimeLUnitText;

        /// <summary>
        /// Set by Initialize. HomeSpecialFrameSlide reads Destination and DestinationId from it
        /// when the frame is clicked.
        /// </summary>
        public NHourProductEntity NhpModel { get; set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public async Task Initialize(NHourProductEntity nhp)
        {
            //残り時間を非表示にします
            RemainingTimeSObject.SetActive(false);
            // Both labels start hidden so that no stale value shows before the first update tick
            // fills one in.
            RemainingTimeLObject.SetActive(false);

            this.NhpModel = nhp;
            // The icon is looked up by resource id plus the start date as an eight-digit yyyyMMdd
            // string.
            string yyyymmdd = nhp.StartAt.ToString("yyyyMMdd");
            HomeEventIconImageSetting.CreateInstance(nhp.ResourceId,yyyymmdd).LoadTo(Image, true);

            //残り時間の更新
            this.UpdateAsObservable().Subscribe(_ =>
            {
                // NhpModel is read on every tick, so replacing the property changes the countdown
                // target without resubscribing.
                CountDownRemainingTime(NhpModel.EndAt);
            });

            // 確認用
            GeServerAgent.ServerProvider.Model.Home.GetNHPRemainingTimeText(NhpModel.EndAt);
        }

        /// <summary>
        /// 残り時間を更新する
        /// </summary>
        /// <param name="endAt"></param>
        private void CountDownRemainingTime(DateTime endAt)
        {
            // Measures against server time, not the device clock.
            TimeSpan diff = endAt - GeServerAgent.ServerProvider.Model.Time.NowOnServer;
            // Only the largest non-zero unit is shown, truncated. For example, 1 day 23 hours
            // shows "1 日", 3 hours 50 minutes shows "3 時間" in the L pair, and 45 minutes shows "45
            // 分".
            if(diff.Days > 0)
            {
                RemainingTimeSText.text = string.Format("{0}", diff.Days);
                RemainingTimeSUnitText.text = "日";
                RemainingTimeSObject.SetActive(true);
                RemainingTimeLObject.SetActive(false);
            }
            else if(diff.Hours > 0)
            {
                RemainingTimeLText.text = string.Format("{0}", diff.Hours);
                RemainingTimeLUnitText.text = "時間";
                RemainingTimeSObject.SetActive(false);
                RemainingTimeLObject.SetActive(true);
            }
            else if(diff.Minutes > 0)
            {
                RemainingTimeSText.text = string.Format("{0}", diff.Minutes);
                RemainingTimeSUnitText.text = "分";
                RemainingTimeSObject.SetActive(true);
                RemainingTimeLObject.SetActive(false);
            }
            else
            {
                // Reached with under a minute left and also after EndAt has passed, since a
                // negative TimeSpan has no positive component; both cases show "0 分".
                RemainingTimeSText.text = "0";
                RemainingTimeSUnitText.text = "分";
                RemainingTimeSObject.SetActive(true);
                RemainingTimeLObject.SetActive(false);
            }
        }
    }
}
