/*
 * Adds a GameObject to the manager's ID registry when the component starts, and removes the ID
 * when it is destroyed. This lets scripted actions look the object up by a string ID.
 */
using JalraTra.Core.Common;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class RegisterForVisualScripting : MonoBehaviour
    {
        /// <summary>
        /// Object to register. When it is left null, the component's own GameObject is registered
        /// instead, and a warning is logged.
        /// </summary>
        public GameObject GameObject;
        /// <summary>
        /// Registry key. An empty ID makes both Register and Unregister do nothing.
        /// </summary>
        public string ID;

        #region Unity Overrides

        private void Start()
        {
            // Registers only if the manager already exists. Otherwise Register must be called
            // again once it does.
            if (Singleton<VisualScriptingManager>.Initialized)
            {
                Register();
            }
        }

        private void OnDestroy()
        {
            Unregister();
        }

        #endregion

        #region Public Methods

        public void Register()
        {
            if (!string.IsNullOrEmpty(ID))
            {
                if (GameObject == null)
                {
                    Debug.LogWarning("Use the GameObject property in RegisterForVisualScripting [" + gameObject.name + "].", this);
                    Singleton<VisualScriptingManager>.Instance.RegisterForVisualScripting(ID, gameObject);
                }
                else
                {
                    Singleton<VisualScriptingManager>.Instance.RegisterForVisualScripting(ID, GameObject);
                }
            }
        }

        public void Unregister()
        {
            // Skips removal when the manager is not initialized. The manager ignores IDs it does
            // not hold.
            if (!string.IsNullOrEmpty(ID) && Singleton<VisualScriptingManager>.Initialized)
            {
                Singleton<VisualScriptingManager>.Instance.UnregisterForVisualScripting(ID);
            }
        }

        #endregion
    }
}
