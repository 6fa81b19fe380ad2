/*
 * A visual scripting action that closes the popup registered under its "target" parameter.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using UnityEngine;

// Closes a registered popup
public class ClosePopupAction : JalraTra.Core.VisualScripting.Action
{
    public override IEnumerator Execute()
    {
        // Look for the target popup
        GameObject targetPopupObj = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(FindStringParameter("target"));

        // A missing object, or one without a Popup, is skipped silently; Finish still runs so the
        // script continues.
        if(targetPopupObj != null)
        {
            Popup targetPopup = targetPopupObj.GetComponent<Popup>();

            if(targetPopup != null)
            {
                // Close the popup
                targetPopup.ClosePopup();
            }
        }

        Finish();

        yield break;
    }

    public override bool LoadFromJSON(JsonData jsonData)
    {
        // Load parameters
        string[] parameterList = new string[]
        {
            "target"
        };

        // Loading fails when the "target" parameter cannot be parsed.
        if(!ParseParameters(jsonData, parameterList))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Nothing is written, so the target is not included in the saved JSON.
    /// </summary>
    public override bool SaveToJSON(JsonWriter jsonWriter)
    {
        // There aren't any parameters that need saving
        return true;
    }
}
