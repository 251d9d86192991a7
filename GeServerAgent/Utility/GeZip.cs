using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// Unpacks the zip archives the server hands out (master data comes as one archive of CSV
    /// files).
    /// </summary>
    public static class GeZip
    {
        static Encoding _entryEncoding;

        /// <summary>Entry names and contents are read as UTF-8.</summary>
        public static void Initialize()
        {
            _entryEncoding = new UTF8Encoding(false);
        }

        /// <summary>Returns each file of the archive by its name, as text.</summary>
        public static Dictionary<string, string> ExtractTexts(Stream zipStream)
        {
            if (_entryEncoding == null)
            {
                throw new InvalidOperationException("GeZip.Initialize has not been called");
            }

            var texts = new Dictionary<string, string>();
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read, true, _entryEncoding))
            {
                foreach (var entry in archive.Entries)
                {
                    if (entry.FullName.EndsWith("/"))
                    {
                        continue;
                    }
                    using (var reader = new StreamReader(entry.Open(), _entryEncoding))
                    {
                        texts[entry.FullName] = reader.ReadToEnd();
                    }
                }
            }
            return texts;
        }
    }
}
