namespace GeServerAgent.Model.Entity.Define
{
    public enum VoteSectionType
    {
        AVATAR = 0,
        GUARDIAN = 1,
        ACCESSORY = 2,
        ITEM = 3,
        SOUND = 4,
        MOB = 5,
        Unit = 6,
        Guardian = 7,
        Accessory = 8,
        Item = 9,
        Sound = 10,
        Mob = 11,
        UNIT = 12,
        SOUND_ALBUM = 13,
        Character = 14,
        SoundTrack = 15,
        Enemy = 16,
    }
}
