/*
 * Reparents one registered GameObject under another; both are looked up by the names stored in the
 * "target" and "parent" parameters. Execute reads the parameters that LoadFromJSON stores, so
 * loading must succeed first. The optional "worldPositionStays" flag decides whether the child
 * keeps its world placement.
 */
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class ChangeGameObjectParentAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            GameObject target = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(FindStringParameter("target"));
            GameObject parent = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(FindStringParameter("parent"));
            // Unity's bool conversion fails for null or destroyed objects, so the move happens
            // only when both lookups succeed; Finish runs either way.
            if (target && parent)
            {
                target.transform.SetParent(parent.transform, FindBoolParameter("worldPositionStays"));
            }
            Finish();
            yield return null;
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { 
                "target",
                "parent"
            };
            if(ParseParameters(jsonData, requiredParameters))
            {
                // With true, SetParent keeps the world position, rotation and scale and rewrites
                // the local values instead.
                ParseParameter(jsonData, "worldPositionStays", true);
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
