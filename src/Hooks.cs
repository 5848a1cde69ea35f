/*
 * Harmony patch classes that route game text through the translators. TextMeshPro and UI Text
 * setters, dialogue segments and the map-screen description pass through Translator.Translate.
 * Terminal output goes through StoreNames and then Words, and terminal input goes through
 * Commands.Translate. Two clock patches replace the time string with a 24-hour one computed from
 * the same two arguments.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine.UI;

namespace GermanTranslation
{
    [HarmonyPatch]
    internal static class TmpTextHook
    {
        // Text can be set through the text property or through SetText.
        private static IEnumerable<MethodBase> TargetMethods()
        {
            // For the setter, the only parameter is the new value, so __0 in Prefix is the
            // incoming string for the setter and for both SetText overloads.
            yield return AccessTools.PropertySetter(typeof(TMPro.TMP_Text), nameof(TMPro.TMP_Text.text));
            foreach (var types in new[] { new[] { typeof(string) }, new[] { typeof(string), typeof(bool) } })
            {
                // An overload that does not exist is skipped instead of yielding null.
                var m = AccessTools.Method(typeof(TMPro.TMP_Text), "SetText", types);
                if (m != null) yield return m;
            }
        }
        /// <summary>
        /// Replaces the argument before the original method stores it.
        /// </summary>
        private static void Prefix(ref string __0) { __0 = Translator.Translate(__0); }
    }

    [HarmonyPatch]
    internal static class UiTextHook
    {
        private static MethodBase TargetMethod()
        {
            return AccessTools.PropertySetter(typeof(Text), nameof(Text.text));
        }
        private static void Prefix(ref string __0) { __0 = Translator.Translate(__0); }
    }

    /// <summary>Terminal output after TextPostProcess: store rows and abbreviations.</summary>
    [HarmonyPatch(typeof(Terminal), "TextPostProcess")]
    internal static class TerminalOutputHook
    {
        private static void Postfix(ref string __result)
        {
            // Store rows are rewritten first, and the result then goes through Words.
            __result = Words.Apply(StoreNames.Apply(__result));
        }
    }

    /// <summary>Runs before the game reads the input: German commands become the English words the parser expects.</summary>
    [HarmonyPatch(typeof(Terminal), "RemovePunctuation")]
    internal static class TerminalInputHook
    {
        private static void Postfix(ref string __result)
        {
            // Checked on each call; when it is off, the game's own input reaches the parser
            // unchanged.
            if (!Plugin.GermanCommands.Value) return;
            __result = Commands.Translate(__result);
        }
    }

    // Dialogue segments are translated just before they are shown.
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.ReadDialogue))]
    internal static class DialogueHook
    {
        /// <summary>
        /// Segments are changed in place before the original runs. Null arrays and null entries are
        /// skipped.
        /// </summary>
        private static void Prefix(DialogueSegment[] __0)
        {
            if (__0 == null) return;
            foreach (var d in __0)
            {
                if (d == null) continue;
                d.speakerText = Translator.Translate(d.speakerText);
                d.bodyText = Translator.Translate(d.bodyText);
            }
        }
    }

    /// <summary>The clock is shown in 24-hour format.</summary>
    [HarmonyPatch(typeof(HUDManager), "GetClockTimeFormatted")]
    internal static class ClockHook
    {
        private static void Postfix(ref string __result, float __0, float __1)
        {
            // Example: __0 = 0.5 and __1 = 18 give 0.5 * 1080 = 540 minutes, plus 360 is 900, so
            // hour 15 and "15:00". Totals of 1440 minutes or more show "00:00".
            int minutes = (int)(__0 * (60f * __1)) + 360;
            int hour = minutes / 60;
            __result = hour >= 24 ? "00:00" : $"{hour:00}:{minutes % 60:00}";
        }
    }

    /// <summary>Route description shown on the map screen.</summary>
    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.SetMapScreenInfoToCurrentLevel))]
    internal static class MapScreenHook
    {
        private static void Prefix(StartOfRound __instance)
        {
            var level = __instance.currentLevel;
            // Overwrites the stored description, so later reads of the level also get the
            // translated text.
            if (level != null) level.LevelDescription = Translator.Translate(level.LevelDescription);
        }
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.SetClock))]
    internal static class HudClockHook
    {
        private static void Postfix(HUDManager __instance, float __0, float __1)
        {
            // Same arithmetic as ClockHook, written straight into the HUD clock label after
            // SetClock has set its own value.
            if (__instance.clockNumber == null) return;
            int minutes = (int)(__0 * (60f * __1)) + 360;
            int hour = minutes / 60;
            __instance.clockNumber.text = hour >= 24 ? "00:00" : $"{hour:00}:{minutes % 60:00}";
        }
    }
}
