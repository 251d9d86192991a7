namespace GeServerAgent.Model.Entity.ViewModel.Unit
{
    /// <summary>Whether a unit icon's ability badges take turns by fading.</summary>
    public enum UnitAbilityIconFadeMode
    {
        DoNotFade = 0,
        Fade = 1,
    }
}
