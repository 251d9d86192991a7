using System;
using System.Threading;
using Gemini.Bootstrap;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Service.Internal;
using Player;
using UniRx;
using UnityEngine;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>The boot as the player stand-in joins it, against the game server stand-in.</summary>
    [Collection("EngineLoop")]
    public class StartTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server, cache and
        /// environment setting.
        /// </summary>
        readonly ServerSession _session = new ServerSession();
        BootScene _boot;

        public void Dispose()
        {
            // The next boot starts with a scene and an initializer of its own.
            UnityEngine.Object.DestroyImmediate(GameInitializer.Instance.gameObject);
            // Dispose reads _boot, so it relies on every test calling Boot.
            UnityEngine.Object.DestroyImmediate(_boot.Root.gameObject);
            _session.Dispose();
        }

        /// <summary>Builds the boot scene as the player does.</summary>
        void Boot()
        {
            // The server must be set before BootScene.Create, so that the boot talks to this
            // session's server.
            Program.UseServer(_session.Server);
            _boot = BootScene.Create(SceneFlag.Title);
        }

        /// <summary>Runs frames until the condition holds (at most 30 s).</summary>
        static void RunUntil(Func<bool> until)
        {
            // RunUntil does not throw when the 30 seconds run out; the assertions after it report
            // a boot that never got there.
            var limit = DateTime.UtcNow.AddSeconds(30);
            while (!until() && DateTime.UtcNow < limit)
            {
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }
        }

        [Fact]
        public void BootInitializesTheGameWithThePlayersData()
        {
            Boot();
            RunUntil(() => GameInitializer.Instance.IsInitialized);

            Assert.True(GameInitializer.Instance.IsInitialized);
            Assert.Equal(_session.Server.Player.Value<long>("player_id"), PlayerDataService.Instance.Core.GetLong("player_id"));
            Assert.Equal(_session.Server.PlayerData["units"].Count, PlayerDataService.Instance.GetSection("units").Count);
            Assert.NotEmpty(GameConfig.Data.LoadingUnitIds);
        }

        [Fact]
        public void BannedPlayerIsStoppedWithTheGamesMessage()
        {
            // Set before Boot, so the ban is already in the player data the boot asks for.
            _session.Server.Player["banned"] = 1;
            string shown = null;

            Boot();
            // Subscribed before RunUntil runs any frame, so a dialog raised during the boot is
            // still caught.
            _boot.Model.View.OnShowExceptionDialog.Subscribe(e => shown = e.message);
            RunUntil(() => shown != null);

            Assert.Contains("アカウント停止中です", shown);
            // The ban stops the boot before the initializer finishes.
            Assert.False(GameInitializer.Instance.IsInitialized);
        }
    }
}
