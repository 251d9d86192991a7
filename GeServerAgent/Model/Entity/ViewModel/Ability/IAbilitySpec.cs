namespace GeServerAgent.Model.Entity.ViewModel.Ability
{
    /// <summary>One effect of an ability.</summary>
    public interface IAbilitySpec
    {
        string Description { get; }
        string IconResourceId { get; }
    }
}
