namespace GeServerAgent.Model.Config
{
    /// <summary>The revision of the master data in use; the server names it.</summary>
    public static class MasterConfig
    {
        public static string CurrentMasterRevision { get; set; }
    }
}
