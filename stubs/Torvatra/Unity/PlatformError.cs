// Part of the platform SDK stand-in: an error answer of the platform, with its HTTP status code.
using System.Net;

namespace TORVATRA.Unity
{
	internal class PlatformError : WebException
	{
		public int StatusCode { get; private set; }

		public PlatformError(int statusCode, string message) : base(statusCode + " " + message, WebExceptionStatus.ProtocolError)
		{
			StatusCode = statusCode;
		}
	}
}
