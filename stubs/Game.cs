// Stand-in for the game's own types: the terminal, the HUD, the round and the assets whose texts
// the plugin translates, with plain versions of the methods that it hooks.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

public class TerminalNode : ScriptableObject
{
    public string displayText;
    public string creatureName;
}

public class TerminalKeyword : ScriptableObject
{
    public string word;
    public TerminalNode specialKeywordResult;
}

public class TerminalNodesList : ScriptableObject
{
    public TerminalKeyword[] allKeywords;
    /// <summary>[0] is shown for a word that no keyword starts.</summary>
    public List<TerminalNode> specialNodes = new List<TerminalNode>();
}

public class Terminal : MonoBehaviour
{
    public TerminalNodesList terminalNodes;
    public TMP_InputField screenText;

    /// <summary>Submits the typed line: its first word picks the keyword whose node is shown.</summary>
    public void OnSubmit()
    {
        string sentence = RemovePunctuation(screenText.text);
        string word = sentence.Split(' ')[0];
        var keyword = terminalNodes.allKeywords.FirstOrDefault(k => k.word == word)
            ?? (word.Length >= 3 ? terminalNodes.allKeywords.FirstOrDefault(k => k.word.StartsWith(word)) : null);
        var node = keyword != null ? keyword.specialKeywordResult : terminalNodes.specialNodes[0];
        screenText.text = TextPostProcess(node.displayText, node);
    }

    private string RemovePunctuation(string s)
    {
        var sb = new StringBuilder();
        foreach (char c in s)
            if (!char.IsPunctuation(c)) sb.Append(c);
        return sb.ToString().ToLower();
    }

    /// <summary>
    /// Returns the text unchanged here, whereas the game's version fills in placeholders in the
    /// node text before it is shown.
    /// </summary>
    private string TextPostProcess(string modifiedDisplayText, TerminalNode node) => modifiedDisplayText;
}

public class DialogueSegment
{
    public string speakerText;
    public string bodyText;
}

public class HUDManager : MonoBehaviour
{
    public TMP_Text dialogueHeaderText;
    public TMP_Text dialogueBodyText;
    public TMP_Text clockNumber;
    public TMP_Text deadlineText;
    public TMP_Text quotaText;

    /// <summary>Shows the segments one after another; the last one stays.</summary>
    public void ReadDialogue(DialogueSegment[] dialogueArray)
    {
        foreach (var segment in dialogueArray)
        {
            dialogueHeaderText.text = segment.speakerText;
            dialogueBodyText.text = segment.bodyText;
        }
    }

    public string GetClockTimeFormatted(float timeNormalized, float numberOfHours, bool createNewLine = true) =>
        TwelveHour(timeNormalized, numberOfHours, createNewLine);

    public void SetClock(float timeNormalized, float numberOfHours, bool createNewLine = true)
    {
        clockNumber.text = TwelveHour(timeNormalized, numberOfHours, createNewLine);
    }

    // The day starts at 6 AM.
    private static string TwelveHour(float timeNormalized, float numberOfHours, bool createNewLine)
    {
        int minutes = (int)(timeNormalized * (60f * numberOfHours)) + 360;
        int hour = minutes / 60 % 24;
        return (hour % 12 == 0 ? 12 : hour % 12) + ":" + (minutes % 60).ToString("00") + (createNewLine ? "\n" : " ") + (hour < 12 ? "AM" : "PM");
    }

    public void DisplayDaysLeft(int daysLeft)
    {
        deadlineText.text = "DEADLINE: " + daysLeft + " Days";
    }

    public IEnumerator DisplayNewQuota(int quota)
    {
        quotaText.text = "Quota reached!";
        yield return null;
        quotaText.text = "New quota: " + quota;
    }
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public string LevelDescription;
}

public class StartOfRound : MonoBehaviour
{
    public SelectableLevel currentLevel;
    public TMP_Text screenLevelDescription;

    public void SetMapScreenInfoToCurrentLevel()
    {
        screenLevelDescription.text = "Orbiting: " + currentLevel.PlanetName + "\n" + currentLevel.LevelDescription;
    }
}

public class InteractTrigger : MonoBehaviour
{
    public string hoverTip;
    public string disabledHoverTip;
    public string holdTip;
}

public class Item : ScriptableObject
{
    public string itemName;
    public string[] toolTips;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
    public string subText;
}

public class StunGrenadeItem : MonoBehaviour
{
    public string throwString;
}

public class UnlockableItem
{
    public string unlockableName;
}

public class UnlockablesList : ScriptableObject
{
    public List<UnlockableItem> unlockables;
}

public class TimeOfDay : MonoBehaviour
{
    public DialogueSegment[] shipLeavingSoonDialogue;
    public DialogueSegment[] shipLeavingEarlyDialogue;
}
