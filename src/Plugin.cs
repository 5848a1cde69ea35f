/*
 * BepInEx entry point. Awake binds three config settings and loads the JSON dictionaries into
 * Translator, CodeStrings, Commands and StoreNames. It then applies every Harmony patch class in
 * the assembly plus the code-string transpilers, and starts the sweep runner. SweepRunner calls
 * RunSweep at each scheduled time to repeat the font, asset and scene-text passes.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GermanTranslation
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "cytedex.germantranslation";
        public const string Name = "GermanTranslation";
        public const string Version = "1.0.1";

        internal static ManualLogSource Log;
        internal static string Dir;
        internal static ConfigEntry<bool> LogUntranslated;
        internal static ConfigEntry<bool> GermanCommands;
        internal static ConfigEntry<bool> UseEuro;

        private void Awake()
        {
            // Set first, since the loaders and patching below log through it.
            Log = Logger;
            // Dictionaries are looked up in a translations folder beside the DLL; DataFiles.Read
            // falls back to other locations when a file is absent there.
            Dir = Path.Combine(Path.GetDirectoryName(Info.Location), "translations");
            LogUntranslated = Config.Bind("Debug", "LogUntranslated", false,
                "Writes every English text without a German translation to BepInEx/GermanTranslation_untranslated.txt (for finding gaps).");
            UseEuro = Config.Bind("Display", "UseEuro", true,
                "Show amounts of money with the euro sign (130€) instead of the dollar sign ($130).");
            GermanCommands = Config.Bind("Terminal", "GermanCommands", true,
                "Allow German terminal commands (e.g. 'hilfe', 'monde'). English commands always keep working.");

            LoadFile("texts.json", Translator.Load);
            LoadFile("extra.json", Translator.Load);
            LoadFile("code.json", CodeStrings.Load);
            LoadFile("code_extra.json", CodeStrings.Load);
            // Loaded before the store name files, because StoreNames.Load adds German item names
            // as command aliases and re-sorts the phrase list.
            LoadFile("commands.json", Commands.Load);
            LoadFile("items.json", StoreNames.Load);
            LoadFile("names.json", StoreNames.Load);

            var harmony = new Harmony(Guid);
            foreach (var type in AccessTools.GetTypesFromAssembly(Assembly.GetExecutingAssembly()))
            {
                // Each class is patched on its own, so one failing target only logs an error and
                // the other hooks stay applied.
                if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
                try { harmony.CreateClassProcessor(type).Patch(); }
                catch (Exception e) { Log.LogError($"Patch {type.Name} failed: {e.InnerException?.Message ?? e.Message}"); }
            }
            // Runs after the loaders because it patches only the methods listed in the loaded code
            // files.
            CodeStrings.Patch(harmony);
            // The runner must exist before Schedule is called, since Schedule does nothing without
            // it.
            SweepRunner.Create();
            SceneManager.sceneLoaded += (scene, mode) => SweepRunner.Schedule();
            // Also scheduled directly, so the scene already open at startup gets its sweeps.
            SweepRunner.Schedule();
            Log.LogInfo($"{Name} {Version}: {Translator.Count} texts, {CodeStrings.Patched} patched methods, {Commands.Count} command aliases, {StoreNames.Count} item names");
        }

        /// <summary>One missing or corrupt translation file must not take the whole mod down.</summary>
        private static void LoadFile(string name, Action<string> load)
        {
            try { load(Path.Combine(Dir, name)); }
            catch (Exception e) { Log.LogError($"Could not load {name}: {e.Message}"); }
        }

        internal static void RunSweep()
        {
            // Fonts run first, so fallback glyphs are attached before translated text is assigned.
            // Safe wraps each pass, so one exception does not skip the rest.
            Safe("fonts", Fonts.Apply);
            Safe("terminal nodes", Sweeper.TerminalNodes);
            Safe("data", Sweeper.Data);
            Safe("scene text", Sweeper.SceneText);
            Safe("terminal input", Commands.AllowAnyInput);
        }
        private static void Safe(string what, Action a)
        {
            try { a(); } catch (Exception e) { Log.LogError($"{what}: {e}"); }
        }
    }
}
