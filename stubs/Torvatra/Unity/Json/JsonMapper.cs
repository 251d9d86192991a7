// Stand-in for the platform SDK's JSON mapper: the work is handed on to LitJson (served on NuGet).
using System;

namespace TORVATRA.Unity.Json
{
	public static class JsonMapper
	{
		public static string ToJson(object obj)
		{
			return LitJson.JsonMapper.ToJson(obj);
		}

		public static void RegisterImporter<TJson, TValue>(Func<TJson, TValue> importer)
		{
			LitJson.JsonMapper.RegisterImporter<TJson, TValue>(x => importer(x));
		}
	}
}
