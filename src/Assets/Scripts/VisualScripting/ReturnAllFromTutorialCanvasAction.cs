/*
 * Calls ReturnAll on the tutorial canvas and finishes in the same step; it takes no parameters and
 * writes nothing when saved.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class ReturnAllFromTutorialCanvasAction : Action
{

	public override IEnumerator Execute()
	{
		Singleton<TutorialCanvas>.Instance.ReturnAll();

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		return true;
	}

	public override bool SaveToJSON(JsonWriter jsonWriter)
	{
		return true;
	}

}
