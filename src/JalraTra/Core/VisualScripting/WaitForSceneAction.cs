/*
 * Suspends the script until the SceneLoader reports a given state, optionally waiting first until
 * a named scene is current. Both conditions are polled once per frame. "state" is required, and
 * "name" defaults to an empty string, which skips the scene check.
 */
using System;
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using JalraTra.Core.SceneManagement;

namespace JalraTra.Core.VisualScripting
{
    public class WaitForSceneAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            string sceneName = FindStringParameter("name");
            if (!string.IsNullOrEmpty(sceneName))
            {
                // The name comparison is exact and case-sensitive, and the state check below is
                // not reached until it matches, so a state reached while another scene is current
                // does not count.
                while (!Singleton<SceneLoader>.Instance.CurrentScene.SceneName.Equals(sceneName))
                {
                    yield return null;
                }
            }

            SceneLoader.State waitForState = SceneLoader.State.Complete;
            try
            {
                // An unknown or differently cased name is logged, and the Complete default set
                // above is used instead.
                waitForState = (SceneLoader.State)Enum.Parse(typeof(SceneLoader.State), FindStringParameter("state"));
            }
            catch (ArgumentException)
            {
                Logging.Log(Logging.Level.Error, this, "Error when parsing state [" + FindStringParameter("state") + "]");
            }

            // If the loader is already in that state, the loop is skipped and Finish runs at once.
            while (Singleton<SceneLoader>.Instance.CurrentState != waitForState)
            {
                yield return null;
            }
            Finish();
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { "state" };
            if(ParseParameters(jsonData, requiredParameters))
            {
                ParseParameter(jsonData, "name", string.Empty);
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
