using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Core.Exception;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Service.Internal;
using GeServerAgent.Utility;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Core.ApiTask
{
    /// <summary>
    /// Sends one request of the library to the server and reads the answer.
    ///
    /// A request is a POST of a flat JSON object of strings to {BaseEndpoint}/api/{api}, with the
    /// player's token in "token". The answer is a JSON object: "code" (ServerErrorCode, 0 when
    /// it went well), "message", "server_time" (ServerClock), "data" (the request's own result)
    /// and, when the player's state changed, "player" (the player's core fields) and
    /// "player_data" (sections of the player's data, each a list of flat objects), which are
    /// handed to PlayerDataService.
    ///
    /// Each failure reaches the game's ApiTaskDelegate and is then thrown as an ApiError.
    /// </summary>
    public static class ApiClient
    {
        public static ApiTaskDelegate Delegate { get; set; } = new ApiTaskDelegate();

        public static async Task<JToken> Post(string api, Dictionary<string, string> parameters = null, bool doesPreferToRunInBackground = false)
        {
            var handlers = Delegate ?? new ApiTaskDelegate();
            handlers.OnServerAccessStart?.Invoke(doesPreferToRunInBackground);
            try
            {
                var body = parameters != null ? new Dictionary<string, string>(parameters) : new Dictionary<string, string>();
                string text;
                try
                {
                    body["token"] = await ExternalInterfaceUtil.LoadPlayerToken();
                    text = await GeWebRequest.Post(RestApiConfig.Instance.GetApiUrl(api), body);
                }
                catch (TimeoutException e)
                {
                    throw Fail(handlers.OnNetworkTimeout, new ApiError(ApiErrorType.HttpError, ServerErrorCode.None, e.Message, e));
                }
                catch (ClientNetworkException e)
                {
                    throw Fail(handlers.OnNetworkError, new ApiError(ApiErrorType.HttpError, ServerErrorCode.None, e.Message, e));
                }
                catch (ServerNetworkException e)
                {
                    // A refusal the server explains with a code comes back with its answer.
                    text = e.ResponseText;
                    if (ReadAnswer(text) == null)
                    {
                        throw Fail(handlers.OnUnknownError, new ApiError(ApiErrorType.OtherServerError, ServerErrorCode.None, e.Message, e));
                    }
                }

                var answer = ReadAnswer(text);
                if (answer == null)
                {
                    throw Fail(handlers.OnUnknownError, new ApiError(ApiErrorType.OtherServerError, ServerErrorCode.None, "unreadable answer from " + api + ": " + text));
                }

                var code = (ServerErrorCode)answer.Value<int>("code");
                if (code != ServerErrorCode.None)
                {
                    var error = new ApiError(ApiErrorType.ApiError, code, api + ": " + answer.Value<string>("message"));
                    throw Fail(GetHandler(handlers, code), error);
                }

                var serverTime = answer.Value<string>("server_time");
                if (!string.IsNullOrEmpty(serverTime))
                {
                    ServerClock.Set(serverTime);
                }

                PlayerDataService.Instance.Apply(answer["player"] as JObject, answer["player_data"] as JObject);
                return answer["data"];
            }
            finally
            {
                handlers.OnServerAccessEnd?.Invoke(doesPreferToRunInBackground);
            }
        }

        static JObject ReadAnswer(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            try
            {
                var answer = JObject.Parse(text);
                return answer["code"] != null ? answer : null;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        static Action<ApiError> GetHandler(ApiTaskDelegate handlers, ServerErrorCode code)
        {
            switch (code)
            {
                case ServerErrorCode.Maintenance:
                    return handlers.OnUnderMaintenance;
                case ServerErrorCode.Version:
                    return handlers.OnClientUpdateRequired;
                case ServerErrorCode.Ban:
                    return handlers.OnPlayerAccountAccessDenied;
                case ServerErrorCode.ApiToken:
                    return handlers.OnInvalidPlayerToken;
                default:
                    return handlers.OnUnknownError;
            }
        }

        static ApiError Fail(Action<ApiError> handler, ApiError error)
        {
            GeLogger.Warning("ApiClient: " + error.ErrorType + " " + error.ErrorCode + " " + error.Message);
            handler?.Invoke(error);
            return error;
        }
    }
}
