/*
 * Lists permanent upgrades in the cosmic store tab. Init subscribes to the tab view's clicks. Each
 * tab click builds the upgrade cells when this tab is selected, destroys them otherwise, and then
 * refreshes the prestige currency labels. Clicking a cell opens the info popup with the cell's
 * title, description and icon, and Loaded records whether cells currently exist.
 */
using JalraTra.Core.Common;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CosmicStoreTabView : MonoBehaviour
{
    [SerializeField]
    private Transform _UpgradesContainer;

    [SerializeField]
    private CosmicStoreTabUpgradeView _UpgradePrefab;

    [SerializeField]
    private CosmicUpgradeInfoView _InfoView;

    [SerializeField]
    private GameObject _Background;

    [SerializeField]
    private StoreTabView _TabView;

    private List<CosmicStoreTabUpgradeView> _SpawnedUpgrades = new List<CosmicStoreTabUpgradeView>();

    [SerializeField]
    private bool _DisplayUnowned;

    [SerializeField]
    private TextMeshProUGUI _PrestigeCurrency;

    [SerializeField]
    private TextMeshProUGUI _IncreaseText;

    public bool Loaded { get; private set; }

    public void Init()
    {
        if (_TabView != null)
        {
            _TabView.OnButtonClick += HandleTabClick;
        }
    }

    public void LoadButtons(bool b)
    {
        // Loading twice or unloading twice does nothing, so clicks on other tabs don't rebuild the
        // list.
        if (b && Loaded || !b && !Loaded)
        {
            return;
        }

        if (_UpgradePrefab != null && _UpgradesContainer != null)
        {
            if (b)
            {
                var scenario = Singleton<PrideRixSave>.Instance.CurrentScenario;
                foreach (var upgradeData in scenario.Data.PermanentUpgrades.UpgradeList)
                {
                    CosmicStoreTabUpgradeView cosmicStoreTabUpgradeView = null;
                    var ownUpgrade = scenario.HasPermanentUpgrade(upgradeData.ID);
                    // Unowned upgrades get a cell only when _DisplayUnowned is set, and those
                    // cells are made non-interactable.
                    if (ownUpgrade || _DisplayUnowned)
                    {
                        cosmicStoreTabUpgradeView = Instantiate(_UpgradePrefab, _UpgradesContainer, false);
                    }
                    if (cosmicStoreTabUpgradeView != null)
                    {
                        cosmicStoreTabUpgradeView.SetData(upgradeData);
                        cosmicStoreTabUpgradeView.SetInteractable(ownUpgrade);

                        cosmicStoreTabUpgradeView.OnClick += HandleUpgradeClicked;
                        _SpawnedUpgrades.Add(cosmicStoreTabUpgradeView);

                    }
                }
            }
            else
            {
                foreach (var upgradeView in _SpawnedUpgrades)
                {
                    Destroy(upgradeView.gameObject);
                }

                _SpawnedUpgrades.Clear();
            }

            // Loaded changes only when both references are set; otherwise it keeps its value and
            // the error is logged.
            Loaded = b;
        }
        else
        {
            Debug.Log("CosmicStoreTabView Error: Prefab not referenced");
        }
    }

    public void HandleScrollMove(Vector2 movement)
    {

    }

    public void HandleUpgradeClicked(CosmicStoreTabUpgradeView upgrade)
    {
        DisplayDescription(upgrade.Data.Title, upgrade.Data.Description, upgrade.Icon);
    }

    public void HandleTabClick(string tab, bool result)
    {
        // Any tab click other than a successful click on this tab unloads the cells.
        LoadButtons(tab == _TabView.TabName && result);

        // The currency is truncated to an int, e.g. 12.9 shows as 12.
        _PrestigeCurrency.text = "<sprite name=\"Golden\">" + (int)Singleton<PrideRixSave>.Instance.CurrentScenario.PrestigeCurrency;
        // The localized text has "{amount}" replaced with the same truncated currency value.
        _IncreaseText.text = Singleton<StringLocalization>.Instance.GetStringWithIntReplacement("string_Store_CosmicTabDescription", "{amount}", (int)Singleton<PrideRixSave>.Instance.CurrentScenario.PrestigeCurrency);
    }

    private void DisplayDescription(string title, string desc, GameObject thumbnail)
    {
        if (_InfoView != null)
        {
            _InfoView.RefreshView(title, desc, thumbnail);
        }
    }
}
