/*
 * Turns the GuestHideAndSeekController on the object registered as "Hide_And_Seek" on or off,
 * following the boolean "enable" parameter, and finishes in one step.
 */
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using System.Collections;
using UnityEngine;

public class EnableHideAndSeekAction : Action
{

    public override IEnumerator Execute()
    {
        bool isEnabled = FindBoolParameter("enable");
        GameObject guest = VisualScriptingManager.Instance.FindRegisteredGameObject("Hide_And_Seek");
        // If that object is not registered or has no such controller, nothing changes, but the
        // action still finishes.
        if (guest != null)
        {
            GuestHideAndSeekController controller = guest.GetComponent<GuestHideAndSeekController>();
            if (controller != null)
            {
                controller.SetActive(isEnabled);
            }
        }
        Finish();
        yield break;
    }

    public override bool LoadFromJSON(LitJson.JsonData jsonData)
    {
        string[] requiredTags = { "enable" };

        // Loading succeeds only when ParseParameters accepts the "enable" tag.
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
