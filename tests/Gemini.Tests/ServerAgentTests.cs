/*
 * Drives the client's startup load against a local game server. Each test obtains a token over
 * HTTP, then pumps engine frames until ServerProvider.Initialize finishes. It then checks the
 * master data, player data and delegate callbacks that result. The session field gives each test
 * its own server and download cache, and Dispose releases them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GameServer;
using GeServerAgent;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Service.Internal;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>
    /// The boot's server path against the game server stand-in, started here on 127.0.0.1 and
    /// named to the client by its setting (GEMINI_SERVER_URL). Requests go out through the game's
    /// injectors and GePoster on the engine stand-in's frame loop.
    /// </summary>
    [Collection("EngineLoop")]
    public class ServerAgentTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with a fresh server
        /// session and temporary cache.
        /// </summary>
        readonly ServerSession _session = new ServerSession();

        LocalGameServer _server => _session.Server;

        public void Dispose()
        {
            _session.Dispose();
        }

        void AskToken()
        {
            _session.AskToken();
        }

        static void RunFrames(Task task)
        {
            ServerSession.RunFrames(task);
        }

        [Fact]
        public void InitializeLoadsMasterAndPlayerData()
        {
            AskToken();
            var accesses = new List<string>();
            var updates = 0;
            // This is a static hook, so assigning it replaces any earlier handler; after one load
            // the count must be exactly one.
            PlayerDataWatcher.OnPlayerCoreDataUpdated = () => updates++;

            RunFrames(ServerProvider.Initialize(false, new ApiTaskDelegate
            {
                OnServerAccessStart = background => accesses.Add("start"),
                OnServerAccessEnd = background => accesses.Add("end"),
            }));

            Assert.Equal(_server.MasterRevision, MasterConfig.CurrentMasterRevision);
            Assert.Equal(5, MasterData.GetRows("unit").Count);
            Assert.Equal("Aria", MasterData.GetRows("unit")[0].GetString("name"));
            Assert.Equal(new long[] { 1001, 1002, 1003 }, GameConfig.Data.LoadingUnitIds);
            Assert.Equal(6, PlayerDataService.Instance.GetSection("units").Count);
            Assert.Equal(12, PlayerDataService.Instance.Core.GetInt("level"));
            Assert.False(PlayerDataService.Instance.IsBanned());
            Assert.Equal(1, updates);
            // The access hooks fire as start/end pairs, twice during one initialization, and never
            // nested.
            Assert.Equal(new[] { "start", "end", "start", "end" }, accesses);
        }

        [Fact]
        public void BannedPlayerIsReported()
        {
            // This is set before the token is asked and the data loaded, so the player record the
            // client fetches already carries the flag.
            _server.Player["banned"] = 1;
            AskToken();

            RunFrames(ServerProvider.Initialize(false, new ApiTaskDelegate()));

            Assert.True(PlayerDataService.Instance.IsBanned());
        }

        [Fact]
        public void UnknownTokenReachesTheGameAndFails()
        {
            // The server never issued this token, and AskToken is not called, so it is the only
            // token the client sends.
            RestApiConfig.Instance.CurrentToken = "not-given-out";
            ApiError handled = null;

            var error = Assert.Throws<ApiError>(() => RunFrames(ServerProvider.Initialize(false, new ApiTaskDelegate
            {
                OnInvalidPlayerToken = e => handled = e,
            })));

            // The error passed to OnInvalidPlayerToken is the same instance that RunFrames
            // rethrows from the task.
            Assert.Same(error, handled);
            Assert.Equal(ServerErrorCode.ApiToken, error.ErrorCode);
            Assert.Equal(ApiErrorType.ApiError, error.ErrorType);
        }
    }
}
