/*
 * Sends an analytics event named by the "eventName" parameter. The "parameters" JSON object is
 * turned into a name-to-value dictionary and passed to AnalyticsManager.TrackEvent. Only scalar
 * JSON values are forwarded; nested objects and arrays are dropped with a warning.
 */
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using System.Collections;
using System.Collections.Generic;

public class LogEventAction : Action
{

    public override IEnumerator Execute()
    {
        Dictionary<string, object> nameValue = new Dictionary<string, object>();

        LitJson.JsonData eventData = FindJSONParameter("parameters");
        // If "parameters" is not a JSON object, the event is still tracked, but with an empty
        // dictionary.
        if (eventData.IsObject)
        {
            for (int i = 0; i < eventData.KeysList.Count; i++)
            {
                string key = eventData.KeysList[i];
                LitJson.JsonData value = eventData[key];

                // A nested value logs a warning and is skipped, while the other keys are still
                // sent.
                if (value.IsObject || value.IsArray)
                {
                    Logging.LogWarning("LogEventAction.Execute(void): AnalyticsManager does not support JSON objects or arrays as parameters.");
                }
                else
                {
                    // Each scalar is unboxed to its JSON type, so {"level": 3, "ok": true} yields
                    // an int 3 and a bool true. A value that matches none of these checks is left
                    // out.
                    if (value.IsBoolean)
                    {
                        nameValue.Add(key, (bool)value);
                    }
                    else if (value.IsDouble)
                    {
                        nameValue.Add(key, (double)value);
                    }
                    else if (value.IsInt)
                    {
                        nameValue.Add(key, (int)value);
                    }
                    else if (value.IsLong)
                    {
                        nameValue.Add(key, (long)value);
                    }
                    else if (value.IsString)
                    {
                        nameValue.Add(key, (string)value);
                    }
                }
            }
        }

        AnalyticsManager.Instance.TrackEvent(FindStringParameter("eventName"), nameValue);
        Finish();
        yield break;
    }

    public override bool LoadFromJSON(LitJson.JsonData jsonData)
    {
        string[] requiredTags = { "eventName", "parameters" };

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
