/*
 * Parses tab-separated text into rows and lets callers read each row's cells either by column
 * index or by "key=value" lookup, with typed getters that fall back to a default. Load splits the
 * text into lines, skips empty ones and stores one Line per remaining line. Rows are exposed only
 * through the ILine interface, by index or by enumeration. Rows whose first cell starts with '#'
 * are kept and only flagged through IsComment.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Gemini.Scenario
{
    public class TsvData
    {
        public interface ILine
        {
            int Count { get; }
            IEnumerable<string> Values { get; set; }
            bool IsComment { get; }
            int GetInt(int i, int defaultValue = 0);
            float GetFloat(int i, float defaultValue = 0);
            string GetString(int i, string defaultValue = "");
            bool GetBool(int i, bool defaultValue = false);
            int GetInt(string key, int defaultValue = 0);
            float GetFloat(string key, float defaultValue = 0);
            string GetString(string key, string defaultValue = "");
            bool GetBool(string key, bool defaultValue = false);

            bool Has(string value);
        }

        /// <summary>
        /// Row order follows the order of lines in the input text.
        /// </summary>
        List<Line> lines = new List<Line>();

        public TsvData()
        {
        }
        public TsvData(string tsvText)
        {
            Load(tsvText);
        }
        public void Load(string tsvText)
        {
            // Reloading replaces all earlier rows.
            lines.Clear();

            StringReader sr = new StringReader(tsvText);
            // Peek returns -1 at the end of the text, which ends the loop. ReadLine accepts \n, \r
            // and \r\n, so a trailing newline adds no extra row.
            while (0 <= sr.Peek())
            {
                var text = sr.ReadLine();
                // Empty lines are skipped, so LineCount and GetLine indices count only non-empty
                // lines. A line made only of tabs is kept as a row of empty cells.
                if (text.Length <= 0) continue;
                lines.Add(new Line(text.Split('\t')));
            }
        }

        class Line : ILine
        {
            string[] values;

            public int Count
            {
                get
                {
                    return values.Length;
                }
            }

            public IEnumerable<string> Values
            {
                get
                {
                    return values;
                }

                set
                {
                    // The setter copies the values into a new array, while the getter returns the
                    // internal array itself.
                    values = value.ToArray();
                }
            }

            public bool IsComment
            {
                get
                {
                    // Only the first cell is checked: "#note\tx" is a comment, but "a\t#b" is not,
                    // and an empty first cell is not.
                    return 0 < values.Length && 0 < values[0].Length && values[0][0] == '#';
                }
            }

            public Line(string[] values)
            {
                this.values = values;
            }

            string FindValue(string key)
            {
                foreach (var v in values)
                {
                    // Only the first '=' splits a cell, so "path=a=b" read with key "path" yields
                    // "a=b". Cells without '=' are skipped, and the first matching cell wins.
                    var i = v.IndexOf('=');
                    if (0 <= i && v.Substring(0, i) == key)
                        return v.Substring(i + 1);
                }
                return null;
            }

            public int ToInt(string value, int defaultValue)
            {
                try
                {
                    // Non-numeric or out-of-range text makes Convert.ToInt32 throw, and the catch
                    // returns the default instead.
                    return System.Convert.ToInt32(value);
                }
                catch
                {
                    return defaultValue;
                }
            }

            public float ToFloat(string value, float defaultValue)
            {
                try
                {
                    // Parsing follows the current culture's decimal separator, so "1.5" can fail
                    // and return the default under a culture that uses commas.
                    return System.Convert.ToSingle(value);
                }
                catch
                {
                    return defaultValue;
                }
            }

            public bool ToBool(string value, bool defaultValue)
            {
                // Matching ignores case: only "1" and "true" give true, and any other text, such
                // as "yes", gives false.
                value = value.ToLower();
                return value == "1" || value == "true";
            }

            public int GetInt(int i, int defaultValue = 0)
            {
                // An index outside the row, including a negative one, returns the default instead
                // of throwing.
                if (i < 0 || values.Length <= i) return defaultValue;
                return ToInt(values[i], defaultValue);
            }

            public float GetFloat(int i, float defaultValue = 0)
            {
                if (i < 0 || values.Length <= i) return defaultValue;
                return ToFloat(values[i], defaultValue);
            }

            public string GetString(int i, string defaultValue = "")
            {
                if (i < 0 || values.Length <= i) return defaultValue;
                return values[i];
            }

            public bool GetBool(int i, bool defaultValue = false)
            {
                if (i < 0 || values.Length <= i) return defaultValue;
                return ToBool(values[i], defaultValue);
            }

            public int GetInt(string key, int defaultValue = 0)
            {
                // A missing key returns the default, and so does a present key whose value cannot
                // be parsed (through ToInt).
                var v = FindValue(key);
                if (v == null) return defaultValue;
                return ToInt(v, defaultValue);
            }

            public float GetFloat(string key, float defaultValue = 0)
            {
                var v = FindValue(key);
                if (v == null) return defaultValue;
                return ToFloat(v, defaultValue);
            }

            public string GetString(string key, string defaultValue = "")
            {
                var v = FindValue(key);
                if (v == null) return defaultValue;
                return v;
            }

            public bool GetBool(string key, bool defaultValue = false)
            {
                var v = FindValue(key);
                if (v == null) return defaultValue;
                // When the key is present, the result always comes from ToBool; the default
                // applies only when the key is absent.
                return ToBool(v, defaultValue);
            }

            public bool Has(string value)
            {
                // This tests for a whole-cell exact match, not the key-before-'=' match that
                // FindValue uses.
                return values.Any(v => v == value);
            }
        }

        public int LineCount
        {
            get
            {
                return lines.Count;
            }
        }

        public ILine GetLine(int i)
        {
            // The index is not checked here; one outside 0..LineCount-1 makes the list throw
            // ArgumentOutOfRangeException.
            return lines[i];
        }

        public IEnumerable<ILine> Lines
        {
            get
            {
                // Yields lazily from the live list, so calling Load during enumeration makes the
                // list throw InvalidOperationException.
                foreach (var line in lines)
                    yield return line;
            }
        }
    }
}
