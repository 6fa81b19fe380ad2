/*
 * A popup that shows one generator's name, count, output, completion time, shard level and upgrade
 * list. OpenPopup stores the generator, resets the content scroll and opens the view. It then
 * creates an UpgradeView for each upgrade ID found in the scenario's "all" list, spawns the icon
 * and calls RefreshView. RefreshView reads everything from the generator again, so upgrade clicks
 * and shard gains only need to call it. ClosePopup destroys what OpenPopup created, so the next
 * opening starts empty.
 */
using System.Collections.Generic;
using JalraTra.Core.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeScreenPopup : MonoBehaviour
{
    [SerializeField] private Popup _PopupView = null;
    [SerializeField] private TextMeshProUGUI _GeneratorName = null;
    [SerializeField] private TextMeshProUGUI _GeneratorQuantity = null;
    [SerializeField] private TextMeshProUGUI _GeneratorPPS = null;
    [SerializeField] private TextMeshProUGUI _GeneratorCompletionTime = null;
    [SerializeField] private Transform _GeneratorIconContainer = null;
    [SerializeField] private TextMeshProUGUI _GeneratorLevel = null;
    [SerializeField] private GameObject _Pins = null;
    [SerializeField] private TextMeshProUGUI _ShardsProgress = null;
    [SerializeField] private Image _ShardFillBar = null;
    [SerializeField] private Transform _UpgradeContainer = null;
    [SerializeField] private GameObject _UpgradePrefab = null;
    [SerializeField] private Button _CloseButton = null;
    [SerializeField] private Transform _Content = null;

    /// <summary>
    /// Null until OpenPopup runs, and RefreshView dereferences it, so RefreshView must not run
    /// before OpenPopup.
    /// </summary>
    private GeneratorInstance _Generator = null;
    private GeneratorIcon _SpawnedIcon = null;

    /// <summary>
    /// The popup owns these views; ClearSpawned destroys them on close.
    /// </summary>
    private List<UpgradeView> _SpawnedUpgrades = new List<UpgradeView>();

    public void Update()
    {
    }

    public void OpenPopup(GeneratorInstance generator)
    {
        _Generator = generator;

        Vector3 viewportStart = _Content.localPosition;
        // Setting y to 0 puts the scrolling content back at its start offset on each opening.
        viewportStart.y = 0;
        _Content.localPosition = viewportStart;

        _PopupView.OpenPopup();

        for (int i = 0; i < generator.Info.Upgrades.Length; ++i)
        {
            // Upgrade IDs that are missing from the "all" list are skipped and get no view.
            UpgradeData upgradeData = PrideRixSave.Instance.CurrentScenario.Upgrades["all"].Find(x => x.ID == generator.Info.Upgrades[i]);
            if (upgradeData != null)
            {
                GameObject go = Instantiate(_UpgradePrefab, Vector3.zero, Quaternion.identity, _UpgradeContainer);
                if (go != null)
                {
                    UpgradeView upgradeView = go.GetComponent<UpgradeView>();
                    if (upgradeView != null)
                    {
                        upgradeView.SetData(upgradeData, generator);
                        upgradeView.OnClicked += HandleUpgradeClicked;
                        _SpawnedUpgrades.Add(upgradeView);
                    }
                }
            }
        }

        int timeWarps = PrideRixSave.Instance.CurrentScenario.GetInventoryAmount("TimeWarp");
        _SpawnedIcon = Instantiate(generator.Info.IconPrefab, _GeneratorIconContainer).GetComponent<GeneratorIcon>();

        RefreshView();
    }

    public bool IsOpen()
    {
        return _PopupView.IsOpen;
    }

    public void ClosePopup()
    {
        _PopupView.ClosePopup();
        ClearSpawned();
    }

    public void HandleCloseClick()
    {
        ClosePopup();
    }

    public void RefreshView()
    {
        _GeneratorName.text = StringLocalization.Instance.GetString(_Generator.Info.DisplayName);
        _GeneratorQuantity.text = "x" + _Generator.Owned;
        
        string name = null;
        string symbol = null;
        // Under 0.1 seconds per cycle the label shows a per-second rate with " /s"; otherwise it
        // shows the amount from one cycle.
        if (_Generator.GetCompletionTime() < 0.1d)
        {
            _GeneratorPPS.text = FormattingHelpers.SudCountToString(_Generator.GetProductionPerSecond(), out symbol, out name) + " /s";
        }
        else
        {
            _GeneratorPPS.text = FormattingHelpers.SudCountToString(PrideRixSave.Instance.CurrentScenario.GetProductionAmount(_Generator.Info.ID), out symbol, out name);
        }
        
        _GeneratorCompletionTime.text = FormattingHelpers.TimeToString(_Generator.GetCompletionTime());

        int level = _Generator.Info.GetLevel(_Generator.Shards);
        // levelBegin is the shard threshold of the level already reached, so the bar shows
        // progress within the current level. Example: level 2 starts at 10 and the next at 25;
        // with 16 shards that gives 6/15 and a fill of 0.4.
        int levelBegin = 0;
        if (level > 1)
        {
            levelBegin = _Generator.Info.GetMaxShardsForNextLevel(level - 1);
        }

        _GeneratorLevel.text = string.Empty + level;

        int maxShards = _Generator.Info.GetMaxShardsForNextLevel(level);
        // A negative maximum means there is no next level, so the bar shows full with the
        // max-level text and the pins hidden.
        if (maxShards >= 0)
        {
            maxShards -= levelBegin;
            int currentShards = _Generator.Shards - levelBegin;

            _ShardFillBar.fillAmount = (float)currentShards / (float)maxShards;

            _ShardsProgress.text = currentShards + "/" + maxShards;
            _Pins.SetActive(true);
        }
        else
        {
            _ShardFillBar.fillAmount = 1;
            _ShardsProgress.text = StringLocalization.Instance.GetString("string_ShardProgress_MaxLevel");
            _Pins.SetActive(false);
        }

        foreach (UpgradeView upgradeView in _SpawnedUpgrades)
        {
            upgradeView.RefreshView();
        }

        if (_SpawnedIcon != null)
        {
            _SpawnedIcon.SetColor(_Generator.CurrentColor);
        }
    }

    /// <summary>
    /// Adds one shard and lets the generator update its upgrades before the redraw, so the upgrade
    /// views show the new state.
    /// </summary>
    public void HandleGetShardClicked()
    {
        _Generator.AddShards(1);
        _Generator.UpdateUpgrades();

        RefreshView();
    }

    /// <summary>
    /// Destroys every spawned upgrade object, then empties the list. The icon reference is set to
    /// null so RefreshView skips it.
    /// </summary>
    private void ClearSpawned()
    {
        for (int i = _SpawnedUpgrades.Count - 1; i >= 0; --i)
        {
            UpgradeView view = _SpawnedUpgrades[i];
            Destroy(view.gameObject);
        }

        _SpawnedUpgrades.Clear();

        if (_SpawnedIcon != null)
        {
            Destroy(_SpawnedIcon.gameObject);
            _SpawnedIcon = null;
        }
    }

    /// <summary>
    /// Any upgrade click redraws the whole popup, which refreshes every upgrade view as well.
    /// </summary>
    private void HandleUpgradeClicked(UpgradeView upgrade)
    {
        RefreshView();
    }
}
