// Stand-in for I2 Localization's LocalizationManager (I2.Loc): terms from the CSV TextAsset resource "I2Languages".
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static event Action OnLocalizeEvent;

        static string currentLanguageCode = "en-US";
        static List<string[]> table;

        public static string CurrentLanguageCode
        {
            get => currentLanguageCode;
            set
            {
                // Any code is accepted and raises the event, even one with no column in the table.
                // I2 switches only to a code that matches a known language.
                if (value == currentLanguageCode) return;
                currentLanguageCode = value;
                OnLocalizeEvent?.Invoke();
            }
        }

        internal static void StandInReset()
        {
            currentLanguageCode = "en-US";
            table = null;
            OnLocalizeEvent = null;
        }

        public static string GetTermTranslation(string term)
        {
            if (table == null && Resources.Load("I2Languages") is TextAsset asset) table = ParseCsv(asset.text);
            if (table == null || table.Count == 0) return null;
            int col = Array.FindIndex(table[0], c => string.Equals(c.Trim(), currentLanguageCode, StringComparison.OrdinalIgnoreCase));
            if (col < 1) return null;
            var row = table.Find(r => r[0] == term);
            return row != null && col < row.Length && row[col] != "" ? row[col] : null;
        }

        static List<string[]> ParseCsv(string text)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (quoted)
                {
                    if (c != '"') cell.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(cell.ToString()); cell.Clear(); }
                else if (c == '\n')
                {
                    row.Add(cell.ToString());
                    cell.Clear();
                    if (row.Count > 1 || row[0] != "") rows.Add(row.ToArray());
                    row.Clear();
                }
                else if (c != '\r') cell.Append(c);
            }
            return rows;
        }
    }
}
