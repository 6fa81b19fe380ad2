/*
 * Passes the object registered under the "target" parameter, together with that name and the
 * "showVisibleBlock" flag, to TutorialCanvas.MoveToCanvas.
 */
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using System.Collections;
using UnityEngine;

public class MoveGameObjectToTutorialCanvasAction : Action
{

    public override IEnumerator Execute()
    {
        string targetName = FindStringParameter("target");
        // The lookup result is passed on without a null check, so an unregistered name reaches
        // MoveToCanvas as null.
        GameObject target = VisualScriptingManager.Instance.FindRegisteredGameObject(targetName);
        Singleton<TutorialCanvas>.Instance.MoveToCanvas(target, targetName, FindBoolParameter("showVisibleBlock"));
        Finish();
        yield break;
    }

    public override bool LoadFromJSON(LitJson.JsonData jsonData)
    {
        string[] requiredTags = { "target" };

        if (ParseParameters(jsonData, requiredTags))
        {
            // "showVisibleBlock" is optional. It is parsed only after "target" succeeds, and its
            // outcome does not change the return value.
            ParseParameter(jsonData, "showVisibleBlock", false);
            return true;
        }

        return false;
    }

    public override bool SaveToJSON(LitJson.JsonWriter jsonWriter)
    {
        return true;
    }
}
