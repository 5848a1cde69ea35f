// The start: plays the loader's part (load the plugin) and the game's (English content, a scene
// load, frames, the hooked calls and terminal input from standard input).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using GermanTranslation;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps a reference to each game object that Create builds, so Main and the tests can read their
/// texts back after the plugin has loaded and frames have run.
/// </summary>
public class World
{
    public Terminal Terminal;
    public HUDManager Hud;
    public StartOfRound Round;
    public TMP_FontAsset FontAsset;
    public Item Shovel;
    public InteractTrigger Door;
    public ScanNodeProperties ScanNode;
    public StunGrenadeItem Grenade;
    public UnlockablesList Unlockables;
    public TimeOfDay TimeOfDay;
    public List<TMP_Text> Labels = new List<TMP_Text>();
    public UnityEngine.UI.Text SettingsLabel;

    /// <summary>The game's English content, as it stands before the plugin loads.</summary>
    public static World Create()
    {
        var w = new World();
        // Wraps a text in a keyword whose result node is what OnSubmit shows when the typed word
        // picks that keyword.
        TerminalKeyword Keyword(string word, string text) =>
            new TerminalKeyword { word = word, specialKeywordResult = new TerminalNode { displayText = text } };
        w.Terminal = new GameObject("Terminal").AddComponent<Terminal>();
        // Order matters: OnSubmit takes the first keyword equal to the typed word, or else, for
        // words of three or more letters, the first keyword that starts with it. So "conf" gives
        // confirm and "sto" gives store, while "st" matches nothing and shows specialNodes[0].
        w.Terminal.terminalNodes = new TerminalNodesList
        {
            allKeywords = new[]
            {
                Keyword("help", ">MOONS\nTo see the list of moons the autopilot can route to.\n\n>STORE\nTo see the company store's selection of useful items.\n\n>BESTIARY\nTo see the list of wildlife on record.\n\n"),
                Keyword("moons", "* The Company Building   //   Buying at 100%.\n\n* Experimentation (Rainy)\n* Assurance\n* Vow (Foggy)\n\n"),
                Keyword("store", "Welcome to the Company store.\n* Shovel  //  Price: $30\n* Flashlight  //  Price: $15\n\nSHIP UPGRADES:\n* Loud horn  //  Price: $100\n\n"),
                Keyword("bestiary", "BESTIARY\n\nNo data collected on wildlife. Scans are required.\n\n"),
                Keyword("shovel", "You have requested to order shovels. Amount: 1.\nTotal cost of items: $30.\n\nPlease CONFIRM or DENY.\n\n"),
                Keyword("confirm", "Ordered 1 shovels. Your new balance is $40.\n\n"),
                Keyword("deny", "Cancelled order.\n\n"),
                Keyword("view", "Toggling the radar map view.\n\n"),
            },
            specialNodes = { new TerminalNode { displayText = "[There was no action supplied with the word.]\n\n" } },
        };
        w.Terminal.screenText = new GameObject("Input").AddComponent<TMP_InputField>();
        w.Terminal.screenText.textComponent = Label("");
        // With Alphanumeric set, Append keeps only ASCII letters, digits and spaces, so "grün"
        // arrives as "grn".
        w.Terminal.screenText.characterValidation = TMP_InputField.CharacterValidation.Alphanumeric;
        // These texts are assigned before LoadPlugin runs, so nothing the plugin's Awake sets up
        // is in place when they are set.
        foreach (var text in new[] { "Quit", "  Resume\n", "Shovel", "Value: $120", "Player #2", "MIC VOLUME: 80%", "56 lb", "HIGH FEVER DETECTED!\nREACHING 104°F", "Schönen Friday!" })
            w.Labels.Add(Label(text));
        w.SettingsLabel = new GameObject("Settings").AddComponent<UnityEngine.UI.Text>();
        w.SettingsLabel.text = "Settings";

        w.Hud = new GameObject("HUD").AddComponent<HUDManager>();
        w.Hud.dialogueHeaderText = Label("");
        w.Hud.dialogueBodyText = Label("");
        w.Hud.clockNumber = Label("");
        w.Hud.deadlineText = Label("");
        w.Hud.quotaText = Label("");
        w.Round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        w.Round.screenLevelDescription = Label("");
        w.Round.currentLevel = new SelectableLevel
        {
            PlanetName = "41 Experimentation",
            LevelDescription = "POPULATION: Abandoned\nCONDITIONS: Arid. Thick haze, worsened by industrial artifacts.\nFAUNA: Unknown",
        };
        w.Shovel = new Item { itemName = "Shovel", toolTips = new[] { "Swing : [LMB]" } };
        w.Door = new GameObject("Door").AddComponent<InteractTrigger>();
        w.Door.hoverTip = "Open door : [LMB]";
        w.Door.disabledHoverTip = "Locked";
        w.ScanNode = new GameObject("ScanNode").AddComponent<ScanNodeProperties>();
        w.ScanNode.headerText = "Ship";
        w.ScanNode.subText = "Home base";
        w.Grenade = new GameObject("StunGrenade").AddComponent<StunGrenadeItem>();
        w.Grenade.throwString = "Pull pin : [RMB]";
        w.Unlockables = new UnlockablesList { unlockables = new List<UnlockableItem> { new UnlockableItem { unlockableName = "Loud horn" } } };
        w.TimeOfDay = new GameObject("TimeOfDay").AddComponent<TimeOfDay>();
        w.TimeOfDay.shipLeavingSoonDialogue = new[] { new DialogueSegment { speakerText = "PILOT COMPUTER", bodyText = "WARNING! Please return to the ship immediately. The autopilot ship will leave at midnight." } };
        w.TimeOfDay.shipLeavingEarlyDialogue = new[] { new DialogueSegment { speakerText = "PILOT COMPUTER", bodyText = "Alert! The crew has voted to leave early. The autopilot ship will leave in one hour." } };

        // Not stored: the Object constructor adds it to Object.Live, where FindObjectOfType and
        // Resources.FindObjectsOfTypeAll can still find it.
        new Font("3270-Regular");
        var shader = new Shader { name = "TextMeshPro/Distance Field" };
        // Its characters hold lowercase ASCII letters and $ but no umlauts, ß or €, which is the
        // case the font test expects to get a fallback asset.
        w.FontAsset = new TMP_FontAsset { name = "Terminal SDF", characters = "abcdefghijklmnopqrstuvwxyz$", faceInfo = { pointSize = 36.6f }, material = new Material(shader) };
        return w;
    }

