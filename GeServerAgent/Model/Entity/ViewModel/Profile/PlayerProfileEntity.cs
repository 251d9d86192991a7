/*
 * Holds a profile whose parts are settable ProfileItemEntity objects, so it can be filled
 * directly. It answers IPlayerProfile through explicit members that hand back the same objects
 * under the narrower interface types.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Profile.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Profile
{
    /// <summary>A player's profile as the server answers it.</summary>
    public class PlayerProfileEntity : IPlayerProfile
    {
        public ProfileItemEntity FirstDegreeWord { get; set; }
        public ProfileItemEntity SecondDegreeWord { get; set; }
        public ProfileItemEntity ThirdDegreeWord { get; set; }
        public ProfileDegreeWordColorType DegreeWordColorType { get; set; }
        public ProfileItemEntity DegreePlate { get; set; }
        public ProfileItemEntity Stamp { get; set; }
        public ProfileItemEntity Theme { get; set; }
        public string SelfIntroduction { get; set; }

        /// <summary>
        /// Explicit implementation is needed because the public properties have the concrete type
        /// while IPlayerProfile asks for interface types; each returns the same object it wraps,
        /// and a null part stays null.
        /// </summary>
        IProfileDegreeWordForList IPlayerProfile.FirstDegreeWord => FirstDegreeWord;
        IProfileDegreeWordForList IPlayerProfile.SecondDegreeWord => SecondDegreeWord;
        IProfileDegreeWordForList IPlayerProfile.ThirdDegreeWord => ThirdDegreeWord;
        IDegreePlateForList IPlayerProfile.DegreePlate => DegreePlate;
        IProfileStampForList IPlayerProfile.Stamp => Stamp;
        IProfileThemeForList IPlayerProfile.Theme => Theme;
    }
}
