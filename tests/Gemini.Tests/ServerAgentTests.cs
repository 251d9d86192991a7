using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using GeServerAgent;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Service.Internal;
using GeServerAgent.Unity.Component;
using GeServerAgent.Unity.Injector;
using GeServerAgent.Utility;
using Newtonsoft.Json.Linq;
using UnityEngine;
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
        static readonly HttpClient Http = new HttpClient();

        readonly LocalGameServer _server = new LocalGameServer();
        readonly SynchronizationContext _previousContext = SynchronizationContext.Current;
        readonly string _cacheRoot = Path.Combine(Path.GetTempPath(), "ServerAgentTests", Guid.NewGuid().ToString("N"));

        public ServerAgentTests()
        {
            Environment.SetEnvironmentVariable(EnvironmentConfig.ServerUrlVariable, _server.Url);
            SynchronizationContext.SetSynchronizationContext(EngineLoop.SynchronizationContext);
            GePoster.Instance.SetContext();
            GeZip.Initialize();
            FileInjector.Inject();
            // Each test downloads into a cache of its own, so the download is always exercised.
            GeFileCache.SetPathRoot(_cacheRoot);
            JsonInjector.Inject();
            ExternalInterfaceInjector.Inject();
            WebRequestInjector.Inject();
            // Until DownloaderInjector builds (it waits for ObservableWWW), downloads go by HttpClient.
            GeDownloader.DownloadToMemoryImpl = async (url, onProgress, withTimestamp) => new MemoryStream(await Http.GetByteArrayAsync(url));
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(_previousContext);
            _server.Dispose();
            if (Directory.Exists(_cacheRoot))
            {
                Directory.Delete(_cacheRoot, true);
            }
        }

        /// <summary>The token as the game's AndroidAPI asks for it.</summary>
        void AskToken()
        {
            var answer = Http.PostAsync(RestApiConfig.Instance.BaseEndpoint + "/api/token", new StringContent("{}")).Result;
            RestApiConfig.Instance.CurrentToken = JObject.Parse(answer.Content.ReadAsStringAsync().Result)["payload"].Value<string>("token");
        }

        /// <summary>Runs frames until the task ends; they take no game time, as only real I/O is awaited.</summary>
        static void RunFrames(Task task)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!task.IsCompleted && DateTime.UtcNow < until)
            {
                EngineLoop.RunFrame(0f);
                Thread.Sleep(1);
            }
            task.GetAwaiter().GetResult();
        }

        [Fact]
        public void InitializeLoadsMasterAndPlayerData()
        {
            AskToken();
            var accesses = new List<string>();
            var updates = 0;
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
            Assert.Equal(4, PlayerDataService.Instance.GetSection("units").Count);
            Assert.Equal(12, PlayerDataService.Instance.Core.GetInt("level"));
            Assert.False(PlayerDataService.Instance.IsBanned());
            Assert.Equal(1, updates);
            Assert.Equal(new[] { "start", "end", "start", "end" }, accesses);
        }

        [Fact]
        public void BannedPlayerIsReported()
        {
            _server.Player["banned"] = 1;
            AskToken();

            RunFrames(ServerProvider.Initialize(false, new ApiTaskDelegate()));

            Assert.True(PlayerDataService.Instance.IsBanned());
        }

        [Fact]
        public void UnknownTokenReachesTheGameAndFails()
        {
            RestApiConfig.Instance.CurrentToken = "not-given-out";
            ApiError handled = null;

            var error = Assert.Throws<ApiError>(() => RunFrames(ServerProvider.Initialize(false, new ApiTaskDelegate
            {
                OnInvalidPlayerToken = e => handled = e,
            })));

            Assert.Same(error, handled);
            Assert.Equal(ServerErrorCode.ApiToken, error.ErrorCode);
            Assert.Equal(ApiErrorType.ApiError, error.ErrorType);
        }
    }
}
