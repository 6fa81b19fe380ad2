/*
 * Serializable definition of one upgrade. LoadFromJSON fills it from a JSON object, and
 * GetDescription builds its localized description. Loading requires "id" and "target". Each
 * optional key updates its field only when present, so absent keys keep their current values.
 * GetDescription first turns Target into a display name, then fills the placeholders of a per-type
 * localized string. For the two tap types, it also computes the current tap amount and a projected
 * amount from the scenario's multipliers.
 */
using UnityEngine;
using System;
using LitJson;
using JalraTra.Core.Common;
using System.Collections.Generic;

[Serializable]
public class UpgradeData
{
    /// <summary>
    /// Type is parsed from JSON by name, so these member names must match the JSON strings exactly.
    /// Renaming a member breaks loading of existing data.
    /// </summary>
    public enum UpgradeType
    {
        AutoCollect,
        TapMultiplier,
        TapPPSIncrease,
        CooldownMultiplier,
        CurrencyMultiplier,
        ResetUpgrades,
        UseTimeAddition
    }

    public string ID;
    public string Title;

    public GameObject ThumbnailPrefab;

    public UpgradeType Type;
    public string Target;
    /// <summary>
    /// Localization key, used only for "host" and "guest" targets.
    /// </summary>
    public string TargetName = string.Empty;
    public double Value;
    public int UnlockQuantity;

    public double Cost;

    public Color IconColor = Color.white;

    [Range(1, 5)]
    public int PowerLevel = 1;

