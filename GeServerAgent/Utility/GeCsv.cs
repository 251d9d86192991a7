/*
 * Builds the current field in a StringBuilder and the current row in a list. A quoted flag
 * switches between copying characters literally and treating commas and newlines as separators.
 * EndRow turns the gathered fields into a row at each newline and once more at the end of the
 * text.
 */
using System.Collections.Generic;
using System.Text;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// Reads CSV text: comma-separated fields, a field in double quotes may hold commas, line
    /// breaks and doubled quotes. Empty lines are skipped.
    /// </summary>
    public static class GeCsv
    {
        public static List<string[]> Parse(string text)
        {
            var rows = new List<string[]>();
            var fields = new List<string>();
            var field = new StringBuilder();
            var quoted = false;
            var fieldStarted = false;

            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        // Inside quotes, a doubled quote is one literal quote, and i++ skips its
                        // second half; so "b,""c""" reads as b,"c".
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else
                        {
                            // A closing quote only ends quoting; the field itself goes on until
                            // the next comma or newline.
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                    continue;
                }

                switch (c)
                {
                    case '"':
                        quoted = true;
                        fieldStarted = true;
                        break;
                    case ',':
                        fields.Add(field.ToString());
                        field.Clear();
                        fieldStarted = true;
                        break;
                    // Outside quotes a carriage return is dropped, so CRLF lines read like LF
                    // lines; inside quotes it is kept.
                    case '\r':
                        break;
                    case '\n':
                        EndRow(rows, fields, field, fieldStarted);
                        fieldStarted = false;
                        break;
                    default:
                        field.Append(c);
                        fieldStarted = true;
                        break;
                }
            }
            EndRow(rows, fields, field, fieldStarted);
            return rows;
        }

        static void EndRow(List<string[]> rows, List<string> fields, StringBuilder field, bool fieldStarted)
        {
            // A line with nothing on it adds no row, but a line holding only a comma yields two
            // empty fields.
            if (fieldStarted || fields.Count > 0)
            {
                fields.Add(field.ToString());
                rows.Add(fields.ToArray());
            }
            fields.Clear();
            field.Clear();
        }
    }
}
