using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.ViewModel.Option;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The player's settings. They come with the player's data (section "option", one record whose
    /// fields are PlayerOption's properties) and are kept on the server by "option/save".
    /// </summary>
    public class OptionService
    {
        public static OptionService Instance { get; } = new OptionService();

        /// <summary>Volume fields that the battle screens change and save on their own.</summary>
        static readonly string[] BattleSettingNames =
        {
            "MasterMute", "BgmMute", "SeMute", "VoiceMute", "BgmVolume", "SeVolume", "VoiceVolume",
        };

        PlayerOption _optionData;

        /// <summary>The settings being used; read from the player's data on first use.</summary>
        public PlayerOption OptionData
        {
            get { return _optionData ?? (_optionData = Read()); }
            set { _optionData = value; }
        }

        /// <summary>A copy of the current settings, to restore when a change is cancelled.</summary>
        public PlayerOption DeepClone()
        {
            var copy = new PlayerOption();
            foreach (var property in typeof(PlayerOption).GetProperties())
            {
                property.SetValue(copy, property.GetValue(OptionData));
            }
            return copy;
        }

        /// <summary>Saves every setting on the server ("option/save").</summary>
        public async Task Save()
        {
            await ApiClient.Post("option/save", ToParameters(typeof(PlayerOption).GetProperties().Select(p => p.Name)));
        }

        /// <summary>Saves the sound settings that the battle screens change ("option/save").</summary>
        public async Task SaveBattleSettings()
        {
            await ApiClient.Post("option/save", ToParameters(BattleSettingNames));
        }

        Dictionary<string, string> ToParameters(IEnumerable<string> names)
        {
            var data = OptionData;
            return names.ToDictionary(name => name, name => Convert.ToString(typeof(PlayerOption).GetProperty(name).GetValue(data), System.Globalization.CultureInfo.InvariantCulture));
        }

        static PlayerOption Read()
        {
            var option = new PlayerOption();
            var record = PlayerDataService.Instance.GetSection("option").FirstOrDefault();
            if (record == null)
            {
                return option;
            }
            foreach (var property in typeof(PlayerOption).GetProperties().Where(p => record.Has(p.Name)))
            {
                if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(option, record.GetBool(property.Name));
                }
                else
                {
                    property.SetValue(option, record.GetInt(property.Name));
                }
            }
            return option;
        }
    }
}
