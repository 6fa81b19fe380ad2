/*
 * Asks the visual scripting manager to stop the execution named by the required "name" parameter,
 * then finishes this action in the same step; loading fails if "name" does not parse.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class StopExecutionAction : Action
{
	public override IEnumerator Execute()
	{
		Singleton<VisualScriptingManager>.Instance.StopExecution(FindStringParameter("name"));

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		string[] requiredParameters = new string[]
		{
			"name",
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
