using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;

namespace GeServerAgent
{
    /// <summary>
    /// The library's front: Initialize loads what the game needs from the server at start, and
    /// Model reaches each area's service.
    /// </summary>
    public static partial class ServerProvider
    {
        /// <summary>
        /// Sets the game's handlers for every later request, loads the master data and then the
        /// player's data.
        ///
        /// The server names the master revision and the masters ("master/manifest"). With
        /// useResourceMaster the CSV of each master is read from the game's own resources
        /// (GeFileCache.LoadMasterCsvFromUnityResource); otherwise it is taken from the file cache
        /// when that revision is cached, else the server's zip of all masters is downloaded,
        /// unpacked and cached. The player's data comes with the answer to "player/load".
        /// </summary>
        public static async Task Initialize(bool useResourceMaster, ApiTaskDelegate apiTaskDelegate)
        {
            ApiClient.Delegate = apiTaskDelegate;

            var manifest = await ApiClient.Post("master/manifest");
            var revision = manifest.Value<string>("revision");
            var names = manifest["names"].Values<string>().ToList();
            MasterConfig.CurrentMasterRevision = revision;

            var texts = useResourceMaster
                ? names.ToDictionary(name => name, name => GeFileCache.LoadMasterCsvFromUnityResource(name))
                : await LoadMasterCsv(revision, names, manifest.Value<string>("archive"));
            foreach (var name in names)
            {
                MasterData.Load(name, texts[name]);
            }
            GameConfig.Load();

            await ApiClient.Post("player/load");
        }

        static async Task<Dictionary<string, string>> LoadMasterCsv(string revision, List<string> names, string archive)
        {
            var texts = new Dictionary<string, string>();
            foreach (var name in names)
            {
                var cached = GeFileCache.LoadText(CachePath(revision, name));
                if (cached == null)
                {
                    texts.Clear();
                    break;
                }
                texts[name] = cached;
            }
            if (texts.Count == names.Count)
            {
                return texts;
            }

            using (var stream = await GeDownloader.DownloadToMemory(RestApiConfig.Instance.BaseEndpoint + "/" + archive))
            {
                stream.Position = 0;
                foreach (var entry in GeZip.ExtractTexts(stream))
                {
                    var name = entry.Key.EndsWith(".csv") ? entry.Key.Substring(0, entry.Key.Length - 4) : entry.Key;
                    texts[name] = entry.Value;
                    GeFileCache.SaveText(CachePath(revision, name), entry.Value);
                }
            }
            foreach (var name in names.Where(n => !texts.ContainsKey(n)))
            {
                GeLogger.Warning("master " + name + " is not in " + archive);
                texts[name] = string.Empty;
            }
            return texts;
        }

        static string CachePath(string revision, string name)
        {
            return "master/" + revision + "/" + name + ".csv";
        }

        /// <summary>Each area's service, as ServerProvider.Model.Party, ServerProvider.Model.Unit...</summary>
        public static class Model
        {
            public static AccessoryService Accessory => AccessoryService.Instance;
            public static AreaService Area => AreaService.Instance;
            public static BattleService Battle => BattleService.Instance;
            public static BattleFormationService BattleFormation => BattleFormationService.Instance;
            public static BattleMapService BattleMap => BattleMapService.Instance;
            public static CommonQuestService CommonQuest => CommonQuestService.Instance;
            public static DungeonService Dungeon => DungeonService.Instance;
            public static EnhanceUnitService EnhanceUnit => EnhanceUnitService.Instance;
            public static FriendService Friend => FriendService.Instance;
            public static GachaService Gacha => GachaService.Instance;
            public static GuardianService Guardian => GuardianService.Instance;
            public static GuestSquadService GuestSquad => GuestSquadService.Instance;
            public static HeadQuarterService HeadQuarter => HeadQuarterService.Instance;
            public static HomeService Home => HomeService.Instance;
            public static ItemService Item => ItemService.Instance;
            public static LimitInfoService LimitInfo => LimitInfoService.Instance;
            public static MedalService Medal => MedalService.Instance;
            public static MoneyService Money => MoneyService.Instance;
            public static PartyService Party => PartyService.Instance;
            public static PlayerService Player => PlayerService.Instance;
            public static QuestService Quest => QuestService.Instance;
            public static RaidService Raid => RaidService.Instance;
            public static RecipeService Recipe => RecipeService.Instance;
            public static ResourceService Resource => ResourceService.Instance;
            public static SerialCodeService SerialCode => SerialCodeService.Instance;
            public static ShopService Shop => ShopService.Instance;
            public static StatusRaisingService StatusRaising => StatusRaisingService.Instance;
            public static TutorialUiSceneService TutorialUiScene => TutorialUiSceneService.Instance;
            public static UnitService Unit => UnitService.Instance;

            /// <summary>The server's clock (a type, so that the game can name it in a using alias).</summary>
            public static class Time
            {
                public static DateTime NowOnServer => ServerClock.Now;

                public static DayOfWeek DayOfWeek => NowOnServer.DayOfWeek;

                /// <summary>Carries the clock forward by a frame's unscaled time.</summary>
                public static void Tick(float deltaSeconds)
                {
                    ServerClock.Tick(deltaSeconds);
                }

                /// <summary>Asks the server for its time ("time/now").</summary>
                public static async Task Synchoronize()
                {
                    await ApiClient.Post("time/now");
                }

                /// <summary>Catches the clock up by the device's clock, without asking the server.</summary>
                public static Task SynchoronizeDifferenceLocal()
                {
                    ServerClock.CatchUpWithLocalClock();
                    return Task.CompletedTask;
                }
            }
        }
    }
}
