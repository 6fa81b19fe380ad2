/*
 * Shows the tutorial dragger starting at a registered object named by "target" and dragging by the
 * given offsets over "duration", then finishes without waiting for the drag.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class ShowDraggerAtObjectAction : Action
{
	public override IEnumerator Execute()
	{       
		string targetName = FindStringParameter("target");
		GameObject targetGameObject = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(targetName);
		// The start offset and the drag-to offset are separate Vector3 values with z at 0; offsetX
		// and offsetY are optional, while the drag-to pair and duration are required.
		Singleton<TutorialDragger>.Instance.DragAt(targetGameObject.transform, new Vector3((float)FindDoubleParameter("offsetX"), (float)FindDoubleParameter("offsetY"), 0f), new Vector3((float)FindDoubleParameter("dragToOffsetX"), (float)FindDoubleParameter("dragToOffsetY"), 0f), (float)FindDoubleParameter("duration"));

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		string[] requiredParameters = new string[]
		{
			"target",
			"dragToOffsetX",
			"dragToOffsetY",
			"duration",
		};

		if (ParseParameters(jsonData, requiredParameters))
		{
			ParseParameter(jsonData, "offsetX", 0.0);
			ParseParameter(jsonData, "offsetY", 0.0);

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
