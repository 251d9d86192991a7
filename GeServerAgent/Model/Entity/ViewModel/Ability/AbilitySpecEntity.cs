namespace GeServerAgent.Model.Entity.ViewModel.Ability
{
    /// <summary>One effect of an ability, from the ability spec master.</summary>
    public class AbilitySpecEntity : IAbilitySpec
    {
        public long AbilitySpecId { get; set; }
        public string Description { get; set; }
        public string IconResourceId { get; set; }
    }
}
