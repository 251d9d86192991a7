/*
 * Plays the enhancement result. Show fills in the before values, reveals the success banner after
 * a delay, and then sweeps the EXP meter once per gained level, raising the stats and replaying
 * the level-up effect as each level is reached. LevelUpCoroutine animates one sweep, and
 * ShowResult writes highlighted stats. ShowFinalResult stops the animation and writes the end
 * state. GetRate turns a unit's EXP into its fraction through the current level.
 */
using System;
using System.Linq;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini.Party
{
    public partial class UnitEnhanceResultDialogPanel
    {
        /// <summary>
        /// リザルト表示　
        /// </summary>
        /// <param name="param">Parameter of dialog.</param>
        public async Task Show(UnitEnhanceResultDialog.ShowParameter param)
        {
            commonLvUp?.gameObject.SetActive(false);
            _param = param;

            disposables = new CompositeDisposable();
            var to = param.EnhanceResult.after;
            var from = param.EnhanceResult.before;
            var isGreatSuccess = param.EnhanceResult.isGreatSuccess;

            // The picture comes from the after unit, while the name and the starting stats come
            // from the before unit.
            var sprite = await UnitStandImageSetting.CreateInstance(to.UnitId, to.VariationNumber).Load();
            var resourceViewSetting =  GeServerAgent.ServerProvider.Model.Resource.GetUnitResourceViewSetting(to.UnitId, to.VariationNumber);
            ImageUtility.SetStandImage(charaImage, sprite, resourceViewSetting);
            charaImage.gameObject.SetActive(true);

            characterName.text = from.UnitName;

            // 経験値グラフ初期化
            expValue.text = to.Exp + "";
            var maxLevel = EnhanceUnitService.Instance.GetMaxLevel(to);
            // Both sides show the start level until ShowResult replaces the right side as levels
            // are reached.
            lvValue.text = $"{ from.Level } → { from.Level }/{ maxLevel }";
            burstMedalLvValue.text = $"{ from.BurstMedalLevel}/5 → { to.BurstMedalLevel }/5";
            slotValue.text = $"{ from.SlotCount}/5 → { to.SlotCount }/5";

            // パラメータ初期化
            oldHpValue.text = from.HitPoint + "";
            oldAttackValue.text = from.Attack + "";
            oldDefenseValue.text = from.Defense + "";
            oldActivityValue.text = from.Activity + "";

            newHpValue.text = from.HitPoint + "";
            newAttackValue.text = from.Attack + "";
            newDefenseValue.text = from.Defense + "";
            newActivityValue.text = from.Activity + "";

            gameObject.SetActive(true);

            var fromRate = GetRate(from);
            var toRate = 1.0f;
            expSlider.value = fromRate;

            // Number of level-ups to animate. For example, before level 3 and after level 5 give
            // 2, so the loop below runs three times.
            var levelSub = (int)to.Level -(int)from.Level;
            SingletonMonoBehaviour<AudioManager>.Instance.PlayJingle("se_806.mp3", 1f);
            float deleySeconds = isGreatSuccess ? 1.2f : 0.5f;

            isAnimating = true;
            // The banner appears after 0.5 seconds, and the meter starts a further 1.2 seconds
            // later for a great success, or 0.5 seconds otherwise.
            Observable.Timer(TimeSpan.FromSeconds(0.5f)).Do(_ =>
            {
                greatSuccessObject.gameObject.SetActive(isGreatSuccess);
                successObject.gameObject.SetActive(!isGreatSuccess);
            }).Delay(TimeSpan.FromSeconds(deleySeconds)).Subscribe(async _ =>
            {
                // Each pass is one sweep. The first starts at the before fraction and later passes
                // start at 0; all but the last run to 1, and the last ends at the after fraction.
                // With a gap of 2, a before fraction of 0.3 and an after fraction of 0.6, the
                // sweeps are 0.3 to 1, 0 to 1 and 0 to 0.6.
                for(int i = 0; i <= levelSub; ++i)
                {
                    if(!isAnimating) break;

                    if(i >= 1)
                    {
                        fromRate = 0.0f;
                    }

                    if(i == levelSub)
                    {
                        toRate = GetRate(to);
                    }

                    await LevelUpCoroutine(fromRate, toRate);

                    // Lerp with t of 1 returns toRate, so the meter lands on the target even if
                    // the coroutine stopped early.
                    expSlider.value = Mathf.Lerp(fromRate, toRate, 1.0f);

                    // Only a sweep that reached 1 counts as a level-up. The unit is rebuilt at the
                    // before level plus the pass number plus one.
                    if(toRate == 1.0f)
                    {
                        var levelReachedUnit = UnitService.Instance.MakeUnitEntity(from, from.Level + i + 1);
                        ShowResult(levelReachedUnit, from.Level);

                        if(commonLvUp != null && levelUpAnimation != null)
                        {
                            // The first level-up activates the effect object; each later one
                            // restarts its Lv_UP state from the beginning on layer 0.
                            if(!commonLvUp.gameObject.activeSelf)
                            {
                                commonLvUp?.gameObject.SetActive(true);
                            }
                            else
                            {
                                levelUpAnimation.Play("Lv_UP", 0, 0);
                            }

                            // Lv上 昇時にボイス再生の種を流す
                            _playLevelupVoice.OnNext(to.UnitId);
                        }
                    }
                }

                ShowFinalResult(to, from.Level);
            }).AddTo(this).AddTo(disposables);
        }

        /// <summary>
        /// 上昇した経験値でLv上がる演出
        /// </summary>
        private IEnumerator LevelUpCoroutine(float fromRate, float toRate)
        {
            // Starting at levelUpSeconds times fromRate makes the first value equal fromRate. For
            // fromRate 0.3, time starts at 0.06, and 0.06 times 5 gives 0.3.
            var seconds = levelUpSeconds * fromRate;
            for (float t = seconds; t <= levelUpSeconds; t += TimeNode.UI.Delta)
            {
                if(!isAnimating) break;

                var lerpTime = t * 5.0f;
                // Values past toRate are skipped, so on a partial final sweep the meter stops
                // moving while the loop runs out its time.
                if (fromRate <= lerpTime && toRate >= lerpTime)
                {
                    expSlider.value = lerpTime;
                }
                yield return null;
            }
        }

        /// <summary>
        /// 最終表示内容表示
        /// </summary>
        private void ShowResult(UnitEntity unit, int beforeLevel)
        {
            if (newHpValue == null)
            {
                return;
            }

            var maxLevel = EnhanceUnitService.Instance.GetMaxLevel(unit);
            newHpValue.text = $"<color=#FFEB0D>{unit.HitPoint}</color>";
            newAttackValue.text = $"<color=#FFEB0D>{unit.Attack}</color>";
            newDefenseValue.text = $"<color=#FFEB0D>{unit.Defense}</color>";
            newActivityValue.text = $"<color=#FFEB0D>{unit.Activity}</color>";
            lvValue.text = $"{ beforeLevel } → <color=#FFEB0D>{ unit.Level }</color>/{ maxLevel }";
        }

        private void ShowFinalResult(UnitEntity unit, int beforeLevel)
        {
            isAnimating = false;
            ShowResult(unit, beforeLevel);
            
            nextExpLabel.SetActive(true);
            var maxLevel = EnhanceUnitService.Instance.GetMaxLevel(unit);
            // At the level cap there is no next threshold, so a dash is shown instead of the
            // remaining EXP.
            if(unit.Level == maxLevel)
            {
                nextExpValue.text = "－";
            }
            else
            {
                // Remaining EXP is the next level's required total minus the current EXP; for
                // example, 200 needed and 150 held shows 50.
                var nextLvExp = EnhanceUnitService.Instance.GetNecessaryExp(unit.Level + 1, unit.ExpTableType);
                nextExpValue.text = (nextLvExp - unit.Exp) + "";
            }

            expSlider.value = GetRate(unit);
            frame.gameObject.SetActive(false);
        }

        /// <summary>
        /// 現在のEXPの割合を取得する
        /// </summary>
        private float GetRate(UnitEntity unit)
        {
            var level = EnhanceUnitService.Instance.GetLevel(unit, unit.Exp);
            var lastLevelExp = EnhanceUnitService.Instance.GetNecessaryExp(level, unit.ExpTableType);
            var nextLevelExp = EnhanceUnitService.Instance.GetNecessaryExp(level + 1, unit.ExpTableType);

            // The formula reduces to (exp - last) / (next - last). With last 100, next 200 and exp
            // 150, the fraction is 50 / 100 = 0.5.
            return (float)(nextLevelExp - lastLevelExp - (nextLevelExp - unit.Exp)) / (float)(nextLevelExp - lastLevelExp);
        }
    }
}
