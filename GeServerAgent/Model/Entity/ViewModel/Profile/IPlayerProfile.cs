/*
 * A read-only view of a player's profile, implemented both by the server's answer and by the state
 * the profile screen has just saved, so code that shows a profile can take either.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Profile.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Profile
{
    /// <summary>A player's profile: title, plate, stamp, theme and self introduction.</summary>
    public interface IPlayerProfile
    {
        /// <summary>
        /// The title is made of three words, each held as a separate item and kept in this order.
        /// </summary>
        IProfileDegreeWordForList FirstDegreeWord { get; }
        IProfileDegreeWordForList SecondDegreeWord { get; }
        IProfileDegreeWordForList ThirdDegreeWord { get; }
        ProfileDegreeWordColorType DegreeWordColorType { get; }
        IDegreePlateForList DegreePlate { get; }
        IProfileStampForList Stamp { get; }
        IProfileThemeForList Theme { get; }
        string SelfIntroduction { get; }
    }
}
