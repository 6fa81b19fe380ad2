/*
 * Reads the current scenario's tutorial checkpoint stored under the "name" parameter and stores it
 * as the integer result "value".
 */
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using System.Collections;

public class FindCheckpointAction : Action
{

    public override IEnumerator Execute()
    {
        // The value returned by GetTutorialCheckpoint is cast to int before it is added as the
        // result.
        int checkpoint = (int)Singleton<PrideRixSave>.Instance.CurrentScenario.GetTutorialCheckpoint(FindStringParameter("name")); 
        AddResult("value", checkpoint);
        Finish();
        yield break;
    }

    public override bool LoadFromJSON(LitJson.JsonData jsonData)
    {
        string[] requiredTags = { "name" };

        if (ParseParameters(jsonData, requiredTags))
        {
            return true;
        }

        return false;
    }

    public override bool SaveToJSON(LitJson.JsonWriter jsonWriter)
    {
        return true;
    }
}
