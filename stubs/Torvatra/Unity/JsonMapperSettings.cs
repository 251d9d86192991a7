// Stand-in for the platform SDK's JSON settings: the importers its JSON needs, set once.
using System;
using System.Globalization;
using TORVATRA.Unity.Json;

namespace TORVATRA.Unity
{
	internal static class JsonMapperSettings
	{
		internal static void Initialize()
		{
			// Times come as ISO 8601 text; ids may be too large for int.
			JsonMapper.RegisterImporter<string, DateTime>(x => DateTime.Parse(x, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
			JsonMapper.RegisterImporter<long, string>(x => x.ToString(CultureInfo.InvariantCulture));
		}
	}
}
