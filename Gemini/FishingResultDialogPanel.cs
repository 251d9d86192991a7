/*
 * Fills the catch result dialog and animates the fishing level bar. OnPanelDeploy sets the title,
 * finds the scene's FishingModel and wires three buttons, each of which hides the dialog first.
 * SetResult writes the catch details, size records and crowns, starts the level bar coroutine,
 * shows the record stamp and plays sound or voice. The coroutine and both UpdateScore overloads
 * share the slider, level and remaining-score texts, and the final UpdateScore(long) call snaps
 * them to the exact total.
 */
using Gemini.Resource.Sound;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Service;
using static GeServerAgent.Model.Service.FishService;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;

namespace Gemini
{
    public class FishingResultDialogPanel : DialogPanelBase<FishingResultDialog, FishingResultDialog.ShowParameter>
    {
        /// <summary>
        /// Suffix appended to every size shown for seafood.
        /// </summary>
        private readonly string seafoodUnit = "(cm)";

        [SerializeField]
        private Text fishName;

        [SerializeField]
        private Text fishDetail;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Text t_record;

        [SerializeField]
        private GameObject[] t_crown;

        [SerializeField]
        private Text c_maxSize;

        [SerializeField]
        private Text c_minSize;

        [SerializeField]
        private GameObject[] c_crown;

        [SerializeField]
        private Slider slider;

        [SerializeField]
        private Text acqusitionScore;

        [SerializeField]
        private Text level;

        [SerializeField]
        private Text nextScore;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Button changeButton;

        [SerializeField]
        private Button continueButton;

        [SerializeField]
        private Image stamp;

        [SerializeField]
        private GameObject levelUpAnimation;

        public override bool UseDialogFrame => true;

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "釣果報告";
            // The model is fetched once here and captured by the continue and change handlers.
            var model = SceneModel.FindModel<FishingModel>();

            closeButton.OnClick(_ =>
            {
                _parentDialog.Hide();
            }, 0.5f, null);

            continueButton.OnClick(_ =>
            {
                _parentDialog.Hide();
                model.StartFishing();
            }, 0.5f, null);

            changeButton.OnClick(_ =>
            {
                _parentDialog.Hide();
                model.ShowBaitDialog();
            }, 0.5f, null);

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        { }

        public void SetResult(FishingResultEntity result , long unitId)
        {
            fishName.text = result.Name;
            fishDetail.text = result.Description;
            ItemUtil.LoadItemImage(icon, result.ItemType.Value, result.ResourceId);
            // Takes the larger of the stored max and this record: Max 3000 and Record 3200 give
            // 3200, shown as "32.00(cm)".
            var maxSize = result.Max < result.Record ? result.Record : result.Max;
            // A Min of zero or below counts as no earlier catch, so the record is used; otherwise
            // the smaller of Min and Record is shown.
            var minSize = result.Min <= 0 || result.Min > result.Record ? result.Record : result.Min;

            if (result.ItemType == ItemType.Seafood)
            {
                c_maxSize.text = string.Format("{0:0.00}", maxSize / 100f) + seafoodUnit;
                c_minSize.text = string.Format("{0:0.00}", minSize / 100f) + seafoodUnit;
                // The max crowns come from result.Max, while the record crowns below come from
                // this catch's Record.
                var cMaxCrown = FishingUtil.GetCrown(result.Max);
                ShowCrown(c_crown, cMaxCrown);

                t_record.text = string.Format("{0:0.00}", result.Record / 100f) + seafoodUnit;
                var mRecordCrown = FishingUtil.GetCrown(result.Record);
                ShowCrown(t_crown, mRecordCrown);
            }
            else
            {
                // Items that are not seafood have no size, so all three size fields show a dash
                // and the crowns are left as they are.
                c_maxSize.text = "-";
                c_minSize.text = "-";
                t_record.text = "-";
            }

            // The animation runs as an observable added to Disposables, so it is disposed together
            // with the panel's other subscriptions.
            Observable.FromCoroutine(() => ShowExpSliderAnimation(result.TotalScore, result.AcquisitionScore))
              .Subscribe()
              .AddTo(Disposables);

            // 更新
            stamp.gameObject.SetActive(false);
            // Turning the stamp off before setting it makes an already active stamp go through
            // disable and enable again.
            stamp.gameObject.SetActive(result.UpdateMaxSize);

            if(result.UpdateMaxSize)
            {
                // サウンド
                AudioManager.Instance.PlayJingle("se_806.mp3", 1f);
            }
            // 新規の場合はボイス
            if (result.ItemType == ItemType.Seafood && result.IsNew)
            {
                // The voice is chosen by the unit id passed in and plays only for newly caught
                // seafood.
                VoiceSetting.CreateInstance(unitId.ToString(), VoiceType.FishingNewRecord).PlayVoice();
            }
        }

