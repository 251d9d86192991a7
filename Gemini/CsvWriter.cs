/*
 * Writes a CSV file with one record per line. The constructor opens the file. WriteRecord turns
 * each field into its ToString text, Normalize quotes or replaces that text, and the fields are
 * joined with commas into one line. Close flushes and releases the file, after which writes do
 * nothing until Open is called again.
 */
namespace Gemini
{

    using System.Collections;
    using System.IO;
    using System.Text;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// CSV書き込みクラス
    /// </summary>
    public class CsvWriter
    {

        StreamWriter writer;

        /// <summary>
        /// instantiate
        /// </summary>
        /// <param name="filePath"></param>
        public CsvWriter(string filePath)
        {
            Open(filePath);
        }

        /// <summary>
        /// begin to write csv
        /// </summary>
        /// <param name="filePath"></param>
        public void Open(string filePath)
        {
            if (writer != null)
            {
                writer.Close();
            }
            // Opening with append set to false overwrites any existing file at filePath.
            writer = new StreamWriter(filePath, false, Encoding.GetEncoding("utf-8"));
        }

        /// <summary>
        /// Stop using csv
        /// </summary>
        public void Close()
        {
            writer?.Flush();
            writer?.Close();
            writer = null;
        }

        /// <summary>
        /// Get normalized csv line
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public string Normalize(string field)
        {
            // Null fields, including null objects passed to WriteRecord, become empty cells, while
            // empty strings become "-", so the two cases stay apart.
            if (field == null)
            {
                return string.Empty;
            }
            if (field.Length == 0)
            {
                return "-";
            }
            // A field containing a comma, quote or line break is wrapped in quotes, with each
            // inner quote doubled. For example, a"b,c becomes "a""b,c".
            if (field.Contains(',') || field.Contains("\"") || field.Contains('\r') || field.Contains('\n'))
            {
                return $"\"{field.Replace("\"", "\"\"")}\"";
            }
            return field;
        }

        /// <summary>
        /// CSVのカラムに上書きする
        /// </summary>
        /// <param name="fields"></param>
        public void WriteRecord(params object[] fields)
        {
            Write(fields.Select(f => f?.ToString()));
        }


        /// <summary>
        /// CSVのカラムに上書きする
        /// </summary>
        /// <param name="fields"></param>
        public void WriteRecord<T>(IEnumerable<T> fields)
        {
            Write(fields.Select(f => f?.ToString()));
        }

        private void Write(IEnumerable<string> fields)
        {
            // Aggregate has no seed here, so a record with zero fields throws
            // InvalidOperationException.
            writer?.WriteLine(fields.Select(f => Normalize(f)).Aggregate((line, f) => line + ',' + f));
        }
    }
}
