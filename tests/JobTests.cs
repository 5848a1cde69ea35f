/*
 * Each test drives one job of the plugin through the game stubs (labels, terminal input, HUD
 * calls, frames and scene loads), plus direct calls to Translator and CodeStrings. All tests share
 * the Game fixture through the "Game" collection, so the plugin, its settings and its untranslated
 * log are loaded once and carry over from test to test. A test that switches a setting off puts it
 * back in a finally block, so later tests see the fixture's values. Load messages are read from
 * Game.Log, which took over the console before the plugin loaded.
 */
using System.Collections;
using System.IO;
using GermanTranslation;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// One test a job of the plugin, through the game's own calls.
[Collection("Game")]
public class JobTests
{
    private readonly World world;
    /// <summary>
    /// xUnit passes in the one shared Game, so world is the same object in every test.
    /// </summary>
    public JobTests(Game game) { world = game.World; }

    [Fact]
    public void Load_ReadsSettingsAndFilesInOrderAndLogsCounts()
    {
        Assert.Contains("GermanTranslation 1.0.1: ", Game.Log.ToString());
        Assert.Contains(" 3 patched methods, 12 command aliases, 3 item names", Game.Log.ToString());
        Assert.True(Plugin.LogUntranslated.Value);   // from the .cfg
        Assert.True(Plugin.UseEuro.Value && Plugin.GermanCommands.Value);
        Assert.Equal("Beenden", Translator.Translate("Quit"));   // extra.json after texts.json
    }

    [Fact]
    public void ScreenText_SetterSetTextAndUiTextShowGerman()
    {
        // Label assigns the text after creation, so this checks the setter; the leading spaces and
        // the trailing newline are expected to survive around the German word.
        var label = World.Label("  Resume\n");
        Assert.Equal("  Fortsetzen\n", label.text);
        label.SetText("Quit");
        Assert.Equal("Beenden", label.text);
        world.SettingsLabel.text = "Settings";
        Assert.Equal("Einstellungen", world.SettingsLabel.text);
    }

    [Fact]
    public void WordRules_ApplyToTextsWithoutEntryAndTerminalOutput()
    {
        var label = World.Label("");
        // One label is reused for every pair. The expected values imply 56 lb × 0.4536 ≈ 25.4,
        // shown as 25 kg, and (104 − 32) × 5 / 9 = 40 °C.
        foreach (var (english, german) in new[]
        {
            ("Todesursache: Gravity", "Todesursache: Schwerkraft"), ("MIC VOLUME: 80%", "MIKROFONLAUTSTÄRKE: 80%"),
            ("Schönen Friday!", "Schönen Freitag!"), ("Noch 1 Tage", "Noch 1 Tag"), ("Value: 5", "Wert: 5"),
            ("Player #2", "Spieler #2"), ("56 lb", "25 kg"), ("HIGH FEVER DETECTED!\nREACHING 104°F", "HOHES FIEBER ERKANNT!\nSTEIGT AUF 40°C"),
            ("Wetter: None", "Wetter: Klar"),
        })
        {
            label.text = english;
            Assert.Equal(german, label.text);
        }
        Assert.Contains("* Experimentation (Regen)", world.Type("monde"));
    }

    [Fact]
    public void Euro_ReplacesDollarUnlessSwitchedOff()
    {
        var label = World.Label("Price: $12.50");
        // The euro sign moves behind the amount, and the decimals stay.
        Assert.Equal("Price: 12.50€", label.text);
        // The setting is read when text is set, and it is restored in finally because the fixture
        // is shared.
        Plugin.UseEuro.Value = false;
        try { label.text = "Price: $30"; }
        finally { Plugin.UseEuro.Value = true; }
        Assert.Equal("Price: $30", label.text);
    }

