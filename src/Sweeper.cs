/*
 * Passes already loaded objects and assets through Translator.Translate. This covers terminal node
 * texts, selected string fields of level, trigger, item and scan data, unlockable names,
 * ship-leaving dialogue, and every TextMeshPro and UI Text component. FindObjectsOfTypeAll also
 * returns inactive objects and assets outside the scene. Each sweep repeats every pass, so values
 * already translated are fed in again.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace GermanTranslation
{
    internal static class Sweeper
    {
        public static void TerminalNodes()
        {
            foreach (var n in UnityEngine.Resources.FindObjectsOfTypeAll<TerminalNode>())
            {
                var t = Translator.Translate(n.displayText);
                // Written back only when a different string instance comes back, so unchanged
                // fields are not reassigned.
                if (!ReferenceEquals(t, n.displayText)) n.displayText = t;
                if (n.creatureName != null)
                {
                    var c = Translator.Translate(n.creatureName);
                    if (!ReferenceEquals(c, n.creatureName)) n.creatureName = c;
                }
            }
        }

        /// <summary>Text stored in asset fields that no scene object holds as text.</summary>
        private static readonly (Type type, string[] fields)[] DataFields =
        {
            (typeof(SelectableLevel), new[] { "LevelDescription" }),
            (typeof(InteractTrigger), new[] { "hoverTip", "disabledHoverTip", "holdTip" }),
            (typeof(Item), new[] { "toolTips", "itemName" }),
            (typeof(ScanNodeProperties), new[] { "headerText", "subText" }),
            (typeof(StunGrenadeItem), new[] { "throwString" }),
        };

        // Asset fields, unlockable names and the ship leaving dialogue.
        public static void Data()
        {
            foreach (var (type, names) in DataFields)
            {
                // Field names missing from a type resolve to null and are dropped, so they do not
                // fail the pass.
                var fields = names.Select(n => AccessTools.Field(type, n)).Where(f => f != null).ToList();
                foreach (var item in UnityEngine.Resources.FindObjectsOfTypeAll(type))
                    foreach (var field in fields)
                        TranslateField(item, field);
            }
            foreach (UnlockablesList list in UnityEngine.Resources.FindObjectsOfTypeAll<UnlockablesList>())
            {
                if (list.unlockables == null) continue;
                foreach (UnlockableItem item in list.unlockables)
                {
                    var t = Translator.Translate(item.unlockableName);
                    // Same reference check as for terminal nodes: only a changed name is stored.
                    if (!ReferenceEquals(t, item.unlockableName)) item.unlockableName = t;
                }
            }
            foreach (var time in UnityEngine.Resources.FindObjectsOfTypeAll<TimeOfDay>())
            {
                foreach (var fieldName in new[] { "shipLeavingSoonDialogue", "shipLeavingEarlyDialogue" })
                {
                    // Read by field name through reflection. A missing field, or a value that is
                    // not a segment array, yields null and is skipped.
                    var dialogue = AccessTools.Field(typeof(TimeOfDay), fieldName)?.GetValue(time) as DialogueSegment[];
                    if (dialogue == null) continue;
                    foreach (var d in dialogue)
                    {
                        // Segments are modified in place, so the arrays held by TimeOfDay need no
                        // write-back.
                        d.bodyText = Translator.Translate(d.bodyText);
                        d.speakerText = Translator.Translate(d.speakerText);
                    }
                }
            }
        }

        private static void TranslateField(object obj, FieldInfo field)
        {
            if (field.FieldType == typeof(string))
            {
                var value = (string)field.GetValue(obj);
                var t = Translator.Translate(value);
                // SetValue runs only for a changed string, as in the other passes.
                if (!ReferenceEquals(t, value)) field.SetValue(obj, t);
                return;
            }
            // A string array is translated element by element in place, with no SetValue needed.
            // Fields of other types are left alone.
            if (field.FieldType == typeof(string[]) && field.GetValue(obj) is string[] array)
                for (int i = 0; i < array.Length; i++) array[i] = Translator.Translate(array[i]);
        }

        public static void SceneText()
        {
            foreach (var t in UnityEngine.Resources.FindObjectsOfTypeAll<TMPro.TMP_Text>())
            {
                var s = Translator.Translate(t.text);
                // Assigning text here also passes through the TmpTextHook prefix, so the new value
                // is translated once more on its way in.
                if (!ReferenceEquals(s, t.text)) t.text = s;
            }
            foreach (var t in UnityEngine.Resources.FindObjectsOfTypeAll<UnityEngine.UI.Text>())
            {
                var s = Translator.Translate(t.text);
                // The same applies to legacy UI Text, whose setter is patched by UiTextHook.
                if (!ReferenceEquals(s, t.text)) t.text = s;
            }
        }
    }
}
