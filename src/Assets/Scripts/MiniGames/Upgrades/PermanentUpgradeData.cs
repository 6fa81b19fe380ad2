/*
 * Serializable record for one permanent upgrade: its kind, target IDs, value, cost and an
 * inspector-limited power level, listed by PermanentUpgradeListDataObject.
 */
using System;
using Quadruple;
using UnityEngine;

[Serializable]
public class PermanentUpgradeData
{
    /// <summary>
    /// Enum that defines the different types of boosts a permanent upgrade can give
    /// </summary>
    public enum PermanentUpgradeType
    {
        AutoCollect = 0,
        GuestFrequency = 1,
        Discount = 2,
        CooldownMultiplier = 3,
        CurrencyMultiplier = 4,
        TapMultiplier = 5,
        HostFlatIncrease = 6,
        TapPPSIncrease = 7,
        Gacha = 8
    }

    public string ID;
    public string Title;
    public string Description;
    public GameObject ThumbnailPrefab;
    public PermanentUpgradeType Type;

    public string[] Targets;

    public double Value;
    public double Cost;

    /// <summary>
    /// The Range attribute limits inspector editing to 1 through 5; assignments made in code are
    /// not clamped.
    /// </summary>
    [Tooltip("It's not over 9000!"), Range(1, 5)]
    public int PowerLevel = 1;
}
