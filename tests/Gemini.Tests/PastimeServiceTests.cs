using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using UnityEngine;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>
    /// The pastimes (fishing, expeditions, the headquarters, recipes, shooting) as the game calls
    /// their services, against the game server stand-in and its shipped data.
    /// </summary>
    [Collection("EngineLoop")]
    public class PastimeServiceTests
    {
        static int Held(string section, string key, long id, string field)
        {
            return PlayerDataService.Instance.GetSection(section).Where(row => row.GetLong(key) == id).Sum(row => row.GetInt(field));
        }

        static T Run<T>(System.Threading.Tasks.Task<T> task)
        {
            ServerSession.RunFrames(task);
            return task.Result;
        }

        [Fact]
        public void CatchingAFishTakesABaitAndAddsItsScoreToTheFishingExp()
        {
            using var session = new ServerSession().Initialize();
            var fish = FishService.Instance;
            var exp = fish.GetFishingStatus().Exp;

            var result = Run(fish.CatchFish(false));

            Assert.Equal(9, fish.GetFishingBait(1).Quantity);
            Assert.Equal(exp + result.AcquisitionScore, fish.GetFishingStatus().Exp);
            Assert.Equal(fish.GetFishingStatus().Exp, result.TotalScore);
            Assert.Contains(result.ItemId, Run(fish.GetSeafoodsInFishingZone(1)).Select(s => s.Id));
        }

        [Fact]
        public void TheRankingPanelMeasuresThePlayersGapToTheNextRewardBorder()
        {
            using var session = new ServerSession().Initialize();
            var ranking = Run(FishService.Instance.GetCurrentFishEventRanking());
            var panel = new GameObject("ranking").AddComponent<FishingRankingPanel>();

            Assert.Equal(3, ranking.MyRank.Rank);
            Assert.Equal(2, panel.GetBorder(ranking));
            Assert.Equal(4820, panel.GetBorderScore(ranking));
        }

        [Fact]
        public void TheFishingLevelBarPassesEachLevelReached()
        {
            using var session = new ServerSession().Initialize();

            Assert.Equal(new List<long> { 150, 300, 350 }, FishService.FishingUtil.GetLevelUpSequence(100, 250));
            Assert.True(FishService.FishingUtil.IsFishingLevelUp(250, 350));
            Assert.Equal(0.5f, FishService.FishingUtil.GetCurrnetLevelProgress(225));
            Assert.Equal(0, FishService.FishingUtil.GetRequiredExpForLevelUp(900));
        }

        [Fact]
        public void AnExpeditionGoesOutComesBackAndBringsItsPoints()
        {
            using var session = new ServerSession().Initialize();
            var expedition = ExpeditionService.Instance;
            var points = expedition.GetPreExPeditionInfo().Point;

            ServerSession.RunFrames(expedition.ExpeditionStart(101, 1, new List<long> { 1 }, null, 0));
            Assert.True(ExpeditionService.IsExpeditionNow(101));
            Assert.NotNull(expedition.GetAllExpditionSquad().Single(u => u.UnitId == 1001).PlayerExpeditionProgressId);
            Assert.Equal(24900, PlayerDataService.Instance.Core.GetLong("gold"));

            ServerSession.RunFrames(expedition.ExpeditionShortening(1));
            var result = Run(expedition.ExpeditionResult(1));

            Assert.Null(expedition.GetExpeditionSquad(1));
            Assert.Null(expedition.GetAllExpditionSquad().Single(u => u.UnitId == 1001).PlayerExpeditionProgressId);
            Assert.Equal(points + 10, expedition.GetPreExPeditionInfo().Point);
            Assert.Equal(result.SuccessType != ExpeditionSuccessType.Success, expedition.GetSpotClearCount(101).GreatSuccessCount > 1);
        }

        [Fact]
        public void AUnitAlreadyOutCannotBeSentAgain()
        {
            using var session = new ServerSession().Initialize();

            var start = ExpeditionService.Instance.ExpeditionStart(101, 1, new List<long> { 2 }, null, 0);

            Assert.Throws<ApiError>(() => ServerSession.RunFrames(start));
            Assert.Null(ExpeditionService.Instance.GetExpeditionSquad(1));
        }

        [Fact]
        public void AFacilityIsBuiltForItsMaterialsAndOpensWhenFinished()
        {
            using var session = new ServerSession().Initialize();
            var hq = HeadQuarterService.Instance;
            Assert.True(hq.IsConstructable(1020, 1));
            Assert.False(hq.IsAffordConstructCount(11));
            Assert.False(hq.IsConstructable(12, 1));

            ServerSession.RunFrames(hq.ConstructFacility(3, 1020, 1));
            Assert.Equal(HeadQuarterPlaceState.Constructing, hq.FindPlace(0, 1).State);
            Assert.Equal(25000 - 1500, PlayerDataService.Instance.Core.GetLong("gold"));
            Assert.False(Run(hq.CompleteProcess(3, false)));

            Assert.True(Run(hq.CompleteProcess(3, true)));
            Assert.Equal(HeadQuarterPlaceState.Opened, hq.FindPlace(0, 1).State);
            Assert.Equal(1, hq.FindPlace(0, 1).FacilityLevel);
            Assert.False(hq.IsAffordConstructCount(1020));
        }

        [Fact]
        public void ARecipeTakesItsMaterialsAndGivesItsItemWhenFinished()
        {
            using var session = new ServerSession().Initialize();
            var recipe = RecipeService.Instance;

            Assert.Equal(ItemUsageState.Ok, Run(recipe.CreateRecipe(1, 2)));
            var progress = recipe.GetRecipeProgress(RecipeType.Cook);
            Assert.Equal(TimeSpan.FromSeconds(120), progress.CompleteAt - progress.StartAt);
            Assert.Equal(3, Held("items", "item_id", 1, "count"));
            Assert.Equal(26, Held("items", "item_id", 2, "count"));
            Assert.Null(Run(recipe.CompleteRecipe(1, false)));

            var result = Run(recipe.CompleteRecipeImmediately(1));

            Assert.NotNull(result.RecipeResultType);
            Assert.Null(recipe.GetRecipeProgress(RecipeType.Cook));
            Assert.True(Held("items", "item_id", 101, "count") >= 2);
        }

        [Fact]
        public void TheTotalScoreAddsTheBestRunOfEachStageGroup()
        {
            using var session = new ServerSession().Initialize();
            var shooting = ShootingService.Instance;
            shooting.CacheStageClear();
            shooting.CacheStageScore(5000);
            shooting.CacheStageScore(4000);

            var write = shooting.WriteCacheScore(2);
            while (write.MoveNext())
            {
                EngineLoop.RunFrame(0f);
                System.Threading.Thread.Sleep(1);
            }

            Assert.Equal(12500 + 9000, Run(shooting.GetTotalScore()));
            Assert.Equal(3, shooting.GetTotalStageCount());
        }
    }
}
