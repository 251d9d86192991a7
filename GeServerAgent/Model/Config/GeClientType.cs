namespace GeServerAgent.Model.Config
{
    /// <summary>The kind of client, as sent to the server when asking for a token.</summary>
    public enum GeClientType
    {
        WebGL = 1,
        Android = 2,
    }
}