    [Fact]
    public void UntranslatedLog_WritesEachEnglishTextOnce()
    {
        // Expects one line for the repeated text and none for German text, for a two-letter text
        // or for text with no letters.
        foreach (var text in new[] { "Some unknown words", "Some unknown words", "Beenden", "ab", "12 / 34" })
            World.Label(text);
        var lines = File.ReadAllLines(Path.Combine(Game.Root, "GermanTranslation_untranslated.txt"));
        Assert.Single(lines, "\"Some unknown words\"");
        Assert.DoesNotContain("\"Beenden\"", lines);
        Assert.DoesNotContain("\"ab\"", lines);
        Assert.DoesNotContain("\"12 / 34\"", lines);
        Plugin.LogUntranslated.Value = false;
        try { World.Label("Other unknown words"); }
        finally { Plugin.LogUntranslated.Value = true; }
        Assert.DoesNotContain("Other unknown words", File.ReadAllText(Path.Combine(Game.Root, "GermanTranslation_untranslated.txt")));
    }

    [Fact]
    public void GermanCommands_BecomeEnglishUnlessSwitchedOff()
    {
        // Expects the help node despite the capital and the "!", and the deny node for the
        // three-letter "abl".
        Assert.StartsWith(">MONDE", world.Type("Hilfe!"));
        Assert.Equal("Bestellung storniert.", world.Type("abl").TrimEnd());
        Plugin.GermanCommands.Value = false;
        // With German commands off, "hilfe" matches no English keyword, so OnSubmit shows
        // specialNodes[0], whose text is expected back in German.
        try { Assert.StartsWith("[Zu diesem Wort gibt es keine Aktion.]", world.Type("hilfe")); }
        finally { Plugin.GermanCommands.Value = true; }
    }

    [Fact]
    public void Umlauts_CanBeTypedAfterASweep()
    {
        // A fresh field created after load, so only something run later can change its validation.
        var field = new GameObject("Input").AddComponent<TMP_InputField>();
        new GameObject("Terminal").AddComponent<Terminal>().screenText = field;
        field.characterValidation = TMP_InputField.CharacterValidation.Alphanumeric;
        field.Append("grün");
        Assert.Equal("grn", field.text);
        // This runs two frames and a scene load; the stub keeps the ü afterwards only if
        // characterValidation has become None.
        World.Play(1);
        field.text = "";
        field.Append("grün");
        Assert.Equal("grün", field.text);
    }

    [Fact]
    public void StoreNames_ShownInRowsTypedAndInOtherTexts()
    {
        Assert.Contains("* Shovel (Schaufel)  //  Price: 30€", world.Type("laden"));
        Assert.Contains("* Loud horn (Lautes Horn)  //  Price: 100€", world.Type("store"));
        Assert.StartsWith("Du hast Schaufeln bestellt.", world.Type("Schaufel"));
        Assert.Equal("Schaufel", world.Shovel.itemName);
    }

    [Fact]
    public void Dialogue_SegmentsShowGerman()
    {
        var segment = new DialogueSegment { speakerText = "Company", bodyText = "Welcome back. Your bonus is $50." };
        world.Hud.ReadDialogue(new[] { segment });
        Assert.Equal("Firma", world.Hud.dialogueHeaderText.text);
        // Checks the segment object, not the label, so the dialogue data itself is expected to be
        // rewritten.
        Assert.Equal("Willkommen zurück. Dein Bonus beträgt 50€.", segment.bodyText);
    }

    [Fact]
    public void Clock_Shows24HoursAndMidnightAsZero()
    {
        Assert.Equal("13:30", world.Hud.GetClockTimeFormatted(0.5f, 15f));
        // 0.99 × 1080 = 1069 minutes, plus 360, gives 1429 = 23:49. For 1.2, 1296 + 360 = 1656,
        // which the stub alone shows as 3:36 AM, but 00:00 is expected.
        Assert.Equal("23:49", world.Hud.GetClockTimeFormatted(0.99f, 18f));
        Assert.Equal("00:00", world.Hud.GetClockTimeFormatted(1.2f, 18f));
        world.Hud.SetClock(0.5f, 15f);
        Assert.Equal("13:30", world.Hud.clockNumber.text);
        world.Hud.SetClock(1f, 18f);
        Assert.Equal("00:00", world.Hud.clockNumber.text);
    }

