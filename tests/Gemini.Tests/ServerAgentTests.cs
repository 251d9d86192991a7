using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GameServer;
using GeServerAgent;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Service.Internal;
using GeServerAgent.Unity.Injector;
using GeServerAgent.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>
    /// The boot's server path against the game server stand-in, started here on 127.0.0.1 and
    /// named to the client by its setting (GEMINI_SERVER_URL).
    /// </summary>
    public class ServerAgentTests : IDisposable
    {
        static readonly HttpClient Http = new HttpClient();

        readonly LocalGameServer _server = new LocalGameServer();

        public ServerAgentTests()
        {
            Environment.SetEnvironmentVariable(EnvironmentConfig.ServerUrlVariable, _server.Url);
            // Until the engine stand-in carries GePoster and the other injectors, requests and
            // downloads go out by HttpClient here; the token is waited for by the game's injector.
            GeWebRequest.PostImpl = (url, postData, callback) =>
            {
                var content = new StringContent(GeJson.ToJson(postData), Encoding.UTF8, "application/json");
                Http.PostAsync(url, content).ContinueWith(t => callback(t.Result.Content.ReadAsStringAsync().Result, null));
            };
            GeDownloader.DownloadToMemoryImpl = async (url, onProgress, withTimestamp) => new MemoryStream(await Http.GetByteArrayAsync(url));
            GeZip.Initialize();
            ExternalInterfaceInjector.Inject();
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        async Task AskToken()
        {
            var answer = await Http.PostAsync(RestApiConfig.Instance.BaseEndpoint + "/api/token", new StringContent("{}"));
            RestApiConfig.Instance.CurrentToken = JObject.Parse(await answer.Content.ReadAsStringAsync())["payload"].Value<string>("token");
        }

        [Fact]
        public async Task InitializeLoadsMasterAndPlayerData()
        {
            await AskToken();
            var accesses = new List<string>();
            var updates = 0;
            PlayerDataWatcher.OnPlayerCoreDataUpdated = () => updates++;

            await ServerProvider.Initialize(false, new ApiTaskDelegate
            {
                OnServerAccessStart = background => accesses.Add("start"),
                OnServerAccessEnd = background => accesses.Add("end"),
            });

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
        public async Task BannedPlayerIsReported()
        {
            _server.Player["banned"] = 1;
            await AskToken();

            await ServerProvider.Initialize(false, new ApiTaskDelegate());

            Assert.True(PlayerDataService.Instance.IsBanned());
        }

        [Fact]
        public async Task UnknownTokenReachesTheGameAndFails()
        {
            RestApiConfig.Instance.CurrentToken = "not-given-out";
            ApiError handled = null;

            var error = await Assert.ThrowsAsync<ApiError>(() => ServerProvider.Initialize(false, new ApiTaskDelegate
            {
                OnInvalidPlayerToken = e => handled = e,
            }));

            Assert.Same(error, handled);
            Assert.Equal(ServerErrorCode.ApiToken, error.ErrorCode);
            Assert.Equal(ApiErrorType.ApiError, error.ErrorType);
        }
    }
}
