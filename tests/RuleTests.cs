/*
 * Checks the mod's file lookup, loading, command, word and font rules against a shared Game
 * fixture, taken from the "Game" collection. The fixture's World supplies the HUD and font asset,
 * and its Log gathers the messages the tests check. Each test writes any files it needs under
 * Game.Root, calls a static entry point, and then asserts on the returned text, the log, or the
 * state the call changed.
 */
using System;
using System.IO;
using GermanTranslation;
using HarmonyLib;
using TMPro;
using Xunit;

// The rules and error paths that the jobs rest on.
[Collection("Game")]
public class RuleTests
{
    private readonly World world;
    public RuleTests(Game game) { world = game.World; }

    [Fact]
    public void DataFiles_FolderThenFolderAboveThenBuiltIn()
    {
        // Keeps the mod folder. Deleting one copy at a time then shows the search order: the
        // file's own folder, then the folder above, then the built-in text, and otherwise null.
        var mod = Directory.CreateDirectory(Path.Combine(Game.Root, "mod", "translations")).Parent.FullName;
        var inFolder = Path.Combine(mod, "translations", "items.json");
        File.WriteAllText(inFolder, "folder");
        File.WriteAllText(Path.Combine(mod, "items.json"), "above");
        Assert.Equal("folder", DataFiles.Read(inFolder));
        File.Delete(inFolder);
        Assert.Equal("above", DataFiles.Read(inFolder));
        File.Delete(Path.Combine(mod, "items.json"));
        Assert.Contains("\"Shovel\": \"Schaufel\"", DataFiles.Read(inFolder));
        Assert.Null(DataFiles.Read(Path.Combine(mod, "translations", "none.json")));
    }

    [Fact]
    public void LoadFile_BrokenAndMissingAreLoggedAndOthersStillLoad()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Game.Root, "load", "translations")).FullName;
        File.WriteAllText(Path.Combine(dir, "broken.json"), "{ \"Moon\": ");
        File.WriteAllText(Path.Combine(dir, "good.json"), "{ \"_note\": \"Notiz\", \"Moon\": \"Mond\" }");
        // LoadFile is looked up by name through AccessTools and invoked with a null target, as a
        // static method.
        var loadFile = AccessTools.Method(typeof(Plugin), "LoadFile");
        // Plugin.Dir is static, so the finally block restores it even if a load throws.
        var saved = Plugin.Dir;
        Plugin.Dir = dir;
        try
        {
            // The broken and missing files come before good.json, which shows that their failures
            // do not stop the later load.
            foreach (var name in new[] { "broken.json", "none.json", "good.json" })
                loadFile.Invoke(null, new object[] { name, (Action<string>)Translator.Load });
        }
        finally { Plugin.Dir = saved; }
        Assert.Contains("Could not load broken.json", Game.Log.ToString());
        Assert.Contains("Missing " + Path.Combine(dir, "none.json"), Game.Log.ToString());
        Assert.Equal("Mond", Translator.Translate("Moon"));
        // A key like _note is not taken as a translation, so it comes back unchanged.
        Assert.Equal("_note", Translator.Translate("_note"));
    }

    [Fact]
    public void Commands_LongestPhraseAbbreviationsAndEnglishWords()
    {
        // A phrase that matches as a whole is preferred over translating word by word.
        Assert.Equal("view monitor", Commands.Translate("zeige monitor"));
        Assert.Equal("view", Commands.Translate("zeige"));
        Assert.Equal("confirm", Commands.Translate("bestä"));
        Assert.Equal("bes", Commands.Translate("bes"));     // bestiarium or bestätigen
        Assert.Equal("sto", Commands.Translate("sto"));     // starts "store"
        Assert.Equal("ab", Commands.Translate("ab"));       // under three letters
        // An English word such as scan passes through, while monde is still translated.
        Assert.Equal("scan moons", Commands.Translate("scan monde"));
    }

    [Fact]
    public void WordRules_RoundingAndWhatStays()
    {
        // 100 lb × 0.4536 gives 45.36, which is rounded to 45 kg.
        Assert.Equal("45 kg", Words.Apply("100 lb"));
        Assert.Equal("56.5 lb", Words.Apply("56.5 lb"));
        // 102°F gives (102 − 32) × 5/9 ≈ 38.9, which is rounded to 39°C.
        Assert.Equal("HOHES FIEBER ERKANNT!\nSTEIGT AUF 39°C", Words.Apply("HIGH FEVER DETECTED!\nREACHING 102°F"));
        Assert.Equal("Noch 21 Tage", Words.Apply("Noch 21 Tage"));
        Assert.Equal("Vow (None)", Words.Apply("Vow (None)"));
    }

    [Fact]
    public void CodeStrings_UnknownTypeIsLoggedAndSkipped()
    {
        var file = Path.Combine(Game.Root, "code_unknown.json");
        File.WriteAllText(file, "{ \"NoSuchType::Run\": { \"a\": \"b\" } }");
        CodeStrings.Load(file);
        // Patch logs the unknown type and goes on, and the HUD text below still comes out
        // translated.
        CodeStrings.Patch(new Harmony("tests"));
        Assert.Contains("Type not found: NoSuchType::Run", Game.Log.ToString());
        world.Hud.DisplayDaysLeft(2);
        Assert.Equal("FRIST: 2 Tage", world.Hud.deadlineText.text);
    }

    [Fact]
    public void Fonts_CompleteAssetsKeptAndLookalikesShareOneFallback()
    {
        var complete = new TMP_FontAsset { name = "Complete", characters = "äöüÄÖÜß€" };
        // The lookalike copies the world font's face info and material. Apply then gives it the
        // same first fallback asset as the world font, while the complete asset gets none.
        var lookalike = new TMP_FontAsset { name = "Lookalike", faceInfo = world.FontAsset.faceInfo, material = world.FontAsset.material };
        Fonts.Apply();
        Assert.Null(complete.fallbackFontAssetTable);
        Assert.Same(world.FontAsset.fallbackFontAssetTable[0], lookalike.fallbackFontAssetTable[0]);
    }
}