        /// <summary>
        /// Activates the first index crowns: index 2 over three crowns shows the first two, and
        /// zero or less shows none.
        /// </summary>
        private void ShowCrown(GameObject[] crownArray, int index)
        {
            for (var i = 0; i < crownArray.Length; i++)
            {
                crownArray[i].SetActive(i < index);
            }
        }

        private void UpdateScore(long score)
        {
            slider.value = FishingUtil.GetCurrnetLevelProgress(score);
            var fishingLevel = FishingUtil.GetFishingLevel(score);
            level.text = fishingLevel.ToString();
            // At level 100 or above there is no next level, so the remaining text is cleared.
            if (fishingLevel >= 100)
            {
                nextScore.text = "";
            }
            else
            {
                nextScore.text = "あと" + FishingUtil.GetRequiredExpForLevelUp(score);
            }
        }

        private void UpdateScore(float sliderValue, long currentLevel, long nextScore)
        {
            slider.value = sliderValue;
            level.text = currentLevel.ToString();
            this.nextScore.text = "あと" + nextScore.ToString();
        }

        /// <summary>
        /// Animates from the score before this catch (total minus acquired) up to the total,
        /// spending two seconds per full level. The bar starts part-filled because delta begins at
        /// the current progress times that time.
        /// </summary>
        private IEnumerator ShowExpSliderAnimation(long totalScore, long score)
        {
            var time = 2f;
            float currentScore = totalScore - score;
            long currentLevel = FishingUtil.GetFishingLevel((long)currentScore);
            List<long> sequence = FishingUtil.GetLevelUpSequence((long)currentScore, score); 
            long exp = FishingUtil.GetExp(currentLevel);
            long distance = sequence.PopFirst() - exp;

            // 今のレベルで経験値バーの割合
            float delta = FishingUtil.GetCurrnetLevelProgress((long)currentScore) * time;

            UpdateScore((long)currentScore);
            if (currentLevel < 100)
            {
                acqusitionScore.text = score.ToString();
            }
            else
            {
                acqusitionScore.text = "";
            }
            
            // At the level cap the score is shown without animation and the coroutine ends.
            if (currentLevel >= 100)
            {
                yield break;
            }

            yield return new WaitForSeconds(0.5f);

            // Each frame, delta grows by the frame time up to 2 and currentScore becomes exp plus
            // delta/2 times levelDistance, capped at totalScore. The remaining text counts down
            // with it; with exp 100, the next level at 200 and delta 1.0, currentScore is 150 and
            // 50 remains.
            while (currentScore < totalScore)
            {
                // 満タンなら抜ける
                if (currentLevel >= 100)
                {
                    break;
                }

                // 経過時間
                delta = Mathf.Clamp(delta + Time.deltaTime, 0f, time);
                // The bar and remaining text are scaled to the whole current level.
                long levelDistance = FishingUtil.GetExp(currentLevel + 1) - exp;
                // 経過時間から算出した、現在スコア
                currentScore = Mathf.Clamp(exp + delta / time * levelDistance, 0f, totalScore);
                // 経過時間から算出した、次のレベルまでの必要経験値
                long nextScore = (long)Mathf.Clamp(levelDistance - (levelDistance * delta / time), 0f, levelDistance);

                // UI更新
                UpdateScore(delta / time, currentLevel, nextScore);

                // レベルアップチェック
                var nextExp = FishingUtil.GetExp(currentLevel + 1);
                // On reaching the next level's exp, the level-up effect is shown, stripped of its
                // particle systems when the particle option is off, and delta and exp restart from
                // the new level.
                if (currentScore >= nextExp)
                {
                    if (!OptionService.Instance.OptionData.IsEnabledParticleSystem)
                    {
                        ParticleSystem[] pss = levelUpAnimation.GetComponentsInChildren<ParticleSystem>();
                        foreach(var ps in pss)
                        {
                            Destroy(ps);
                        }
                    }
                    levelUpAnimation.SetActive(true);

                    // 次の間隔
                    currentLevel++;
                    delta = 0;
                    exp = FishingUtil.GetExp(currentLevel);
                    distance = sequence.PopFirst() - exp;
                }

                yield return null;
            }

            // The last frame's value is interpolated, so the exact total is written once the loop
            // ends.
            UpdateScore(totalScore);
        }
    }
}