    /// <summary>
    /// Returns false when "id" or "target" is missing. If only target is missing, ID has already
    /// been assigned, so the object is left partly updated.
    /// </summary>
    public bool LoadFromJSON(JsonData jsonData)
    {
        string idStr = null;
        if (Utils.ParseJson(jsonData, "id", out idStr))
        {
            ID = idStr;

            {
                string targetString = null;

                if (Utils.ParseJson(jsonData, "target", out targetString))
                {
                    Target = targetString;
                }
                else
                {
                    return false;
                }
            }

            {
                double valueNumber = 0;

                if (Utils.ParseJson(jsonData, "value", out valueNumber))
                {
                    Value = valueNumber;
                }
            }

            {
                double costNumber = 0;

                if (Utils.ParseJson(jsonData, "cost", out costNumber))
                {
                    Cost = costNumber;
                }
            }

            {
                string typeName = null;

                if (Utils.ParseJson(jsonData, "type", out typeName))
                {
                    // Enum.Parse is case-sensitive here and throws ArgumentException for an
                    // unknown name instead of returning false.
                    Type = (UpgradeType)Enum.Parse(typeof(UpgradeType), typeName);
                }
            }

            {
                int unlockQuantity = 0;

                if (Utils.ParseJson(jsonData, "unlockQuantity", out unlockQuantity))
                {
                    UnlockQuantity = unlockQuantity;
                }
            }

            {
                string titleStr = null;

                if (Utils.ParseJson(jsonData, "title", out titleStr))
                {
                    Title = titleStr;
                }
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    public string GetDescription(bool owned = false)
    {
        string targetName;

        // "generators" uses the scenario's group name, and "host" or "guest" localize TargetName.
        // "global" uses a fixed word, and any other value is looked up as a generator ID. An
        // unknown ID logs a warning and shows "error".
        switch (Target)
        {
            case "generators":
                targetName = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.GeneratorGroupName;
                break;
            case "host":
            case "guest":
                targetName = Singleton<StringLocalization>.Instance.GetString(TargetName);
                break;
            case "global":
                targetName = "Everything";
                break;
            default:
                GeneratorDataObject generatorData = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.GetGeneratorData(Target);
                if (generatorData != null)
                {
                    targetName = Singleton<StringLocalization>.Instance.GetString(generatorData.DisplayName);
                }
                else
                {
                    Debug.LogWarning("Couldn't find generator named " + Target);
                    targetName = "error";
                }
                break;
        }

        string description = string.Empty;

        switch (Type)
        {
            case UpgradeType.AutoCollect:
                description = Singleton<StringLocalization>.Instance.GetStringWithStringReplacement("string_upgrade_Autocollect_desc", "{itemName}", targetName);
                break;
            case UpgradeType.CooldownMultiplier:
                Dictionary<string, string> cooldownReplacements = new Dictionary<string, string>();

                cooldownReplacements["{itemName}"] = targetName;
                // The value is shown as a percentage, so 0.25 becomes "25". The UseTimeAddition
                // case below formats its value the same way.
                cooldownReplacements["{Value}"] = (Value * 100).ToString();

                description = Singleton<StringLocalization>.Instance.GetStringWithReplacements("string_upgrade_CooldownMultiplier_desc", cooldownReplacements);
                break;
            case UpgradeType.UseTimeAddition:
                Dictionary<string, string> addTimeReplacements = new Dictionary<string, string>();

                addTimeReplacements["{itemName}"] = targetName;
                addTimeReplacements["{Value}"] = (Value * 100).ToString();

                description = Singleton<StringLocalization>.Instance.GetStringWithReplacements("string_upgrade_BathBombs_desc", addTimeReplacements);
                break;
            case UpgradeType.CurrencyMultiplier:
                Dictionary<string, string> cpsReplacements = new Dictionary<string, string>();

                cpsReplacements["{itemName}"] = targetName;
                // Currency multipliers are shown unscaled, so 2 stays "2".
                cpsReplacements["{Value}"] = Value.ToString();

                description = Singleton<StringLocalization>.Instance.GetStringWithReplacements("string_upgrade_CurrencyMultiplier_desc", cpsReplacements);
                break;
            case UpgradeType.TapMultiplier:
                Dictionary<string, string> tapMultiplierReplacements = new Dictionary<string, string>();

                tapMultiplierReplacements["{itemName}"] = targetName;

                ScenarioInstance scenario = Singleton<PrideRixSave>.Instance.CurrentScenario;

                // The current tap amount, filled into {Value2}.
                Quadruple.Quad tapCurrency = scenario.GetHostTapAmount();
                // The tap value with this upgrade's Value folded into the host tap multiplier. A
                // base of 10, no flat bonus, a multiplier of 1 and a Value of 2, with the other
                // multipliers at 1, gives 20.
                Quadruple.Quad basePPS = ((Quadruple.Quad)scenario.Data.HostBaseTapCurrency + scenario.PermanentHostFlatIncrease) * (scenario.HostTapMultiplier * (Quadruple.Quad)Value) * scenario.GlobalCurrencyMultiplier * scenario.PermanentHostTapMultiplier;

                // The bonus-ad multiplier applies only while its expiry time is later than the
                // current time.
                if (scenario.DailyBonusAdsMultiplierExpiryTime > Singleton<PrideRixSave>.Instance.CurrentTime)
                {
                    basePPS *= (Quadruple.Quad)Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BonusAdRewardMultiplier;
                }

                // Adds the share of generator PPS earned per tap. Continuing the example, 20 + 0.1
                // × 500 = 70.
                Quadruple.Quad finalPPS = basePPS + ((scenario.HostPPSIncrease + scenario.PermanentHostPPSIncrease) * scenario.GetGeneratorsPPS(true, false));

                tapMultiplierReplacements["{Value}"] = Value.ToString();

                string symbol;
                string name;
                tapMultiplierReplacements["{Value2}"] = FormattingHelpers.SudCountToString(tapCurrency, out symbol, out name) + symbol;
                // {Value2} holds the current amount and {Value3} the projected amount after the
                // upgrade.
                tapMultiplierReplacements["{Value3}"] = FormattingHelpers.SudCountToString(finalPPS, out symbol, out name) + symbol;

                if (owned)
                {
                    description = Singleton<StringLocalization>.Instance.GetStringWithReplacements("string_upgrade_TapBonusPurchased_desc", tapMultiplierReplacements);
                }
                else
                {
                    description = Singleton<StringLocalization>.Instance.GetStringWithReplacements("string_upgrade_TapMultiplier_desc", tapMultiplierReplacements);
                }
                break;
            case UpgradeType.TapPPSIncrease:
                Dictionary<string, string> tapPPSReplacements = new Dictionary<string, string>();

                tapPPSReplacements["{itemName}"] = targetName;

                ScenarioInstance scenario2 = Singleton<PrideRixSave>.Instance.CurrentScenario;

                Quadruple.Quad tapCurrency2 = scenario2.GetHostTapAmount();
                // Same base as the tap-multiplier case, but without Value, because this upgrade
                // raises the PPS share instead.
                Quadruple.Quad basePPS2 = ((Quadruple.Quad)scenario2.Data.HostBaseTapCurrency + scenario2.PermanentHostFlatIncrease) * scenario2.HostTapMultiplier * scenario2.GlobalCurrencyMultiplier * scenario2.PermanentHostTapMultiplier;

                if (scenario2.DailyBonusAdsMultiplierExpiryTime > Singleton<PrideRixSave>.Instance.CurrentTime)
                {
                    basePPS2 *= (Quadruple.Quad)Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BonusAdRewardMultiplier;
                }

                // Value is a percentage added to the PPS share, so 5 adds 0.05 × generator PPS.
                // With a PPS of 1000 that is 50 more per tap.
                Quadruple.Quad finalPPS2 = basePPS2 + ((scenario2.HostPPSIncrease + (Quadruple.Quad)(Value / 100) + scenario2.PermanentHostPPSIncrease) * scenario2.GetGeneratorsPPS(true, false));

                tapPPSReplacements["{Value}"] = Value.ToString();

                string symbol2;
                string name2;
                // Shows the gain: the projected amount minus the current tap amount.
                tapPPSReplacements["{Value2}"] = FormattingHelpers.SudCountToString(finalPPS2 - tapCurrency2, out symbol2, out name2) + symbol2;

                if (owned)
                {
                    description = Singleton<StringLocalization>.Instance.GetStringWithReplacements("string_upgrade_TapBonusPurchased_desc", tapPPSReplacements);
                }
                else
                {
                    description = Singleton<StringLocalization>.Instance.GetStringWithReplacements("string_upgrade_TapPPSIncrease_desc", tapPPSReplacements);
                }
                break;
        }

        // Types without a case, such as ResetUpgrades, return an empty string.
        return description;
    }
}
