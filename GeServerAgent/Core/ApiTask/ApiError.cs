
namespace GeServerAgent.Core.ApiTask
{
    /// <summary>A failed request, as the library hands it to the game.</summary>
    public class ApiError : System.Exception
    {
        public ApiErrorType ErrorType { get; }

        public ServerErrorCode ErrorCode { get; }

        public ApiError(ApiErrorType errorType, ServerErrorCode errorCode, string message, System.Exception innerException = null)
            : base(message, innerException)
        {
            ErrorType = errorType;
            ErrorCode = errorCode;
        }
    }
}
