/*
 * Tests drive the raid event, raid battle, vote and event page features through their services and
 * UI panels, and check both the client models and the session server's player data. Each test
 * opens its own session with `new ServerSession().Initialize()`, which the `using` declaration
 * disposes when the test ends. Scenes and panels are built with the ScenePieces helpers, and
 * private members are reached through `Field` and `Set`. Asynchronous UI flows are driven by
 * pumping frames, either with `RunFrames`/`Frames` or with polling loops capped at ten seconds.
 * The "EngineLoop" collection keeps these tests from running in parallel with other classes in
 * that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gemini;
using Gemini.Raid;
using Gemini.Resource.Cache;
using Gemini.Vote;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine.UI;
using UnityEngine;
using Xunit;
using static Gemini.Tests.ScenePieces;
using static Gemini.Tests.ServerSession;

namespace Gemini.Tests
{
    /// <summary>Raid events, raids, votes and the event list against the game server stand-in.</summary>
    [Collection("EngineLoop")]
    public class EventServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so Clear runs
        /// after every test, including failed ones.
        /// </summary>
        public void Dispose() => Clear();

        [Fact]
        public void TheRaidEventPanelsSummonButtonOpensABossForTheEventsItems()
        {
            using var session = new ServerSession().Initialize();
            var service = RaidEventService.Instance;
            // The raid event is found through the id of the current Raid-type event, so the
            // session's data has to hold one.
            var raidEvent = service.GetRaidEventEntity(EventService.Instance.GetEvent(EventType.Raid).Id);
            // Loading the current event quest fills CurrentRaidEventQuest. The assertions fix the
            // starting state the summon depends on: one reward of each kind can be accepted, and
            // the previous boss has been won.
            var info = Run(service.GetCurrentEventQuest(raidEvent.RaidEventId));
            Assert.Equal(1, info.AcceptableDiscoverDefeatRewardQuantity);
            Assert.Equal(1, info.AcceptableTotalDamageRewardQuantity);
            Assert.Equal(RaidQuestStateType.Win, service.CurrentRaidEventQuest.State);

            var scene = Scene();
            var quest = Layer<QuestModel>(scene);
            // The panel sits beside the scene under the scene's parent, and the QuestModel layer
            // lets the test read currentRaidQuest later.
            var panel = Fill(Layer<RaidEventPanel>(scene.transform.parent));
            panel.SceneModel = scene;
            // What the panel was shown with, as its Initialize keeps it.
            Set(panel, "Param", new RaidEvent.ShowParameter { RaidEvent = raidEvent });
            Deploy(panel);
            // The player answers yes to the summon's confirmation.
            var answer = true;
            var shown = new List<SceneViewModel.CommonDialogArgs>();
            // The lambda captures `answer` and `shown` as variables, so reassigning them later
            // changes what this same subscription records and whether it confirms.
            scene.View.OnCommonDialog.Subscribe(dialog => { shown.Add(dialog); if (answer) dialog.ok(); });
            Field<Button>(panel, "summonButton").onClick.Invoke();
            var held = Field<Text>(panel, "openItemQuantity");
            // The summon completes asynchronously, so frames are pumped until the panel shows "2"
            // or ten seconds pass. On timeout the assertion below fails on the value instead of
            // hanging.
            for (var until = DateTime.UtcNow.AddSeconds(10); held.text != "2" && DateTime.UtcNow < until;)
            {
                ServerSession.RunFrames(Task.Delay(1));
            }

            Assert.Equal("2", held.text);
            // After the summon the quest is in Call with a positive time limit, and the event's
            // open-item entity agrees with the panel's count of 2.
            Assert.Equal(RaidQuestStateType.Call, service.CurrentRaidEventQuest.State);
            Assert.True(service.CurrentRaidEventQuest.TimeLimit > 0);
            Assert.Equal(2, raidEvent.QuestOpenItem.Quantity);
            // Once the called boss's time has run out, the button summons again (two keys short) rather than fighting it.
            (answer, shown) = (false, new List<SceneViewModel.CommonDialogArgs>());
            // A time limit of 0 makes the called boss expired, and the 60 frames give the panel a
            // chance to see it before the button is pressed again.
            service.CurrentRaidEventQuest.TimeLimit = 0;
            Frames(60);
            Field<Button>(panel, "summonButton").onClick.Invoke();
            // Exactly one confirmation is shown, and the test declines it, so no quest is opened
            // and currentRaidQuest stays null.
            Assert.Single(shown);
            Assert.Null(quest.currentRaidQuest.Value);
            // Two keys left of the five a boss asks for.
            Assert.Throws<ApiError>(() => ServerSession.RunFrames(service.OpenRaidEventQuest()));
        }

        [Fact]
        public void RaidEventRewardsFollowTheScoresAndTheLeastDamage()
        {
            using var session = new ServerSession().Initialize();
            var service = RaidEventService.Instance;
            // The reward calls below read the quest loaded for event 1.
            Run(service.GetCurrentEventQuest(1));

            var personal = Run(service.BuldReceiveReward(RaidRewardType.BOSS_PERSONAL_REWARD, 1));
            // Only item 3 is paid out. The first two personal tiers end up received, the third
            // does not, and no tier is left receivable.
            Assert.Equal(new long[] { 3 }, personal.RewardItems.Select(i => i.item_id));
            Assert.Equal(new[] { true, true, false }, personal.RaidEventRewardStateList.Select(s => s.Received));
            Assert.DoesNotContain(personal.RaidEventRewardStateList, s => s.Receivable);

            var publicTiers = Run(service.GetEventRewardState(RaidRewardType.BOSS_STAGE_REWARD, 1));
            // With a public score of 60 the first stage tier is receivable and the second is not.
            Assert.Equal(60, publicTiers.PublicScore);
            Assert.Equal(new[] { true, false }, publicTiers.RaidEventRewardStateList.Select(s => s.receivable));

            // Setting the player's total damage to "0" in the server's data makes the same request
            // report no minimal damage. Then no tier is receivable, even though the score is
            // unchanged.
            session.Server.PlayerData["raid_events"][0]["total_damage"] = "0";
            publicTiers = Run(service.GetEventRewardState(RaidRewardType.BOSS_STAGE_REWARD, 1));
            Assert.False(publicTiers.HasDoMinimalDamage);
            Assert.DoesNotContain(publicTiers.RaidEventRewardStateList, s => s.receivable);
        }

        [Fact]
        public void TheReliefDialogAsksEveryoneToHelpWithTheBoss()
        {
            using var session = new ServerSession().Initialize();
            // The panel and GetRaidQuestAppearingListByRaidId read the raid quests this call
            // loads.
            Run(RaidService.Instance.ExistActiveQuest());
            var panel = Fill(Layer<RaidReliefDialogPanel>(Scene()));
            // The dialog the panel sits in, as deploying it sets it.
            Set(panel, "_parentDialog", Layer<RaidReliefDialog>(panel));
            panel.Raid = RaidService.Instance.GetRaidQuestAppearingListByRaidId(1).Single();
            // `asked` stays null until the panel invokes Callback, so the loop below can wait on
            // it. The callback returns a completed task at once.
            var asked = default(RaidReliefType?);
            panel.Callback = type => { asked = type; return Task.CompletedTask; };
            Deploy(panel);
            Field<Button>(panel, "allMembers").onClick.Invoke();
            for (var until = DateTime.UtcNow.AddSeconds(10); asked == null && DateTime.UtcNow < until;)
            {
                ServerSession.RunFrames(Task.Delay(1));
            }

            // The panel passes Take to its callback, and the server's quest row records the relief
            // request as "1".
            Assert.Equal(RaidReliefType.Take, asked);
            Assert.Equal("1", session.Server.PlayerData["raid_quests"][0].Value<string>("is_relief_requested"));
        }

        [Fact]
        public void ARaidBattleWonOnTheBattleScreenHandsOutTheBossRewards()
        {
            using var session = new ServerSession().Initialize();
            var service = RaidService.Instance;
            Assert.True(Run(service.ExistActiveQuest()));
            var golem = service.GetRaidQuestAppearingListByRaidId(1).Single();
            // The raid points are read before the start so the cost can be checked.
            var raidPoint = session.Server.Player.Value<int>("raid_point");

            var start = Run(service.StartRaidBattle(golem, 2, 1, null, null));
            Assert.Equal(RaidBattleStartState.Started, start.State);
            Assert.Same(golem, service.Raid.RaidQuest);
            // This start costs exactly 2 raid points on the server.
            Assert.Equal(raidPoint - 2, session.Server.Player.Value<int>("raid_point"));
            // The party's first squad fights the boss at the hit points it has left; the damage stays with the boss.
            var fight = BattleService.Instance.GetCurrentBattleContext();
            Assert.True(fight.IsRaid);
            // The single enemy unit begins at 50000 - 12000 = 38000 hit points, which is the
            // boss's remaining health rather than a full one.
            Assert.Equal(50000 - 12000, (int)fight.EnemyBattleSquad.Units.Single().CurrentHitPoint);
            // After one turn of auto commands the server's dealt_damage is above the 12000 it
            // started from.
            ServerSession.RunFrames(BattleService.Instance.TurnStart(BattleService.Instance.MakeAutoCommand(BattleAutoBurstType.Mannual, default)));
            Assert.True(session.Server.PlayerData["raid_quests"][0].Value<int>("dealt_damage") > 12000);

            var scene = Scene();
            var quest = Layer<QuestModel>(scene);
            var battle = Layer<BattleModel>(scene);
            var end = Fill(Layer<BattleEndBinder>(scene.transform.parent));
            // Binding the BattleEndBinder to the scene is what lets setting the battle state to
            // Win start the end-of-battle flow.
            end.Bind(scene);
            // The battle brings the boss down; the screen reports the raid's end after its victory.
            session.Server.PlayerData["raid_quests"][0]["dealt_damage"] = "50000";
            battle.State = BattleLogicState.Win;
            // Engine frames of 0.1 s are run, with a short sleep between them, until the reward
            // result arrives or ten seconds pass.
            for (var until = DateTime.UtcNow.AddSeconds(10); quest.RaidRewardResult == null && DateTime.UtcNow < until;)
            {
                EngineLoop.RunFrame(0.1f);
                Thread.Sleep(1);
            }

            // Rewards come back keyed Defeat, Find, Damage, LastAttack in that order. The current
            // raid is then cleared, and the defeated boss no longer appears.
            Assert.Equal(new[] { RaidRewardType.Defeat, RaidRewardType.Find, RaidRewardType.Damage, RaidRewardType.LastAttack }, quest.RaidRewardResult.GetRewards().Keys);
            Assert.Null(service.Raid.RaidQuest);
            Assert.DoesNotContain(service.GetRaidQuestAppearingList(), q => q.PlayerRaidId == golem.PlayerRaidId);
        }

        [Fact]
        public void ARaidBattleLostOnTheBattleScreenEndsTheRaidOnTheServer()
        {
            // The session is not initialized yet, so the server's masters and player data can
            // still be edited before the client loads them.
            using var session = new ServerSession();
            // The golem hits hard enough to bring down a unit a turn, and the party's first squad is one unit.
            session.Server.Masters["raid_quest"] = session.Server.Masters["raid_quest"].Replace("Permit,300,200", "Permit,30000,200");
            // The six semicolon-separated slots put unit 1 first and leave the other five empty.
            session.Server.PlayerData["squads"][0]["player_unit_ids"] = "1;;;;;";
            // Initialization happens only after the edits, so the client sees the harder golem and
            // the one-unit squad.
            session.Initialize();
            Run(RaidService.Instance.ExistActiveQuest());
            var golem = RaidService.Instance.GetRaidQuestAppearingListByRaidId(1).Single();
            Assert.Equal(RaidBattleStartState.Started, Run(RaidService.Instance.StartRaidBattle(golem, 2, 1, null, null)).State);

            // Played by hand (auto play is the player's choice, kept from an earlier battle).
            QuestService.Instance.Context.BattleAuto = BattleAutoType.Mannual;
            var battle = Battle(Scene());
            // Going to Standby and waiting for Command brings the battle to its command phase,
            // which ComputeCommand needs.
            battle.State = BattleLogicState.Standby;
            Play(() => battle.State == BattleLogicState.Command);
            // The squad's medals picked on the board.
            battle.ComputeCommand(BattleService.Instance.MakeAutoCommand(BattleAutoBurstType.Mannual, default));
            // Play runs until the lost battle has cleared the current raid quest.
            Play(() => RaidService.Instance.Raid.RaidQuest == null);

            // A loss leaves the server's quest in Call and the boss still listed, so it can be
            // fought again.
            Assert.Equal(BattleLogicState.Lose, battle.State);
            Assert.Equal("Call", session.Server.PlayerData["raid_quests"][0].Value<string>("state"));
            Assert.Contains(RaidService.Instance.GetRaidQuestAppearingList(), q => q.PlayerRaidId == golem.PlayerRaidId);
        }

        [Fact]
        public void TheVoteScreenSpendsTheChosenTicketsOnASong()
        {
            using var session = new ServerSession().Initialize();
            // `result` is filled through the OnTaskComplete callback that VoteScreenForTheSong
            // passes on.
            var result = default(VoteEventService.VoteTaskResult);
            var (_, votes, input) = VoteScreenForTheSong(r => result = r);
            Vote(input);

            // All held tickets are spent: the client's item entity is at 0, and so is the server's
            // count for that item row.
            Assert.Equal(0, result.ItemEntity.Quantity);
            Assert.Equal(0, session.Server.PlayerData["items"].Single(i => i.Value<string>("item_id") == "70060002").Value<int>("count"));
            var song = Run(votes.RegisterContents()).Single(s => s.Key.Id == 13).Value.Single(c => c.ContentId == 1302);
            Assert.Equal(3, song.PlayerVoteQuantity);
            // Reloading the contents shows the player's 3 votes, and the song's total rises from
            // 410 to 413.
            Assert.Equal(410 + 3, song.VoteQuantity);
        }

        [Fact]
        public void AVoteThatCannotReachTheServerLeavesTheVoteScreenOpen()
        {
            using var session = new ServerSession().Initialize();
            var (scene, _, input) = VoteScreenForTheSong(null);
            // The connection is lost before the vote goes out.
            session.Server.Dispose();
            Vote(input);

            // After the failed vote the view is no longer blocked, so the screen can still be
            // used.
            Assert.False(scene.View.NonAnimationBlock);
        }

        // The vote screen for song 1302 of section 13, with all three tickets held picked, as the max button picks them.
        static (SceneModel, VotePageModel, VoteInputLayer) VoteScreenForTheSong(Action<VoteEventService.VoteTaskResult> onTaskComplete)
        {
            var scene = Scene();
            var votes = Layer<VotePageModel>(scene);
            var input = Fill(Layer<VoteInputLayer>(scene.transform.parent));
            // The icons' atlas setting, as the atlas cache's prefab holds it (the atlas is not loaded).
            var icons = ScriptableObject.CreateInstance<SpriteAtlasSetting>();
            icons.path = "icon";
            Set(SpriteAtlasCache.Instance, "iconAtlasSetting", icons);
            // The layer is bound to the scene before ShowVoteInput uses it.
            input.Bind(scene);
            var (section, songs) = Run(votes.RegisterContents()).Single(s => s.Key.Id == 13);
            var song = songs.Single(c => c.ContentId == 1302);
            // VotedCount carries the player's earlier votes for the song. OnTaskComplete may be
            // null, as it is in the failure test.
            votes.ShowVoteInput(scene, new VoteInputLayer.ShowArg { Section = section, Content = song, TicketId = VoteEventService.Instance.GetTicketId(13).Value, VotedCount = song.PlayerVoteQuantity, OnTaskComplete = onTaskComplete });
            input.MaxUseableCount();
            return (scene, votes, input);
        }

        static void Vote(VoteInputLayer input)
        {
            // Vote is a coroutine enumerator. Each MoveNext is followed by pumped frames so the
            // awaited server calls can finish, and the loop ends when the enumerator does.
            for (var vote = input.Vote(); vote.MoveNext();)
            {
                ServerSession.RunFrames(Task.Delay(1));
            }
        }

        [Fact]
        public void LeavingTheMonsterVoteWhileItsImageLoadsLeavesNoCellBehind()
        {
            using var session = new ServerSession().Initialize();
            var scene = Scene();
            var votes = Layer<VotePageModel>(scene);
            AssetHost(session);
            // The loader is initialized against the asset host so the monster images load through
            // bundles.
            RunFrames(Resource.AssetBundleLoader.Instance.Initialize());
            var layer = FillDeep(Panel<VoteMobSectionLayer>(scene), 2);
            var grid = Field<GridLayoutGroup>(Field<VoteMobList>(layer, "mobList"), "group");
            var (section, mobs) = Run(votes.RegisterContents()).Single(s => s.Key.Id == 14);
            // Initialize starts laying out cells and loading their images, and OnUndeploy leaves
            // while those loads are still running.
            layer.Initialize(mobs, section, scene, null);
            // The screen is left while the monster's image is still loading.
            layer.OnUndeploy();
            Frames(30);

            // After 30 more frames, no cell may have been added to the grid by a load that
            // finished late.
            Assert.Equal(0, grid.transform.childCount);
        }

        [Fact]
        public void VoteSpendsTicketsOnlyWhileTheSectionIsOpen()
        {
            using var session = new ServerSession().Initialize();
            var service = VoteEventService.Instance;
            // The ticket for section 11 is looked up before the refused votes.
            var ticketId = service.GetTicketId(11).Value;

            // Both votes throw ApiError: 11 tickets on song 1102 of section 11, and one ticket on
            // song 1401 of section 14.
            Assert.Throws<ApiError>(() => ServerSession.RunFrames(service.Vote(11, 1102, ticketId, 11)));
            Assert.Throws<ApiError>(() => ServerSession.RunFrames(service.Vote(14, 1401, service.GetTicketId(14).Value, 1)));
        }

        [Fact]
        public void TheEventPagesStageButtonOpensTheEventShownLast()
        {
            using var session = new ServerSession().Initialize();
            var scene = Scene();
            var quest = Layer<QuestModel>(scene);
            // The Quest scene flag is marked loaded, and icons, button sound and asset host are
            // set up for the panel.
            Loaded(scene, SceneFlag.Quest);
            ItemIcons();
            ButtonSound();
            AssetHost(session);
            var panel = Panel<EventPagePanel>(scene);
            // _parentDialog is set the way deploying the dialog would set it.
            Set(panel, "_parentDialog", Layer<EventPageDialog>());
            Deploy(panel);
            var opened = new List<long>();
            // Every event id emitted on SetEventItemPanel is recorded.
            quest.SetEventItemPanel.Subscribe(opened.Add);
            // The page, reused, shows the festival and then the rerun.
            panel.EventId.Value = 1;
            Until(() => panel.gameObject.activeSelf);
            panel.EventId.Value = 5;
            // Waiting for event 5's overview text makes sure the button is pressed only after the
            // reused page shows the second event.
            Until(() => Field<Text>(panel, "EventOverViewText").text == "Harvest Moon Rerun");

            Field<Button>(panel, "EventStageButton").onClick.Invoke();
            Until(() => opened.Count > 0);

            // Only event 5 is opened, not event 1 which the page showed first.
            Assert.Equal(new long[] { 5 }, opened);
        }
    }
}