    /// <summary>
    /// Assigns through the text property after AddComponent has already run Awake, so a setter hook
    /// installed at load applies to this value.
    /// </summary>
    public static TMP_Text Label(string text)
    {
        var label = new GameObject("Label").AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    /// <summary>The loader's part: the plugin component is added, so its Awake runs.</summary>
    public static void LoadPlugin(string bepInExRoot)
    {
        // Must come first: the plugin's base constructor builds its config path from
        // Paths.ConfigPath, and Path.Combine throws on a null root.
        Paths.BepInExRootPath = bepInExRoot;
        // AddComponent constructs the plugin, whose base constructor reads the BepInPlugin
        // attribute and the .cfg, and then calls its Awake.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>Loads a scene and runs half-second frames for the given time.</summary>
    public static void Play(float seconds)
    {
        // The stub raises sceneLoaded at once, so handlers subscribed in Awake run before the
        // first frame.
        SceneManager.LoadScene("SampleScene");
        // One frame per half second from zero up to below the limit: Play(11) runs 22 frames and
        // moves Time.unscaledTime on by 11, and Play(1) runs 2.
        for (float t = 0; t < seconds; t += 0.5f) Engine.RunFrame(0.5f);
    }

    /// <summary>Types a line into the terminal's input field, submits it and returns what the terminal shows.</summary>
    public string Type(string line)
    {
        // Cleared first because Append adds to the existing text; OnSubmit then replaces the field
        // text with the chosen node's text.
        Terminal.screenText.text = "";
        Terminal.screenText.Append(line);
        Terminal.OnSubmit();
        // Reads the label's text, not the field's, so the result is what the label holds after its
        // own setter ran.
        return Terminal.screenText.textComponent.text;
    }
}

public static class Program
{
    public static void Main()
    {
        // Content exists before the plugin loads, and eleven seconds of frames pass the one, three
        // and ten second points that the sweep test checks.
        var world = World.Create();
        World.LoadPlugin(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx"));
        World.Play(11);

        world.Hud.ReadDialogue(new[] { new DialogueSegment { speakerText = "Company", bodyText = "Welcome back. Your bonus is $50." } });
        Show("Dialogue", world.Hud.dialogueHeaderText.text + ": " + world.Hud.dialogueBodyText.text);
        // By the stub's own formula, 0.5 × 15 hours = 450 minutes, plus the 360 minutes before 6
        // AM, gives 810 minutes, which is "1:30\nPM".
        Show("Clock", world.Hud.GetClockTimeFormatted(0.5f, 15f));
        // 1 × 18 hours ends at 1440 minutes, and hour 24 % 24 = 0, which the plain method shows as
        // "12:00\nAM".
        world.Hud.SetClock(1f, 18f);
        Show("HUD clock", world.Hud.clockNumber.text);
        world.Round.SetMapScreenInfoToCurrentLevel();
        Show("Map screen", world.Round.screenLevelDescription.text);
        world.Hud.DisplayDaysLeft(1);
        Show("Deadline", world.Hud.deadlineText.text);
        // Steps the coroutine by hand. The first MoveNext sets the first text and yields, so that
        // text is printed. The second sets the new quota and ends, so the loop exits without
        // printing it.
        for (var quota = world.Hud.DisplayNewQuota(300); quota.MoveNext();)
            Show("Quota", world.Hud.quotaText.text);
        foreach (var label in world.Labels) Show("Text", label.text);
        Show("UI text", world.SettingsLabel.text);
        Show("Item", world.Shovel.itemName + " / " + string.Join(", ", world.Shovel.toolTips));
        Show("Door", world.Door.hoverTip + " / " + world.Door.disabledHoverTip);
        Show("Scan node", world.ScanNode.headerText + " / " + world.ScanNode.subText);
        Show("Stun grenade", world.Grenade.throwString);
        Show("Unlockable", world.Unlockables.unlockables[0].unlockableName);
        Show("Ship leaving", world.TimeOfDay.shipLeavingSoonDialogue[0].bodyText);
        Show("Ship leaving early", world.TimeOfDay.shipLeavingEarlyDialogue[0].bodyText);
        // Create leaves fallbackFontAssetTable null, so this line needs the table to have been
        // filled after load; Select on null throws ArgumentNullException.
        Show("Font fallbacks", world.FontAsset.name + " -> " + string.Join(", ", world.FontAsset.fallbackFontAssetTable.Select(f => f.name)));

        Console.WriteLine("Type terminal commands, one a line:");
        string line;
        // Runs until ReadLine returns null at the end of standard input.
        while ((line = Console.ReadLine()) != null)
            Show("> " + line, world.Type(line));
    }

    private static void Show(string what, string text)
    {
        // TrimEnd drops the blank lines that node texts end with, and later lines are indented
        // four spaces: "A\nB\n\n" prints as "what: A" and then "    B".
        Console.WriteLine(what + ": " + text.TrimEnd().Replace("\n", "\n    "));
    }
}
