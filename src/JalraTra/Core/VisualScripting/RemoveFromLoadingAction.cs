/*
 * Tells the SceneLoader to remove a loading state, parsed by enum name from the optional "state"
 * parameter. LoadFromJSON always succeeds and falls back to "Activating", so the action has no
 * required parameters.
 */
using System;
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using JalraTra.Core.SceneManagement;

namespace JalraTra.Core.VisualScripting
{
    public class RemoveFromLoadingAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            SceneLoader.State state = SceneLoader.State.Activating;
            try
            {
                // Enum.Parse is case-sensitive here, so "activating" throws, is logged, and the
                // Activating default set above is used. ArgumentNullException is also an
                // ArgumentException, so a null string lands in the same catch.
                state = (SceneLoader.State)Enum.Parse(typeof(SceneLoader.State), FindStringParameter("state"));
            }
            catch (ArgumentException)
            {
                Logging.Log(Logging.Level.Error, this, "Error when parsing state [" + FindStringParameter("state") + "]");
            }
            // This call runs even after a parse failure, using the fallback state.
            Singleton<SceneLoader>.Instance.RemoveFromLoading(state);
            Finish();
            yield return null;
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            ParseParameter(jsonData, "state", "Activating");
            return true;
        }

        public override bool SaveToJSON(JsonWriter jsonWriter)
        {
            return true;
        }

        #endregion
    }
}
