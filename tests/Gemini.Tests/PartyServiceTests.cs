using System;
using System.Collections.Generic;
using System.Linq;
using Gemini.Party;
using GeServerAgent;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>Parties, squads, formations and friends against the game server stand-in.</summary>
    [Collection("EngineLoop")]
    public class PartyServiceTests : IDisposable
    {
        readonly ServerSession _session = new ServerSession().Initialize();

        public void Dispose()
        {
            _session.Dispose();
        }

        [Fact]
        public void MovedUnitIsSavedAndThePartyScreenShowsIt()
        {
            var party = ServerProvider.Model.Party;
            party.ActivePartyNumber = 1;
            var squads = party.GetSquads(1, true);

            // Unit 3 leads squad 2 from slot 2; it is dragged onto the empty first slot of squad 3.
            var changed = party.ExchangeSquadViewUnits(squads[1], 2, squads[2], 1);
            ServerSession.RunFrames(party.SaveSquads(1, changed.ToDictionary(s => s.Key)));

            var model = new PartyEditModel();
            model.RefreshSquads();
            Assert.Equal("Main Party", model.Party.Value.Name);
            Assert.Null(model.Squads[1].Value.LeaderPlayerUnitId);
            Assert.Equal(3L, model.Squads[2].Value.SquadPlayerUnitIds[1]);
            Assert.Equal(3L, model.Squads[2].Value.LeaderPlayerUnitId);
            Assert.True(model.Squads[3].Value.IsLock());
        }

        [Fact]
        public void FirstSquadOfFirstPartyKeepsAUnit()
        {
            var party = ServerProvider.Model.Party;
            party.ActivePartyNumber = 1;
            ServerSession.RunFrames(party.BreakupSquads(new List<int> { 1, 2 }));
            var squads = party.GetSquads(1, true);
            Assert.Equal(new long?[] { 1, null, null, null, null, null }, squads[0].SquadPlayerUnitIds.OrderBy(kv => kv.Key).Select(kv => kv.Value));
            Assert.Empty(squads[1].SquadPlayerUnitIds.Values.Where(id => id.HasValue));

            Assert.Empty(party.ExchangeSquadViewUnits(squads[0], 1, squads[1], 1));
            squads[0].SquadPlayerUnitIds[1] = null;
            Assert.Throws<ApiError>(() => ServerSession.RunFrames(party.SaveSquads(1, new Dictionary<string, GeServerAgent.Model.Entity.ViewModel.Squad.SquadEntity> { { squads[0].Key, squads[0] } })));
            Assert.Equal(1L, party.GetSquads(1)[0].LeaderPlayerUnitId);
        }

        [Fact]
        public void UnitTwiceInAPartyIsRefused()
        {
            var party = ServerProvider.Model.Party;
            var squad = party.GetSquads(1, true)[2];
            squad.SquadPlayerUnitIds[1] = 1;

            Assert.Throws<ApiError>(() => ServerSession.RunFrames(party.SaveSquads(1, new Dictionary<string, GeServerAgent.Model.Entity.ViewModel.Squad.SquadEntity> { { squad.Key, squad } })));
            Assert.Null(party.GetSquads(1)[2].SquadPlayerUnitIds[1]);
        }

        [Fact]
        public void BattleFormationIsBoughtOnlyWithEnoughGold()
        {
            var formations = ServerProvider.Model.BattleFormation;

            var tooDear = formations.PurchaseBattleFormation(4);
            ServerSession.RunFrames(tooDear);
            Assert.Null(tooDear.Result);

            var bought = formations.PurchaseBattleFormation(3);
            ServerSession.RunFrames(bought);
            Assert.True(bought.Result.IsHaving);
            Assert.Equal(BattleFormationPosition.BACK_2, bought.Result.Positions[5]);
            Assert.Equal(17000, PlayerDataService.Instance.Core.GetLong("gold"));
        }

        [Fact]
        public void AcceptedRequestBecomesAnUncheckedFriend()
        {
            var friends = FriendService.Instance;
            var pending = friends.GetFriends(FriendRequestStatusType.Pending);
            ServerSession.RunFrames(pending);
            var kai = pending.Result.Single();

            var accepted = friends.Accept(kai.FriendId);
            ServerSession.RunFrames(accepted);
            Assert.Equal(string.Empty, accepted.Result);
            var again = friends.Request(kai.FriendId);
            ServerSession.RunFrames(again);
            Assert.NotEmpty(again.Result);

            var approved = friends.GetFriends(FriendRequestStatusType.close);
            ServerSession.RunFrames(approved);
            Assert.Equal(3, approved.Result.Count);
            Assert.True(friends.IsExistsUncheckedFriend(approved.Result, FriendRequestStatusType.Approve));
            ServerSession.RunFrames(friends.UpdateFriendCheckedAt(FriendRequestStatusType.Approve));
            Assert.False(friends.IsExistsUncheckedFriend(approved.Result, FriendRequestStatusType.Approve));
        }

        [Fact]
        public void ProfileSavesOnlyItemsThePlayerHolds()
        {
            var profiles = ProfileService.Instance;
            Assert.Throws<ApiError>(() => ServerSession.RunFrames(profiles.SaveProfile(2, 11, 31, null, 33, ProfileDegreeWordColorType.Red, 21, "Hi", 1, 1002, 0, 1001)));

            ServerSession.RunFrames(profiles.SaveProfile(1, 11, 32, 34, 33, ProfileDegreeWordColorType.Red, 22, "Hi", 2, 1002, 0, 1001));
            var mine = profiles.GetMyProfileInfo();
            ServerSession.RunFrames(mine);
            Assert.Equal("Wanderingof the SeaKnight", mine.Result.FirstDegreeWord.Word + mine.Result.SecondDegreeWord.Word + mine.Result.ThirdDegreeWord.Word);
            Assert.Equal("Thank You", mine.Result.Stamp.Name);
            Assert.Equal(902, GuestSquadService.Instance.GetSelectedGuestSquadId());
            Assert.Equal(1002, PlayerDataService.Instance.Core.GetLong("favorite_unit_id"));
        }
    }
}
