/*
 * Shows the pinch-out tutorial gesture at the position given by positionX and positionY, shifted
 * by an offset, and finishes in the same step.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class ShowPincherOutAtPositionAction : Action
{
	public override IEnumerator Execute()
	{
        Singleton<TutorialPincher>.Instance.PinchOutAt(new Vector3((float)FindDoubleParameter("positionX"), (float)FindDoubleParameter("positionY"), 0f), new Vector3((float)FindDoubleParameter("offsetX"), (float)FindDoubleParameter("offsetY"), 0f));

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		string[] requiredParameters = new string[]
		{
			"positionX",
			"positionY",
		};

		// Only the position is required; offsetX and offsetY are not parsed here.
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
