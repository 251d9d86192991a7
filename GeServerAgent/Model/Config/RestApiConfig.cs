namespace GeServerAgent.Model.Config
{
    /// <summary>
    /// Where the server's API is and the player's token for it.
    /// </summary>
    public class RestApiConfig
    {
        public static RestApiConfig Instance { get; } = new RestApiConfig();

        /// <summary>The server of the selected environment (EnvironmentConfig).</summary>
        public string BaseEndpoint => EnvironmentConfig.Instance.ServerUrl;

        /// <summary>The token the server gave this player (/api/token); sent with each request.</summary>
        public string CurrentToken { get; set; }

        public string GetApiUrl(string api)
        {
            return BaseEndpoint + "/api/" + api;
        }
    }
}
