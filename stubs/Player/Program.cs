// Stand-in for the Unity player: starts the game server stand-in on 127.0.0.1, points the game's
// server setting at it, builds the boot scene (BootScene) and runs the engine stand-in's frame
// loop for a number of frames (first argument; by default enough for the boot), printing the
// game's log and each scene change. Ctrl+C stops it early.
using System;
using System.Threading;
using GameServer;
using Gemini;
using Gemini.Bootstrap;
using GeServerAgent.Model.Config;
using UniRx;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        /// <summary>Frames the boot takes against the local server, with room to spare.</summary>
        public const int DefaultFrames = 600;

        public static int Main(string[] args)
        {
            var frames = args.Length > 0 ? int.Parse(args[0]) : DefaultFrames;
            var stop = false;
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop = true;
            };

            using (var server = new LocalGameServer())
            {
                UseServer(server);
                Console.WriteLine("Player: game server stand-in at " + server.Url);
                SynchronizationContext.SetSynchronizationContext(EngineLoop.SynchronizationContext);

                var boot = BootScene.Create(SceneFlag.Title);
                boot.Model.Loader.OnCurrnetScene.Subscribe(scene => Console.WriteLine("Player: scene " + scene));
                boot.Model.View.OnShowExceptionDialog.Subscribe(e => Console.WriteLine("Player: the game shows an error: " + e.title + ": " + e.message.Trim()));

                var frame = 0;
                for (; frame < frames && !stop; frame++)
                {
                    EngineLoop.RunFrame();
                    KeepLogOn();
                    Thread.Sleep(1);
                }
                Console.WriteLine("Player: stopped after " + frame + " frames");
                Console.WriteLine(Report(boot));
            }
            return 0;
        }

        /// <summary>Points the game's server setting, and its asset host, at the server stand-in.</summary>
        public static void UseServer(LocalGameServer server)
        {
            Environment.SetEnvironmentVariable(EnvironmentConfig.ServerUrlVariable, server.Url);
            Environment.SetEnvironmentVariable(UnityEngine.Networking.UnityWebRequest.HostMapVariable, Gemini.Config.AssetBundleConfig.GetCdnRoot() + "=" + server.Url.TrimEnd('/'));
        }

        /// <summary>
        /// The game turns its log off at boot (LogInjector), as a release build does; the player, like
        /// a development build's console, turns it back on and prints it.
        /// </summary>
        static void KeepLogOn()
        {
            if (Debug.unityLogger.logEnabled)
            {
                return;
            }
            Debug.unityLogger.logEnabled = true;
            GeServerAgent.Utility.GeLogger.NoDebugLog = false;
            GeServerAgent.Utility.GeLogger.DebugImplement = Debug.Log;
            GeServerAgent.Utility.GeLogger.WarningLogImplement = Debug.LogWarning;
            GeServerAgent.Utility.GeLogger.ErrorLogImplement = Debug.LogError;
        }

        /// <summary>How far the boot got, and what it cannot go on without.</summary>
        public static string Report(BootScene boot)
        {
            if (!GameInitializer.Instance.IsInitialized)
            {
                return "Player: GameInitializer.Initialize has not finished (see the log above for where it stopped)";
            }
            if (boot.Model.Loader.CurrentScene == SceneFlag.None)
            {
                return "Player: the game is initialized; SceneRoot cannot load its first scene: which layers a scene"
                    + " loads is kept in the boot scene's LoaderData assets (SceneRoot.loaders), which are engine"
                    + " assets and are not here";
            }
            return "Player: the game is initialized; current scene " + boot.Model.Loader.CurrentScene;
        }
    }
}
