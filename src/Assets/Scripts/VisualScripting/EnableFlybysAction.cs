using System.Collections;
using System.Collections.Generic;
using LitJson;
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;

// This node enables and disables flybys during the main scenes
public class EnableFlybysAction : JalraTra.Core.VisualScripting.Action
{
    public override IEnumerator Execute()
    {
        // Get parameters
        bool enableResult = FindBoolParameter("enable");

        // Enable flybys
        Singleton<PrideRixSave>.Instance.CurrentScenario.FlybysEnabled = enableResult;

        Finish();

        yield break;
    }

    public override bool LoadFromJSON(JsonData jsonData)
    {
        // Load parameters
        string[] parameterList = new string[]
        {
            "enable"
        };

        // Loading fails if "enable" cannot be parsed.
        if(!ParseParameters(jsonData, parameterList))
        {
            return false;
        }

        return true;
    }

    public override bool SaveToJSON(JsonWriter jsonWriter)
    {
        // There aren't any parameters that need saving
        return true;
    }
}
