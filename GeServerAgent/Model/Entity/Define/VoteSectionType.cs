/*
 * Vote sections numbered 0 to 5, each under several names; AVATAR, Unit, UNIT and Character all
 * mean section 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum VoteSectionType
    {
        AVATAR = 0,
        Unit = 0,
        UNIT = 0,
        Character = 0,
        GUARDIAN = 1,
        Guardian = 1,
        ACCESSORY = 2,
        Accessory = 2,
        ITEM = 3,
        Item = 3,
        SOUND = 4,
        Sound = 4,
        SOUND_ALBUM = 4,
        SoundTrack = 4,
        MOB = 5,
        Mob = 5,
        Enemy = 5,
    }
}
