using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// The one way the library's requests leave the client. The game hands in how a POST is sent
    /// (WebRequestInjector: GePoster); the implementation calls back once with the response text,
    /// or with null and the exception.
    /// </summary>
    public static class GeWebRequest
    {
        public static Action<string, Dictionary<string, string>, Action<string, Exception>> PostImpl { get; set; }

        public static Task<string> Post(string url, Dictionary<string, string> postData)
        {
            if (PostImpl == null)
            {
                throw new InvalidOperationException("GeWebRequest.PostImpl is not set");
            }

            var completion = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            PostImpl(url, postData, (text, error) =>
            {
                if (error != null)
                {
                    completion.TrySetException(error);
                }
                else
                {
                    completion.TrySetResult(text);
                }
            });
            return completion.Task;
        }
    }
}
