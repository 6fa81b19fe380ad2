/*
 * Shows the tutorial canvas with the showVisibleBlock flag and finishes at once. Loading always
 * succeeds, because the single flag is parsed with false and its result is ignored.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class ShowTutorialCanvasAction : Action
{

	public override IEnumerator Execute()
	{
		Singleton<TutorialCanvas>.Instance.Show(FindBoolParameter("showVisibleBlock"));

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		ParseParameter(jsonData, "showVisibleBlock", false);
		return true;
	}

	public override bool SaveToJSON(JsonWriter jsonWriter)
	{
		return true;
	}
}
