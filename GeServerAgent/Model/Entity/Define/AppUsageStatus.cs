namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// The player's account usage status as the server reports it; the game refuses to start while suspended.
    /// </summary>
    public enum AppUsageStatus
    {
        Usable = 0,
        UsageSuspended = 1,
        UsageConfiguredSuspended = 2,
    }
}
