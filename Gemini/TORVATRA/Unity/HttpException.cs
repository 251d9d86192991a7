/*
 * Wraps a WebException that carries an HTTP response, capturing its status code and full body as a
 * RawResult. The constructor rejects exceptions without an HttpWebResponse.
 */
using System.Net;

namespace TORVATRA.Unity
{
    public class HttpException : WebException
    {
        /// <summary>
        /// The base receives a null response. The using block disposes the inner exception's
        /// response after its body is read, so the body stays reachable only through result.
        /// </summary>
        public HttpException(WebException innerException) :
            base(innerException.Message, innerException, innerException.Status, null)
        {
            using (var response = innerException.Response as HttpWebResponse)
            {
                if (response == null)
                {
                    throw new System.ArgumentException(
                        "innerException must have HttpWebResponse");
                }

                RawResult result;
                result.statusCode = (int)response.StatusCode;

                using (var stream = response.GetResponseStream())
                {
                    var bytes = CoreApi.ToBytesFromStream(stream);
                    result.body = bytes;
                }

                this.result = result;

            }
        }

        public RawResult result { get; private set; }
    }

    public class InitializationException : System.Exception
    {
        public InitializationException()
        { }

        public InitializationException(string message) : base(message)
        { }

        public InitializationException(string message, System.Exception innerException) : base(message, innerException)
        { }
    }
}
