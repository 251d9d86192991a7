/*
 * Shows a discovered raid boss with its icon, level, remaining HP, HP gauge and weak attribute,
 * and passes the player's choice to a callback. The parent dialog stores its show parameter and
 * then calls Show, which keeps the callback, restarts a one-second timer and fills the fields. The
 * buttons are bound at deploy and forward true or false to whichever callback was stored last.
 * Both the timer and Show read the raid through Parent.Param, so the parent must set Param before
 * Show runs.
 */
using System;
using System.Threading.Tasks;
using static GeServerAgent.ServerProvider;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent.Utility;
using static UnityEngine.Mathf;
using GeServerAgent.Model.Entity.ViewModel.Profile;

namespace Gemini
{
    public class RaidDiscoverDialogPanel : DialogPanelBase<RaidDiscoverDialog, RaidDiscoverDialog.ShowParameter>
    {
        [SerializeField] private Image bossIcon;

        [SerializeField] private Text bossName;

        [SerializeField] private Text level;

        [SerializeField] private Text hpNumber;

        [SerializeField] private Slider hpGaugeSlider;

        private float hpGaugeValue;

        [SerializeField] private Image weakAttribute;

        [SerializeField] private Text text;

        [SerializeField] private Button exterminate;

        [SerializeField] private Button close;

        /// <summary>
        /// Null until Show runs, so both buttons do nothing before the first Show.
        /// </summary>
        private Action<bool> closeCallback;

        private IDisposable timerSubscription;

        public Image BossIcon { get { return this.bossIcon; } set { this.bossIcon = value; } }

        public string BossName { get { return this.bossName.text; } set { this.bossName.text = value; } }

        public string Level { get { return this.level.text; } set{ this.level.text = value; } }

        public string HpNumber { get { return this.hpNumber.text; } set { this.hpNumber.text = value; } }

        public float HpGaugeValue { get { return this.hpGaugeSlider.value; } set { this.hpGaugeSlider.value = value; } }

        public Image WeakAttribute { get { return weakAttribute; } set { this.weakAttribute = value; } }

        private string title = "レイド出現";

        public override bool UseDialogFrame
        {
            get
            {
                return true;
            }
        }

        private RaidDiscoverDialog Parent
        {
            get
            {
                return this._parentDialog;
            }
        }



        /// <summary>
        /// スタート的な位置
        /// </summary>
        /// <param name="deployer"></param>
        /// <param name="layoutOption"></param>
        /// <returns></returns>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // パネルの共通ヘッダー部設定
            this.Title = title;

            // Buttons are bound once at deploy; they use whatever callback the latest Show stored.
            this.exterminate.OnClick(button => { closeCallback?.Invoke(true); });
            this.close.OnClick(button => { closeCallback?.Invoke(false); });

            // The timer starts at deploy only if a Show has already stored a callback; otherwise
            // the first Show starts it.
            if (this.closeCallback != null)
            {
                StartTimer();
            }

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            // Ends the countdown so no tick runs after the panel is removed.
            this.timerSubscription?.Dispose();
            this.timerSubscription = null;
        }

        private void StartTimer()
        {
            // Disposing first keeps only one timer alive, so repeated calls never decrement the
            // limit twice per second.
            this.timerSubscription?.Dispose();
            // AddTo ties the subscription to this component, so it is also disposed when the
            // component is destroyed; each tick lowers the limit by one, e.g. 3600 becomes 3599.
            this.timerSubscription = Observable.Interval(TimeSpan.FromSeconds(1)).Do(_ => {
                var raid = this.Parent.Param.DiscoverRaid;
                // TimeLimit is decremented on the shared raid entity itself, so the change is
                // visible to everything holding it.
                raid.TimeLimit--;
                    DateTimeUtil.GetHourMinute(this.Parent.Param.DiscoverRaid.TimeLimit);
            }).Subscribe().AddTo(this);
        }

        public async void Show(Action<bool> closeCallback)
        {
            this.closeCallback = closeCallback;

            // Each Show replaces the previous one-second timer; it is released on undeploy.
            StartTimer();

            var discover = this.Parent.Param.DiscoverRaid;

            // The result is not awaited or used here.
            var response = GeServerAgent.ServerProvider.Model.Raid.GetRaid(discover.RaidId);

            // The fields below change only after this load completes, so the panel shows its
            // earlier values until then.
            var bossIcon = await ImageUtility.LoadEnemyFaceAsync(discover.BossUnitType, discover.ResourceId);

            // 残りHP
            var remains = Math.Max(0L, ((long)discover.EnemyMaxHp) - discover.DealtDamage);

            this.BossIcon.sprite = bossIcon;
            
            this.BossName = this.Parent.Param.DiscoverRaid.BossName;
            // For example, a level of 30 shows as "Lv.30".
            this.Level = "Lv." + discover.Level;
            this.HpNumber = $"{remains}";
            // Fraction for the slider, e.g. 3000 left of 12000 gives 0.25. A max HP of 0 gives a
            // divide-by-zero result.
            this.HpGaugeValue = (float)remains / ((long)discover.EnemyMaxHp);
            this.WeakAttribute.sprite = discover.WeakAttribute.GetIcon();
        }
    }
}
