/*
 * Holds the player's settings in three groups: sound mutes and volumes, scenario message playback,
 * and display and system options. The three volumes start at 100, and every other field starts at
 * its type's default of false or 0.
 */
namespace GeServerAgent.Model.Entity.ViewModel.Option
{
    /// <summary>The player's settings: sound, scenario playback and system options.</summary>
    public class PlayerOption
    {
        public bool MasterMute { get; set; }
        public bool BgmMute { get; set; }
        public bool SeMute { get; set; }
        public bool VoiceMute { get; set; }
        /// <summary>
        /// Mutes and volumes are separate fields, so muting a channel keeps its volume value, and
        /// an option object that has not been filled in plays at 100.
        /// </summary>
        public int BgmVolume { get; set; } = 100;
        public int SeVolume { get; set; } = 100;
        public int VoiceVolume { get; set; } = 100;

        public int MessageSpeed { get; set; }
        public int AutoMessageSpeed { get; set; }
        public int MessageWindowOpacity { get; set; }
        public bool IsWaitingVoiceInAutoMode { get; set; }
        public bool IsContinuedAutoModeAfterChoices { get; set; }
        public bool IsVisibleSummary { get; set; }

        public bool IsEnabledLeavingVoice { get; set; }
        public bool IsEnabledRandomCharacter { get; set; }
        public bool IsEnabledEmoteAnimation { get; set; }
        public bool IsEnabledParticleSystem { get; set; }
        public bool IsVisibleMedalTypeName { get; set; }
        public int QualityLevel { get; set; }
        public int ScreenSizeLevel { get; set; }
        public bool IsFullScreen { get; set; }

        /// <summary>Enhancement's auto-select takes the strongest material first.</summary>
        public bool EnhanceAutoSelectDesc { get; set; }
    }
}
