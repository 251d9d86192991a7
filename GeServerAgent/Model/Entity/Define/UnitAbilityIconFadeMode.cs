namespace GeServerAgent.Model.Entity.Define
{
    public enum UnitAbilityIconFadeMode
    {
        DoNotFade = 0,
        Fade = 1,
    }
}
