/*
 * Builds a scene load request from this action's parameters and passes it to the SceneLoader
 * singleton, finishing right after the request. Only "scene" is required; the loading screen
 * defaults to on, stacking the previous scene defaults to off, and an optional JSON object
 * supplies string key-value pairs for the scene being loaded.
 */
using System.Collections;
using LitJson;
using JalraTra.Core.Common;
using JalraTra.Core.SceneManagement;

namespace JalraTra.Core.VisualScripting
{
    public class LoadSceneAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            SceneLoader.SceneLoadDefinition sceneDefinition = new SceneLoader.SceneLoadDefinition(FindStringParameter("scene"));
            sceneDefinition.ShowLoadingScreen = FindBoolParameter("showLoadingScreen");
            sceneDefinition.StackPreviousScene = FindBoolParameter("stackPreviousScene");

            // Deserialize load parameters to send to the scene being loaded.
            JsonData loadParameters = FindJSONParameter("loadParameters");
            // The default set in LoadFromJSON is an empty JsonData with no type, which is not an
            // object, so this block is skipped when no parameters were given.
            if (loadParameters.IsObject)
            {
                // Keys and values are matched by index, so KeysList[i] is the key of the i-th
                // entry.
                for (int i = 0; i < loadParameters.Count; ++i)
                {
                    JsonData data = loadParameters[i];
                    // Only string values are passed on: for {"level":"3","debug":true}, one
                    // parameter, level = "3", is added and debug is dropped.
                    if (data.IsString)
                    {
                        sceneDefinition.LoadParameters.Add(new SceneLoader.SceneLoadDefinition.LoadParameter(loadParameters.KeysList[i], (string)loadParameters[i]));
                    }
                }
            }

            // This action does not wait for the load to complete; WaitForSceneAction polls the
            // SceneLoader state for that.
            Singleton<SceneLoader>.Instance.LoadScene(sceneDefinition);
            Finish();
            yield return null;
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { "scene" };
            if(ParseParameters(jsonData, requiredParameters))
            {
                ParseParameter(jsonData, "showLoadingScreen", true);
                ParseParameter(jsonData, "stackPreviousScene", false);
                ParseParameter(jsonData, "loadParameters", new JsonData());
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
