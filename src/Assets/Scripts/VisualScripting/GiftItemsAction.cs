/*
 * Adds one of each item named in the "items" JSON array to the current scenario's inventory.
 */
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using System.Collections;
using UnityEngine;

public class GiftItemsAction : Action
{

    public override IEnumerator Execute()
    {
        LitJson.JsonData itemNameData = FindJSONParameter("items");
        // Each entry counts separately, so a name listed twice, as in ["gem", "gem"], is added
        // twice. Entries that are not strings are skipped without error.
        for (int i = 0; i < itemNameData.Count; i++)
        {
            LitJson.JsonData itemNameString = itemNameData[i];

            if (itemNameString.IsString)
            {
                string itemName = (string)itemNameString;
                // Each string entry adds a quantity of 1 to that item.
                Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeInventory(itemName, 1);
            }
        }
        Finish();
        yield break;
    }

    public override bool LoadFromJSON(LitJson.JsonData jsonData)
    {
        string[] requiredTags = { "items" };

        if (ParseParameters(jsonData, requiredTags))
        {
            return true;
        }

        return false;
    }

    public override bool SaveToJSON(LitJson.JsonWriter jsonWriter)
    {
        return true;
    }
}
