namespace GeServerAgent.Core.ApiTask
{
    /// <summary>Where a failed request failed.</summary>
    public enum ApiErrorType
    {
        /// <summary>The request did not reach the server, or no answer came back.</summary>
        HttpError,
        /// <summary>The server failed without a code of its own (HTTP error, unreadable answer).</summary>
        OtherServerError,
        /// <summary>The server answered with a refusal code.</summary>
        ApiError,
        /// <summary>The client itself found the request could not go on.</summary>
        ApplicationError,
        /// <summary>The page around a WebGL build reported a failure.</summary>
        WebGlFailure,
    }
}
