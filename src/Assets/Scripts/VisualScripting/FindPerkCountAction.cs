/*
 * Stores the current scenario's count of purchased upgrades as the result "value" and finishes at
 * once.
 */
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using System.Collections;

public class FindPerkCountAction : Action
{

    public override IEnumerator Execute()
    {
        // The count is read from the save when Execute runs, not when the action is loaded.
        int perks = Singleton<PrideRixSave>.Instance.CurrentScenario.GetPurchasedUpgradeCount();
        AddResult("value", perks);
        Finish();
        yield break;
    }

    public override bool LoadFromJSON(LitJson.JsonData jsonData)
    {
        return false;
    }

    public override bool SaveToJSON(LitJson.JsonWriter jsonWriter)
    {
        return true;
    }
}
