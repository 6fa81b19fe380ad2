/*
 * Opens the rate popup and finishes in the same step without waiting for the popup to close; it
 * reads no parameters.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class PromptToRateAction : Action
{

	public override IEnumerator Execute()
	{
		Singleton<RateUsController>.Instance.OpenPopup();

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
