// Replacement for MiniJSON (Json.Deserialize / Json.Serialize). The parsing is handed on to
// Newtonsoft.Json; values come back as MiniJSON gives them: Dictionary<string, object>,
// List<object>, long for whole numbers, double for fractions, string, bool and null.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Parses a JSON text. Gives null for null text or text that is not JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null) { return null; }
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
				{
					var token = JToken.ReadFrom(reader);
					return ToObject(token);
				}
			}
			catch (JsonReaderException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		static object ToObject(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach (var property in ((JObject)token).Properties())
					{
						dict[property.Name] = ToObject(property.Value);
					}
					return dict;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (var item in (JArray)token)
					{
						list.Add(ToObject(item));
					}
					return list;
				case JTokenType.Integer:
					var value = ((JValue)token).Value;
					// A whole number too large for long comes as a BigInteger: MiniJSON reads it as double.
					return value is long ? value : (object)(double)token;
				case JTokenType.Float:
					return (double)token;
				case JTokenType.Boolean:
					return (bool)token;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return (string)token;
			}
		}
	}
}
