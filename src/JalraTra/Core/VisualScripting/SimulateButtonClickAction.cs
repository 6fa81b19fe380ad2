/*
 * Fires a registered Button's onClick listeners as if the button had been pressed, using the
 * required "target" parameter. If the object or its Button is missing, nothing happens and the
 * action still finishes.
 */
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.UI;

namespace JalraTra.Core.VisualScripting
{
    public class SimulateButtonClickAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            GameObject target = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(FindStringParameter("target"));
            if (target)
            {
                Button button = target.GetComponent<Button>();
                if(button)
                {
                    // Invoking the UnityEvent directly calls the listeners even when the Button is
                    // not interactable, because the Button's own press checks are bypassed.
                    button.onClick.Invoke();
                }
            }
            Finish();
            yield return null;
        }
        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { "target" };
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
