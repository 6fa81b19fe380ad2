/*
 * Enables or disables the DragElement component on the object registered as "Host_Button",
 * following the boolean "enable" parameter. A missing object or component is ignored, and the
 * action still finishes.
 */
using JalraTra.Core.Common;
using JalraTra.Core.UI;
using JalraTra.Core.VisualScripting;
using System.Collections;
using UnityEngine;

public class MakeRoiDraggableAction : Action
{

    public override IEnumerator Execute()
    {
        bool isEnabled = FindBoolParameter("enable");
        GameObject roi = VisualScriptingManager.Instance.FindRegisteredGameObject("Host_Button");
        if (roi != null)
        {
            DragElement dragger = roi.GetComponent<DragElement>();
            if (dragger != null)
            {
                // Only the component is toggled; the GameObject itself stays active.
                dragger.enabled = isEnabled;
            }
        }
        Finish();
        yield break;
    }

    public override bool LoadFromJSON(LitJson.JsonData jsonData)
    {
        string[] requiredTags = { "enable" };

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
