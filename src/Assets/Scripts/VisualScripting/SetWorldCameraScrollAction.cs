/*
 * Moves the scenario view's camera to the "distance" parameter, cast from double to float, and
 * finishes at once.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class SetWorldCameraScrollAction : Action
{
	public override IEnumerator Execute()
	{
		GameObject scenarioViewContent = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject("Scenario_View");
		// If "Scenario_View" is not registered or has no ScenarioView component, the move is
		// skipped but the action still finishes.
		if (scenarioViewContent != null)
		{
			ScenarioView scenarioView = scenarioViewContent.GetComponent<ScenarioView>();
			if (scenarioView != null)
			{
				scenarioView.MoveCameraToPosition((float)FindDoubleParameter("distance"));
			}
		}

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		string[] requiredParameters = new string[]
		{
			"distance",
		};

		if (ParseParameters(jsonData, requiredParameters))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public override bool SaveToJSON(JsonWriter jsonWriter)
	{
		return true;
	}

}
