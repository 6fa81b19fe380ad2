/*
 * Stores a tutorial checkpoint on the current scenario's save data, keyed by the "name" string
 * with the "value" integer, then finishes at once.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class SetCheckpointAction : Action
{
	public override IEnumerator Execute()
	{
		Singleton<PrideRixSave>.Instance.CurrentScenario.SetTutorialCheckpoint(FindStringParameter("name"), FindIntParameter("value"));

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		string[] requiredParameters = new string[]
		{
			"name",
			"value",
		};

		// Both name and value must parse, or loading fails.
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
