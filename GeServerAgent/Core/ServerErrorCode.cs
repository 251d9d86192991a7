namespace GeServerAgent.Core
{
    /// <summary>
    /// The "code" of the server's answer. 0 is success; the rest say why a request was refused.
    /// </summary>
    public enum ServerErrorCode
    {
        None = 0,
        Maintenance = 1,
        Version = 2,
        Ban = 3,
        ApiToken = 4,
        CacheFileReloadNotification = 5,
        ApiApplicationError = 6,
    }
}
