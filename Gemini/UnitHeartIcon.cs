/*
 * Shows a unit's bond value as one of several heart widgets, each with a number and a fill gauge.
 * SetUnit reads the point and limit from UnitService and passes them to SetValue. SetValue picks
 * which heart to show and how full its gauge is, and leaves only that heart's root active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Service;

namespace Gemini
{
    public class UnitHeartIcon : MonoBehaviour
    {
        [SerializeField]
        private List<Heart> hearts;

        public void SetUnit(long unitId)
        {
            var point = UnitService.Instance.GetFriendshipPoint(unitId);
            var limit = UnitService.Instance.GetFriendshipPointLimit(unitId);

            SetValue(point, limit);
        }

        /// <summary>
        /// 絆レベルを設定
        /// </summary>
        /// <param name="point">絆値</param>
        /// <param name="limit">絆値リミット</param>
        public void SetValue(int point, int limit)
        {
            // Integer percent of 10000 points; for example, 12345 gives 123.
            var percent = 100 * point / 10000;
            // Below 10000 points, or with a limit of 10000 or less, the first heart fills over
            // 0–100%; for example, 75 gives 0.75. Otherwise the second heart fills over 100–150%;
            // for example, 125 gives 0.5.
            if (point < 10000 || limit <= 10000)
            {
                SetValue(0, percent, percent / 100f);
            }
            else
            {
                SetValue(1, percent, (percent - 100) / 50f);
            }
        }

        private void SetValue(int index, int percent, float fillAmount)
        {
            hearts[index].value.text = percent.ToString();
            hearts[index].gauge.fillAmount = fillAmount;
            // Hides every heart except the chosen index, so hearts needs at least two entries.
            for (var i = 0; i < hearts.Count; ++i)
            {
                hearts[i].root.SetActive(i == index);
            }
        }

        [System.Serializable]
        private class Heart
        {
            public GameObject root;
            public Text value;
            public Image gauge;
        }

    }
}
