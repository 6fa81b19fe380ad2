using System;
using UnityEngine;

[CreateAssetMenu]
public class ScenarioDataObject : ScriptableObject
{
    [Serializable]
    public class DraggableBonusData
    {
        public string ID;
        public double BaseCooldown;
        public double BaseUseMultiplier;
        public double BoostChance;
    }

    // Scenario Info
    public string ID;
    public string SceneName;
    public string CurrencyID = string.Empty;

    // Scenario Bonus
    public double StartingCurrency;
    public double StartingPremiumCurrency;
    public float HostCooldownTime;
    public double HostBaseTapCurrency = 1;

    // Flybys 
    /// <summary>
    /// The minimum amount of time (in seconds) before the current flyby completes before starting next
    /// </summary>
    public double MinGuestCooldownTime;
    /// <summary>
    /// The maximum amount of time (in seconds) before starting the next flyby offscreen after completing the previous's duration.
    /// </summary>
    public double MaxGuestCooldownTime;
    /// <summary>
    /// The minimum amount of time (in seconds) before starting the next flyby after finishing the previous one's fly-in animation.
    /// </summary>
    public double MinGuestAppearTime;
    /// <summary>
    /// The maximum amount of time (in seconds) before starting the next flyby after finishing the previous one's fly-in animation.
    /// </summary>
    public double MaxGuestAppearTime;

    // Taptime
    /// <summary>
    /// The interval in seconds that the displayed currency total should update
    /// </summary>
    public float DisplayedCurrencyIncreaseInterval = 1f;

    // Generators
    public GeneratorDataObject[] Generators;

    // Gachas
    public GachaDataObject[] Gachas;

    // Costumes
    [SerializeField]
    public CostumeDataObject[] Costumes;

    // Upgrades
    [SerializeField]
    public UpgradeListDataObject Upgrades;
    [SerializeField]
    public PermanentUpgradeListDataObject PermanentUpgrades;

    [SerializeField]
    public FlybyDataList FlybyData;

    [SerializeField]
    public BlitzDataObject BlitzData;

    [SerializeField]
    public TapTimeDataObject TapTimeData;

    public string HostName;
    
    public string GeneratorGroupName;
    
    /// <summary>
    /// Of these prestige values, only PrestigeCost and PrestigeCostMultiplier are read in this
    /// class, by GetPrestigeCost.
    /// </summary>
    public double PrestigePPSRequirement;
    public double PrestigeCost;
    public double PrestigeDivisor;
    public double PrestigeCostMultiplier;
    
    // Ad Bonus
    public double MaxBonusAdRewardTime;
    public double BonusAdRewardTime;
    public double BonusAdRewardMultiplier;
    public double TimeUntilReturnDoubleAd;

    // Ghost Launcher
    public double TimeUntilGhostsMinigame;

    public string TutorialName;

    /// <summary>
    /// Linear search; the first generator whose ID matches wins, so duplicate IDs shadow later
    /// entries. Returns null when none matches.
    /// </summary>
    public GeneratorDataObject GetGeneratorData(string id)
    {
        for (int i = 0; i < Generators.Length; i++)
        {
            if (Generators[i].ID == id)
            {
                return Generators[i];
            }
        }

        return null;
    }
    /// <summary>
    /// Same lookup for gachas: first match by ID, null when absent.
    /// </summary>
    public GachaDataObject GetGachaData(string id)
    {
        for (int i = 0; i < Gachas.Length; i++)
        {
            if (Gachas[i].ID == id)
            {
                return Gachas[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Cost grows linearly with prestige currency held. With PrestigeCost 100,
    /// PrestigeCostMultiplier 0.5 and prestigeCurrency 4 the result is 100 × (1 + 2) = 300. The
    /// double converts to Quad on return.
    /// </summary>
    public Quadruple.Quad GetPrestigeCost(double prestigeCurrency)
    {
        return PrestigeCost * (1 + PrestigeCostMultiplier * prestigeCurrency);
    }
}
