/*
 * Web view outcomes: Succeeded=1, Failed=2, Cancelled=3, with no zero value.
 */
namespace TORVATRA.Unity
{
	public enum WebViewEventKind
	{
		Succeeded = 1,
		Failed,
		Cancelled
	}
}
