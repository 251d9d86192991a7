namespace GeServerAgent.Model.Entity.ViewModel.Fishing
{
    /// <summary>What a fishing ranking measures its catches in.</summary>
    public enum FishingUnit
    {
        /// <summary>Length (centimetres).</summary>
        Length = 0,
        /// <summary>Weight (kilograms).</summary>
        Weight = 1,
    }
}
