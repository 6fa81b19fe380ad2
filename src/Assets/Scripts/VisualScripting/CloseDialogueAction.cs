using System.Collections;
using System.Collections.Generic;
using LitJson;
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;

// This node tells the dialogue box to close
public class CloseDialogueAction : JalraTra.Core.VisualScripting.Action
{
    public override IEnumerator Execute()
    {
        // The dialogue is closed and the node finishes in the same step, without waiting.
        Singleton<DialogueBox>.Instance.CloseDialogue();

        Finish();

        yield break;
    }

    /// <summary>
    /// This always succeeds because there is nothing to read.
    /// </summary>
    public override bool LoadFromJSON(JsonData jsonData)
    {
        // There aren't any parameters
        return true;
    }

    public override bool SaveToJSON(JsonWriter jsonWriter)
    {
        // There aren't any parameters
        return true;
    }
}
