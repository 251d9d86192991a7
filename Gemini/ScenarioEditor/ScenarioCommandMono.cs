/*
 * Stores one scenario command on a GameObject as parallel string arrays of keys and values, so it
 * can be kept in a prefab. InitWithDictionary flattens a command dictionary into those arrays.
 * GetDictionary rebuilds a dictionary by resolving the class name in ScenarioCommand's assembly
 * and parsing each value to the matching field's type, then adds the object's hierarchy path and
 * guid. GetCommand turns that dictionary into a ScenarioCommand whose Line is this object's index.
 */
namespace Gemini.ScenarioEditor
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using System.Reflection;
    using System.Text;
    using System.Linq;


    using UnityObject = UnityEngine.Object;

    /// <summary>
    /// シナリオコマンドを互換性を保ちながらPrefabにするためのクラス
    /// </summary>
    [DisallowMultipleComponent]
    public class ScenarioCommandMono : MonoBehaviour
    {
        public string _className;
        public string _guid;

        [SerializeField]
        public string[] _keys;

        [SerializeField]
        public string[] _values;

        public int index;

        /// <summary>
        /// クラス名の付いた辞書から初期化
        /// </summary>
        /// <param name="dict"></param>
        public void InitWithDictionary(Dictionary<string, object> dict)
        {
            // The indexer throws if "$type" or "$guid" is missing. A non-string value becomes null
            // through the as cast.
            _className = dict["$type"] as string;

            _guid = dict["$guid"] as string;

            var keys = new List<string>();
            var values = new List<string>();
            foreach (var item in dict)
            {
                keys.Add(item.Key);
                // Every entry is stored, including "$type" and "$guid", and a null value is saved
                // as an empty string.
                values.Add(item.Value == null ? "" : item.Value.ToString());
            }
            _keys = keys.ToArray();
            _values = values.ToArray();
        }

        /// <summary>
        /// 辞書を取得
        /// </summary>
        public Dictionary<string, object> GetDictionary()
        {
            if (string.IsNullOrEmpty(_className))
                return null;

            // When the class name does not resolve, the error is logged and null is returned.
            var type = typeof(Gemini.Scenario.ScenarioCommand).Assembly.GetType(_className);
            if (type == null)
            {
                GeServerAgent.Utility.GeLogger.Error(string.Format("Type not found! {0}", _className));
                return null;
            }
            var dict = new Dictionary<string, object>();
            dict.Add("$type", _className);
            // Keys with no matching instance field, or whose value fails to parse, are dropped
            // silently.
            for (int i = 0; i < _keys.Length; i++)
            {
                var key = _keys[i];
                // Having fewer values than keys aborts the whole rebuild with null.
                if (i >= _values.Length)
                {
                    GeServerAgent.Utility.GeLogger.Error(string.Format("Key value not match! {0}", key));
                    return null;
                }
                var value = _values[i];
                var field = type.GetField(key, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    object parsedValue;
                    if (Scenario.ScenarioJsonFileHelper.TryParseStringToType(value, field.FieldType, out parsedValue))
                    {
                        dict.Add(key, parsedValue);
                    }
                }
            }
            // The path and guid are added after the field values.
            dict.Add("$path", this.GetPath());
            dict.Add("$guid", _guid);
            return dict;
        }

        public string GetValue(string key)
        {
            // FirstIndex yields a nullable index; a missing key, or one beyond the values array,
            // returns null.
            var idx = AlgoUtil.FirstIndex(_keys, key);
            if (idx == null || idx >= _values.Length)
                return null;
            return _values[idx.Value];
        }

        public void SetValue(string key, string value)
        {
            var idx = AlgoUtil.FirstIndex(_keys, key);
            if (idx == null)
            {
                // A new key is appended to both arrays together, so they stay parallel.
                _keys = _keys.Concat(new string[] { key }).ToArray();
                _values = _values.Concat(new string[] { value }).ToArray();
            }
            else
            {
                _values[idx.Value] = value;
            }
        }

        string GetPath()
        {
            var sb = new StringBuilder(this.transform.name);
            var tr = this.transform.parent;
            // Walks up until the root or an ancestor holding ScenarioEditTool, which is itself
            // excluded. For example, Tool/Group/Cmd gives "Group/Cmd".
            while ((tr == null || tr.GetComponent<ScenarioEditTool>() != null) == false)
            {
                sb.Insert(0, tr.name + "/");
                tr = tr.parent;
            }
            return sb.ToString();
        }

        /// <summary>
        /// コマンドに変換する
        /// </summary>
        /// <returns></returns>
        public Gemini.Scenario.ScenarioCommand GetCommand()
        {
            var dict = this.GetDictionary();
            try
            {
                // Any exception from the conversion, including one caused by a null dictionary, is
                // logged and null is returned.
                var command = Gemini.Scenario.ScenarioJsonFileHelper.CreateCommandFromDictionary(dict);
                command.Line = this.index;
                return command;
            }
            catch (Exception ex)
            {
                GeServerAgent.Utility.GeLogger.Error(ex);
            }
            return null;
        }
    }
}
