// Stand-in for the platform SDK's address of a person. Part of the plain sign-in/billing stand-in.
namespace TORVATRA.Unity
{
	public class Address
	{
		public string formatted { get; set; }
	}
}
