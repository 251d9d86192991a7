/*
 * Drives one battle unit's status panel: portrait icon, rarity-based background and frame, element
 * icon, HP and burst gauges, a fixed row of buff/debuff icons and a scrolling queue of buff/debuff
 * text sprites. Initialize must run first; it sets both gauges through ResetValue and hides every
 * buff icon, while later updates arrive through SetHP, SetBurst, SetBuffDebuffList and
 * PushBuffDebuffText.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class BattleStatusPanel : MonoBehaviour
    {
        [SerializeField] UnityEngine.UI.Image[] buffDebuffs = new UnityEngine.UI.Image[6];
        [SerializeField] Button detailButton;
        [SerializeField] Image icon;
        [SerializeField] Image iconBg;
        [SerializeField] Image iconFrame;
        [SerializeField] BattleHpGauge hpSlider;
        [SerializeField] BattleHpGauge burstSlider;
        [SerializeField] QueueImageScroller buffDebuffTexts;
        [SerializeField] Image elemental;
        [SerializeField] GameObject burstMaxEffect;

        public Button DetailButton { get { return detailButton; } }
        /// <summary>
        /// Burst values from 96 up to just under 100 are drawn as 96, so the gauge only reaches its
        /// end at exactly 100; e.g. 99 gives 0.96, 100 gives 1.0 and turns on the max effect.
        /// </summary>
        private readonly float BurstGaugeStraightLineMaximumValue = 96f;
        public void Initialize(BattleUnit unit, Sprite elementalIcon)
        {
            icon.sprite = unit.Resource.Icon;
            icon.SetNativeSize();
            elemental.sprite = elementalIcon;
            UnitEntity unitEntity = unit.Entity.GetUnit();

            //枠ランク
            UnitRarityIconSet unitRarityIconSet = UnitIconResourceCache.Instance.UnitRarityIconSet;
            // Background and frame depend on both rarity and whether the burst level is at
            // maximum.
            iconBg.sprite = unitRarityIconSet.GetBack(unitEntity.Rarity, unitEntity.IsBurstLevelMax);
            iconFrame.sprite = unitRarityIconSet.GetBattleFrame(unitEntity.Rarity, unitEntity.IsBurstLevelMax);

            // Gauges take a 0–1 ratio: HP over max HP, and the burst gauge over a 0–100 scale.
            hpSlider.ResetValue(unit.HP / unit.MaxHp);
            burstSlider.ResetValue(unit.BurstGage / 100f);
            // Called right after ResetValue so the initial burst value is clamped the same way as
            // later updates and the max effect is set to match.
            SetBurst(unit.BurstGage);

            foreach (var buffDebuff in buffDebuffs)
                buffDebuff.gameObject.SetActive(false);
        }

        public void SetHP(float hp, float maxHp)
        {
            hpSlider.Value = hp / maxHp;
        }

        public void SetBurst(float rate)
        {
            if (BurstGaugeStraightLineMaximumValue <= rate && rate < 100f)
            {
                rate = BurstGaugeStraightLineMaximumValue;
            }
            burstSlider.Value = rate / 100f;

            // The max effect follows the unclamped comparison, so it shows only at 100 or above.
            burstMaxEffect.SetActive(rate >= 100f);
        }

        /// <summary>
        /// Fills images in order from the sprite sequence, drops sprites beyond the array length
        /// and hides the unused images; e.g. 6 images and 2 sprites show the first two and hide
        /// four, while 8 sprites show all six.
        /// </summary>
        public void SetSpriteList(Image[] images, IEnumerable<Sprite> textures)
        {
            int i = 0;
            foreach (var texture in textures)
            {
                if (i >= images.Length) break;
                Image image = images[i++];
                image.gameObject.SetActive(true);
                image.sprite = texture;
            }
            for (; i < images.Length; ++i)
                images[i].gameObject.SetActive(false);
        }

        public void SetBuffDebuffList(IEnumerable<Sprite> buffDebuffTextures)
        {
            SetSpriteList(buffDebuffs, buffDebuffTextures);
        }

        /// <summary>
        /// Text sprites go to the scroller queue one at a time, separate from the fixed icon row.
        /// </summary>
        public void PushBuffDebuffText(Sprite buffDebuffText)
        {
            buffDebuffTexts.Push(buffDebuffText);
        }
    }

}//namespace Gemini
