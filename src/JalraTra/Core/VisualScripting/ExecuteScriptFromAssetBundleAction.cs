/*
 * Loads a text asset and hands it to the VisualScriptingManager to run as a script, then finishes
 * right after that call. The path is built from two required parameters and is loaded through
 * Resources, not through an AssetBundle API.
 */
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class ExecuteScriptFromAssetBundleAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            // For assetBundleName "scripts" and assetName "intro", the Resources path is
            // "scripts/intro"; Resources.Load returns null when nothing exists there.
            TextAsset scriptFile = Resources.Load<TextAsset>(FindStringParameter("assetBundleName") + "/" + FindStringParameter("assetName"));
            Singleton<VisualScriptingManager>.Instance.ExecuteFromTextAsset(scriptFile);
            Finish();
            yield return null;
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { 
                "assetBundleName",
                "assetName"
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
