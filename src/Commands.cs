using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace GermanTranslation
{
    /// <summary>Translates terminal commands entered in German input (e.g. "monde", "ankaufe grün").</summary>
    internal static class Commands
    {
        // German phrase words -> original English words, longest phrases first
        private static readonly List<KeyValuePair<string[], string>> phrases = new List<KeyValuePair<string[], string>>();
        /// <summary>
        /// Filled lazily on first use, and only once a Terminal exists; until then the
        /// English-prefix check reports false.
        /// </summary>
        private static List<string> englishWords;

        public static int Count => phrases.Count;

        public static void Load(string path)
        {
            var json = DataFiles.Read(path);
            if (json == null)
            {
                Plugin.Log.LogWarning("Missing " + path);
                return;
            }
            var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            if (dict == null) return;
            foreach (var entry in dict)
            {
                if (entry.Key.StartsWith("_")) continue;
                Add(entry.Key, entry.Value);
            }
            // Sorting after loading makes multi-word phrases win over their one-word starts, e.g.
            // "ankaufe grün" before "ankaufe".
            Sort();
        }

        internal static void Add(string german, string english)
        {
            // Punctuation is stripped and the text lowercased so keys compare like the game's
            // input after RemovePunctuation.
            var words = Normalize(german).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // A key that normalizes to nothing (only punctuation or spaces) adds no phrase.
            if (words.Length > 0) phrases.Add(new KeyValuePair<string[], string>(words, Normalize(english)));
        }

        internal static void Sort()
        {
            // List.Sort is not stable, so phrases of equal length may come in any order;
            // duplicates of the same words can match either one.
            phrases.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
        }

        private static string Normalize(string s)
        {
            var sb = new StringBuilder();
            foreach (var c in s)
                if (!char.IsPunctuation(c)) sb.Append(c);
            return sb.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Replaces German phrases (longest first) by their English commands; words that match
        /// no phrase are tried as abbreviations and otherwise kept as they are.
        /// </summary>
        public static string Translate(string input)
        {
            if (phrases.Count == 0 || string.IsNullOrEmpty(input)) return input;
            var words = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new List<string>();
            for (int i = 0; i < words.Length;)
            {
                bool matched = false;
                foreach (var phrase in phrases)
                {
                    var key = phrase.Key;
                    // Skips a phrase that would run past the last word.
                    if (i + key.Length > words.Length) continue;
                    bool ok = true;
                    for (int j = 0; j < key.Length && ok; j++)
                        ok = string.Equals(words[i + j], key[j], StringComparison.OrdinalIgnoreCase);
                    if (ok)
                    {
                        // One English value replaces the whole German phrase, so a two-word key
                        // can become one word.
                        result.Add(phrase.Value);
                        i += key.Length;
                        matched = true;
                        break;
                    }
                }
                if (!matched)
                {
                    // A word with no match is kept as typed, so English commands pass through.
                    result.Add(ByPrefix(words[i]) ?? words[i]);
                    i++;
                }
            }
            // Multiple spaces collapse to one because empty entries were dropped when splitting.
            var translated = string.Join(" ", result);
            if (translated != input) Plugin.Log.LogInfo("terminal: '" + input + "' -> '" + translated + "'");
            return translated;
        }

        /// <summary>
        /// An abbreviated German word (at least three letters) becomes the English command of the
        /// only one-word phrase it begins; if several phrases with different commands match, it stays.
        /// </summary>
        private static string ByPrefix(string word)
        {
            // Under three letters, too many phrases share the prefix for an abbreviation to be
            // reliable.
            if (word.Length < 3) return null;
            // A prefix of an English keyword stays English.
            if (StartsEnglishWord(word)) return null;
            string found = null;
            foreach (var phrase in phrases)
            {
                if (phrase.Key.Length != 1 || !phrase.Key[0].StartsWith(word, StringComparison.OrdinalIgnoreCase)) continue;
                // Several phrases giving the same English command still count as one match.
                if (found != null && found != phrase.Value) return null;   // ambiguous, leave it alone
                found = phrase.Value;
            }
            return found;
        }

        private static bool StartsEnglishWord(string word)
        {
            if (englishWords == null)
            {
                var terminal = UnityEngine.Object.FindObjectOfType<Terminal>();
                var keywords = terminal?.terminalNodes?.allKeywords;
                if (keywords == null) return false;
                englishWords = keywords.Where(k => k != null && k.word != null)
                    .Select(k => k.word.ToLowerInvariant()).ToList();
            }
            return englishWords.Any(w => w.StartsWith(word, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The terminal input field may filter the characters typed, so words with umlauts
        /// (kündigen, Kündigung...) never reach the game. The filter is lifted so every
        /// character can be typed.
        /// </summary>
        private static bool loggedValidation;
        public static void AllowAnyInput()
        {
            // Every Terminal instance carries its own input field; find them all, also disabled ones.
            foreach (var terminal in UnityEngine.Resources.FindObjectsOfTypeAll<Terminal>())
            {
                var field = terminal.screenText;
                if (field == null) continue;
                if (field.characterValidation == TMPro.TMP_InputField.CharacterValidation.None) continue;
                if (!loggedValidation) { Plugin.Log.LogInfo("terminal: input filter " + field.characterValidation + " removed"); loggedValidation = true; }
                field.characterValidation = TMPro.TMP_InputField.CharacterValidation.None;
            }
        }
    }
}
