/*
 * Displays one upgrade for a generator and handles buying it with the scenario's currency. SetData
 * must run first: it stores the upgrade and generator, fills in the title, cost and description,
 * and spawns the thumbnail. RefreshView then picks one of three states from the save data: owned,
 * locked until the generator owns enough, or buyable when affordable. HandleClicked spends the
 * cost, records the purchase and raises OnClicked. Ownership is checked against the generator's
 * reset level, so an upgrade bought before a reset shows as unowned again once that level rises.
 */
using JalraTra.Core.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeView : MonoBehaviour
{
    #region Enums
    public delegate void OnClickedDelegate(UpgradeView generator);
    #endregion

    [SerializeField] private Transform _IconContainer;
    [SerializeField] private TextMeshProUGUI _Title;
    [SerializeField] private TextMeshProUGUI _Description;
    [SerializeField] private TextMeshProUGUI _CostText;
    [SerializeField] private GameObject _Cost;
    [SerializeField] private Image _Checkmark;
    [SerializeField] private GameObject _Lock;
    [SerializeField] private StateButton _Button;
    [SerializeField] private OneHitSpineAnimation _SpentSuds;
    private UpgradeData _UpgradeInfo;
    private GeneratorInstance _Generator;
    public event OnClickedDelegate OnClicked;
    /// <summary>
    /// True when the upgrade is not yet owned, whether locked or buyable; RefreshView clears it on
    /// each call before choosing a state.
    /// </summary>
    public bool IsNextUpgrade { get; private set; }
    public UpgradeData Data { get { return _UpgradeInfo; } }

    public void SetData(UpgradeData upgrade, GeneratorInstance generator)
    {
        string suffix = null;
        string name = null;

        _UpgradeInfo = upgrade;
        _Generator = generator;
        // Name and description
        _CostText.text = "<sprite name=\"Suds\"> " + FormattingHelpers.SudCountToString(_Generator.GetUpgradeCost(_UpgradeInfo, _Generator.UpgradeResetLevel), out suffix, out name, false) + suffix;
        _Title.text = Singleton<StringLocalization>.Instance.GetString(_UpgradeInfo.Title);
        // After a reset the title gets a numeral one above the reset level, so reset level 1 shows
        // "II".
        if (_Generator.UpgradeResetLevel > 0)
        {
            _Title.text += " " + FormattingHelpers.IntToRomanNumeral(_Generator.UpgradeResetLevel + 1);
        }
        // IsOwned reads _UpgradeInfo and _Generator, so both must be assigned before this line.
        _Description.text = _UpgradeInfo.GetDescription(IsOwned());
        // Handling Thumnail
        if (upgrade.ThumbnailPrefab != null)
        {
            GameObject model = Instantiate(upgrade.ThumbnailPrefab, Vector3.zero, Quaternion.identity, _IconContainer);

            model.transform.localPosition = Vector3.zero;           
            
            UpgradeIcon upgradeIcon = model.GetComponent<UpgradeIcon>();
            if (upgradeIcon != null)
            {
                upgradeIcon.SetBackground(upgrade.PowerLevel);
                // Override icon color...            
                if (upgrade.Type == UpgradeData.UpgradeType.CurrencyMultiplier)
                {
                    switch (upgrade.Target)
                    {
                        case "host":
                        case "guest":
                        case "all":
                        case "global":
                        case "generators":
                            // These targets keep their own coloring.
                            break;
                        default:
                            upgradeIcon.SetColor(upgrade.IconColor);
                            break;
                    }
                }
            }
        }
       
    }


    // UPDATES THE VIEW AS NEEDED
    public void RefreshView()
    {
        string suffix = null;
        string name = null;
        IsNextUpgrade = false;
        if (IsOwned())
        {
            _Checkmark.gameObject.SetActive(true);
            _Cost.SetActive(false);
            // Owned upgrades stay clickable; HandleClicked then returns early without raising
            // OnClicked.
            _Button.interactable = true;
        }
        else if (_Generator.Owned < _Generator.GetUpgradeUnlockQuantity(_UpgradeInfo, _Generator.UpgradeResetLevel))
        {
            _Checkmark.gameObject.SetActive(false);
            _Cost.SetActive(true);
            _CostText.text = Singleton<StringLocalization>.Instance.GetStringWithIntReplacement("string_PerkPurchase_RequiredLevel", "{value}", _Generator.GetUpgradeUnlockQuantity(_UpgradeInfo, _Generator.UpgradeResetLevel));
            _Button.interactable = false;
            IsNextUpgrade = true;
        }
        else
        {
            _Checkmark.gameObject.SetActive(false);
            _Cost.SetActive(true);
            _CostText.text = "<sprite name=\"Suds\"> " + FormattingHelpers.SudCountToString(_Generator.GetUpgradeCost(_UpgradeInfo, _Generator.UpgradeResetLevel), out suffix, out name, false) + suffix;
            // Buyable only when the cost does not exceed the scenario's current currency.
            _Button.interactable = _Generator.GetUpgradeCost(_UpgradeInfo, _Generator.UpgradeResetLevel) <= Singleton<PrideRixSave>.Instance.CurrentScenario.Currency;
            IsNextUpgrade = true;
        }
    }
    // CHECKS FUNDS, WITHDRAWS, UNLOCKS THE UPGRADE, UPDATES THE VIEW
    public void HandleClicked()
    {
        if (IsOwned())
        {
            return;
        }
            
        // Currency is checked again at click time; when it falls short, nothing is spent but
        // OnClicked is still raised.
        if (Singleton<PrideRixSave>.Instance.CurrentScenario.Currency >= _Generator.GetUpgradeCost(_UpgradeInfo, _Generator.UpgradeResetLevel))
        {
            Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeCurrency(-_Generator.GetUpgradeCost(_UpgradeInfo, _Generator.UpgradeResetLevel));
            // The value passed is one above the reset level, the same bound that IsOwned tests the
            // stored count against.
            Singleton<PrideRixSave>.Instance.CurrentScenario.PurchasedUpgrade(_UpgradeInfo.ID, _Generator.UpgradeResetLevel + 1, true);
            Singleton<PrideRixSave>.Instance.CurrentScenario.AddToDuckyBankPool (1);
            _SpentSuds.ShowAnimation(false);

            // Random.Range with int bounds excludes the maximum, so one of clips 1 through 6
            // plays.
            Singleton<SFXController>.Instance.PlayOneShot("PerkPurchase", "PerkPurchase" + Random.Range(1, 7));
        }

        if (OnClicked != null)
        {
            OnClicked(this);
        }
    }

    public bool IsOwned ()
    {
        // Example: at reset level 0 a count of 1 means owned; at reset level 2 the count must be
        // at least 3.
        return Singleton<PrideRixSave>.Instance.CurrentScenario.GetUpgradeCount(_UpgradeInfo.ID) > _Generator.UpgradeResetLevel;
    }
}
