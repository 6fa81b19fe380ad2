/*
 * Pauses the script until a registered TextMeshPro input field finishes editing, relying on
 * WaitForUnityEventAction for the wait. onEndEdit fires when editing ends, on submit or on loss of
 * focus. A missing object, or one without a TMP_InputField, reaches Finish at once.
 */
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using UnityEngine;
using TMPro;

namespace JalraTra.Core.VisualScripting
{
    public class WaitForInputFieldEndEditAction : WaitForUnityEventAction
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            GameObject targetGameObject = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(FindStringParameter("target"));
            if(targetGameObject)
            {
				TMP_InputField targetInputField = targetGameObject.GetComponent<TMP_InputField>();
				if(targetInputField)
                {
                    // Finish runs only after this wait resumes; the text that onEndEdit carries is
                    // not read here.
                    yield return WaitForUnityEvent(targetInputField.onEndEdit);
                }
            }
            Finish();
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            // As in the button variant, the base parameters are parsed first, and a failure there
            // fails the whole load.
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
