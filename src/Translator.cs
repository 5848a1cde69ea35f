/*
 * Translates game text into German: Load fills an exact English-to-German table from JSON files
 * and AddEntry adds further pairs without overriding loaded ones. Translate looks up the
 * whitespace-trimmed string and keeps the original surrounding whitespace. On a miss it falls back
 * to Words.Apply, and a string neither step changes is written once to a log file. When the euro
 * option is on, dollar amounts in any result are then rewritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using Newtonsoft.Json;

namespace GermanTranslation
{
    // Maps English UI strings to German. Matching is exact after trimming
    // whitespace; strings without an exact entry fall back to word replacements.
    internal static class Translator
    {
        static readonly Dictionary<string, string> exact = new Dictionary<string, string>();

        // German values from the content files; text that is already German
        // is not logged as missing.
        static readonly HashSet<string> germanValues = new HashSet<string>();
        static readonly HashSet<string> reported = new HashSet<string>();
        /// <summary>
        /// Captures the amount after a dollar sign so Translate can move the currency behind it,
        /// e.g. "$120" becomes "120€" and "$1.50" becomes "1.50€".
        /// </summary>
        static readonly Regex Dollars = new Regex(@"\$(\d+(?:[.,]\d+)?)");

        public static int Count => exact.Count;

        public static void Load(string path)
        {
            string json = DataFiles.Read(path);
            if (json == null)
            {
                Plugin.Log.LogWarning($"Missing {path}");
                return;
            }
            // Keys already present are overwritten, so a later file or call wins over earlier Load
            // entries, while AddEntry never replaces an existing key.
            var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            if (dict == null) return;
            foreach (var kv in dict)
            {
                // Keys beginning with an underscore are skipped and never reach either set.
                if (kv.Key.StartsWith("_", StringComparison.Ordinal)) continue;
                exact[kv.Key] = kv.Value;
                germanValues.Add(kv.Value);
            }
        }

        // Feature modules supply strings they build themselves.
        internal static void AddEntry(string english, string german)
        {
            if (!exact.ContainsKey(english)) exact[english] = german;
            germanValues.Add(german);
        }

        public static string Translate(string s)
        {
            string t = TranslateCore(s);
            if (t != null && Plugin.UseEuro != null && Plugin.UseEuro.Value && t.IndexOf('$') >= 0)
                t = Dollars.Replace(t, "$1€");
            return t;
        }

        static string TranslateCore(string s)
        {
            // While no entries are loaded, strings come back untouched, without even the word
            // replacements.
            if (string.IsNullOrEmpty(s) || exact.Count == 0) return s;

            int start = 0, end = s.Length;
            while (start < end && char.IsWhiteSpace(s[start])) start++;
            while (end > start && char.IsWhiteSpace(s[end - 1])) end--;
            if (start == end) return s;

            // Reuses s when nothing was trimmed, to avoid allocating a copy.
            string core = start == 0 && end == s.Length ? s : s.Substring(start, end - start);
            if (exact.TryGetValue(core, out string german))
                return core.Length == s.Length ? german : s.Substring(0, start) + german + s.Substring(end);

            // No exact entry: try the word-level replacements.
            string words = Words.Apply(s);
            // Identity, not content, decides: any new instance from Words.Apply counts as handled
            // and is not reported.
            if (!ReferenceEquals(words, s)) return words;

            ReportMissing(core);
            return s;
        }

        static void ReportMissing(string core)
        {
            // Filters out short fragments, known German values, the FPS readout and strings
            // without any letter.
            if (!Plugin.LogUntranslated.Value || core.Length < 3) return;
            if (germanValues.Contains(core) || core.StartsWith("FPS:", StringComparison.Ordinal)) return;
            bool hasLetter = false;
            foreach (char c in core)
            {
                if (char.IsLetter(c)) { hasLetter = true; break; }
            }
            // reported.Add returns false for a repeat, so each string is written at most once per
            // run.
            if (!hasLetter || !reported.Add(core)) return;
            try
            {
                // JsonConvert.ToString quotes and escapes the text, so embedded newlines stay on
                // one line of the file; any write failure is swallowed.
                File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "GermanTranslation_untranslated.txt"),
                    JsonConvert.ToString(core) + Environment.NewLine, Encoding.UTF8);
            }
            catch { }
        }
    }
}
