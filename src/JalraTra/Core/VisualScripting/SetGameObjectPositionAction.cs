/*
 * Places a registered GameObject at a position assembled from three double parameters, in the
 * space named by "positionType". The values "world", "local" and "anchor" map to
 * Transform.position, Transform.localPosition and RectTransform.anchoredPosition3D. All five
 * parameters are required, so LoadFromJSON fails if any is missing.
 */
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class SetGameObjectPositionAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            GameObject target = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject(FindStringParameter("target"));
            if (target)
            {
                // JSON numbers arrive as doubles and are narrowed to float for Vector3, so very
                // precise values lose digits.
                Vector3 position = new Vector3((float)FindDoubleParameter("positionX"), (float)FindDoubleParameter("positionY"), (float)FindDoubleParameter("positionZ"));
                string positionType = FindStringParameter("positionType");
                // The match is exact and case-sensitive: any other value, such as "World", leaves
                // the object where it is, with no warning.
                switch (positionType)
                {
                    case "world":
                        target.transform.position = position;
                        break;

                    // localPosition is relative to the parent and equals the world position for
                    // objects with no parent.
                    case "local":
                        target.transform.localPosition = position;
                        break;

                    // anchoredPosition3D is measured from the RectTransform's anchors, so this
                    // branch applies only to UI objects.
                    case "anchor":
                        RectTransform rectTransform = target.GetComponent<RectTransform>();
                        if(rectTransform)
                        {
                            rectTransform.anchoredPosition3D = position;
                        }
                        else
                        {
                            // Only a warning is logged, and the action still finishes normally.
                            Debug.LogWarning("SetGameObjectPositionAction.Execute(): Attempted to set the anchored position of a GameObject that has no RectTransform component.");
                        }
                        break;
                }
            }
            Finish();
            yield return null;
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { 
                "target",
                "positionX",
                "positionY",
                "positionZ",
                "positionType"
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
