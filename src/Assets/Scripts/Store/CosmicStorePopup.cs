/*
 * Shows a popup of permanent upgrades that are bought with prestige currency. OpenPopup resets the
 * content position and writes the earned amount, then opens the view. It spawns one
 * PermanentUpgradeView for each non-null upgrade and subscribes to its clicks, then refreshes the
 * totals and moves owned upgrades to the bottom. A click on an upgrade refreshes and re-sorts the
 * list. ClosePopup destroys the spawned views. Nothing clears _SpawnedUpgrades except ClosePopup,
 * so a second OpenPopup without a close adds another full set of views.
 */
using System.Collections.Generic;
using UnityEngine;
using JalraTra.Core.Common;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Quadruple;

public class CosmicStorePopup : MonoBehaviour
{
    [SerializeField]
    private Popup _PopupView = null;
    [SerializeField]
    private bool _Preview = false;

    [SerializeField]
    private TextMeshProUGUI _EarnedPrestige = null;
    [SerializeField]
    private TextMeshProUGUI _TotalPrestige = null;
    [SerializeField]
    private Transform _UpgradeContainer = null;
    [SerializeField]
    private GameObject _UpgradePrefab = null;
    [SerializeField]
    private Transform _Content = null;
    [SerializeField]
    private Button _CloseButton = null;

    [SerializeField]
    private bool _Earned = false;

    private GeneratorInstance _Generator = null;
    private double _EarnedAmount;

    private List<PermanentUpgradeView> _SpawnedUpgrades = new List<PermanentUpgradeView>();

    // Update is called once per frame
    public void Update()
    {

    }

    public void OpenPopup(double earnedPrestigeCurrency)
    {

        // Puts the content back at y = 0 every time the popup opens.
        Vector3 vec = _Content.localPosition;
        vec.y = 0;
        _Content.localPosition = vec;
        string symbol;
        string name;
        // The formatter returns the number text and passes out its unit symbol, which is appended
        // below; the name output is not used here.
        var valStr = FormattingHelpers.SudCountToString((Quad)earnedPrestigeCurrency, out symbol, out name);

        // _Earned picks between the "earned" wording and the "you'll earn" preview wording.
        _EarnedPrestige.text = Singleton<StringLocalization>.Instance.GetStringWithStringReplacement(!_Earned ? "string_PrestigePreview_YoullEarn" : "string_CosmicPopup_EarnedAmount", "{value}", "<sprite name=\"Golden\">" + valStr + symbol);
        _EarnedAmount = earnedPrestigeCurrency;

        _PopupView.OpenPopup();

        for (int i = 0; i < Singleton<PrideRixSave>.Instance.CurrentScenario.Data.PermanentUpgrades.UpgradeList.Length; i++)
        {
            PermanentUpgradeData upgradeData = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.PermanentUpgrades.UpgradeList[i];

            if(upgradeData != null)
            {
                // In preview mode, upgrades the scenario already owns are left out. Outside
                // preview, every non-null upgrade is listed.
                if (!_Preview || !Singleton<PrideRixSave>.Instance.CurrentScenario.HasPermanentUpgrade(upgradeData.ID))
                {
                    GameObject obj = Instantiate(_UpgradePrefab, Vector3.zero, Quaternion.identity, _UpgradeContainer);
                    if (obj != null)
                    {
                        PermanentUpgradeView upgradeView = obj.GetComponent<PermanentUpgradeView>();
                        if (upgradeView != null)
                        {
                            upgradeView.SetData(upgradeData, _Preview);
                            // The subscription lasts as long as the view does; ClearSpawned
                            // destroys the views on close.
                            upgradeView.OnClicked += HandleUpgradeClicked;
                            _SpawnedUpgrades.Add(upgradeView);
                        }
                    }
                }
            }
        }

        RefreshView();
        // Sorting runs after all views exist, so owned ones start at the bottom.
        SortOwnedToBottom();
    }

    public bool IsOpen()
    {
        return _PopupView.IsOpen;
    }

    public void ClosePopup()
    {
        _PopupView.ClosePopup();
        // Closing also destroys the spawned views, so the next OpenPopup rebuilds them from the
        // current data.
        ClearSpawned();
    }

    public void HandleCloseClick()
    {
        ClosePopup();
    }

    public void RefreshView()
    {
        string symbol;
        string name;
        string currencyAmount = "<sprite name=\"Golden\">" + FormattingHelpers.SudCountToString((Quad)Singleton<PrideRixSave>.Instance.CurrentScenario.PrestigeCurrency, out symbol, out name);

        _TotalPrestige.text = currencyAmount + symbol;

        foreach (var upgrade in _SpawnedUpgrades)
        {
            upgrade.RefreshView();
        }
    }

    private void ClearSpawned()
    {
        // Destroy takes effect at the end of the frame. The list is then emptied so later
        // refreshes do not touch destroyed views.
        for (var iterator = _SpawnedUpgrades.Count - 1; iterator >= 0; iterator--)
        {
            var upgrade = _SpawnedUpgrades[iterator];
            Destroy(upgrade.gameObject);
        }

        _SpawnedUpgrades.Clear();
    }

    private void HandleUpgradeClicked(PermanentUpgradeView upgrade)
    {
        RefreshView();

        SortOwnedToBottom();
    }

    private void SortOwnedToBottom()
    {
        List<UpgradeView> unownedUpgrades = new List<UpgradeView>();
        foreach (var upgrade in _SpawnedUpgrades)
        {
            // Each owned view is moved to the end in list order. For A (owned), B, C (owned), the
            // order becomes B, A, C, so unowned views keep their relative order.
            if (upgrade.IsOwned())
            {
                upgrade.transform.SetAsLastSibling();
            }
        }
    }
}
