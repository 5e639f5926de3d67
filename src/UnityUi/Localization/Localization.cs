/*
 * Loads the table lazily on first use: from the downloaded file if it exists, else from Resources,
 * else as an empty table with English only. The parsed rows become a dictionary from key to texts,
 * the header row names the languages in the same column order, and _column picks the current
 * language. UpdateLocalizationFile replaces the downloaded file, reloads the table, and keeps the
 * current language if the new header still lists it.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace UnityUi.Localization
{
    // Texts come from a CSV table, "KEY,English,<language>,..." then one row per key. The copy that
    // RemoteConfigSystem downloads into persistent storage wins over the one shipped in Resources.
    public static class Localization
    {
        private const string ResourcePath = "Localization/Localization";

        /// <summary>
        /// Holds the header names without the key column, so _languages[i] labels cell i of each
        /// row.
        /// </summary>
        private static string[] _languages;
        private static Dictionary<string, string[]> _texts;
        private static int _column;

        private static string PersistentPath
        {
            get { return Application.persistentDataPath + "/Localization/Localization.csv"; }
        }

        public static string[] knownLanguages
        {
            get { Load(); return _languages; }
        }

        public static string language
        {
            get { Load(); return _languages[_column]; }
            set
            {
                Load();
                // A name missing from the header is ignored, and the current language stays.
                var index = System.Array.IndexOf(_languages, value);
                if (index >= 0)
                    _column = index;
            }
        }

        // Null when the key is unknown; an empty cell falls back to the first language.
        public static string Get(string key)
        {
            Load();
            string[] row;
            if (key == null || !_texts.TryGetValue(key, out row))
                return null;
            // A row shorter than the chosen column counts as empty: for the row "HELLO,Hello" with
            // column 1, "Hello" is returned.
            var text = _column < row.Length ? row[_column] : string.Empty;
            return text.Length > 0 ? text : row[0];
        }

        public static void UpdateLocalizationFile(byte[] data)
        {
            if (data == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(PersistentPath));
            File.WriteAllBytes(PersistentPath, data);
            // Read before the reload, because Load resets _column to the first language.
            var current = _languages != null ? language : null;
            _texts = null;
            Load();
            if (current != null)
                language = current;
        }

        private static void Load()
        {
            // _texts doubles as the loaded flag, and clearing it forces a fresh read.
            if (_texts != null)
                return;
            string csv = null;
            if (File.Exists(PersistentPath))
                csv = File.ReadAllText(PersistentPath, Encoding.UTF8);
            else
            {
                var asset = Resources.Load<TextAsset>(ResourcePath);
                if (asset != null)
                    csv = asset.text;
            }
            _texts = new Dictionary<string, string[]>();
            _languages = new[] { "English" };
            _column = 0;
            // With no file and no asset, or with an empty one, the English-only defaults stay.
            var rows = ParseCsv(csv ?? string.Empty);
            if (rows.Count == 0)
                return;
            _languages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
            for (var i = 1; i < rows.Count; i++)
                if (rows[i].Count > 1 && rows[i][0].Length > 0)
                    _texts[rows[i][0]] = rows[i].GetRange(1, rows[i].Count - 1).ToArray();
        }

        // Fields are separated by commas; a field in double quotes may hold commas, line breaks and
        // doubled quotes.
        private static List<List<string>> ParseCsv(string csv)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < csv.Length; i++)
            {
                var c = csv[i];
                if (quoted)
                {
                    // In quoted mode, a doubled quote adds one quote character and any other quote
                    // ends quoting, so "a""b" reads as a"b.
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < csv.Length && csv[i + 1] == '"')
                        field.Append(csv[++i]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Length = 0;
                }
                else if (c == '\n')
                {
                    // Only \n ends a row, and a \r just before it is trimmed, so CRLF and LF files
                    // parse alike; line breaks inside quotes stay in the text.
                    row.Add(field.ToString().TrimEnd('\r'));
                    field.Length = 0;
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                    field.Append(c);
            }
            // Keeps a last line that has no final newline, while a trailing newline adds no empty
            // row.
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString().TrimEnd('\r'));
                rows.Add(row);
            }
            return rows;
        }
    }

    public static class LocalizationExtensions
    {
        /// <summary>
        /// Lets code write "KEY".Get(), which returns the same null for an unknown key.
        /// </summary>
        public static string Get(this string key)
        {
            return Localization.Get(key);
        }
    }
}
