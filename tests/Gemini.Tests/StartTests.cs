using System;
using System.Threading;
using Gemini.Bootstrap;
using GeServerAgent.Model.Service.Internal;
using Player;
using UnityEngine;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>The boot as the player stand-in joins it, against the game server stand-in.</summary>
    [Collection("EngineLoop")]
    public class StartTests : IDisposable
    {
        readonly ServerSession _session = new ServerSession();

        public void Dispose()
        {
            _session.Dispose();
        }

        [Fact]
        public void BootInitializesTheGameWithThePlayersData()
        {
            BootScene.Create(SceneFlag.Title);

            var until = DateTime.UtcNow.AddSeconds(30);
            while (!GameInitializer.Instance.IsInitialized && DateTime.UtcNow < until)
            {
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }

            Assert.True(GameInitializer.Instance.IsInitialized);
            Assert.Equal(_session.Server.Player.Value<long>("player_id"), PlayerDataService.Instance.Core.GetLong("player_id"));
            Assert.Equal(4, PlayerDataService.Instance.GetSection("units").Count);
        }
    }
}
