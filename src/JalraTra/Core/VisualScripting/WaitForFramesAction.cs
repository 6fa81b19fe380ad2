/*
 * Delays the script by the number of frames in the required "frames" parameter. Each yield of null
 * suspends the coroutine for one frame, so for frames = 3 the loop yields three times before
 * Finish.
 */
using System.Collections;
using LitJson;

namespace JalraTra.Core.VisualScripting
{
    public class WaitForFramesAction : Action
    {
        #region Public methods

        public override IEnumerator Execute()
        {
            int frameCount = FindIntParameter("frames");
            // Zero or negative counts skip the loop, so Finish runs without yielding.
            while(frameCount > 0)
            {
                --frameCount;
                yield return null;
            }
            Finish();
        }

        public override bool LoadFromJSON(JsonData jsonData)
        {
            string[] requiredParameters = { 
                "frames"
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
