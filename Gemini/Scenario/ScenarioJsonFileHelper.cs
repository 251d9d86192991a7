/*
 * Converts between scenario JSON and ScenarioCommand objects by reflection. When reading, MiniJSON
 * parses the text into a list of dictionaries. Each dictionary's "$type" names the command class
 * to instantiate, "$path" and "$guid" fill the base properties, and every other key is written
 * into the field of the same name, with numeric, bool and string conversions. When writing,
 * ParseCommandToDictionary collects the [SerializeField] fields plus the "$" keys.
 * ParseDictionaryListToJson then puts one compact JSON object per line inside an array, and that
 * layout is what the line numbers in read errors assume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Gemini;
using MiniJSON;
using Newtonsoft.Json;
using GeServerAgent.Utility;

namespace Gemini.Scenario
{
	/// <summary>
	/// ScenarioCommandを含むJsonファイルのパーサ
	/// </summary>
	public class ScenarioJsonFileHelper
	{
		/// <summary>
		/// テキストからDictionaryを作成
		/// </summary>
		/// <param name="text">テキスト</param>
		/// <returns>Dictionaryのリスト</returns>
		public static IList<Dictionary<string, object>> CreateDictionaryFromText(string text)
		{

			// The top level must be a JSON array of objects. The cast throws if any element is not
			// an object, and a non-array top level leaves result null and throws too.
			var result = Json.Deserialize(text) as List<object>;
			return result.Cast<Dictionary<string, object>>().ToList();
		}

		/// <summary>
		/// Jsonからシナリオコマンドリスト作成
		/// </summary>
		/// <param name="text">Json文字列</param>
		/// <returns>シナリオコマンドリスト</returns>
		public static List<ScenarioCommand> CreateCommandListFromText(string text)
		{
			var result = new List<ScenarioCommand>();
			var dictionaryList = CreateDictionaryFromText(text);
			for(var i = 0; i < dictionaryList.Count; i++)
			{
				// Each entry is parsed on its own, so a bad entry is logged and dropped while the
				// rest still load.
				try
				{
					ScenarioCommand cmd = CreateCommandFromDictionary(dictionaryList[i]);
					result.Add(cmd);
				}
				catch(Exception e)
				{
					object guid;
					if(dictionaryList[i].TryGetValue("$guid", out guid) == false) { guid = "null"; }
					GeLogger.Error( String.Format("Parse error in line {0}. guid : {1}", i + 2, guid));
					GeLogger.Error(e);
				}
			}
			return result;
		}

		/// <summary>
		/// Jsonから対象のシナリコマンドを作成
		/// </summary>
		/// <param name="data">Jsonの文字列データ</param>
		/// <returns>生成したシナリコマンドクラス</returns>
		public static ScenarioCommand CreateCommandFromDictionary(Dictionary<string, object> data)
		{
			object type;
			// A missing, non-string or empty "$type" is rejected before any reflection is done.
			if(data.TryGetValue("$type", out type) == false || string.IsNullOrEmpty(type as string))
			{
				throw new Exception("Can not find key [Command]");
			}

			// The name must be a full type name, including namespace, and is searched only in the
			// assembly that defines ScenarioCommand.
			System.Type cmdType = typeof(ScenarioCommand).Assembly.GetType(type as string);
			if(cmdType == null)
			{
				throw new Exception(string.Format("Can not find type [{0}]", type));
			}

			ScenarioCommand ret = Activator.CreateInstance(cmdType) as ScenarioCommand;
			// The indexer throws KeyNotFoundException if "$path" or "$guid" is absent, so both
			// keys are required. The caller catches and logs this.
			ret.Path = data["$path"] as string;
			ret.Guid = data["$guid"] as string;
			foreach(KeyValuePair<string, object> pair in data)
			{
				// Keys starting with "$" are metadata and are never mapped to fields.
				if(pair.Key.StartsWith("$")) { continue; } 
				var key = pair.Key;
				var value = pair.Value;
				
				// JSON nulls leave the field at its default value.
				if(value == null) { continue; }

				var field = cmdType.GetField(key,  BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if(field == null)
				{
					throw new Exception("ScenarioCommand [" + cmdType.FullName + "] FieldName : " + key + " is not found.");
				}
				
				// Values are dispatched on their parsed runtime type: double, long, bool, or
				// anything else, which is parsed from its ToString text.
				var t = value.GetType();
				if(t == typeof(double))
				{
					if(field.FieldType == typeof(double))
					{
						// NOTE:型がdouble DATA double
						field.SetValue(ret, value);
					}
					else if(field.FieldType == typeof(float))
					{
						// NOTE: float double
						field.SetValue(ret, (float)((double)value));
					}
					else
					{
						throw new Exception(
							string.Format("Can not parse double to {0} for key [{1}] value  [{2}]", field.FieldType.FullName, key, value));
					}
				}
				else if(t == typeof(long))
				{
					if(field.FieldType == typeof(long))
					{
						field.SetValue(ret, value);
					}
					else if ( field.FieldType == typeof(int))
					{
						// NOTE: long int
						field.SetValue(ret, (int)((long)value));
					}
					else if(field.FieldType == typeof(double))
					{
						field.SetValue(ret, (double)((long)value));
					}
					else if(field.FieldType == typeof(float))
					{
						// NOTE: float int
						field.SetValue(ret, (float)((long)value));
					}
					else
					{
						throw new Exception(
							string.Format("Can not parse long to {0} for key [{1}]  value [{2}]", field.FieldType.FullName, key, value));
					}
				}
				else if(t == typeof(bool))
				{
					if(field.FieldType == typeof(bool))
					{
						field.SetValue(ret, value);
					}
					else
					{
						throw new Exception(
							string.Format("Can not parse bool to {0} for key [{1}]  value [{2}]", field.FieldType.FullName, key, value));
					}
				}
				else
				{
					// Strings, and any other parsed type, are converted according to the field's
					// declared type.
					object parsedValue;
					if (TryParseStringToType(value.ToString(), field.FieldType, out parsedValue))
					{
						field.SetValue(ret, parsedValue);
					}
					else
					{
						throw new Exception(
							string.Format("Not support type {0} for key {1}  value [{2}]", field.FieldType.FullName, key, value));
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Handles string, float, int, long, bool and enum targets, and returns false for any other
		/// type. When parsing fails, parsedValue still holds the default value (0, false, or 0 for
		/// enums), and it holds "" for unsupported types.
		/// </summary>
		public static bool TryParseStringToType(string value, Type type, out object parsedValue)
		{
			var result = true;
			if (type == typeof(string))
			{
				parsedValue = value;
			}
			else if (type == typeof(float))
			{
				var floatValue = 0f;
				result = float.TryParse(value, out floatValue);
				parsedValue = floatValue;
			}
			else if (type == typeof(int))
			{
				var intValue = 0;
				result = int.TryParse(value, out intValue);
				parsedValue = intValue;
			}
			else if (type == typeof(long))
			{
				var longValue = 0L;
				result = long.TryParse(value, out longValue);
				parsedValue = longValue;
			}
			else if (type == typeof(bool))
			{
				var boolValue = false;
				result = bool.TryParse(value, out boolValue);
				parsedValue = boolValue;
			}
			else if (type.IsEnum)
			{
				try
				{
					// Enum.Parse accepts a member name or a numeric string, and is case-sensitive.
					parsedValue = Enum.Parse(type, value);
				}
				catch (Exception)
				{
					parsedValue = 0;
					result = false;
				}
			}
			else
			{
				parsedValue = "";
				result = false;	
			}

			return result;
		}

		/// <summary>
		/// ScenarioCommand を paramKey を key にした Dictionary に変換します
		/// </summary>
		/// <param name="command">変換を行うScenarioCommand</param>
		/// <returns>変換後のDictionary</returns>
		public static Dictionary<string, object> ParseCommandToDictionary(ScenarioCommand command)
		{
			// Only fields marked [SerializeField] are written, so a public field without the
			// attribute is left out of the output.
			var fieldInfos = command.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic  | BindingFlags.Instance).Where(f => f.GetCustomAttribute<SerializeField>() != null);
			var result = new Dictionary<string, object>();
			result.Add("$type", command.GetType().FullName);
			foreach(var fieldInfo in fieldInfos)
			{
				// The writer accepts only string, float, int, long, bool and enum fields, so a
				// double field stops the whole conversion with an exception.
				if (fieldInfo.FieldType != typeof(string) && fieldInfo.FieldType != typeof(float) && fieldInfo.FieldType != typeof(int) && fieldInfo.FieldType != typeof(long) && 
					fieldInfo.FieldType != typeof(bool) && !fieldInfo.FieldType.IsEnum)
				{
						throw new Exception(string.Format("Not support type {0}", fieldInfo.FieldType));
				}
				
				object value = fieldInfo.GetValue(command);
				if(value == null)
				{
					// Only a string field can be null here, and it is written as "".
					result.Add(fieldInfo.Name, "");
				}
				else
				{
					result.Add(fieldInfo.Name, value);
				}
			}

			if(string.IsNullOrEmpty(command.Path))
			{
				result.Add("$path", "");
			}
			else
			{
				result.Add("$path", command.Path);
			}

			// A command with no Guid is given a freshly generated one, so two writes of such a
			// command yield different ids.
			if(string.IsNullOrEmpty(command.Guid))
			{
				result.Add("$guid", System.Guid.NewGuid().ToString());
			}
			else
			{
				result.Add("$guid", command.Guid);
			}
			return result;
		}

		/// <summary>
		/// DictionaryのListをパープリティファイド・Jsonに変換します
		/// </summary>
		/// <returns>The dictionary list to json.</returns>
		/// <param name="dictionaryList">Dictionary list.</param>
		public static string ParseDictionaryListToJson(IList<Dictionary<string, object>> dictionaryList)
		{
			var sb = new System.Text.StringBuilder();
			sb.Append("[\n");

			foreach (var dict in dictionaryList)
			{
				sb.Append(ScenarioJsonFileHelper.ParseDictionaryToJson(dict));
				sb.Append(",\n");
			}
            
			if (dictionaryList.Count > 0)
			{
				// Removes only the comma from the last ",\n", keeping the newline. For example,
				// "[\n{a},\n" becomes "[\n{a}\n" before "]" is added.
				sb.Remove(sb.Length - 2, 1);
			}
			sb.Append("]");
			return sb.ToString();
		}

		/// <summary>
		/// ScenarioDictionakry を Json に変換します
		/// </summary>
		/// <param name="dict">変換対象</param>
		/// <returns>変換後のJson文字列</returns>
		public static string ParseDictionaryToJson(Dictionary<string, object> dict)
		{
			return JsonConvert.SerializeObject(dict);
		}

	}
}
