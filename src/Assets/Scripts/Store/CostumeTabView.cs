/*
 * Builds the costume grid for the store tab and keeps it in step with the current scenario's save
 * data. When the tab opens, one CostumeView is spawned per scenario costume except the golden one,
 * which has its own widgets and is awarded once every counted costume is owned. A card click
 * reaches HandleUpgradeClicked, which equips or buys the costume through the save and then resyncs
 * every card. SynchWithData only flags cards, and Update redraws the flagged ones each frame. Init
 * must run before Update does anything, and the on-screen outfit is swapped only in
 * HandleStoreClose.
 */
using JalraTra.Core.Common;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class CostumeTabView : MonoBehaviour
{
    #region Public Fields

    /// <summary>
    /// Read from the save on every access, so it follows equip changes made anywhere.
    /// </summary>
    public CostumeDataObject EquippedCostumeData { get { return Singleton<PrideRixSave>.Instance.CurrentScenario.HostEquippedCostume; } }
    /// <summary>
    /// Mirrors the argument of the last LoadButtons call.
    /// </summary>
    public bool ButtonsLoaded { get; private set; }

    [System.NonSerialized]
    public List<CostumeView> SpawnedCostumes = new List<CostumeView>();

    [SerializeField]
    private ScenarioView _Scenario;
    [SerializeField]
    private StoreTabView _TabView;
    [SerializeField]
    private RoiOutfitSwitcher _OutfitSwitcher;
    [SerializeField]
    private RectTransform _CostumeContainer;
    [SerializeField]
    private GameObject _CostumePrefab;

    [SerializeField]
    [Header("Golden Roi")]
    private TextMeshProUGUI _GoldenRoiDescriptionString;
    [SerializeField]
    private TextMeshProUGUI _GoldenRoiUnlockedDescriptionString;
    [SerializeField]
    private TextMeshProUGUI _GoldenRoiProgressCurrentString;
    [SerializeField]
    private TextMeshProUGUI _GoldenRoiProgressTotalString;
    [SerializeField]
    private GameObject _GoldenRoiProgressObject;
    /// <summary>
    /// Shown only while the golden costume is owned and equipped.
    /// </summary>
    [SerializeField]
    private GameObject[] _GoldenRoiSelectedObjects;

    #endregion Public Fields

    #region Public Methods

    public void Update()
    {
        if (_Initialized)
        {
            // Redraws only the cards that SynchWithData flagged, so a state change shows on the
            // next frame.
            SpawnedCostumes.ForEach((x) => { if (x.ShouldRefresh) { x.RefreshView(); } });
            if (_CostumeViewToFocus != null)
            {
                var rect = (RectTransform)_CostumeViewToFocus.transform;
                var pos = rect.anchoredPosition;
                // A zero position counts as not yet laid out, so focusing is retried on the next
                // frame.
                if (pos != Vector2.zero)
                {
                    var offset = (RectTransform)_Content.parent;
                    // Moves the content by the opposite of the card's vertical offset and resets
                    // x; a card at y = -300 gives a content position of (0, 300).
                    var correct = new Vector2(0, -pos.y);
                    // Focus is cleared only once the content already sits at the target, so the
                    // position is set in one frame and confirmed in a later one.
                    if (_Content.anchoredPosition == correct)
                    {
                        _CostumeViewToFocus = null;
                    }
                    else
                    {
                        _Content.anchoredPosition = correct;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Passing true spawns, wires, sorts and refreshes the golden widgets; passing false destroys
    /// every spawned card and empties the list.
    /// </summary>
    private void LoadButtons(bool b)
    {
        if (b)
        {
            var scenario = Singleton<PrideRixSave>.Instance.CurrentScenario;

            foreach (var costume in scenario.Data.Costumes)
            {
                // The golden costume never gets a card; RefreshGoldenRoi drives its widgets.
                if (costume.ID == GOLDEN_ROI_COSTUME_ID) { continue; }
                var spawned = Instantiate(_CostumePrefab, _CostumeContainer.transform);
                var cv = spawned.GetComponent<CostumeView>();
                if (cv != null)
                {
                    if(costume != null)
                    {
                        // Registers the prefab's first child under "Costume_" plus the ID, e.g.
                        // "Costume_abc" for ID "abc".
                        var register = spawned.AddComponent<JalraTra.Core.VisualScripting.RegisterForVisualScripting>();
                        register.ID = "Costume_"+costume.ID;
                        register.GameObject = spawned.transform.GetChild(0).gameObject;
                        register.Register();
                    }
                    cv.SetData(costume);
                    // Removing before adding keeps a single subscription per card.
                    cv.OnClick -= HandleUpgradeClicked;
                    cv.OnClick += HandleUpgradeClicked;
                    SpawnedCostumes.Add(cv);
                }
                else
                {
                    // A prefab with no CostumeView is discarded and the loop goes on to the next
                    // costume.
                    Destroy(spawned);
                }

                // A pending focus request is consumed by the first costume whose ID matches it.
                if (!string.IsNullOrEmpty(FocusCostume))
                {
                    if (costume.ID == FocusCostume)
                    {
                        _CostumeViewToFocus = cv;
                        FocusCostume = null;
                    }
                }
            }
            // Sorting runs after every card exists. The golden check comes after it because it
            // reads the Owned flags that SetData set.
            SortOwnedCostumes();

            RefreshGoldenRoi();
        }
        else
        {
            foreach (var i in SpawnedCostumes)
            {
                Destroy(i.gameObject);
            }
            SpawnedCostumes.Clear();
        }

        ButtonsLoaded = b;
    }

    /// <summary>
    /// Counts the cards that are not hidden until owned and grants the golden costume when all of
    /// them are owned. With 5 counted and 5 owned, ownership is written and saved. With no counted
    /// cards, 0 equals 0 and the costume is granted as well.
    /// </summary>
    private void RefreshGoldenRoi()
    {
        var hasGoldenRoi = Singleton<PrideRixSave>.Instance.CurrentScenario.CheckCostumeOwned(GOLDEN_ROI_COSTUME_ID);
        if (!hasGoldenRoi)
        {
            var owned = 0;
            var total = 0;

            foreach (var c in SpawnedCostumes)
            {
                // Hidden-until-owned costumes add to neither the total nor the owned count.
                if (!c.Data.HiddenUntilOwned)
                {
                    total++;
                    if (c.Owned)
                    {
                        owned++;
                    }
                }
            }

            if (owned == total)
            {
                Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeCostumeOwned(GOLDEN_ROI_COSTUME_ID, true);
                Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
                hasGoldenRoi = true;
            }

            // Progress view: the locked description and owned/total counts show, and the selection
            // markers are off.
            _GoldenRoiDescriptionString.gameObject.SetActive(true);
            _GoldenRoiUnlockedDescriptionString.gameObject.SetActive(false);
            _GoldenRoiProgressCurrentString.text = owned.ToString();
            _GoldenRoiProgressTotalString.text = total.ToString();
            _GoldenRoiProgressObject.SetActive(true);

            for (int i = 0; i < _GoldenRoiSelectedObjects.Length; i++)
            {
                _GoldenRoiSelectedObjects[i].SetActive(false);
            }
        }
        // Also runs right after a grant in the same call, so the unlocked view replaces the
        // progress view set above.
        if (hasGoldenRoi)
        {
            var equipped = Singleton<PrideRixSave>.Instance.CurrentScenario.CheckCostumeEquipped(GOLDEN_ROI_COSTUME_ID);
            _GoldenRoiDescriptionString.gameObject.SetActive(false);
            _GoldenRoiUnlockedDescriptionString.gameObject.SetActive(true);
            _GoldenRoiProgressObject.SetActive(false);

            for (int i = 0; i < _GoldenRoiSelectedObjects.Length; i++)
            {
                _GoldenRoiSelectedObjects[i].SetActive(equipped);
            }
        }
    }

    /// <summary>
    /// Reorders the sibling indices to match the sorted list, so the container's layout shows the
    /// sorted order.
    /// </summary>
    public void SortOwnedCostumes()
    {
        SpawnedCostumes.Sort((i, j) => Sort(i, j));

        for (int i = 0; i < SpawnedCostumes.Count; ++i)
        {
            SpawnedCostumes[i].transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Setting _Initialized last enables the per-frame work in Update.
    /// </summary>
    public void Init()
    {
        if (_TabView != null)
        {
            _TabView.OnButtonClick += HandleTabClick;
        }

        if (_OutfitSwitcher != null)
        {
            _OutfitSwitcher.SwapCostumeFromAtlas(EquippedCostumeData.AnimAtlas);
        }

        _Initialized = true;
    }

    /// <summary>
    /// Does nothing unless the golden costume is owned. It sets _ReloadCostume but not
    /// _ChangedCostume, so HandleStoreClose applies the golden atlas through its own lookup.
    /// </summary>
    public void HandleGoldenRoiClicked()
    {
        if (Singleton<PrideRixSave>.Instance.CurrentScenario.CheckCostumeOwned(GOLDEN_ROI_COSTUME_ID))
        {
            _ReloadCostume = true;
            Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeCostumeEquipped(GOLDEN_ROI_COSTUME_ID);
            foreach (var costume in SpawnedCostumes)
            {
                // Every card is resynced so the previously equipped one drops its equipped state.
                costume.SynchWithData();
            }

            RefreshGoldenRoi();
        }
    }

    public void HandleTabClick(string tab, bool result)
    {
        // A click on another tab, or a false result, unloads the cards.
        LoadButtons(tab == _TabView.TabName ? result : false);
    }

    /// <summary>
    /// The outfit swap and the equip analytics event happen here, once per store visit, rather than
    /// on each click.
    /// </summary>
    public void HandleStoreClose()
    {
        if (_ReloadCostume)
        {
            if (_ChangedCostume != null)
            {
                _OutfitSwitcher.SwapCostumeFromAtlas(_ChangedCostume.AnimAtlas);
                JalraTra.Core.Common.Singleton<AnalyticsManager>.Instance.TrackEvent("EquipCostume", new Dictionary<string, object>{
                    {"Costume", _ChangedCostume.ID }
                });
                _ChangedCostume = null;
            }
            // If the golden costume is equipped, its atlas is applied after any swap above and so
            // takes precedence.
            var equipped = Singleton<PrideRixSave>.Instance.CurrentScenario.CheckCostumeEquipped(GOLDEN_ROI_COSTUME_ID);
            if (equipped)
            {
                // Looked up in the scenario data by ID because the golden costume has no spawned
                // card.
                for (int i = 0; i < Singleton<PrideRixSave>.Instance.CurrentScenario.Data.Costumes.Length; i++)
                {
                    if (Singleton<PrideRixSave>.Instance.CurrentScenario.Data.Costumes[i].ID == GOLDEN_ROI_COSTUME_ID)
                    {
                        _OutfitSwitcher.SwapCostumeFromAtlas(Singleton<PrideRixSave>.Instance.CurrentScenario.Data.Costumes[i].AnimAtlas);
                    }
                }
            }

            _ReloadCostume = false;
            _ChangedCostume = null;
        }
    }

    /// <summary>
    /// Owned cards are equipped. Unowned, ungated cards are bought when affordable. Gated, unowned
    /// cards change nothing. With cost 50 and 30 currency, the popup reports an amount of 20.
    /// </summary>
    public void HandleUpgradeClicked(CostumeView view)
    {
        if (view.Owned)
        {
            _ReloadCostume = true;
            _ChangedCostume = view.Data;
            view.CurrentScenario.ChangeCostumeEquipped(view.Data.ID);
        }
        else if (!view.Gated && !view.Owned)
        {
            if (view.CurrentScenario.PremiumCurrency >= view.Data.Cost)
            {
                view.CurrentScenario.ChangeCostumeOwned(view.Data.ID, true);
                view.CurrentScenario.ChangeCostumeEquipped(view.Data.ID);
                _ReloadCostume = true;
                _ChangedCostume = view.Data;
                // The cost is passed negated to subtract it from the premium currency.
                Singleton<PrideRixSave>.Instance.CurrentScenario.ChangePremiumCurrency(-view.Data.Cost);
                JalraTra.Core.Common.Singleton<AnalyticsManager>.Instance.TrackEvent("BuyCostume", new Dictionary<string, object>{
                    {"Costume", _ChangedCostume.ID },
                    {"Price", _ChangedCostume.Cost }
                });
            }
            else
            {
                Singleton<BasicAnswerPopup>.Instance.OpenPopup(
                    Singleton<StringLocalization>.Instance.GetString("string_PurchaseCostumeFailed_Title"),
                    Singleton<StringLocalization>.Instance.GetStringWithIntReplacement("string_PurchaseCostumeFailed_Body", "{amount}",
                    (int)(view.Data.Cost - view.CurrentScenario.PremiumCurrency)),
                    Singleton<StringLocalization>.Instance.GetString("string_Generic_OkButton"),
                    null);
            }
        }

        // Cards resync only when something was equipped or bought.
        if (_ReloadCostume)
        {
            foreach (var costume in SpawnedCostumes)
            {
                costume.SynchWithData();
            }

            RefreshGoldenRoi();
        }
    }

    /// <summary>
    /// Compared against costume IDs during LoadButtons and cleared once a match is found.
    /// </summary>
    public string FocusCostume; // Public only for visual scripting

    #endregion Public Methods

    #region Private Fields

    private const string GOLDEN_ROI_COSTUME_ID = "costume_tier4_SolidGoldRoi";

    private bool _Initialized;
    /// <summary>
    /// Set by equip and purchase clicks and cleared by HandleStoreClose.
    /// </summary>
    private bool _ReloadCostume;
    private CostumeView _CostumeViewToFocus;
    /// <summary>
    /// The costume whose atlas and analytics HandleStoreClose applies; null when only the golden
    /// costume changed.
    /// </summary>
    private CostumeDataObject _ChangedCostume;
    [SerializeField]
    private RectTransform _Content;

    #endregion Private Fields

    #region Private Methods
    /// <summary>
    /// Ordering: IDs containing "default" come first, then the dinosaur onesie, then owned before
    /// unowned, then SortValue ascending. SortValues 3 and 7 return -4, so 3 comes first. Each test
    /// is a substring match on the ID.
    /// </summary>
    private static int Sort(CostumeView i, CostumeView j)
    {
        var iOwned = i.CurrentScenario.CheckCostumeOwned(i.Data.ID);
        var jOwned = j.CurrentScenario.CheckCostumeOwned(j.Data.ID);
        var iEquipped = i.CurrentScenario.CheckCostumeEquipped(i.Data.ID);
        var jEquipped = j.CurrentScenario.CheckCostumeEquipped(j.Data.ID);
        var iDino = i.Data.ID.Contains("costume_tier3_DinosaurOnesie");
        var jDino = j.Data.ID.Contains("costume_tier3_DinosaurOnesie");
        var iDefault = i.Data.ID.Contains("default");
        var jDefault = j.Data.ID.Contains("default");

        if (i == j) { return 0; }
        if (iDefault || jDefault)
        {
            return iDefault ? -1 : 1;
        }
        if (iDino || jDino)
        {
            return iDino ? -1 : 1;
        }
        else if (iOwned && !jOwned)
        {
            return -1; // So put in before
        }
        else if (jOwned && !iOwned)
        {
            return 1; // So put in after
        }
        else
        {
            return i.Data.SortValue - j.Data.SortValue;
        }
    }

    #endregion Private Methods
}

/// <summary>
/// A single costume card: SetData fills its fixed content once, SynchWithData recomputes Owned,
/// Equipped and Gated from the save, and RefreshView draws those flags when ShouldRefresh is set.
/// </summary>
public class CostumeView : MonoBehaviour
{
    #region Public Delegates
    /// <summary>
    /// Raised by HandleClick with this card.
    /// </summary>
    public event OnClickDelegate OnClick;
    public delegate void OnClickDelegate(CostumeView view);
    #endregion

    #region Public Fields
    public ScenarioInstance CurrentScenario { get { return Singleton<PrideRixSave>.Instance.CurrentScenario; } }

    public bool Gated { get; private set; }
    public bool Owned { get; private set; }
    public bool Equipped { get; private set; }
    public bool ShouldRefresh { get; private set; }

    [System.NonSerialized]
    public CostumeDataObject Data;

    [SerializeField]
    private Button _Button;

    [SerializeField]
    private GameObject _IconContainer;
    [SerializeField]
    private GameObject _EquippedContainer;
    [SerializeField]
    private GameObject _NormalContainer;
    [SerializeField]
    private GameObject _LockedContainer;
    [SerializeField]
    private GameObject _CostContainer;
    [SerializeField]
    private GameObject _LockedPanel;
    [SerializeField]
    private GameObject _TubIconContainer;

    [SerializeField]
    [Header("Text")]
    private TextMeshProUGUI _NameText;
    [SerializeField]
    private TextMeshProUGUI _DescriptionText;
    [SerializeField]
    private TextMeshProUGUI _CostText;
    [SerializeField]
    private TextMeshProUGUI _TubRankText;

    [SerializeField]
    [Header("Image")]
    private Image _RoiImage;
    [SerializeField]
    private Image _SilhouetteImage;

    [SerializeField]
    private GameObject _TubRankWidget;
    [SerializeField]
    private TextMeshProUGUI _RequiredText;

    #endregion Fields

    #region Public Methods

    public void SetData(CostumeDataObject data)
    {
        if (data != null)
        {
            Data = data;
            // A first-pass value; SynchWithData, called at the end, recomputes it from gate
            // progress.
            Gated = Data != null && Data.Gates.Length > 0 && Data.Gates[0] != null;
            if (_NameText != null)
            {
                _NameText.SetText(Singleton<StringLocalization>.Instance.GetString(data.Name));
            }
            if (_DescriptionText != null)
            {
                _DescriptionText.text = Singleton<StringLocalization>.Instance.GetString(data.Description);
            }

            // The icon is parented without keeping world position and its local transform is reset
            // to fit the container.
            if (_IconContainer != null && data.Icon != null)
            {
                var spawned = Instantiate(data.Icon, _IconContainer.transform, false);
                spawned.transform.localPosition = Vector3.zero;
                spawned.transform.localRotation = Quaternion.identity;
                spawned.transform.localScale = Vector3.one;
            }

            if (Gated && _TubIconContainer != null)
            {
                var tub = CurrentScenario.GetGeneratorData(data.Gates[0].GeneratorID);
                if (tub != null)
                {
                    // Uses the icon of the gate generator's first shard multiplier.
                    var icon = tub.Info.ShardMultipliers[0].Icon;
                    if (icon != null)
                    {
                        var spawned = Instantiate(icon, _TubIconContainer.transform, false);
                        spawned.transform.localPosition = Vector3.zero;
                        spawned.transform.localRotation = Quaternion.identity;
                        spawned.transform.localScale = Vector3.one;
                    }
                }
            }
        }
        else
        {
            // A null costume hides the card; SynchWithData then clears all flags.
            gameObject.SetActive(false);
        }

        SynchWithData();
    }

    public void SynchWithData()
    {
        if (Data != null)
        {
            Owned = CurrentScenario.CheckCostumeOwned(Data.ID);
            Equipped = CurrentScenario.CheckCostumeEquipped(Data.ID);
            if (Data.Gates.Length > 0 && Data.Gates[0] != null)
            {
                var shardTub = CurrentScenario.GetGeneratorData(Data.Gates[0].GeneratorID);

                // A rank-0 gate stays locked while the generator is not owned and the scenario has
                // no prestige perks or prestige currency.
                if (Data.Gates[0].TubRank == 0)
                {
                    var hasPrestige = CurrentScenario.HasPrestigePerks || CurrentScenario.PrestigeCurrency > 0;
                    Gated = !Owned && shardTub != null && shardTub.Owned == 0 && !hasPrestige;
                }
                else if (shardTub != null)
                {
                    // Otherwise the shard-derived level is compared to the required rank: rank 3
                    // at level 2 stays gated. If the generator is missing, Gated keeps its
                    // previous value.
                    int level = shardTub.Info.GetLevel(shardTub.Shards);
                    Gated = !Owned && shardTub != null && level < Data.Gates[0].TubRank;
                }
            }
            else
            {
                Gated = false;
            }

            if (Data.HiddenUntilOwned)
            {
                // Hidden-until-owned cards are visible only once owned.
                gameObject.SetActive(Owned);
            }
        }
        else
        {
            Owned = false;
            Gated = false;
            Equipped = false;
        }

        // A gated card cannot be clicked.
        SetInteractable(!Gated);

        // Only cards with data are redrawn, which RefreshView relies on because it reads Data
        // without a null check.
        ShouldRefresh = Data != null;
    }

    public void RefreshView()
    {
        _LockedPanel.SetActive(Gated && !Owned);
        _CostContainer.SetActive(!Gated && !Owned);
        _NormalContainer.SetActive(!Equipped);
        _EquippedContainer.SetActive(Owned && Equipped);
        _LockedContainer.SetActive(Gated && !Owned);
        _IconContainer.SetActive(true);
        _DescriptionText.gameObject.SetActive(Owned);
        _RoiImage.gameObject.SetActive(Equipped);
        _SilhouetteImage.gameObject.SetActive(!Equipped);

        // The cost is floored to a whole number after a TextMeshPro sprite tag named "Ducks".
        _CostText.text = "<sprite name=\"Ducks\">" + Mathf.FloorToInt((float)(Data.Cost));

        if (Data.Gates.Length > 0 && Data.Gates[0] != null)
        {
            // Rank-0 gates show the purchase label with no rank widget; ranked gates show the rank
            // number and the required label.
            if (Data.Gates[0].TubRank == 0)
            {
                _TubRankWidget.SetActive(false);
                _RequiredText.text = Singleton<StringLocalization>.Instance.GetString("string_CostumeView_Purchase");
            }
            else
            {
                _TubRankText.SetText(Data.Gates[0].TubRank.ToString());
                _TubRankWidget.SetActive(true);
                _RequiredText.text = Singleton<StringLocalization>.Instance.GetString("string_CostumeView_Required");
            }
        }

        ShouldRefresh = false;
    }

    public void SetInteractable(bool b)
    {
        if (_Button != null)
        {
            // Assigns only when the value changes.
            if (_Button.interactable != b)
            {
                _Button.interactable = b;
            }
        }
    }

    public void HandleClick()
    {
        if (OnClick != null)
        {
            OnClick(this);
        }
    }

    #endregion Public Methods
}
