using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using GeServerAgent;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Unity.Component;
using GeServerAgent.Unity.Injector;
using GeServerAgent.Utility;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Gemini.Tests
{
    /// <summary>
    /// The game server stand-in, started on 127.0.0.1 and named to the client by its setting
    /// (GEMINI_SERVER_URL), with the game's injectors in place: requests go out through GePoster on
    /// the engine stand-in's frame loop. Tests that use it belong to the "EngineLoop" collection.
    /// </summary>
    public class ServerSession : IDisposable
    {
        static readonly HttpClient Http = new HttpClient();

        readonly SynchronizationContext _previousContext = SynchronizationContext.Current;
        readonly string _cacheRoot = Path.Combine(Path.GetTempPath(), "ServerSession", Guid.NewGuid().ToString("N"));

        public LocalGameServer Server { get; } = new LocalGameServer();

        public ServerSession()
        {
            Environment.SetEnvironmentVariable(EnvironmentConfig.ServerUrlVariable, Server.Url);
            SynchronizationContext.SetSynchronizationContext(EngineLoop.SynchronizationContext);
            GePoster.Instance.SetContext();
            GeZip.Initialize();
            FileInjector.Inject();
            // Each session downloads into a cache of its own, so the download is always exercised.
            GeFileCache.SetPathRoot(_cacheRoot);
            JsonInjector.Inject();
            ExternalInterfaceInjector.Inject();
            WebRequestInjector.Inject();
            DownloaderInjector.Inject();
        }

        /// <summary>The token as the game's AndroidAPI asks for it.</summary>
        public void AskToken()
        {
            var answer = Http.PostAsync(RestApiConfig.Instance.BaseEndpoint + "/api/token", new StringContent("{}")).Result;
            RestApiConfig.Instance.CurrentToken = JObject.Parse(answer.Content.ReadAsStringAsync().Result)["payload"].Value<string>("token");
        }

        /// <summary>Asks the token and loads master and player data, as the boot does.</summary>
        public ServerSession Initialize()
        {
            AskToken();
            RunFrames(ServerProvider.Initialize(false, new ApiTaskDelegate()));
            return this;
        }

        /// <summary>Runs frames until the task ends; they take no game time, as only real I/O is awaited.</summary>
        public static void RunFrames(Task task)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!task.IsCompleted && DateTime.UtcNow < until)
            {
                EngineLoop.RunFrame(0f);
                Thread.Sleep(1);
            }
            task.GetAwaiter().GetResult();
        }

        /// <summary>Runs frames until the task ends and gives its result.</summary>
        public static T Run<T>(Task<T> task)
        {
            RunFrames(task);
            return task.Result;
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(_previousContext);
            Server.Dispose();
            if (Directory.Exists(_cacheRoot))
            {
                Directory.Delete(_cacheRoot, true);
            }
        }
    }
}
