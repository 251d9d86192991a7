using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The home screen: its status ("home/status"), the player's figures in its header, the home
    /// setting (player_data "home_setting": unit, background, custom menu, jukebox tracks), the
    /// home character's voices (master "home_voice"), banners and limited-hour products.
    /// </summary>
    public partial class HomeService
    {
        public static HomeService Instance { get; } = new HomeService();

        static readonly Random random = new Random();

        readonly Dictionary<long, List<HomeVoice>> _voices = new Dictionary<long, List<HomeVoice>>();

        /// <summary>What the home screen reported when it was last entered.</summary>
        public HomeStatus Status { get; private set; }

        /// <summary>Whether a unit enhancement campaign is on (null until the home status arrives).</summary>
        public bool? isUnitEnhanceCampaign => Status?.IsUnitEnhanceCampaign;

        /// <summary>The great success rate of the enhancement campaign, as shown ("x2").</summary>
        public string GreatSucessScale { get; private set; }

        /// <summary>Asks the server what the home screen should report ("home/status").</summary>
        public async Task LoadHomeStatus(long unitId, bool doesPreferToRunInBackground)
        {
            var data = await ApiClient.Post("home/status", new Dictionary<string, string> { ["unit_id"] = unitId.ToString() }, doesPreferToRunInBackground);
            Status = data.ToObject<HomeStatus>();
            GreatSucessScale = data.Value<string>("GreatSuccessScale");
        }

        /// <summary>Brings the player's figures up to date ("home/parameter").</summary>
        public async Task LoadHomeStatusParameter(bool doesPreferToRunInBackground)
        {
            await ApiClient.Post("home/parameter", null, doesPreferToRunInBackground);
        }

        /// <summary>The player's figures as the server last sent them.</summary>
        public HomeStatusParameter GetCachedHomeStatusParameter()
        {
            var core = PlayerDataService.Instance.Core;
            var player = PlayerService.Instance;
            var level = core.GetInt("level");
            var next = player.GetLevelStartExp(level + 1);
            return new HomeStatusParameter
            {
                Level = level,
                // the experience still needed for the next level, and the total it begins at
                NextLevelExp = next - core.GetLong("exp"),
                NextLevelExpTarget = next,
                Gold = core.GetLong("gold"),
                Gems = core.GetInt("gems"),
                Stamina = core.GetInt("stamina"),
                StaminaMax = core.GetInt("stamina_max"),
                StaminaRecoveryLimit = core.GetInt("stamina_recovery_limit"),
                StaminaRecoveryTime = core.GetInt("stamina_recovery_time"),
                RaidPoint = core.GetInt("raid_point"),
                RaidPointMax = core.GetInt("raid_point_max"),
                RaidPointRecoveryTime = core.GetInt("raid_point_recovery_time"),
            };
        }

        /// <summary>Counts again the missions whose rewards wait to be taken, for the home badge.</summary>
        public void UpdateAchievedPanelMissionCount()
        {
            if (Status != null)
            {
                Status.AchievedCommonMissionCount = PlayerDataService.Instance.GetSection("missions").Count(m => m.GetString("state") == nameof(MissionState.Finished));
            }
        }

        DataRecord Setting => PlayerDataService.Instance.GetSection("home_setting").FirstOrDefault() ?? new DataRecord(new Dictionary<string, string>());

        public HomeSettingEntity GetHomeSettingInfo()
        {
            return new HomeSettingEntity { UnitId = Setting.GetLong("unit_id"), VariationNumber = Setting.GetInt("variation_number") };
        }

        /// <summary>The background set for the home screen; null when none is set.</summary>
        public string GetBackGroundImage()
        {
            return Setting.Has("background_image_id") ? Setting.GetString("background_image_id") : null;
        }

        /// <summary>The scene types of the home screen's shortcut buttons, in order (0: empty).</summary>
        public int[] GetHomeCustomMenu()
        {
            return SplitIds(Setting.GetString("custom_menu")).Select(id => (int)id).ToArray();
        }

        public async Task SetHomeCustomMenu(int menu1, int menu2, int menu3, int menu4)
        {
            await ApiClient.Post("home/custom_menu", new Dictionary<string, string> { ["custom_menu"] = string.Join(";", menu1, menu2, menu3, menu4) });
        }

        /// <summary>The limited-time home music on now (master "home_bgm"); null when none is.</summary>
        public string GetHomeSettingBgm()
        {
            return MasterData.GetRows("home_bgm").Where(IsOpen).Select(r => r.GetString("resource_path")).FirstOrDefault();
        }

        /// <summary>Whether the limited-time music plays before the jukebox tracks.</summary>
        public bool isPriorityLimitedBgm()
        {
            return Setting.GetBool("priority_limited_bgm");
        }

        /// <summary>The jukebox: every album (master "sound_album") with the tracks the player holds.</summary>
        public Task<List<SoundAlbumEntity>> GetSoundAlbumList()
        {
            var held = new HashSet<long>(PlayerDataService.Instance.GetSection("sound_album_tracks").Select(t => t.GetLong("track_id")));
            var homeTracks = new HashSet<long>(SplitIds(Setting.GetString("track_ids")));
            var albums = MasterData.GetRows("sound_album").Select(album => new SoundAlbumEntity
            {
                albumId = album.GetLong("album_id"),
                name = album.GetString("name"),
                resourcePath = album.GetString("resource_path"),
                trackList = MasterData.GetRows("sound_album_track")
                    .Where(t => t.GetLong("album_id") == album.GetLong("album_id") && held.Contains(t.GetLong("track_id")))
                    .Select(t => ToTrack(t, homeTracks))
                    .OrderBy(t => t.trackNumber)
                    .ToList(),
            }).ToList();
            return Task.FromResult(albums);
        }

        /// <summary>
        /// Saves the tracks that play on the home screen, the ones set now with those switched
        /// (trackIds) turned over, and whether limited music comes first.
        /// </summary>
        public async Task WriteSoundAlbumTrackSetting(List<long> trackIds, bool isPriorityLimitedBgm)
        {
            var homeTracks = SplitIds(Setting.GetString("track_ids")).ToList();
            await ApiClient.Post("home/sound_album_setting", new Dictionary<string, string>
            {
                ["track_ids"] = string.Join(";", homeTracks.Except(trackIds).Concat(trackIds.Except(homeTracks))),
                ["priority_limited_bgm"] = isPriorityLimitedBgm ? "1" : "0",
            });
        }

        /// <summary>One of the tracks set for the home screen, at random; null when none is set.</summary>
        public SoundAlbumEntity.SoundAlbumTrackEntity getRandomPlayerSoundAlbumTrack()
        {
            var homeTracks = new HashSet<long>(SplitIds(Setting.GetString("track_ids")));
            var tracks = MasterData.GetRows("sound_album_track").Where(t => homeTracks.Contains(t.GetLong("track_id"))).ToList();
            return tracks.Count == 0 ? null : ToTrack(tracks[random.Next(tracks.Count)], homeTracks);
        }

        public Task<string> getBgmPath(SoundAlbumEntity.SoundAlbumTrackEntity track)
        {
            return Task.FromResult(track.resourcePath);
        }

        /// <summary>The home banners shown now (master "home_banner").</summary>
        public List<HomeBannerEntity> GetBanners()
        {
            return MasterData.GetRows("home_banner").Where(IsOpen).OrderBy(r => r.GetInt("priority")).Select(r => new HomeBannerEntity
            {
                Id = r.GetLong("id"),
                ResourceId = r.GetString("resource_id"),
                Destination = ParseEnum<DestinationPageType>(r.GetString("destination")),
                DestinationId = r.Has("destination_id") ? r.GetLong("destination_id") : (long?)null,
                DestinationUrl = r.GetString("destination_url"),
            }).ToList();
        }

        /// <summary>The limited-hour products on sale now (master "n_hour_product").</summary>
        public List<NHourProductEntity> GetNHourProducts()
        {
            return MasterData.GetRows("n_hour_product").Where(IsOpen).Select(r => new NHourProductEntity
            {
                Id = r.GetLong("id"),
                ResourceId = r.GetString("resource_id"),
                Destination = ParseEnum<DestinationPageType>(r.GetString("destination")),
                DestinationId = r.Has("destination_id") ? r.GetLong("destination_id") : (long?)null,
                StartAt = ParseTime(r.GetString("start_at")),
                EndAt = ParseTime(r.GetString("end_at")),
                Priority = r.GetInt("priority"),
            }).ToList();
        }

        /// <summary>How long a limited-hour product stays on sale, e.g. "残り3時間05分".</summary>
        public string GetNHPRemainingTimeText(DateTime endAt)
        {
            var remaining = endAt - ServerClock.Now;
            if (remaining <= TimeSpan.Zero)
            {
                return "販売終了";
            }
            return remaining.TotalHours >= 1
                ? $"残り{(int)remaining.TotalHours}時間{remaining.Minutes:00}分"
                : $"残り{remaining.Minutes}分{remaining.Seconds:00}秒";
        }

        /// <summary>Reads a unit's home voices (master "home_voice") so that FindHomeVoice finds them.</summary>
        public Task LoadHomeUnitVoice(long unitId)
        {
            _voices[unitId] = MasterData.GetRows("home_voice").Where(r => r.GetLong("unit_id") == unitId).Select(r => new HomeVoice
            {
                UnitId = unitId,
                HomeVoiceType = ParseEnum<HomeVoiceType>(r.GetString("home_voice_type")),
                ResourceId = r.GetString("resource_id"),
                EmoteFace = ParseEnum<EmoteFaceType>(r.GetString("emote_face")),
            }).ToList();
            return Task.CompletedTask;
        }

        /// <summary>One of the unit's voices of that kind, at random; null when none is loaded.</summary>
        public HomeVoice FindHomeVoice(HomeVoiceType type, long unitId)
        {
            List<HomeVoice> voices;
            if (!_voices.TryGetValue(unitId, out voices))
            {
                return null;
            }
            var found = voices.Where(v => v.HomeVoiceType == type).ToList();
            return found.Count == 0 ? null : found[random.Next(found.Count)];
        }

        /// <summary>Forgets the voices read, so that they are read again for the next character.</summary>
        public void ResetHomeVoice()
        {
            _voices.Clear();
        }

        static SoundAlbumEntity.SoundAlbumTrackEntity ToTrack(DataRecord t, HashSet<long> homeTracks)
        {
            return new SoundAlbumEntity.SoundAlbumTrackEntity
            {
                trackId = t.GetLong("track_id"),
                trackNumber = t.GetInt("track_number"),
                name = t.GetString("name"),
                resourcePath = t.GetString("resource_path"),
                imagePath = t.GetString("image_path"),
                isHomeSetting = homeTracks.Contains(t.GetLong("track_id")),
            };
        }

        static bool IsOpen(DataRecord row)
        {
            var now = ServerClock.Now;
            return (!row.Has("start_at") || ParseTime(row.GetString("start_at")) <= now)
                && (!row.Has("end_at") || now < ParseTime(row.GetString("end_at")));
        }

        static DateTime ParseTime(string text)
        {
            return DateTime.ParseExact(text, ServerClock.TimeFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        static T ParseEnum<T>(string text) where T : struct
        {
            return string.IsNullOrEmpty(text) ? default(T) : (T)Enum.Parse(typeof(T), text);
        }

        static IEnumerable<long> SplitIds(string text)
        {
            return string.IsNullOrEmpty(text) ? Enumerable.Empty<long>() : text.Split(';').Select(long.Parse);
        }
    }
}
