/*
 * Moves a registered GameObject, or its parent when "useParent" is true, to the first position
 * among its siblings; "useParent" defaults to false. In a UI Canvas, earlier siblings are drawn
 * first, so the moved object ends up behind its siblings.
 */
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class SetAsFirstSiblingAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            GameObject target = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(FindStringParameter("target"));
            if (target)
            {
                // With useParent, the target's parent moves instead of the target, so the target
                // and its siblings shift together.
                if(FindBoolParameter("useParent"))
                {
                    target.transform.parent.SetAsFirstSibling();
                }
                else
                {
                    target.transform.SetAsFirstSibling();
                }
            }
            Finish();
            yield return null;
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { 
                "target"
            };
            if(ParseParameters(jsonData, requiredParameters))
            {
                ParseParameter(jsonData, "useParent", false);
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
