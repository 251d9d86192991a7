/*
 * Fills one login-bonus reward cell and can animate its stamp. Load draws the first reward item's
 * icon, its quantity and the day number, then shows or hides the stamp by alpha. StampAnimation
 * returns an observable scale-in of that same stamp, so a caller can mark a day as claimed once
 * Load has set the cell up.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.ViewModel.LoginBonus;
    using Gemini.Resource.Cache;
    using GeServerAgent.Model.Entity.ViewModel;
    using GeServerAgent.Model.Entity.Define;
    using System;
    using System.Linq;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;
    using Gemini.UI.Anim;

    public class HomeLoginBonusIcon : MonoBehaviour
    {
        /// <summary>
        /// アイコンの配置フレーム
        /// </summary>
        [SerializeField]
        private RectTransform iconRoot;

        /// <summary>
        /// 日
        /// </summary>
        [SerializeField]
        private Text dayText;

        /// <summary>
        /// 枚数表示
        /// </summary>
        [SerializeField]
        private Text countText;

        /// <summary>
        /// スタンプ
        /// </summary>
        [SerializeField]
        private Image stampImage;

        public void Load(LoginBonusRewardEntity entity, int day, bool stamp)
        {
            // Only the first entry of RewardItemList is displayed; any further reward items are
            // ignored.
            var item = entity.RewardItemList.FirstOrDefault();
            SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(iconRoot, item, false, false, null, true);
            // The count and day labels are optional in the prefab, so each is written only when
            // assigned.
            if (countText != null)
            {
                countText.text = item.Quantity.ToString();
            }
            if (dayText != null)
            {
                dayText.text = day.ToString();
            }
            // Resets the stamp to full size because StampAnimation changes its scale. A hidden
            // stamp is kept at alpha 0 rather than deactivated, so it can still be animated in
            // later.
            stampImage.rectTransform.localScale = Vector2.one;
            stampImage.SetAlpha((stamp) ? 1 : 0);
        }

        /// <summary>
        /// Runs ScaleIn on the stamp with a 0.25 scale vector over time seconds (default 1) on a
        /// quint ease-in-out curve; nothing happens until the caller subscribes.
        /// </summary>
        public IObservable<UIAnimationExtensions.IAnimation> StampAnimation(float time = 1)
        {
            return UIAnimationExtensions.Anim(this.stampImage).ScaleIn(new Vector2(0.25f, 0.25f), time, CurveUtil.Easing.QuintEaseInOut, null);
        }
    }
}
