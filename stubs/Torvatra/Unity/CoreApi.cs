// Stand-in for the platform SDK's core helpers. Part of the plain sign-in/billing stand-in.
using System.IO;

namespace TORVATRA.Unity
{
	internal static class CoreApi
	{
		public static byte[] ToBytesFromStream(Stream stream)
		{
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}
	}
}
