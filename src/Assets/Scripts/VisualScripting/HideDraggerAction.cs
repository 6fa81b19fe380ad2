/*
 * Hides the TutorialDragger singleton and finishes at once. It takes no parameters, so loading
 * always succeeds, and saving writes nothing.
 */
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using System.Collections;

public class HideDraggerAction : Action
{

    public override IEnumerator Execute()
    {
        Singleton<TutorialDragger>.Instance.Hide();
        Finish();
        yield break;
    }

    public override bool LoadFromJSON(LitJson.JsonData jsonData)
    {
        return true;
    }

    public override bool SaveToJSON(LitJson.JsonWriter jsonWriter)
    {
        return true;
    }
}
