using System;

namespace GeServerAgent.Core.ApiTask
{
    /// <summary>
    /// What the game does around the library's requests: before and after each one (the flag
    /// says whether the request runs in the background), and for each kind of failure.
    /// </summary>
    public class ApiTaskDelegate
    {
        public Action<bool> OnServerAccessStart { get; set; }

        public Action<bool> OnServerAccessEnd { get; set; }

        public Action<ApiError> OnUnderMaintenance { get; set; }

        public Action<ApiError> OnClientUpdateRequired { get; set; }

        public Action<ApiError> OnPlayerAccountAccessDenied { get; set; }

        public Action<ApiError> OnNetworkError { get; set; }

        public Action<ApiError> OnNetworkTimeout { get; set; }

        public Action<ApiError> OnMaxRetryCountOver { get; set; }

        public Action<ApiError> OnInvalidPlayerToken { get; set; }

        public Action<ApiError> OnUnknownError { get; set; }
    }
}
