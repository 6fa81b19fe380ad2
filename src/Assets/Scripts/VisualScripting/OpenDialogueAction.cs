/*
 * Shows a sequence of dialogue lines in the DialogueBox singleton, one after another. The speaker
 * name, emotion and screen location come from parameters. The closeType parameter decides how the
 * final line behaves, while every earlier line opens the basic way. LoadFromJSON requires the
 * common tags, then the extra tag the chosen close type needs.
 */
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using System.Collections;
using UnityEngine;

public class OpenDialogueAction : Action
{

    /// <summary>
    /// Basic opens every line the same way. Manual opens the last line and does not wait for it.
    /// Delay waits "delayTime" seconds on the last line, then enables close on click. Button opens
    /// the last line with the "button" parameter.
    /// </summary>
    private enum CloseType
    {
        Basic,
        Manual,
        Delay,
        Button
    }

    public override IEnumerator Execute()
    {
        DialogueBox.Location dialogueLocation = DialogueBox.Location.Bottom;
        CloseType closeType = CloseType.Basic;

        // An unparsable location or close type is logged, and the defaults Bottom and Basic are
        // kept, so bad values still show dialogue.
        try
        {
            dialogueLocation = (DialogueBox.Location)System.Enum.Parse(typeof(DialogueBox.Location), FindStringParameter("location"));
        }
        catch (System.ArgumentException)
        {
            Logging.Log(Logging.Level.Error, this, "Error when parsing location [" + FindStringParameter("location") + "]");
        }
        try
        {
            closeType = (CloseType)System.Enum.Parse(typeof(CloseType), FindStringParameter("closeType"));
        }
        catch (System.ArgumentException)
        {
            Logging.Log(Logging.Level.Error, this, "Error when parsing type [" + FindStringParameter("closeType") + "]");
        }

        string characterName = FindStringParameter("name");
        string characterEmotion = FindStringParameter("emotion");
        LitJson.JsonData dialogueDatas = FindJSONParameter("dialogue");
        // Entries that are not strings are skipped and open nothing.
        for (int i = 0; i < dialogueDatas.Count; i++)
        {
            LitJson.JsonData dialogueData = dialogueDatas[i];
            if (dialogueData.IsString)
            {
                bool waitForClose = true;
                if (closeType == CloseType.Basic)
                {
                    Singleton<DialogueBox>.Instance.OpenDialogue((string)dialogueData, dialogueLocation, true, true, true, characterName, characterEmotion);
                }
                else if (i + 1 == dialogueDatas.Count)
                {
                    switch (closeType)
                    {
                        case CloseType.Delay:
                            Singleton<DialogueBox>.Instance.OpenDialogue((string)dialogueData, dialogueLocation, true, false, false, characterName, characterEmotion);
                            waitForClose = true;
                            break;
                        case CloseType.Manual:
                            Singleton<DialogueBox>.Instance.OpenDialogue((string)dialogueData, dialogueLocation, false, false, false, characterName, characterEmotion);
                            waitForClose = false;
                            break;
                        case CloseType.Button:
                            // This case leaves waitForClose true, so the loop waits until the
                            // popup closes.
                            Singleton<DialogueBox>.Instance.OpenDialogue((string)dialogueData, dialogueLocation, FindStringParameter("button"), characterName, characterEmotion);
                            break;
                    }
                }
                else
                {
                    Singleton<DialogueBox>.Instance.OpenDialogue((string)dialogueData, dialogueLocation, true, true, true, characterName, characterEmotion);
                }

                // After the delay, EnableCloseOnClick is called, and the wait below then blocks
                // until the popup closes.
                if (closeType == CloseType.Delay && i + 1 == dialogueDatas.Count)
                {
                    yield return new WaitForSeconds((float)FindDoubleParameter("delayTime"));
                    Singleton<DialogueBox>.Instance.EnableCloseOnClick();
                }
                if (waitForClose)
                {
                    // Polling once per frame keeps lines from overlapping: the next line opens
                    // only after the previous popup has closed.
                    while (Singleton<DialogueBox>.Instance.Popup.IsOpen)
                    {
                        yield return null;
                    }
                }
            }
        }

        Finish();
        yield break;
    }

    public override bool LoadFromJSON(LitJson.JsonData jsonData)
    {
        string[] requiredTags = { "dialogue", "closeType", "location", "name", "emotion" };

        if (ParseParameters(jsonData, requiredTags))
        {
            // The extra tag is chosen by an exact string match on closeType. Button fails to load
            // without "button", and Delay fails without "delayTime". Any other value loads with no
            // extra tag.
            if (FindStringParameter("closeType").Equals(CloseType.Button.ToString()))
            {
                if (ParseParameters(jsonData, new string[] { "button" }))
                {
                    return true;
                }
            }
            else if (FindStringParameter("closeType").Equals(CloseType.Delay.ToString()))
            {
                if (ParseParameters(jsonData, new string[] { "delayTime" }))
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    public override bool SaveToJSON(LitJson.JsonWriter jsonWriter)
    {
        return true;
    }
}
