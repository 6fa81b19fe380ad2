/*
 * Holds the permanent upgrade list and can reorder it by ID.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class PermanentUpgradeListDataObject : ScriptableObject
{
    public PermanentUpgradeData[] UpgradeList;

    public void SortListByID()
    {
        // Sorts a copy and replaces the array with it; string.CompareTo compares culturally, and a
        // null ID throws.
        List<PermanentUpgradeData> upgradeList = new List<PermanentUpgradeData>(UpgradeList);
        upgradeList.Sort(delegate(PermanentUpgradeData a, PermanentUpgradeData b)
        {
            return (a.ID.CompareTo(b.ID));
        });
        UpgradeList = upgradeList.ToArray();
    }
}
