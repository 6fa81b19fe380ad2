/*
 * Asset holding the upgrade list. SortListByID replaces it with a copy ordered by ID string
 * comparison, so "10" precedes "9".
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu()]
public class UpgradeListDataObject : ScriptableObject
{
    public UpgradeData[] UpgradeList;

    public void SortListByID()
    {
        List<UpgradeData> sortedUpgradeList = new List<UpgradeData>(UpgradeList);

        sortedUpgradeList.Sort((a, b) => { return a.ID.CompareTo(b.ID); });

        UpgradeList = sortedUpgradeList.ToArray();
    }
}
