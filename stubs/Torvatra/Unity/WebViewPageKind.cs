// Stand-in for the platform SDK's pages that its web view shows. Part of the plain sign-in/billing
// stand-in.
namespace TORVATRA.Unity
{
	public enum WebViewPageKind
	{
		Profile,
		Support,
		Inquiry,
		Settings,
		Invite,
		Payment,
		Point,
	}
}
