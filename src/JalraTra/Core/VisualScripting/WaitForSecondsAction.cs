/*
 * Pauses the script for the number of seconds in the required "time" parameter, then finishes.
 */
using System.Collections;
using LitJson;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class WaitForSecondsAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            // WaitForSeconds uses scaled time, so it runs slower, or never ends, when
            // Time.timeScale is lowered or set to zero; the double is narrowed to float first.
            yield return new WaitForSeconds((float)FindDoubleParameter("time"));
            Finish();
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { 
                "time"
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
