/*
 * Enables or disables a Collider on a registered GameObject, driven by the required "target" and
 * "enabled" parameters. If the object or its Collider is missing, nothing changes and the action
 * still finishes in the same step.
 */
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class EnableColliderAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            GameObject target = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(FindStringParameter("target"));
            if (target)
            {
                // GetComponent returns only the first Collider found, so any further colliders on
                // the same object keep their state.
                Collider collider = target.GetComponent<Collider>();
                if (collider)
                {
                    collider.enabled = FindBoolParameter("enabled");
                }
            }
            Finish();
            yield return null;
        }


        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { 
                "target",
                "enabled"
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
