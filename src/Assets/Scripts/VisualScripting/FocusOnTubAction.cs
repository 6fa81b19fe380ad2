/*
 * Looks up the registered "Scenario_View" object, finds the generator view whose ID matches the
 * "tubID" parameter, and passes it to the scenario view's HandleGeneratorClicked, as if that
 * generator had been clicked. If the object, its ScenarioView or the matching generator is
 * missing, the scene is left unchanged, but the action still finishes.
 */
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using System.Collections;
using UnityEngine;

public class FocusOnTubAction : Action
{

    public override IEnumerator Execute()
    {
        GameObject scenario = VisualScriptingManager.Instance.FindRegisteredGameObject("Scenario_View");
        GeneratorView view = null;
        if (scenario != null)
        {
            ScenarioView sView = scenario.GetComponent<ScenarioView>();
            if (sView != null)
            {
                view = sView.GetGenerator(FindStringParameter("tubID"));
                if (view != null)
                {
                    sView.HandleGeneratorClicked(view);
                }
            }
        }
        Finish();
        yield break;
    }

    public override bool LoadFromJSON(LitJson.JsonData jsonData)
    {
        string[] requiredTags = { "tubID" };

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
