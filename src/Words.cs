/*
 * Rewrites fragments of game text that the exact table cannot hold because part of them is built
 * at runtime. Apply runs a fixed chain of passes, each guarded by a cheap substring check before
 * any regex: weather names, runtime-built texts, weekday greetings, pound weights, player numbers,
 * microphone labels and causes of death. Each pass works on the output of the previous one.
 * Several patterns key on German labels such as "Wetter: " or "Todesursache: ", so they rewrite
 * strings whose label is German but whose value is still English.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GermanTranslation
{
    // Single, replaced and list-joined words. Applied to every string the exact
    // lookup misses.
    internal static class Words
    {
        /// <summary>
        /// Every alternative in InList and OnScreen must be a key here, because their replacement
        /// lambdas index this dictionary directly and a missing key throws.
        /// </summary>
        static readonly Dictionary<string, string> Weather = new Dictionary<string, string>
        {
            ["Rainy"] = "Regen", ["Stormy"] = "Gewitter", ["Foggy"] = "Nebel", ["Flooded"] = "Überflutet",
            ["Eclipsed"] = "Sonnenfinsternis", ["DustClouds"] = "Staubwolken", ["None"] = "Klar",
        };
        /// <summary>
        /// Must hold every name listed in the Cause pattern, for the same reason.
        /// </summary>
        static readonly Dictionary<string, string> CauseOfDeath = new Dictionary<string, string>
        {
            ["Unknown"] = "Unbekannt", ["Bludgeoning"] = "Stumpfe Gewalt", ["Gravity"] = "Schwerkraft",
            ["Blast"] = "Explosion", ["Strangulation"] = "Strangulation", ["Suffocation"] = "Ersticken",
            ["Mauling"] = "Zerfleischt", ["Gunshots"] = "Schussverletzungen", ["Crushing"] = "Zerquetscht",
            ["Drowning"] = "Ertrinken", ["Abandoned"] = "Zurückgelassen", ["Electrocution"] = "Stromschlag",
            ["Kicking"] = "Tritte", ["Burning"] = "Verbrennen", ["Stabbing"] = "Erstochen",
            ["Fan"] = "Ventilator", ["Inertia"] = "Trägheit", ["Snipping"] = "Abgeschnitten",
            ["Scratching"] = "Zerkratzt",
        };
        // Microphone-test labels.
        static readonly KeyValuePair<string, string>[] MicPrefixes =
        {
            new KeyValuePair<string, string>("MIC VOLUME: ", "MIKROFONLAUTSTÄRKE: "),
            new KeyValuePair<string, string>("NOISE GATE: ", "RAUSCHSPERRE: "),
            new KeyValuePair<string, string>("NOISE SUPPRESSION: ", "RAUSCHUNTERDRÜCKUNG: "),
        };

        /// <summary>
        /// Keys must match the day names in Greeting.
        /// </summary>
        static readonly Dictionary<string, string> Days = new Dictionary<string, string>
        {
            ["Monday"] = "Montag", ["Tuesday"] = "Dienstag", ["Wednesday"] = "Mittwoch",
            ["Thursday"] = "Donnerstag", ["Friday"] = "Freitag", ["Saturday"] = "Samstag", ["Sunday"] = "Sonntag",
        };
        static readonly Regex Greeting = new Regex(
            @"(Schönen )(Monday|Tuesday|Wednesday|Thursday|Friday|Saturday|Sunday)\b");
        /// <summary>
        /// None is left out here, so "(None)" stays as it is while "Wetter: None" becomes "Wetter:
        /// Klar".
        /// </summary>
        static readonly Regex InList = new Regex(
            @"\((Rainy|Stormy|Foggy|Flooded|Eclipsed|DustClouds)\)");
        static readonly Regex OnScreen = new Regex(
            @"(Wetter: )(Rainy|Stormy|Foggy|Flooded|Eclipsed|DustClouds|None)\b");
        static readonly Regex Cause = new Regex(
            @"(Todesursache: )(Unknown|Bludgeoning|Gravity|Blast|Strangulation|Suffocation|Mauling|Gunshots|Crushing|Drowning|Abandoned|Electrocution|Kicking|Burning|Stabbing|Fan|Inertia|Snipping|Scratching)\b");

        public static string Apply(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;

            // For example "Titan (Stormy)" becomes "Titan (Gewitter)".
            if (s.IndexOf('(') >= 0) s = InList.Replace(s, m => "(" + Weather[m.Groups[1].Value] + ")");
            if (s.IndexOf("Wetter: ", StringComparison.Ordinal) >= 0)
                s = OnScreen.Replace(s, m => m.Groups[1].Value + Weather[m.Groups[2].Value]);
            s = RuntimeTexts(s);
            if (s.IndexOf("Schönen ", StringComparison.Ordinal) >= 0)
                s = Greeting.Replace(s, m => m.Groups[1].Value + Days[m.Groups[2].Value]);
            // Only a string made entirely of digits and " lb" is converted.
            if (s.EndsWith(" lb", StringComparison.Ordinal)) s = PoundsToKg(s);
            // For example "Player #3" becomes "Spieler #3".
            if (s.StartsWith("Player #", StringComparison.Ordinal)) s = "Spieler #" + s.Substring("Player #".Length);
            if (s.StartsWith("MIC ", StringComparison.Ordinal) || s.StartsWith("NOISE ", StringComparison.Ordinal))
                s = MicLabels(s);
            if (s.IndexOf("Todesursache: ", StringComparison.Ordinal) >= 0)
                s = Cause.Replace(s, m => m.Groups[1].Value + CauseOfDeath[m.Groups[2].Value]);
            return s;
        }

        // Texts the game assembles at runtime; Fahrenheit readouts become Celsius.
        static string RuntimeTexts(string s)
        {
            // Substring(7) works for both branches because "VALUE: " and "Value: " are both seven
            // characters.
            if (s.StartsWith("VALUE: ", StringComparison.Ordinal)) s = "WERT: " + s.Substring(7);
            else if (s.StartsWith("Value: ", StringComparison.Ordinal)) s = "Wert: " + s.Substring(7);
            if (s.IndexOf("1 Tage", StringComparison.Ordinal) >= 0)
                s = Regex.Replace(s, @"(?<!\d)1 Tage\b", "1 Tag");
            if (s.IndexOf("Filter quality: ", StringComparison.Ordinal) >= 0)
                s = s.Replace("HEALTH RISK!\nAir filter overwhelmed by particulates;\n\nFilter quality: ",
                    "GESUNDHEITSRISIKO!\nLuftfilter durch Partikel überlastet;\n\nFilterqualität: ");
            if (s.IndexOf("REACHING ", StringComparison.Ordinal) >= 0)
            {
                s = s.Replace("HIGH FEVER DETECTED!\nREACHING ", "HOHES FIEBER ERKANNT!\nSTEIGT AUF ");
                // Every Fahrenheit number in the string is converted once "REACHING " is present,
                // e.g. 104°F gives (104-32)/1.8 = 40, so "40°C", and 101°F gives 38.33, rounded to
                // 38.
                s = Regex.Replace(s, @"(\d+)°F",
                    m => Math.Round((int.Parse(m.Groups[1].Value) - 32) / 1.8).ToString() + "°C");
            }
            return s;
        }

        static string PoundsToKg(string s)
        {
            Match m = Regex.Match(s, @"^(\d+) lb$");
            if (!m.Success) return s;
            // For example 150 × 0.45359237 = 68.04, so "150 lb" becomes "68 kg".
            return ((int)Math.Round(int.Parse(m.Groups[1].Value) * 0.45359237)).ToString() + " kg";
        }

        static string MicLabels(string s)
        {
            // The first prefix that matches wins, e.g. "MIC VOLUME: 80%" becomes
            // "MIKROFONLAUTSTÄRKE: 80%"; other strings starting with MIC or NOISE pass through
            // unchanged.
            foreach (var prefix in MicPrefixes)
            {
                if (s.StartsWith(prefix.Key, StringComparison.Ordinal))
                    return prefix.Value + s.Substring(prefix.Key.Length);
            }
            return s;
        }
    }
}
