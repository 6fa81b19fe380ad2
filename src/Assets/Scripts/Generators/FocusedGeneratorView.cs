/*
 * Drives the detail panel for one selected generator. ShowScreen stores the GeneratorView, fills
 * in its name, shard progress, level icons and costume preview, then spawns one UpgradeView for
 * each upgrade the generator lists. Update calls RefreshView every frame, so shard progress and
 * the spawned upgrades stay current while a generator is focused. The click handlers pass the
 * focused generator out through the events, then rebuild or reorder the upgrade list.
 * HandleCloseClick is the only place that destroys what ShowScreen spawned, so each ShowScreen is
 * paired with a close.
 */
using JalraTra.Core;
using JalraTra.Core.Common;
using JalraTra.Core.VisualScripting;
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FocusedGeneratorView : MonoBehaviour
{
    public delegate void OnInteractDelegate(GeneratorView view);
    public event OnInteractDelegate OnBuyClicked;
    public event OnInteractDelegate OnCollectClicked;

    public delegate void OnBasicInteractDelegate();
    public event OnBasicInteractDelegate OnCloseClicked;

    public delegate void OnInteractDelegateWithQuad(Quadruple.Quad amount);
    public event OnInteractDelegateWithQuad OnHostClicked;

    public delegate void OnUpgradeInteractDelegate(GeneratorView view, UpgradeView upgrade);
    public event OnUpgradeInteractDelegate OnUpgradeClicked;

    [SerializeField]
    private TextMeshProUGUI _GeneratorName;
    [SerializeField]
    private TextMeshProUGUI _GeneratorQuantity;

    [SerializeField]
    private TextMeshProUGUI _ShardsProgress;

    [SerializeField]
    private Image _ShardFillBar;

    [SerializeField]
    private Transform _ShardCurrentContainer;
    [SerializeField]
    private GameObject _ShardCurrentLevelObject;
    [SerializeField]
    private TextMeshProUGUI _ShardCurrentLevel;

    [SerializeField]
    private Transform _ShardPreviewContainer;
    [SerializeField]
    private GameObject _ShardPreviewLevelObject;
    [SerializeField]
    private TextMeshProUGUI _ShardPreviewLevel;
    
    [SerializeField]
    private TextMeshProUGUI _GeneratorShardLevel;

    [SerializeField]
    private ScenarioView _ScenarioView;

    [SerializeField]
    private Transform _UpgradeContainer;
    [SerializeField]
    private GameObject _UpgradePrefab;

    [SerializeField]
    private Transform _Content;
    [SerializeField]
    private Transform _SlideElements;

    [SerializeField] protected GameObject _EarnedCurrencyPrefab;
    [SerializeField] protected Transform _ButtonEarnedContainer;

    [SerializeField] protected Transform _CostumeContainer;
    [SerializeField] protected GameObject _CostumeObject;

    /// <summary>
    /// Set only by ShowScreen; while it is null, RefreshView returns at once, so Update does
    /// nothing before the first ShowScreen.
    /// </summary>
    private GeneratorView _FocusedGenerator;
    /// <summary>
    /// Holds the views made by SpawnUpgrades so they can be refreshed each frame, reordered when
    /// owned, and destroyed on close or after a reset upgrade.
    /// </summary>
    private List<UpgradeView> _SpawnedUpgrades = new List<UpgradeView>();

    // Start is called before the first frame update
    private void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        RefreshView();
    }

    public void HandleHostClick(BaseEventData data)
    {
        // The popup is placed at pointer.position, so this handler relies on receiving pointer
        // event data.
        PointerEventData pointer = data as PointerEventData;

        Quadruple.Quad clickAmount = Singleton<PrideRixSave>.Instance.CurrentScenario.GetHostTapAmount();

        // UI only integration
        GameObject earnedCurrencyObject = Instantiate(_EarnedCurrencyPrefab, Vector3.zero, Quaternion.identity, _ButtonEarnedContainer);
        // The popup is created under _ButtonEarnedContainer and then moved to the tap's screen
        // point; ShowSudsAndKill is given the same amount that listeners receive.
        if (earnedCurrencyObject != null)
        {
            earnedCurrencyObject.transform.position = pointer.position;
            EarnedCurrency earnedCurrency = earnedCurrencyObject.GetComponent<EarnedCurrency>();
            earnedCurrency.ShowSudsAndKill(clickAmount, true);
        }

        // Listeners get the amount; within this class the amount is only displayed, never added to
        // anything.
        if (OnHostClicked != null)
        {
            OnHostClicked(clickAmount);
        }
    }

    public void HandleBuyClick()
    {
        if (OnBuyClicked != null)
        {
            OnBuyClicked(_FocusedGenerator);
        }
    }

    public void HandleCloseClick()
    {
        // Spawned previews and upgrades are destroyed before the slide-out, so the next ShowScreen
        // starts with empty containers; the panel stays active and only moves down by its own
        // height.
        ClearShardPreviews();
        ClearSpawnedUpgrades();
        ShowView(false, false);

        if (OnCloseClicked != null)
        {
            OnCloseClicked();
        }
    }

    public void HandleGetShardsClick()
    {
    }

    public void HandleCollectClicked()
    {
        if (OnCollectClicked != null)
        {
            OnCollectClicked(_FocusedGenerator);
        }
        // Refreshing right after the listeners run shows the new shard count in this frame instead
        // of on the next Update.
        RefreshView();
    }

    public void ShowScreen(GeneratorView view)
    {
        // The generator must be set first, because RefreshView and both spawn calls read it.
        _FocusedGenerator = view;

        _GeneratorName.text = Singleton<StringLocalization>.Instance.GetString(_FocusedGenerator.Data.Info.DisplayName);
        RefreshView();

        SpawnShardPreviews();
        gameObject.SetActive(true);

        SpawnUpgrades();
    }

    public void RefreshView()
    {
        if (_FocusedGenerator == null) //return if insufficient data
        {
            return;
        }

        // Progress counts only within the current level: the shards needed to reach this level are
        // subtracted from both the count and the next threshold. If GetMaxShardsForNextLevel
        // returns 10 for level 1 and 30 for level 2, and the generator has 18 shards at level 2,
        // then levelReq is 10, the text shows 8/20 and the bar fills to 0.4.
        int currentLevel = _FocusedGenerator.Data.Info.GetLevel(_FocusedGenerator.Data.Shards);
        // At level 1 and below there is no lower threshold, so progress counts from zero.
        int levelReq = 0;
        if (currentLevel > 1)
        {
            levelReq = _FocusedGenerator.Data.Info.GetMaxShardsForNextLevel(currentLevel - 1);
        }

        int maxForNext = _FocusedGenerator.Data.Info.GetMaxShardsForNextLevel(currentLevel);
        // A negative threshold marks the last level; the bar is then shown full with a fixed
        // label.
        if (maxForNext >= 0)
        {
            maxForNext -= levelReq;
            int currentShards = _FocusedGenerator.Data.Shards - levelReq;
            _ShardFillBar.fillAmount = (float)currentShards / (float)maxForNext;
            _ShardsProgress.text = "<sprite name=\"Token\">" + currentShards + "/" + maxForNext;
        }
        else
        {
            _ShardFillBar.fillAmount = 1;
            _ShardsProgress.text = "Max Level";
        }

        foreach (UpgradeView upgrade in _SpawnedUpgrades)
        {
            upgrade.RefreshView();
        }
    }

    public void ShowView(bool show, bool instant)
    {
        // The slide distance is the panel's own height: hidden puts _SlideElements one full height
        // below its resting y of 0.
        var rect = (RectTransform)transform;

        if (instant)
        {
            // The instant path also sets local x and z to 0; the tweened path moves only y, over
            // half a second at linear speed.
            _SlideElements.transform.localPosition = new Vector3(0, !show ? -rect.rect.height : 0, 0);
        }
        else
        {
            _SlideElements.DOLocalMoveY(!show ? -rect.rect.height : 0, 0.5f).SetEase(DG.Tweening.Ease.Linear);
        }
    }

    private void SpawnShardPreviews()
    {
        // The preview slot shows the next level, using the icon from
        // GetIconForNextLevel(currentLevel) and the label currentLevel + 1. With no icon the slot
        // is hidden, but the label is still written.
        int currentLevel = _FocusedGenerator.Data.Info.GetLevel(_FocusedGenerator.Data.Shards);
        GameObject icon = _FocusedGenerator.Data.Info.GetIconForNextLevel(currentLevel);
        if (icon != null)
        {
            _ShardPreviewLevelObject.SetActive(true);
            GameObject instance = Instantiate(icon, Vector3.zero, Quaternion.identity, _ShardPreviewContainer);
            instance.transform.localPosition = Vector3.zero;
        }
        else
        {
            _ShardPreviewLevelObject.SetActive(false);
        }

        _ShardPreviewLevel.text = (currentLevel + 1).ToString();

        // The current slot reuses the icon for the step below, so at level 3 it shows
        // GetIconForNextLevel(2). Levels 1 and lower fall back to the base IconPrefab. A null icon
        // leaves the slot empty but does not hide it.
        if (currentLevel > 1)
        {
            icon = _FocusedGenerator.Data.Info.GetIconForNextLevel(currentLevel - 1);
        }
        else
        {
            icon = _FocusedGenerator.Data.Info.IconPrefab;
        }
        if (icon != null)
        {
            GameObject instance = Instantiate(icon, Vector3.zero, Quaternion.identity, _ShardCurrentContainer);
            instance.transform.localPosition = Vector3.zero;
        }

        string levelText = (currentLevel).ToString();
        _ShardCurrentLevel.text = levelText;
        _GeneratorShardLevel.text = levelText;

        // Set up costume stuff
        CostumeDataObject costumeForLevel = _FocusedGenerator.Data.Info.GetCostumeForLevel(currentLevel + 1);

        // The costume shown is the one for the next level, matching the preview slot; its instance
        // has its scale reset to one.
        if(costumeForLevel == null)
        {
            _CostumeObject.SetActive(false);
        }
        else
        {
            _CostumeObject.SetActive(true);
            GameObject instance = Instantiate(costumeForLevel.Icon, Vector3.zero, Quaternion.identity, _CostumeContainer);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;
        }
    }

    private void ClearShardPreviews()
    {
        // Children are destroyed from last to first in the preview, current and costume
        // containers, which clears everything SpawnShardPreviews instantiated.
        if (_ShardPreviewContainer.childCount > 0)
        {
            for (int i = _ShardPreviewContainer.childCount - 1; i >= 0; i--)
            {
                Destroy(_ShardPreviewContainer.GetChild(i).gameObject);
            }
        }

        if (_ShardCurrentContainer.childCount > 0)
        {
            for (int i = _ShardCurrentContainer.childCount - 1; i >= 0; i--)
            {
                Destroy(_ShardCurrentContainer.GetChild(i).gameObject);
            }
        }

        if (_CostumeContainer.childCount > 0)
        {
            for (int i = _CostumeContainer.childCount - 1; i >= 0; i--)
            {
                Destroy(_CostumeContainer.GetChild(i).gameObject);
            }
        }
    }
    
    private void SpawnUpgrades()
    {
        // The scroll content is reset to the top, so the list opens at its first entry.
        Vector3 contentPosition = _Content.localPosition;
        contentPosition.y = 0;
        _Content.localPosition = contentPosition;

        for (int i = 0; i < _FocusedGenerator.Data.Info.Upgrades.Length; i++)
        {

            // Each ID the generator lists is looked up in the scenario's "all" upgrade list; an ID
            // with no match produces no view.
            UpgradeData upgradeDetails = Singleton<PrideRixSave>.Instance.CurrentScenario.Upgrades["all"].Find(x => x.ID == _FocusedGenerator.Data.Info.Upgrades[i]);

            // A reset upgrade is left out once the generator's UpgradeResetLevel is above 0.
            if (upgradeDetails != null && upgradeDetails.Type == UpgradeData.UpgradeType.ResetUpgrades && _FocusedGenerator.Data.UpgradeResetLevel > 0)
            {
                continue;
            }

            if (upgradeDetails != null)
            {
                GameObject instance = Instantiate(_UpgradePrefab, Vector3.zero, Quaternion.identity, _UpgradeContainer);
                if (instance != null)
                {
                    // Each spawned instance is registered for visual scripting under "Upgrade_"
                    // plus the upgrade ID, before its data is set.
                    var register = instance.AddComponent<RegisterForVisualScripting>();
                    register.ID = "Upgrade_" + upgradeDetails.ID;
                    register.GameObject = instance;
                    register.Register();

                    UpgradeView view = instance.GetComponent<UpgradeView>();
                    if (view != null)
                    {                      
                        view.SetData(upgradeDetails, _FocusedGenerator.Data);
                        // This subscription routes every upgrade click through
                        // HandleUpgradeClicked.
                        view.OnClicked += HandleUpgradeClicked;
                        _SpawnedUpgrades.Add(view);
                    }
                }
            }
        }
        // Sorting runs once all views exist, so the sibling order is settled only at this point.
        SortOwnedToBottom();
    }

    private void ClearSpawnedUpgrades()
    {
       
        // Destroying the GameObjects removes the views from the container; the list is cleared
        // afterwards so that Update refreshes no destroyed view.
        for (int i = _SpawnedUpgrades.Count - 1; i >= 0; i--)
        {
            UpgradeView upgrade = _SpawnedUpgrades[i];
            Destroy(upgrade.gameObject);
        }

        _SpawnedUpgrades.Clear();
    }

    private void HandleUpgradeClicked(UpgradeView upgrade)
    {
        // Listeners run before the list is rebuilt or resorted, so any change they make to the
        // generator or scenario data is what the views then read.
        if (OnUpgradeClicked != null)
        {
            OnUpgradeClicked(_FocusedGenerator, upgrade);
        }
        _FocusedGenerator.PlayPerkBuyEffect();

        // A reset upgrade changes which upgrades exist. The whole list is therefore destroyed,
        // refreshed through ForceUpdateUpgrades and spawned again. Any other upgrade only needs
        // reordering and a refresh.
        if (upgrade.Data.Type == UpgradeData.UpgradeType.ResetUpgrades)
        {
            ClearSpawnedUpgrades();
            Singleton<PrideRixSave>.Instance.CurrentScenario.ForceUpdateUpgrades();
            SpawnUpgrades();
        }
        else
        {
            SortOwnedToBottom();
            RefreshView();
        }
    }

    private void SortOwnedToBottom()
    {
        //put all owned at end
        foreach (UpgradeView upgrade in _SpawnedUpgrades)
        {
            // Owned views are moved to the end in list order, so they keep their relative order
            // after all unowned ones; with A owned, B unowned and C owned, the result is B, A, C.
            if (upgrade.IsOwned())
            {
                upgrade.transform.SetAsLastSibling();
            }
        }
    }
}
