/*
 * Converts between JSON and objects through two replaceable delegates that default to
 * Newtonsoft.Json. FromJson passes the target type and casts the result. ToJson writes a
 * string-to-string dictionary itself, escaping each key and value with AppendString, and hands
 * everything else to ToJsonImpl.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// JSON conversion. Objects go through the implementation the game hands in (JsonInjector:
    /// Unity's JsonUtility, public fields only). A string dictionary, which JsonUtility cannot
    /// write, is written here as a flat JSON object. Until the game hands its implementation in,
    /// Newtonsoft.Json is used.
    /// </summary>
    public static class GeJson
    {
        public static Func<string, Type, object> FromJsonImpl { get; set; } = JsonConvert.DeserializeObject;

        public static Func<object, string> ToJsonImpl { get; set; } = JsonConvert.SerializeObject;

        public static T FromJson<T>(string json)
        {
            // If the implementation returns null and T is a value type, this cast throws.
            return (T)FromJsonImpl(json, typeof(T));
        }

        public static string ToJson(object obj)
        {
            // Only IDictionary<string, string> takes this path; a dictionary with other value
            // types goes to ToJsonImpl.
            var dictionary = obj as IDictionary<string, string>;
            if (dictionary == null)
            {
                return ToJsonImpl(obj);
            }

            var builder = new StringBuilder("{");
            foreach (var pair in dictionary)
            {
                // The builder holds just "{" until the first pair is written, so commas go only
                // between pairs; an empty dictionary gives {}.
                if (builder.Length > 1)
                {
                    builder.Append(',');
                }
                AppendString(builder, pair.Key);
                builder.Append(':');
                if (pair.Value == null)
                {
                    // A null value is written as the JSON literal, so a = "x", b = null becomes
                    // {"a":"x","b":null}.
                    builder.Append("null");
                }
                else
                {
                    AppendString(builder, pair.Value);
                }
            }
            return builder.Append('}').ToString();
        }

        static void AppendString(StringBuilder builder, string value)
        {
            builder.Append('"');
            foreach (var c in value)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
