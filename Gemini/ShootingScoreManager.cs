/*
 * Keeps the stage score: a running total shown in scoreText plus separate kill and item sums. Init
 * zeroes all totals, and AddScore, AddItemScore and AddPerfectScore add to the total and refresh
 * the text. The Write methods send scores to ShootingService: a clear caches and writes the stage
 * score, a loss also writes the cached scores, and WriteGroupScore sums the cached scores into a
 * stage-group record. When ShootingManager.hideStageFlag is set, nothing is written, though
 * WriteClearScore still caches first. The perfect bonus shrinks by a fixed amount for each death
 * counted by the player manager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using GeServerAgent.Model.Service;

namespace Gemini
{
    
    public class ShootingScoreManager : MonoBehaviour
    {
        [SerializeField]
        public ShootingManager shootingManager;
        
        [SerializeField]
        public Text scoreText;
        /// <summary>
        /// scorePoint is the displayed total; the three fields below hold its parts by source.
        /// </summary>
        internal long scorePoint = 0;
        internal long scoreKillPoint = 0;
        internal long scoreJustPoint = 0;
        internal long scoreItemPoint = 0;

        const long limitedScoreTextLine = 99999999;

        const string scoreHeaderText = "";

        public IEnumerator Init(Action callback = null)
        {
            // スコア初期化
            scorePoint = 0;
            scoreKillPoint = 0;
            scoreJustPoint = 0;
            scoreItemPoint = 0;
            SetScoreText();
            callback?.Invoke();
            yield return null;
        }

        /// <summary>
        /// スコア加算
        /// </summary>
        public void AddScore(long addScore)
        {
            // Kill points count toward both the total and the kill sum.
            scorePoint += addScore;
            scoreKillPoint += addScore;
            
            SetScoreText();
        }
        
        public void AddJustRangeScore(long addJustScore)
        {
            SetScoreText();
        }
        
        /// <summary>
        /// スコア加算
        /// </summary>
        public void AddItemScore(long addItemScore)
        {
            // Item points count toward both the total and the item sum.
            scorePoint += addItemScore;
            scoreItemPoint += addItemScore;
            SetScoreText();
        }

        /// <summary>
        /// スコア加算
        /// </summary>
        public void AddPerfectScore()
        {
            // Adds the bonus to the total only.
            scorePoint += GetPerfectScore();
            SetScoreText();
        }

        

        private void SetScoreText()
        {
            // Uses the same group-separator format as the result screen.
            scoreText.text = string.Format("{0:#,0}", scorePoint) ?? "";
        }

        public IEnumerator WriteClearScore(long stageId)
        {
            // The cache is filled before the hidden check, so a hidden stage is still cached.
            ShootingService.Instance.CacheStageScore(scorePoint);
            if (shootingManager.hideStageFlag)
            {
                yield break;
            }
            yield return ShootingService.Instance.WriteStageScore(stageId, scorePoint);
        }

        public IEnumerator WriteLoseScore(long stageId, int stageGroupId)
        {
            // A hidden stage returns before caching, unlike WriteClearScore.
            if (shootingManager.hideStageFlag)
            {
                yield break;
            }
            ShootingService.Instance.CacheStageScore(scorePoint);
            yield return ShootingService.Instance.WriteStageScore(stageId, scorePoint);
            yield return ShootingService.Instance.WriteCacheScore(stageGroupId);
        }

        public IEnumerator WriteGroupScore(long stageGroupId)
        {
            if (shootingManager.hideStageFlag)
            {
                yield break;
            }
            // For example, cached scores of 15,500, 20,000 and 8,000 give 43,500; the group id is
            // narrowed to int for the call.
            var cacheScore = ShootingService.Instance.GetCacheScores();
            long totalScore = 0;
            foreach (var score in cacheScore)
            {
                totalScore += score;
            }
            yield return ShootingService.Instance.WriteStageGroupScore((int)stageGroupId, totalScore);
        }

        public long GetPerfectScore()
        {
            // For example, full 10,000 minus 2,000 per death with 2 deaths gives 6,000; the result
            // is not clamped here.
            return shootingManager.config.ScoreNoDeadFull - (shootingManager.config.ScoreNoDeadPoint * shootingManager.playerManager.deadCount);
        }
    }
}
