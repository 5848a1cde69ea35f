using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace GermanTranslation
{
    // Store rows ("name // price") get the German name after the item's own name.
    internal static class StoreNames
    {
        private static readonly List<KeyValuePair<Regex, string>> rules = new List<KeyValuePair<Regex, string>>();

        public static int Count => rules.Count;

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
                // entry key may start a line or follow the store status marker (*)
                var re = new Regex(@"(?m)^(\*\s*)?" + Regex.Escape(entry.Key) + @"[ \t]+//[ \t]+");
                // "$1" keeps the marker; the row becomes "* Shovel (German)  //  " with the price
                // after it.
                rules.Add(new KeyValuePair<Regex, string>(re, "$1" + entry.Key + " (" + entry.Value + ")  //  "));
                // alias, so typing the German name works too
                Commands.Add(entry.Value, entry.Key);
                // the name is translated in other texts as well
                Translator.AddEntry(entry.Key, entry.Value);
            }
            // New one-word aliases were added after commands.json was sorted, so the list is
            // sorted again.
            Commands.Sort();
        }

        public static string Apply(string s)
        {
            // Text without "//" holds no store row and is returned unchanged.
            if (string.IsNullOrEmpty(s) || s.IndexOf("//", StringComparison.Ordinal) < 0) return s;
            foreach (var rule in rules)
                s = rule.Key.Replace(s, rule.Value);
            return s;
        }
    }
}
