/*
 * Reports whether a registered GameObject is active by adding an "active" result. The optional
 * "self" flag is true unless given, and it picks between the object's own active flag and its
 * effective state in the hierarchy.
 */
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class IsGameObjectActiveAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            GameObject target = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(FindStringParameter("target"));
            // When the target is not found, no "active" result is added at all, rather than false.
            if (target)
            {
                if(FindBoolParameter("self"))
                {
                    AddResult("active", target.activeSelf);
                }
                else
                {
                    // activeInHierarchy is false if any parent is inactive, even when activeSelf
                    // is true.
                    AddResult("active", target.activeInHierarchy);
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
                ParseParameter(jsonData, "self", true);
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
