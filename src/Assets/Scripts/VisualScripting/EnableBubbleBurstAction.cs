/*
 * A visual scripting action that turns the bubble burst on or off on the flyby view registered as
 * "Flyby_View", optionally after a delay. The three parameters are parsed on load and read when
 * the action runs.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using UnityEngine;

// This node enables and disables the Bubble Burst tech testup
public class EnableBubbleBurstAction : JalraTra.Core.VisualScripting.Action
{
    public override IEnumerator Execute()
    {
        // Get parameters
        bool enableResult = FindBoolParameter("enable");
        bool useDelay = FindBoolParameter("usedelay");
        // The delay is passed on unchanged; how usedelay and delay combine is decided inside
        // FlyByView.EnableBubbleBurst.
        double delayTime = FindDoubleParameter("delay");

        // Enable or disable bubble burst
        GameObject flyByObject = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject ("Flyby_View");

        // If no object is registered under that name or it lacks a FlyByView, nothing changes, but
        // Finish still runs.
        if(flyByObject != null)
        {
            FlyByView flybyView = flyByObject.GetComponent<FlyByView>();

            if(flybyView != null)
            {
                flybyView.EnableBubbleBurst(enableResult, useDelay, delayTime);
            }
        }

        Finish();

        // The action completes within its first step; no frame passes before it finishes.
        yield break;
    }

    public override bool LoadFromJSON(JsonData jsonData)
    {
        // Load parameters
        string[] parameterList = new string[]
        {
            "enable",
            "usedelay",
            "delay"
        };

        if(!ParseParameters(jsonData, parameterList))
        {
            return false;
        }

        return true;
    }

    public override bool SaveToJSON(JsonWriter jsonWriter)
    {
        // There aren't any parameters that need saving
        return true;
    }
}
