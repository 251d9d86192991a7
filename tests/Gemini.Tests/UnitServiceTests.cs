using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>The unit services against the game server stand-in.</summary>
    [Collection("EngineLoop")]
    public class UnitServiceTests : IDisposable
    {
        readonly ServerSession _session = new ServerSession();

        public void Dispose()
        {
            _session.Dispose();
        }

        static long Gold => PlayerDataService.Instance.Core.GetLong("gold");

        static int ItemCount(long itemId) => PlayerDataService.Instance.GetSection("items").Where(r => r.GetLong("item_id") == itemId).Sum(r => r.GetInt("count"));

        [Fact]
        public void HeartIconShowsTheUnitsFriendshipAgainstItsLimit()
        {
            _session.Initialize();
            var icon = new GameObject("heart").AddComponent<UnitHeartIcon>();
            var heartType = typeof(UnitHeartIcon).GetNestedType("Heart", BindingFlags.NonPublic);
            var hearts = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(heartType));
            for (var i = 0; i < 2; i++)
            {
                var heart = Activator.CreateInstance(heartType);
                heartType.GetField("root").SetValue(heart, new GameObject("root" + i));
                heartType.GetField("value").SetValue(heart, new GameObject("value" + i).AddComponent<Text>());
                heartType.GetField("gauge").SetValue(heart, new GameObject("gauge" + i).AddComponent<Image>());
                hearts.Add(heart);
            }
            typeof(UnitHeartIcon).GetField("hearts", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(icon, hearts);

            // Aria has 12000 points, but no copy is evolved at its level cap: the limit stays at 100%.
            icon.SetUnit(1001);

            Assert.Equal("120", ((Text)heartType.GetField("value").GetValue(hearts[0])).text);
            Assert.True(((GameObject)heartType.GetField("root").GetValue(hearts[0])).activeSelf);
            Assert.False(((GameObject)heartType.GetField("root").GetValue(hearts[1])).activeSelf);
        }

        [Fact]
        public void EnhanceGivesTheExperienceTheClientForesawAndUsesUpTheMaterials()
        {
            _session.Server.Masters["game_config"] = _session.Server.Masters["game_config"].Replace("enhance_great_success_percent,10", "enhance_great_success_percent,0");
            _session.Initialize();
            var enhance = EnhanceUnitService.Instance;
            var bel = UnitService.Instance.GetUnit(2);
            var material = UnitService.Instance.GetUnit(5);
            var items = new Dictionary<long, int> { [3] = 2 };
            var foreseen = enhance.GetAcquiredExp(bel, new List<IEnhanceableEntity> { material }, items);
            Assert.Equal(600, enhance.GetNecessaryMaterialMoney(new List<long> { 5 }, items));

            var task = enhance.EnhanceMaterials(2, new List<long> { 5 }, items);
            ServerSession.RunFrames(task);

            Assert.Equal(1100, foreseen);
            Assert.Equal(2900 + 1100, (long)task.Result.after.Exp);
            Assert.Equal(enhance.GetLevel(bel, 4000), (int)task.Result.after.Level);
            Assert.Equal(18, (int)task.Result.after.Level);
            Assert.Null(UnitService.Instance.GetUnit(5));
            Assert.Equal(6, ItemCount(3));
            Assert.Equal(25000 - 600, Gold);
        }

        [Fact]
        public void OnlyAUnitAtItsLevelCapBreaksItsLimit()
        {
            var bel = _session.Server.PlayerData["units"].Children<Newtonsoft.Json.Linq.JObject>().First(u => u.Value<string>("player_unit_id") == "6");
            bel["level"] = "40";
            bel["exp"] = "20280";
            _session.Initialize();
            var limitBreak = LimitBreakService.Instance;
            var aria = UnitService.Instance.GetUnit(1);
            Assert.False(limitBreak.IsFillLevel(aria));
            Assert.Throws<ApiError>(() => ServerSession.RunFrames(limitBreak.DoLimitBreak(aria)));

            var unit = UnitService.Instance.GetUnit(6);
            Assert.True(limitBreak.IsFillLevel(unit) && limitBreak.IsEnoughMaterial(unit));
            var task = limitBreak.DoLimitBreak(unit);
            ServerSession.RunFrames(task);

            Assert.True(task.Result);
            var after = UnitService.Instance.GetUnit(6);
            Assert.Equal(1, (int)after.UncapCount);
            Assert.Equal(50, after.MaxLevel);
            Assert.Equal(2, ItemCount(6));
            Assert.Equal(25000 - 1000, Gold);
        }

        [Fact]
        public void ALockedOrOrganizedUnitIsNotSoldAndASaleBringsGold()
        {
            _session.Initialize();
            var units = UnitService.Instance;
            Assert.False(units.IsSellableUnit(units.GetUnit(1)));
            Assert.True(units.IsSellableUnit(units.GetUnit(5)));
            var sales = units.EstimateUnits(new List<long> { 5, 6 });
            Assert.Equal(1200, sales.sellPrice);
            Assert.True(sales.hasHighRarity && sales.hasEventUnit);

            Assert.Throws<ApiError>(() => ServerSession.RunFrames(units.SellUnits(new List<long> { 1, 5 })));
            Assert.NotNull(units.GetUnit(5));

            var task = units.SellUnits(new List<long> { 5, 6 });
            ServerSession.RunFrames(task);
            Assert.True(task.Result);
            Assert.Equal(4, units.GetAllUnits().Count);
            Assert.Equal(25000 + 1200, Gold);
        }

        [Fact]
        public void StatusRaisingStopsAtTheRaritysLimit()
        {
            _session.Initialize();
            var raising = StatusRaisingService.Instance;
            var aria = UnitService.Instance.GetUnit(1);
            // HP is raised by 20 of 200; nineteen seeds of 10 would go 10 past the limit.
            Assert.Equal(10, raising.CalculateLimitOverPoint(aria, Enumerable.Repeat(7L, 19), GeServerAgent.Model.Entity.Define.StatusRaisingType.HitPoint));

            var task = raising.DoStatusRaising(aria, new List<long> { 7, 7, 8 });
            ServerSession.RunFrames(task);

            Assert.Equal(40, (int)task.Result.after.statusRaising.HitPointPlus);
            Assert.Equal(5, (int)task.Result.after.statusRaising.AttackPlus);
            Assert.Equal(aria.HitPoint + 20, (int)task.Result.after.HitPoint);
            Assert.Equal(18, ItemCount(7));
        }

        [Fact]
        public void AGuardianGrowsByCopiesOfItsKind()
        {
            _session.Initialize();
            var undine = GuardianService.Instance.GetGuardian(2);
            var copy = GuardianService.Instance.GetGuardian(3);
            var foreseen = EnhanceGuardianService.Instance.GetPlusValue(undine, new List<IEnhanceableEntity> { copy });
            Assert.Throws<ApiError>(() => ServerSession.RunFrames(GuardianService.Instance.EnhanceGuardian(2, new List<long> { 1 })));

            var task = GuardianService.Instance.EnhanceGuardian(2, new List<long> { 3 });
            ServerSession.RunFrames(task);

            var after = (GuardianEntity)task.Result;
            Assert.Equal(2, foreseen);
            Assert.Equal(foreseen, (int)after.PlusValue);
            Assert.True(after.Attack > undine.Attack);
            Assert.Null(GuardianService.Instance.GetGuardian(3));
        }
    }
}
