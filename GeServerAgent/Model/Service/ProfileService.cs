using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using GeServerAgent.Model.Entity.ViewModel.Profile.Item;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Player profiles: title (three words, their color and a plate), stamp, theme and self
    /// introduction.
    ///
    /// Master "profile_item": item_id, item_type (Theme, Plate, Stamp or Word), name, word,
    /// resource_path, sample_resource_path and, for a word, is_first/is_second/is_third (the places
    /// of the title it may take). Player data "profile_items" (item_id, created_at: the items the
    /// player holds) and "profile" (one record: theme_id, plate_id, first_word_id, second_word_id,
    /// third_word_id, color_type, stamp_id, self_introduction, guest_squad_number).
    /// </summary>
    public partial class ProfileService
    {
        public static ProfileService Instance { get; } = new ProfileService();

        /// <summary>New items the player has already looked at in the settings lists.</summary>
        public static HashSet<long> profileIconIds = new HashSet<long>();

        /// <summary>The player's own profile ("profile/my").</summary>
        public async Task<PlayerProfileEntity> GetMyProfileInfo()
        {
            await ApiClient.Post("profile/my");
            var profile = PlayerDataService.Instance.GetSection("profile").FirstOrDefault() ?? new DataRecord(new Dictionary<string, string>());
            return ToProfile(profile);
        }

        /// <summary>Another player's profile and the squad they lend ("profile/guest").</summary>
        public async Task<FriendProfileEntity> GetGuestProfile(long friendId)
        {
            var data = await ApiClient.Post("profile/guest", new Dictionary<string, string> { ["friend_id"] = friendId.ToString(CultureInfo.InvariantCulture) });
            var record = FriendService.ToRecord((JObject)data["profile"]);
            var squad = data["squad"] as JObject;
            return new FriendProfileEntity
            {
                FriendId = friendId,
                PlayerName = record.GetString("name"),
                PlayerLevel = record.GetInt("level"),
                FavoriteUnitId = record.GetLong("favorite_unit_id"),
                FavoriteUnitFrindship = record.GetInt("favorite_unit_friendship"),
                PlayerProfile = ToProfile(record),
                Squad = squad == null ? null : FriendService.ToGuestSquad(squad),
            };
        }

        /// <summary>The plates and title words the player holds ("profile/items").</summary>
        public async Task<ProfileDegreeEntity> GetMyDegree()
        {
            var items = await LoadMyItems();
            return new ProfileDegreeEntity
            {
                degreePlateViewEntity = items.Where(i => i.Key.GetString("item_type") == "Plate").Select(i => (IDegreePlateForList)ToItem(i.Key, i.Value)).ToList(),
                degreeWordViewEntity = items.Where(i => i.Key.GetString("item_type") == "Word").Select(i => new ProfileDegreeWordEntity
                {
                    ItemId = i.Key.GetLong("item_id"),
                    Word = i.Key.GetString("word"),
                    CreatedAt = i.Value,
                    IsFirst = i.Key.GetBool("is_first"),
                    IsSecond = i.Key.GetBool("is_second"),
                    IsThird = i.Key.GetBool("is_third"),
                }).ToList(),
            };
        }

        /// <summary>The stamps the player holds ("profile/items").</summary>
        public async Task<List<IProfileStampForList>> GetMyStamp()
        {
            var items = await LoadMyItems();
            return items.Where(i => i.Key.GetString("item_type") == "Stamp").Select(i => (IProfileStampForList)ToItem(i.Key, i.Value)).ToList();
        }

        /// <summary>The themes the player holds ("profile/items").</summary>
        public async Task<List<IProfileThemeForList>> GetMyTheme()
        {
            var items = await LoadMyItems();
            return items.Where(i => i.Key.GetString("item_type") == "Theme").Select(i => (IProfileThemeForList)ToItem(i.Key, i.Value)).ToList();
        }

        /// <summary>
        /// Saves the player's profile, the guest squad it shows and the favorite unit (the player's
        /// favorite_unit_id and favorite_variation_number) that takes the place of the current one
        /// ("profile/save"). A title without a second word sends none.
        /// </summary>
        public async Task SaveProfile(long themeId, long degreePlateId, long degreeFirstWordId, long? degreeSecondWordId, long degreeThirdWordId,
            ProfileDegreeWordColorType degreeWordColorType, long stampId, string selfIntroduction, int guestSquadNumber,
            long favoriteUnitId, int favoriteVariationNo, long currentFavoriteUnitId)
        {
            await ApiClient.Post("profile/save", new Dictionary<string, string>
            {
                ["theme_id"] = themeId.ToString(CultureInfo.InvariantCulture),
                ["plate_id"] = degreePlateId.ToString(CultureInfo.InvariantCulture),
                ["first_word_id"] = degreeFirstWordId.ToString(CultureInfo.InvariantCulture),
                ["second_word_id"] = degreeSecondWordId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
                ["third_word_id"] = degreeThirdWordId.ToString(CultureInfo.InvariantCulture),
                ["color_type"] = degreeWordColorType.ToString(),
                ["stamp_id"] = stampId.ToString(CultureInfo.InvariantCulture),
                ["self_introduction"] = selfIntroduction ?? string.Empty,
                ["guest_squad_number"] = guestSquadNumber.ToString(CultureInfo.InvariantCulture),
                ["favorite_unit_id"] = favoriteUnitId.ToString(CultureInfo.InvariantCulture),
                ["favorite_variation_no"] = favoriteVariationNo.ToString(CultureInfo.InvariantCulture),
                ["current_favorite_unit_id"] = currentFavoriteUnitId.ToString(CultureInfo.InvariantCulture),
            });
        }

        /// <summary>The master rows of the items the player holds, with when each was gained.</summary>
        async Task<List<KeyValuePair<DataRecord, DateTime>>> LoadMyItems()
        {
            await ApiClient.Post("profile/items");
            var masters = MasterData.GetRows("profile_item");
            return PlayerDataService.Instance.GetSection("profile_items")
                .Select(owned => new { owned, master = masters.FirstOrDefault(m => m.GetLong("item_id") == owned.GetLong("item_id")) })
                .Where(pair => pair.master != null)
                .Select(pair => new KeyValuePair<DataRecord, DateTime>(pair.master, ParseTime(pair.owned.GetString("created_at"))))
                .ToList();
        }

        /// <summary>A profile from the ids of its items, each read from the master.</summary>
        static PlayerProfileEntity ToProfile(DataRecord profile)
        {
            ProfileDegreeWordColorType color;
            return new PlayerProfileEntity
            {
                FirstDegreeWord = GetItem(profile.GetLong("first_word_id")),
                SecondDegreeWord = GetItem(profile.GetLong("second_word_id")),
                ThirdDegreeWord = GetItem(profile.GetLong("third_word_id")),
                DegreeWordColorType = Enum.TryParse(profile.GetString("color_type"), out color) ? color : ProfileDegreeWordColorType.Black,
                DegreePlate = GetItem(profile.GetLong("plate_id")),
                Stamp = GetItem(profile.GetLong("stamp_id")),
                Theme = GetItem(profile.GetLong("theme_id")),
                SelfIntroduction = profile.GetString("self_introduction") ?? string.Empty,
            };
        }

        /// <summary>The item of the master, empty when the id is 0 or unknown, so that a title may leave a word out.</summary>
        static ProfileItemEntity GetItem(long itemId)
        {
            var master = MasterData.GetRows("profile_item").FirstOrDefault(m => m.GetLong("item_id") == itemId);
            var owned = PlayerDataService.Instance.GetSection("profile_items").FirstOrDefault(r => r.GetLong("item_id") == itemId);
            return master == null
                ? new ProfileItemEntity { ItemId = itemId, Name = string.Empty, Word = string.Empty }
                : ToItem(master, ParseTime(owned?.GetString("created_at")));
        }

        static ProfileItemEntity ToItem(DataRecord master, DateTime createdAt)
        {
            return new ProfileItemEntity
            {
                ItemId = master.GetLong("item_id"),
                Name = master.GetString("name"),
                Word = master.GetString("word") ?? string.Empty,
                ResourcePath = master.GetString("resource_path"),
                SampleResourcePath = master.GetString("sample_resource_path"),
                CreatedAt = createdAt,
            };
        }

        static DateTime ParseTime(string value)
        {
            DateTime time;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ? time : DateTime.MinValue;
        }
    }
}