    [Fact]
    public void MapScreen_ShowsDescriptionInGerman()
    {
        var level = world.Round.currentLevel;
        // A different planet whose name stays English, with the same English description;
        // currentLevel is restored in finally.
        world.Round.currentLevel = new SelectableLevel { PlanetName = "7 Dine", LevelDescription = "POPULATION: Abandoned\nCONDITIONS: Arid. Thick haze, worsened by industrial artifacts.\nFAUNA: Unknown" };
        try { world.Round.SetMapScreenInfoToCurrentLevel(); }
        finally { world.Round.currentLevel = level; }
        Assert.StartsWith("Im Orbit: 7 Dine\nBEVÖLKERUNG: Verlassen", world.Round.screenLevelDescription.text);
    }

    [Fact]
    public void CodeStrings_RewriteLiteralsInMethodsAndCoroutines()
    {
        world.Hud.DisplayDaysLeft(3);
        Assert.Equal("FRIST: 3 Tage", world.Hud.deadlineText.text);
        var quota = world.Hud.DisplayNewQuota(300);
        quota.MoveNext();
        Assert.Equal("Quote erreicht!", world.Hud.quotaText.text);
        quota.MoveNext();
        Assert.Equal("Neue Quote: 300", world.Hud.quotaText.text);

        var file = Path.Combine(Game.Root, "code_nested.json");   // the owner is itself nested
        // A separate file and Harmony id, whose key places the method under JobTests/Hatch to
        // check owners that are themselves nested.
        File.WriteAllText(file, "{ \"JobTests/Hatch/<Close>d__*::MoveNext\": { \"Closing\": \"Schließt\" } }");
        CodeStrings.Load(file);
        CodeStrings.Patch(new Harmony("tests.nested"));
        var close = new Hatch().Close();
        close.MoveNext();
        Assert.Equal("Schließt", close.Current);
    }

    public class Hatch { public IEnumerator Close() { yield return "Closing"; } }

    [Fact]
    public void Sweeps_RunAtLoadAndAfterOneThreeAndTenSeconds()
    {
        Assert.Equal("Beenden", world.Labels[0].text);   // set before the plugin loaded
        Assert.Equal("Verschlossen", world.Door.disabledHoverTip);
        Assert.Equal("Lautes Horn", world.Unlockables.unlockables[0].unlockableName);
        Assert.Equal("PILOTCOMPUTER", world.TimeOfDay.shipLeavingEarlyDialogue[0].speakerText);
        Assert.StartsWith(">MONDE", world.Terminal.terminalNodes.allKeywords[0].specialKeywordResult.displayText);

        // A new scene starts the timing again, and each node is created fresh, so only a sweep run
        // after its creation can translate it.
        SceneManager.LoadScene("Next");
        var start = Time.unscaledTime;
        // Frames run until half a second before each due time, so the checked frame is the one
        // that reaches it. For due 3, due 1 left the clock at start + 1, frames go on to start +
        // 2.5 with the node still English, and the frame to start + 3 translates it.
        foreach (var due in new[] { 0f, 1f, 3f, 10f })
        {
            var node = new TerminalNode { displayText = "Cancelled order." };
            while (Time.unscaledTime + 0.5f < start + due) Engine.RunFrame(0.5f);
            Assert.Equal("Cancelled order.", node.displayText);
            Engine.RunFrame(0.5f);
            Assert.Equal("Bestellung storniert.", node.displayText);
        }
        // Thirty frames, fifteen seconds from start + 10, leave a node created after the
        // ten-second sweep in English, so no sweep is expected after that one.
        var late = new TerminalNode { displayText = "Cancelled order." };
        for (int i = 0; i < 30; i++) Engine.RunFrame(0.5f);
        Assert.Equal("Cancelled order.", late.displayText);
    }

    [Fact]
    public void Fonts_FallbackAddedFirstForAssetsWithoutUmlauts()
    {
        // The added fallback is expected at index 0, ahead of any existing ones.
        Assert.Equal("GermanTranslation Terminal SDF", world.FontAsset.fallbackFontAssetTable[0].name);
        Assert.Contains("fonts: Terminal SDF lacks 'äöüÄÖÜß€' -> GermanTranslation Terminal SDF", Game.Log.ToString());
    }
}
