/*
 * Builds a profile from the plain ids and texts given to the constructor, wrapping each in a new
 * ProfileItemEntity that carries only its id and, for the theme and the words, the name or word.
 * Every property is read-only afterwards.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Profile.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Profile
{
    /// <summary>The player's profile as the profile screen has just saved it.</summary>
    public class PlayerProfileViewEntity : IPlayerProfile
    {
        public PlayerProfileViewEntity(
            long themeId,
            string themeName,
            long firstWordId,
            string firstWord,
            long secondWordId,
            string secondWord,
            long thirdWordId,
            string thirdWord,
            ProfileDegreeWordColorType degreeWordColorType,
            long degreePlateId,
            long stampId,
            string selfIntroduction)
        {
            // Only the id and name are set here; ResourcePath, SampleResourcePath and CreatedAt
            // keep their defaults (null, null and DateTime.MinValue).
            Theme = new ProfileItemEntity { ItemId = themeId, Name = themeName };
            FirstDegreeWord = new ProfileItemEntity { ItemId = firstWordId, Word = firstWord };
            SecondDegreeWord = new ProfileItemEntity { ItemId = secondWordId, Word = secondWord };
            ThirdDegreeWord = new ProfileItemEntity { ItemId = thirdWordId, Word = thirdWord };
            DegreeWordColorType = degreeWordColorType;
            // The plate and the stamp keep only their ids, so they cannot be drawn from this
            // object alone.
            DegreePlate = new ProfileItemEntity { ItemId = degreePlateId };
            Stamp = new ProfileItemEntity { ItemId = stampId };
            SelfIntroduction = selfIntroduction;
        }

        /// <summary>
        /// These are typed as the interfaces, so they satisfy IPlayerProfile directly with no
        /// explicit members.
        /// </summary>
        public IProfileDegreeWordForList FirstDegreeWord { get; }
        public IProfileDegreeWordForList SecondDegreeWord { get; }
        public IProfileDegreeWordForList ThirdDegreeWord { get; }
        public ProfileDegreeWordColorType DegreeWordColorType { get; }
        public IDegreePlateForList DegreePlate { get; }
        public IProfileStampForList Stamp { get; }
        public IProfileThemeForList Theme { get; }
        public string SelfIntroduction { get; }
    }
}
