/*
 * Pairs an HTTP-style status code with the unparsed body bytes.
 */
namespace TORVATRA.Unity
{
	public struct RawResult
	{
		public int statusCode;
		public byte[] body;
	}
}
