/*
 * Writes the required "message" parameter to the Unity console through Debug.Log and finishes
 * within the same step.
 */
using System.Collections;
using LitJson;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class LogAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            // Debug.Log logs at the normal info level, not as a warning or an error.
            Debug.Log(FindStringParameter("message"));
            Finish();
            yield return null;
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { 
                "message"
            };
            if(ParseParameters(jsonData, requiredParameters))
            {
                return true;
            }
            return false;
        }

        public override bool SaveToJSON(JsonWriter jsonWriter)
        {
            return true;
        }

        #endregion
    }
}
