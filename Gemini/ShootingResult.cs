/*
 * Runs the result panel shown after a stage or after clearing all stages. Init fills four labels
 * and four scores: for one stage these are kill, perfect and item scores, and for an all-clear
 * they are the three stage scores, with their sum in the fourth row. It also picks the header by
 * mode and difficulty and shows a notice when the stage's score is hidden. DispResult opens the
 * panel, and a tap accepted by OnClickDone closes it, then calls ShootingManager.SetNext or
 * SetSTGFinish. isLoading and isAllowKeyIpunt together keep taps from closing the panel early or
 * twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel;
using GeServerAgent.Model.Entity.ViewModel.Resource;

namespace Gemini
{
    public class ShootingResult : MonoBehaviour
    {
        [SerializeField] public GameObject ResultObject;

        [SerializeField] public ShootingManager _shootingManager;

        [SerializeField] public Image CharaImage;

        [SerializeField] public GameObject headerText;

        [SerializeField] public GameObject headerTextAllStage;

        [SerializeField] public GameObject headerTextHard;

        [SerializeField] public List<Text> LabelTextObjectList;

        [SerializeField] public List<Text> ScoreTextObjectList;

        [SerializeField] public List<Text> ScoreRecordTextObjectList;

        [SerializeField] public Animator _animator;

        [SerializeField] public GameObject touchPanel;

        [SerializeField] public Text hideStageText;

        /// <summary>
        /// Notice shown when ShootingManager.hideStageFlag is set.
        /// </summary>
        private const string hideText = "このステージのスコアは加算されません。";

        /// <summary>
        /// Saved by Init so that Done chooses between the next stage and finishing.
        /// </summary>
        private bool isAllStageClearResult;

        /// <summary>
        /// True from Init until DispResult's two-second wait ends; OnClickDone ignores taps
        /// meanwhile.
        /// </summary>
        public bool isLoading = false;

        private const string LabelTextKill = "撃破スコア";

        private const string LabelTextJust = "パーフェクトボーナス";

        private const string LabelTextItem = "アイテムボーナス";

        private const string LabelTextTotal = "合計";

        private const string LabelTextStage1 = "ステージ1";

        private const string LabelTextStage2 = "ステージ2";

        private const string LabelTextStage3 = "ステージ3";

        /// <summary>
        /// Only the set of fields matching the mode passed to Init is updated; the other set keeps
        /// its earlier values.
        /// </summary>
        public long ScoreKill = 0;

        public long ScoreJust = 0;

        public long ScoreItem = 0;

        public long ScoreTotal = 0;

        public long ScoreStage1 = 0;

        public long ScoreStage2 = 0;

        public long ScoreStage3 = 0;

        public long ScoreStageTotal = 0;

        private bool isDoned = false;
        
        /// <summary>
        /// True from DispResult until the first accepted tap.
        /// </summary>
        private bool isAllowKeyIpunt;

        /// <summary>
        /// Each of the label and score lists needs at least four entries, indexed 0 to 3.
        /// </summary>
        public void Init(long score1, long score2, long score3, bool isAllStageClear = false,
            long nowStageId = 0, bool isHard = false)
        {
            isLoading = true;
            isAllStageClearResult = isAllStageClear;
            // Clears both animator flags so the panel waits, neither opening nor closing, until
            // DispResult opens it.
            _animator.SetBool("open", false);
            _animator.SetBool("close", false);
            // リザルト表示
            if (!isAllStageClear)
            {
                LabelTextObjectList[0].text = LabelTextKill;
                LabelTextObjectList[1].text = LabelTextJust;
                LabelTextObjectList[2].text = LabelTextItem;
                LabelTextObjectList[3].text = LabelTextTotal;
                
                ScoreKill = score1;
                ScoreJust = score2;
                ScoreItem = score3;
                // For example, 12,000 kill + 3,000 perfect + 500 item gives 15,500.
                ScoreTotal = score1 + score2 + score3;
                headerText.gameObject.SetActive(true);
                headerTextHard.gameObject.SetActive(false);
                headerTextAllStage.gameObject.SetActive(false);
            }
            else
            {
                LabelTextObjectList[0].text = LabelTextStage1;
                LabelTextObjectList[1].text = LabelTextStage2;
                LabelTextObjectList[2].text = LabelTextStage3;
                LabelTextObjectList[3].text = LabelTextTotal;
                
                ScoreStage1 = score1;
                ScoreStage2 = score2;
                ScoreStage3 = score3;
                ScoreStageTotal = score1 + score2 + score3;
                if (isHard)
                {
                    _shootingManager.config.StageAllClearText.Replace(_shootingManager.config.ResultTagDifficulty, "HARD");
                }
                else
                {
                    _shootingManager.config.StageAllClearText.Replace(_shootingManager.config.ResultTagDifficulty, "NORMAL");
                }

                
                headerText.gameObject.SetActive(false);
                // An all-clear shows the hard header on hard difficulty and the all-stage header
                // otherwise.
                if (!isHard)
                {
                    headerTextAllStage.gameObject.SetActive(true);
                    headerTextHard.gameObject.SetActive(false);
                }
                else
                {
                    headerTextAllStage.gameObject.SetActive(false);
                    headerTextHard.gameObject.SetActive(true);
                }
            }

           
            
            if (!_shootingManager.hideStageFlag)
            {
                hideStageText.gameObject.SetActive(false);
            }
            else
            {
                hideStageText.gameObject.SetActive(true);
                hideStageText.text = hideText;
            }

            // "{0:#,0}" adds group separators for the current culture and shows 0 for zero, e.g.
            // 1234567 as "1,234,567".
            ScoreTextObjectList[0].text = string.Format("{0:#,0}",score1);
            ScoreTextObjectList[1].text = string.Format("{0:#,0}",score2);
            ScoreTextObjectList[2].text = string.Format("{0:#,0}",score3);
            ScoreTextObjectList[3].text = string.Format("{0:#,0}", score1 + score2 + score3);
        }

        /// <summary>
        /// Fills only three record texts; no total row is written.
        /// </summary>
        public void SetRecords(long score1, long score2, long score3)
        {
            ScoreRecordTextObjectList[0].text =string.Format("{0:#,0}", score1);
            ScoreRecordTextObjectList[1].text =string.Format("{0:#,0}", score2); 
            ScoreRecordTextObjectList[2].text =string.Format("{0:#,0}", score3);
        }

        /// <summary>
        /// Variant 1 is the limit-broken image and 0 the normal one; the sprite is applied only
        /// after the load coroutine finishes.
        /// </summary>
        public IEnumerator LoadIcon(long unitId, bool isLimitBreak)
        {
            var unitSettingInstance = UnitStandImageSetting.CreateInstance(unitId, (isLimitBreak) ? 1 : 0);
            yield return StartCoroutine(unitSettingInstance.LoadOnCoroutine(true));
            
            var view = ResourceService.Instance.GetUnitResourceViewSetting(unitId, isLimitBreak ? 1 : 0);
            ImageUtility.SetStandImage(CharaImage, unitSettingInstance.GetCachedSprite(), view, true, true);
        }

        /// <summary>
        /// Key input is allowed at once, but isLoading still blocks taps until the two seconds have
        /// passed.
        /// </summary>
        public IEnumerator DispResult()
        {
            _animator.SetBool("open", true);
            _animator.SetBool("close", false);
            touchPanel.gameObject.SetActive(true);
            isAllowKeyIpunt = true;
            yield return new WaitForSeconds(2);
            isLoading = false;
            isDoned = false;

            yield break;
        }

        /// <summary>
        /// Hiding the touch panel and clearing the flag makes a second tap do nothing.
        /// </summary>
        public void OnClickDone()
        {
            if (isLoading)
            {
                return;
            }

            if (!isAllowKeyIpunt)
            {
                return;
            }
            touchPanel.gameObject.SetActive(false);
            isAllowKeyIpunt = false;
            StartCoroutine(Done());
        }

        /// <summary>
        /// Plays the close animation, then waits two seconds before handing control back to
        /// ShootingManager.
        /// </summary>
        IEnumerator Done()
        {
            _animator.SetBool("open", false);
            _animator.SetBool("close", true);
            yield return new WaitForSeconds(2);

            if (!isAllStageClearResult)
            {
                StartCoroutine(_shootingManager.SetNext());
            }
            else
            {
                StartCoroutine(_shootingManager.SetSTGFinish());
            }

            yield return null;
        }
    }
}
