/*
 * Lets a Unity event or another component start the state machine described by a JSON text asset,
 * through the shared manager.
 */
using JalraTra.Core.Common;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class ExecuteFromTextAsset : MonoBehaviour
    {
        public void Execute(TextAsset textAsset)
        {
            Singleton<VisualScriptingManager>.Instance.ExecuteFromTextAsset(textAsset);
        }
    }
}
