/*
 * Pauses the script until a registered Button is clicked, using the event wait inherited from
 * WaitForUnityEventAction. If the target or its Button cannot be found, Execute reaches Finish
 * without yielding, so the script does not wait.
 */
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.UI;

namespace JalraTra.Core.VisualScripting
{
    public class WaitForButtonClickAction : WaitForUnityEventAction
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            GameObject targetGameObject = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(FindStringParameter("target"));
            if(targetGameObject)
            {
				Button targetButton = targetGameObject.GetComponent<Button>();
				if(targetButton)
                {
                    // Execute stays suspended on what WaitForUnityEvent returns for onClick, and
                    // Finish runs only after it resumes.
                    yield return WaitForUnityEvent(targetButton.onClick);
                }
            }
            Finish();
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            // The base class parses its own parameters first; if that fails, "target" is never
            // checked and loading fails.
            if(base.LoadFromJSON(jsonData))
            {
                string[] requiredParameters = { "target" };
                if(ParseParameters(jsonData, requiredParameters))
                {
                    return true;
                }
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
