// Stand-in for I2 Localization (I2.Loc.LanguageSource): the term database, read from a CSV whose header is
// "Key,<Language name> [<code>],..." and whose rows are one term each (quoted CSV).
using System.Collections.Generic;
using System.Text;

namespace I2.Loc
{
    public class LanguageData
    {
        public string Name;
        public string Code;
    }

    public class LanguageSource
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public Dictionary<string, string[]> mTerms = new Dictionary<string, string[]>();

        public static LanguageSource FromCsv(string csv)
        {
            LanguageSource source = new LanguageSource();
            List<List<string>> rows = ParseCsv(csv);
            if (rows.Count == 0) return source;
            List<string> header = rows[0];
            // Every column after Key is read as a language here, whereas I2's own CSV import
            // recognises Type and Desc columns ahead of the languages.
            for (int c = 1; c < header.Count; c++)
            {
                string h = header[c].Trim();
                int open = h.LastIndexOf('['), close = h.LastIndexOf(']');
                LanguageData lang = new LanguageData();
                lang.Name = open > 0 ? h.Substring(0, open).Trim() : h;
                lang.Code = (open >= 0 && close > open) ? h.Substring(open + 1, close - open - 1).Trim() : "";
                source.mLanguages.Add(lang);
            }
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
                string[] texts = new string[source.mLanguages.Count];
                for (int c = 0; c < texts.Length; c++) texts[c] = c + 1 < row.Count ? row[c + 1] : "";
                source.mTerms[row[0]] = texts;
            }
            return source;
        }

        public int GetLanguageIndex(string name)
        {
            return mLanguages.FindIndex(l => l.Name == name);
        }

        /// <summary>Translation of term in language index lang; falls back to the first language when empty.</summary>
        public bool TryGetTranslation(string term, int lang, out string translation)
        {
            translation = null;
            string[] texts;
            if (term == null || !mTerms.TryGetValue(term, out texts)) return false;
            if (lang >= 0 && lang < texts.Length && !string.IsNullOrEmpty(texts[lang])) translation = texts[lang];
            else if (texts.Length > 0) translation = texts[0];
            return translation != null;
        }

        static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else cell.Append(ch);
                }
                else if (ch == '"') { quoted = true; any = true; }
                else if (ch == ',') { row.Add(cell.ToString()); cell.Length = 0; any = true; }
                else if (ch == '\n' || ch == '\r')
                {
                    if (any || cell.Length > 0) { row.Add(cell.ToString()); rows.Add(row); }
                    row = new List<string>(); cell.Length = 0; any = false;
                }
                else { cell.Append(ch); any = true; }
            }
            if (any || cell.Length > 0) { row.Add(cell.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
