using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.Unit
{
    /// <summary>A unit's picture book profile from the unit profile master.</summary>
    public class UnitProfileEntity
    {
        public long UnitId { get; set; }
        /// <summary>The line the unit introduces itself with.</summary>
        public string SelfIntroductionFirst { get; set; }
        /// <summary>The paragraphs of the profile, in order.</summary>
        public List<string> Descriptions { get; set; } = new List<string>();
        public string Illustrator { get; set; }
        public string VoiceActor { get; set; }
        /// <summary>The voice actor named in the adult edition.</summary>
        public string VoiceActorR18 { get; set; }
    }
}
