/*
 * Shows the tutorial clicker on a registered object found by the required "target" name, with
 * optional offset, rotation and speed values, and finishes in the same step.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class ShowClickerAtObjectAction : Action
{
	public override IEnumerator Execute()
	{
		string targetName = FindStringParameter("target");
		GameObject target = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(targetName);
		// The offsets become a Vector3 with z fixed at 0, so offsetX 10 and offsetY -5 give (10,
		// -5, 0); each double is cast to float.
		Singleton<TutorialClicker>.Instance.ClickAt(target.transform, new Vector3((float)FindDoubleParameter("offsetX"), (float)FindDoubleParameter("offsetY"), 0.0f), (float)FindDoubleParameter("rotation"), (float)FindDoubleParameter("speed"));

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		string[] requiredParameters = new string[]
		{
			"target",
		};

		if (ParseParameters(jsonData, requiredParameters))
		{
			ParseParameter(jsonData, "offsetX", 0.0);
			ParseParameter(jsonData, "offsetY", 0.0);
			ParseParameter(jsonData, "rotation", 0.0);
			ParseParameter(jsonData, "speed", 1.0);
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
