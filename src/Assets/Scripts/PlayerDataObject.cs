/*
 * Holds the current income and round-trips this object's serialized fields through Unity's
 * JsonUtility, overwriting in place on load.
 */
using UnityEngine;

public class PlayerDataObject : ScriptableObject
{
    public float CurrentIncome = 0;

    public string ToJSON()
    {
        return JsonUtility.ToJson(this);
    }

    public void FromJson(string json)
    {
        JsonUtility.FromJsonOverwrite(json, this);
    }
}
