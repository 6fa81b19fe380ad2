/*
 * Keeps and persists one player's mutable state for a scenario: currencies, owned generators,
 * bought upgrades and perks, costumes, inventory, timers and the host drag bonus. LoadData binds a
 * ScenarioDataObject and runs Init to build fresh generator instances. It then restores values
 * from a per-scenario JSON file, or seeds defaults on a first run, and rebuilds the upgrade index
 * and every multiplier. Mutators mostly call SaveData, which only raises a flag. Update, called
 * every frame, writes the file through SaveInternal at most once per half-second window and
 * applies deferred upgrade recomputation. Multipliers are always rebuilt from purchase counts
 * rather than adjusted in place.
 */
using Quadruple;
using System.Collections.Generic;
using JalraTra.Core.Common;
using LitJson;
using System.IO;
using UnityEngine;
using System;
using System.Text;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Time is always read from PrideRixSave.Instance.CurrentTime. UpdateUpgradesInternal,
/// GetHostTapAmount, CalculateStartupEarnings and others read PrideRixSave.Instance.CurrentScenario
/// rather than this object, so their results match this instance's state only while it is the
/// current scenario.
/// </summary>
public class ScenarioInstance
{ 
    /// <summary>
    /// Static definitions for the scenario, assigned by LoadData. Nearly every method dereferences
    /// it, so LoadData has to run before anything else is called.
    /// </summary>
    public ScenarioDataObject Data;

    #region Values For Scenario
    /// <summary>
    /// Saved as a string through Quad.ToString and restored with Quad.Parse, so the text form has
    /// to round-trip.
    /// </summary>
    public Quad Currency { get; private set; }
    /// <summary>
    /// Grows only through positive ChangeCurrency calls and is zeroed by PrestigeReset. It is the
    /// input to GetCurrentPrestigeEarnings.
    /// </summary>
    public Quad TotalCurrencyEarned { get; private set; }
    public double PremiumCurrency { get; private set; }
    /// <summary>
    /// Survives PrestigeReset. Each point adds one percent to GlobalCurrencyMultiplier in
    /// UpdateUpgradesInternal and to the fallback rate in GetGeneratorsPPS, so 50 points give a
    /// factor of 1.5.
    /// </summary>
    public long PrestigeCurrency { get; private set; }

    /// <summary>
    /// UpdateUpgradesInternal resets these four to 1 and rebuilds them from the purchased upgrade
    /// levels each time it runs.
    /// </summary>
    public Quad GlobalCurrencyMultiplier { get; private set; }
    public Quad GeneratorCurrencyMultiplier { get; private set; }
    public double GeneratorCooldownMultiplier { get; private set; }
    public double GuestCurrencyMultiplier { get; private set; }

    /// <summary>
    /// Added to TapTimeData.TimeActive in GetTapTimeMaxTime. It is built by summing UseTimeAddition
    /// upgrade values once per level.
    /// </summary>
    public double TapTimeDurationIncrease { get; private set; }

    /// <summary>
    /// SaveInternal stamps this with the current time just before writing. LoadData compares it
    /// with the clock to detect a clock that has moved backwards, and CalculateStartupEarnings uses
    /// it to measure time away.
    /// </summary>
    public double LastSaveTime { get; private set; }
    public Quad StartupEarnings { get; set; }

    /// <summary>
    /// A fraction of automatic generator income that is added to each tap. Upgrade values are
    /// percentages divided by 100, so two levels of a 5 upgrade give 0.10.
    /// </summary>
    public Quad HostPPSIncrease { get; private set; }
    public Quad HostTapMultiplier { get; private set; }

    /// <summary>
    /// The Permanent values come from prestige perks and are rebuilt by UpdatePermanentUpgrades.
    /// They outlast PrestigeReset because the list of bought perks is never cleared there.
    /// </summary>
    public double PermanentGuestFrequencyMultiplier { get; private set; }
    public Quad PermanentHostPPSIncrease { get; private set; }
    public Quad PermanentHostTapMultiplier { get; private set; }
    public Quad PermanentHostFlatIncrease { get; private set; }
    /// <summary>
    /// Starts at 1, and each owned Discount perk aimed at generators subtracts its value, with a
    /// floor of 0. For example, two 0.1 discounts give 0.8.
    /// </summary>
    public double PermanentTubPriceMultiplier { get; private set; }
    public double PermanentPerkPriceMultiplier { get; private set; }
    public double PermanentHostGeneratorMultiplier { get; private set; }

    /// <summary>
    /// IDs unlocked by AutoCollect perks. The entry "generators" stands for every generator in
    /// HasPermanentAutoGenerator.
    /// </summary>
    public List<string> PermanentAutoGenerators { get; private set; }

    /// <summary>
    /// While this is later than the current time, tap and production amounts are multiplied by
    /// BonusAdRewardMultiplier. A value of -1 marks it as inactive, and Update sets it back to -1
    /// once it has passed.
    /// </summary>
    public double DailyBonusAdsMultiplierExpiryTime { get; set; }
    /// <summary>
    /// An absolute time. Update advances it to the next multiple of Constants.DayLength once the
    /// clock passes it.
    /// </summary>
    public double DailyBonusAdsMultiplierNextResetTime { get; set; }

    public BuyModeView.GeneratorBuyMode CurrentBuyMode { get; set; }

    /// <summary>
    /// Only AddPrestige increases it, and PrestigeReset leaves it unchanged. It is saved and loaded
    /// with the rest of the state.
    /// </summary>
    public int PrestigeCount { get; private set; }
    public bool CanPrestige { get; set; }
    public bool BoughtPrestige { get; set; }

    /// <summary>
    /// PrestigeReset sets it back to -1, and it is stored under its own name in the save file.
    /// </summary>
    public long EarnedPrestigeCurrency = -1;
    public bool FlybysEnabled = true;
    public bool BubbleburstEnabled = true;
    public bool BlitzEnabled = true;
    /// <summary>
    /// The lower bound that AddToDuckyBank and AddPoolToDuckyBank clamp the bank reward to after
    /// every change.
    /// </summary>
    public double MinimumDuckyBank = 1;

    /// <summary>
    /// Keyed by generator ID, with one instance per entry in Data.Generators, created by Init. Many
    /// methods index it directly by IDs taken from Data, so every defined ID is expected to be
    /// present.
    /// </summary>
    private Dictionary<string, GeneratorInstance> _PlayerGenerators = new Dictionary<string, GeneratorInstance>();
    /// <summary>
    /// Maps an upgrade ID to the highest level bought. PrestigeReset clears it, and it is saved as
    /// an array of id and count objects.
    /// </summary>
    private Dictionary<string, int> _PurchasedUpgrades = new Dictionary<string, int>();
    /// <summary>
    /// IDs of bought prestige perks. PurchasedPermanentUpgrade checks before adding, so the list
    /// holds no duplicates. LoadData replaces the whole list when the key is present.
    /// </summary>
    private List<string> _PermanentUpgradesPurchased = new List<string>();
    private List<string> _BundlesPurchased = new List<string>();

    /// <summary>
    /// Set by Init. UpdatePlayerGenerators returns zero until it is true.
    /// </summary>
    private bool _Inited = false;
    private bool _IsDataLoaded = false;

    /// <summary>
    /// Dirty flag for the deferred save. Any number of SaveData calls within one window produce one
    /// write.
    /// </summary>
    private bool _ShouldSave = false;
    /// <summary>
    /// Collects Time.deltaTime. When it reaches _MaxSaveTime (half a second), it restarts and a
    /// pending save is written.
    /// </summary>
    private double _SaveTimer = 0.0f;
    private double _MaxSaveTime = 0.5f;

    /// <summary>
    /// Item counts keyed by ID. ChangeInventory refuses any change that would make a count
    /// negative.
    /// </summary>
    private Dictionary<string, int> _Inventory = new Dictionary<string, int>();
    /// <summary>
    /// Init gives every costume in Data.Costumes an entry, true only for "costume_default".
    /// LoadData updates only IDs that already have an entry, so saved IDs missing from Data are
    /// dropped.
    /// </summary>
    public Dictionary<string, bool> _HostCostumesOwned = new Dictionary<string, bool>();
    /// <summary>
    /// Holds the absolute time at which each box becomes free. GetBoxFreeTime turns it into the
    /// seconds remaining.
    /// </summary>
    private Dictionary<string, double> _TimeUntilGachaBoxFree = new Dictionary<string, double>();
    private List<string> _RedeemedCodes = new List<string>();
    private Dictionary<string, float> _TutorialCheckpoints = new Dictionary<string, float>();
    /// <summary>
    /// Absolute sale start time per bundle ID. GetTimeSinceBundleSaleStartTime measures the time
    /// elapsed from it.
    /// </summary>
    private Dictionary<string, double> _BundleStartSaleDate = new Dictionary<string, double>();

    /// <summary>
    /// Saved under the key "DuckyBank". The constructor seeds it from
    /// Constants.DuckyBankDefaultReward.
    /// </summary>
    private double _DuckyBankReward = 1;
    public double DuckyBankReward
    {
        get { return _DuckyBankReward; }
    }

    /// <summary>
    /// A pool filled by AddToDuckyBankPool and moved into the bank by AddPoolToDuckyBank. It is not
    /// saved, so anything pooled is lost if the scenario is reloaded before the move.
    /// </summary>
    public double DuckyBankAdditiveForNextFrame { get; private set; }

    public double NextGhostSpawnTime { get; set; }


    public CostumeDataObject HostEquippedCostume { get; private set; }

    /// <summary>
    /// The absolute time at which the visible guest leaves, or -1 while no guest is shown.
    /// SetGuestDisappearTime sets it and ResetGuestCooldownTimer clears it.
    /// </summary>
    private double _GuestDisappearTime = -1;
    public double GuestDisappearTime
    {
        get { return _GuestDisappearTime; }
    }
    /// <summary>
    /// Seconds left until the next guest. It holds Constants.GuestCooldownTimerInactive while a
    /// guest is showing, and DecreaseCooldownTimer counts it down.
    /// </summary>
    private double _GuestCooldownTimer = Constants.GuestCooldownTimerInactive;
    public double GuestCooldownTimer
    {
        get { return _GuestCooldownTimer; }
    }

    /// <summary>
    /// Together with the two properties below, this tracks a run of bubble collections. Update
    /// resets the run once more than BubblesCollectedSFXResetTime passes without a collection, and
    /// IncreaseBubbleCollectedSound advances it.
    /// </summary>
    public double LastBubbleCollectTime { get; set; }
    public int BubblesCollectedSinceBracket { get; private set; }
    public double BubblesCollectedSFXResetTime { get; private set; }

    public bool HasPrestigePerks
    {
        get
        {
            return _PermanentUpgradesPurchased.Count > 0;
        }
    }

    public bool ShouldPromptForDoubleEarnings { get; set; }
    public bool ShouldPlayGhostMinigame { get; set; }

    /// <summary>
    /// The fill level of the tap-time meter, stored as a fraction of TapTimeData.TapsToFill. It is
    /// saved and restored across sessions.
    /// </summary>
    public float TapTimeMeterFillAmount = 0.0f;
    public bool InMiniGame;
    #endregion

    #region Data
    /// <summary>
    /// State of the host drag bonus. Only ID, Target and ExpiryTime are serialized. UseMultiplier,
    /// CooldownTime and UseTime are rebuilt by UpdateUpgradesInternal after every load, and Button
    /// is never written.
    /// </summary>
    public class DragBonusData : JsonSerializable
    {
        public string ID;
        public string Target;
        public double ExpiryTime;
        public Quad UseMultiplier;
        public double CooldownTime;
        public double UseTime;
        public DragBonusButtonView Button;

        /// <summary>
        /// The defaults put the bonus on the "cooldown" target with an expiry of 0. The first
        /// UpdateDragBonuses call then moves it to "idle".
        /// </summary>
        public DragBonusData()
        {
            Target = "cooldown";
            ExpiryTime = 0;
            UseMultiplier = 1;
            CooldownTime = 1;
            UseTime = 1;
        }

        public DragBonusData(string id)
        {
            ID = id;

            Target = "cooldown";
            ExpiryTime = 0;
            UseMultiplier = 1;
            CooldownTime = 1;
            UseTime = 1;
        }

        /// <summary>
        /// Succeeds only when both ID and Target are present; otherwise it returns false and leaves
        /// this object untouched. An empty Target falls back to "cooldown" with an expiry of 0.
        /// ExpiryTime is read only for a non-empty Target and keeps its previous value if the key
        /// is missing.
        /// </summary>
        public override bool LoadFromJSON(JsonData jsonData)
        {
            string target;
            string id;
            if (Utils.ParseJson(jsonData, "ID", out id) && Utils.ParseJson(jsonData, "Target", out target))
            {
                Target = target;
                ID = id;

                if (!string.IsNullOrEmpty(Target))
                {
                    double expiryTime = 0;
                    if (Utils.ParseJson(jsonData, "ExpiryTime", out expiryTime))
                    {
                        ExpiryTime = expiryTime;
                    }
                }
                else
                {
                    Target = "cooldown";
                    ExpiryTime = 0;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one object with the same three keys that LoadFromJSON reads, and always returns
        /// true.
        /// </summary>
        public override bool SaveToJSON(JsonWriter jsonWriter)
        {
            jsonWriter.WriteObjectStart();

            jsonWriter.WritePropertyName("ID");
            jsonWriter.Write(ID);

            jsonWriter.WritePropertyName("Target");
            jsonWriter.Write(Target);

            jsonWriter.WritePropertyName("ExpiryTime");
            jsonWriter.Write(ExpiryTime);

            jsonWriter.WriteObjectEnd();

            return true;
        }
    }

    /// <summary>
    /// Assigned on a first run, or from the save when its DragBonus entry loads. Update,
    /// UpdateUpgradesInternal, GeneratorDragBonus and SaveInternal dereference it directly, while
    /// the getters below fall back to defaults when it is null.
    /// </summary>
    public DragBonusData HostDrag;


    /// <summary>
    /// Upgrade definitions grouped by target, rebuilt in LoadData. "all" holds every upgrade, and
    /// the buckets "global", "generators", "host" and "guest" always exist. Any other target gets
    /// its own bucket on demand.
    /// </summary>
    public Dictionary<string, List<UpgradeData>> Upgrades = new Dictionary<string, List<UpgradeData>>();
    #endregion
    #region Public Methods
    /// <summary>
    /// Sets the multipliers to neutral values and the timers to their inactive markers. HostDrag
    /// and the generator instances are created later, by LoadData and Init.
    /// </summary>
    public ScenarioInstance()
    {
        Currency = Quad.Zero;
        TotalCurrencyEarned = Quad.Zero;
        HostTapMultiplier = 1;
        GlobalCurrencyMultiplier = 1;
        GeneratorCurrencyMultiplier = 1;
        GeneratorCooldownMultiplier = 1;
        GuestCurrencyMultiplier = 1;
        TapTimeDurationIncrease = 0;
        NextGhostSpawnTime = -1;

        DuckyBankAdditiveForNextFrame = 0;

        DailyBonusAdsMultiplierExpiryTime = -1;
        DailyBonusAdsMultiplierNextResetTime = -1;

        BubblesCollectedSFXResetTime = 1;

        PermanentGuestFrequencyMultiplier = 1;

        _DuckyBankReward = Constants.DuckyBankDefaultReward;

        TapTimeMeterFillAmount = 0;
        _SaveTimer = 0;

        CanPrestige = false;
        BoughtPrestige = false;


        PermanentAutoGenerators = new List<string>();
        _GuestCooldownTimer = Constants.GuestCooldownTimerInactive;
    }

    /// <summary>
    /// Per-frame step, in order: deferred upgrade recomputation, drag bonus expiry, bubble run
    /// reset, daily ad multiplier bookkeeping, and finally the throttled disk write.
    /// </summary>
    public void Update()
    {
        // The flag is cleared before recomputing, so an UpdateUpgrades call made during the
        // recompute still schedules another pass next frame.
        if(_ShouldUpdateUpgrades)
        {
            _ShouldUpdateUpgrades = false;
            UpdateUpgradesInternal();
        }

        UpdateDragBonuses();

        // With LastBubbleCollectTime reset to 0, this check stays true until
        // IncreaseBubbleCollectedSound stamps a new time.
        if(PrideRixSave.Instance.CurrentTime >= LastBubbleCollectTime + BubblesCollectedSFXResetTime)
        {
            LastBubbleCollectTime = 0;
            BubblesCollectedSinceBracket = 0;
        }

        // Snaps to the start of the next day. For example, with a day length of 100 and a time of
        // 250, absoluteDays is 2 and the next reset becomes 300.
        if(DailyBonusAdsMultiplierNextResetTime < PrideRixSave.Instance.CurrentTime)
        {
            int absoluteDays = (int)(PrideRixSave.Instance.CurrentTime / Constants.DayLength);
            DailyBonusAdsMultiplierNextResetTime = (absoluteDays + 1) * Constants.DayLength;
            SaveData();
        }
        if(DailyBonusAdsMultiplierExpiryTime < PrideRixSave.Instance.CurrentTime)
        {
            DailyBonusAdsMultiplierExpiryTime = -1;
            SaveData();
        }
        // Writes happen only on window boundaries. A save flagged just after a write waits up to
        // _MaxSaveTime before reaching disk.
        _SaveTimer += Time.deltaTime;
        if(_SaveTimer >= _MaxSaveTime)
        {
            _SaveTimer = 0;
            if(_ShouldSave)
            {
                _ShouldSave = false;
                SaveInternal();
            }
            
        }
    }

    /// <summary>
    /// Order matters: Init creates generators and costume entries, the file fills them in, clock
    /// rollback is repaired, then upgrades are indexed, costume gates are linked and the
    /// multipliers are computed. It always returns true.
    /// </summary>
    public bool LoadData(ScenarioDataObject instance)
    {
        // A different data object gets a new generator dictionary. Init then assigns a fresh
        // instance for every generator ID in either case.
        if(Data != instance)
        {
            _PlayerGenerators = new Dictionary<string, GeneratorInstance>();
        }
        Data = instance;
        Init();

        // One file per scenario ID in Unity's persistent data path. SaveInternal writes to the
        // same path.
        string path = Application.persistentDataPath + "/" + Data.ID + ".json";
        
        if (File.Exists(path))
        {
            string data = File.ReadAllText(path);
            JsonData jsonData = JsonMapper.ToObject(data);
            string currencyStr = string.Empty;
            
            // Each key is optional. A missing key leaves the value set by the constructor or Init,
            // so older save files still load.
            if (Utils.ParseJson(jsonData, "Currency", out currencyStr))
            {
                Currency = Quad.Parse(currencyStr);
            }
            if (Utils.ParseJson(jsonData, "TotalCurrencyEarned", out currencyStr))
            {
                TotalCurrencyEarned = Quad.Parse(currencyStr);
            }
            
            float premiumCurrency = 0;
            if(Utils.ParseJson(jsonData, "PremiumCurrency", out premiumCurrency))
            {
                PremiumCurrency = premiumCurrency;
            }
            long prestigeCurrency = 0;
            if (Utils.ParseJson(jsonData, "PrestigeCurrency", out prestigeCurrency))
            {
                PrestigeCurrency = prestigeCurrency;
            }

            string buyMode = string.Empty;
            if (Utils.ParseJson(jsonData, "BuyMode", out buyMode))
            {
                // The save stores the enum name from CurrentBuyMode.ToString, and Enum.Parse turns
                // it back into the value.
                CurrentBuyMode = (BuyModeView.GeneratorBuyMode)Enum.Parse(typeof(BuyModeView.GeneratorBuyMode), buyMode);
            }
            
            long earnedPrestigeCurrency = 0;
            if (Utils.ParseJson(jsonData, "EarnedPrestigeCurrency", out earnedPrestigeCurrency))
            { 
                EarnedPrestigeCurrency = earnedPrestigeCurrency;
            }

            JsonData upgradeData;
            if (Utils.GetJsonData(jsonData, "PurchasedUpgrades", out upgradeData))
            {
                // A present PurchasedUpgrades key replaces all bought upgrades. Each element needs
                // both an "id" and a "count" field.
                _PurchasedUpgrades.Clear();
                for (int i = 0; i < upgradeData.Count; i++)
                {
                    _PurchasedUpgrades.Add((string)upgradeData[i]["id"], (int)upgradeData[i]["count"]);
                }
            }
            List<string> permanentUpgardes;
            if (Utils.ParseJson(jsonData, "PermanentUpgrades", out permanentUpgardes))
            {
                _PermanentUpgradesPurchased = permanentUpgardes;
            }

            List<string> bundlesPurchased;
            if (Utils.ParseJson(jsonData, "BundlesPurchased", out bundlesPurchased))
            {
                _BundlesPurchased = bundlesPurchased;
            }

            JsonData generatorData;
            if(Utils.GetJsonData(jsonData, "Generators", out generatorData))
            {
                // Walks the IDs defined in Data rather than the saved keys, so saved generators
                // that are no longer defined are ignored. A defined generator missing from the
                // save keeps its fresh state.
                for (int i = 0; i < Data.Generators.Length; i++)
                {
                    string id = Data.Generators[i].ID;
                    JsonData thisGeneratorData;
                    if (Utils.GetJsonData(generatorData, id, out thisGeneratorData))
                    {                        
                        _PlayerGenerators[id].LoadFromJSON(thisGeneratorData);
                    }
                }
            }

            double lastSaveTime;
            if(Utils.ParseJson(jsonData, "LastSaveTime", out lastSaveTime))
            {
                LastSaveTime = lastSaveTime;
            }

            JsonData inventoryTypes = null;
            if(Utils.GetJsonData(jsonData, "Inventory",out inventoryTypes))
            {
                for(int i=0;i<inventoryTypes.Count;i++)
                {
                    // Saved inventory counts overwrite any entry with the same key and add new
                    // ones.
                    string key = inventoryTypes.KeysList[i];
                    _Inventory[key] = (int)inventoryTypes[key];
                }
            }

            JsonData hostCostumeData = null;
            if (Utils.GetJsonData(jsonData,"Costumes",out hostCostumeData))
            {
                JsonData availableCostumesData = null;
                if (Utils.GetJsonData(hostCostumeData,"AvailableCostumes",out availableCostumesData))
                {
                    for (int i=0;i< availableCostumesData.Count;i++)
                    {
                        //First key of costume data entry is the costume ID. So the availability bool is the value.
                        string costumeID = availableCostumesData[i].KeysList[0];
                        if(_HostCostumesOwned.ContainsKey(costumeID))
                        {
                            _HostCostumesOwned[costumeID] = (bool)availableCostumesData[i][costumeID];
                        }
                    }
                }
                string equippedCostume = null;
                if (Utils.ParseJson(hostCostumeData,"EquippedCostume",out equippedCostume))
                {
                    // The equipped costume is matched by ID against Data.Costumes. An unknown ID
                    // leaves the costume Init equipped.
                    foreach(CostumeDataObject costume in Data.Costumes)
                    {
                        if (costume.ID == equippedCostume)
                        {
                            HostEquippedCostume = costume;
                            break;
                        }
                    }
                }
            }

            JsonData redeemedCodesData = null;
            if(Utils.GetJsonData(jsonData,"RedeemedCodes",out redeemedCodesData))
            {
                for(int i = 0; i < redeemedCodesData.Count; i++)
                {
                    string redeemedCode = (string)redeemedCodesData[i];
                    // Duplicate codes in the file are skipped, so each redeemed code is stored
                    // once.
                    if (_RedeemedCodes.Contains(redeemedCode) == false)
                    {
                        _RedeemedCodes.Add(redeemedCode);
                    }
                }
            }

            JsonData tutorialCheckpointData = null;
            if (Utils.GetJsonData(jsonData,"TutorialCheckpoints",out tutorialCheckpointData))
            {
                for(int i = 0;i<tutorialCheckpointData.Count; i++)
                {
                    JsonData checkpoint = tutorialCheckpointData[i];
                    // JSON numbers come back as doubles, so the value is cast through double to
                    // float.
                    _TutorialCheckpoints[(string)checkpoint["key"]] = (float)(double)checkpoint["value"];
                }
            }
			
			JsonData dragBonusData;
            if (Utils.GetJsonData(jsonData, "DragBonus", out dragBonusData))
            {
                // Parsed into a temporary object, so a malformed entry does not overwrite
                // HostDrag.
                DragBonusData loadedHostDrag = new DragBonusData();
                if(loadedHostDrag.LoadFromJSON(dragBonusData))
                {
                    HostDrag = loadedHostDrag;
                }
            }

            double dailyBonusAdsMultiplierExpiryTime;
            if(Utils.ParseJson(jsonData,"DailyBonusAdsMultiplierExpiryTime",out dailyBonusAdsMultiplierExpiryTime))
            {
                DailyBonusAdsMultiplierExpiryTime = dailyBonusAdsMultiplierExpiryTime;
            }
            double dailyBonusAdsMultiplierNextResetTime;
            if(Utils.ParseJson(jsonData,"DailyBonusAdsMultiplierNextResetTime",out dailyBonusAdsMultiplierNextResetTime))
            {
                DailyBonusAdsMultiplierNextResetTime = dailyBonusAdsMultiplierNextResetTime;
            }

            JsonData boxTimerData = null;
            if (Utils.GetJsonData(jsonData, "TimeUntilGachaBoxFree", out boxTimerData)){
                // Gacha timers are absolute times keyed by box ID, read one key at a time.
                for(int i=0;i<boxTimerData.KeysList.Count;i++)
                {
                    string key = boxTimerData.KeysList[i];
                    double time = -1;
                    Utils.ParseJson(boxTimerData, key, out time);
                    _TimeUntilGachaBoxFree[key] = time;
                }
            }

            JsonData bundleSaleTime = null;
            if(Utils.GetJsonData(jsonData,"BundleSaleStartTime", out bundleSaleTime))
            {
                for (int i=0;i<bundleSaleTime.KeysList.Count;i++)
                {
                    string key = bundleSaleTime.KeysList[i];
                    double time = -1;
                    Utils.ParseJson(bundleSaleTime, key, out time);
                    _BundleStartSaleDate[key] = time;
                }
            }

            bool canPrestige;
            if(Utils.ParseJson(jsonData, "CanPrestige", out canPrestige))
            {
                CanPrestige = canPrestige;
            }

            bool boughtPrestige;
            if(Utils.ParseJson(jsonData, "BoughtPrestige", out boughtPrestige))
            {
                BoughtPrestige = boughtPrestige;
            }

            double duckyBank;
            if(Utils.ParseJson(jsonData, "DuckyBank", out duckyBank))
            {
                _DuckyBankReward = duckyBank;
            }

            double loadedNextGhostSpawnTime;
            if(Utils.ParseJson(jsonData, "NextGhostTime", out loadedNextGhostSpawnTime))
            {
                NextGhostSpawnTime = loadedNextGhostSpawnTime;
            }

            float fillAmount;
            if(Utils.ParseJson(jsonData, "TapTimeMeterFillAmount", out fillAmount))
            {
                TapTimeMeterFillAmount = fillAmount;
            }

            double guestDisappearTime = 0;
            if(Utils.ParseJson(jsonData, "GuestDisappearTime", out guestDisappearTime))
            {
                _GuestDisappearTime = guestDisappearTime;
            }

            double guestCooldownTimer = -1;
            if (Utils.ParseJson(jsonData, "GuestCooldownTimer", out guestCooldownTimer))
            {
                _GuestCooldownTimer = guestCooldownTimer;
            }

            int prestigeCount;
            if(Utils.ParseJson(jsonData, "PrestigeCount", out prestigeCount))
            {
                PrestigeCount = prestigeCount;
            }
        }
        else
        {
            // First run for this scenario: starting balances from Data, a new host drag bonus, a
            // fresh guest countdown and a StarterPack sale starting now. A save is then scheduled.
            Currency = Data.StartingCurrency;
            TotalCurrencyEarned = Currency;
            LastSaveTime = 0;
            PrestigeCount = 0;
            TapTimeMeterFillAmount = 0;
            PremiumCurrency = Data.StartingPremiumCurrency;
            CurrentBuyMode = BuyModeView.GeneratorBuyMode.One;

            HostDrag = new DragBonusData("host");
            // PermanentGuestFrequencyMultiplier is still the constructor's 1 here, because
            // UpdatePermanentUpgrades runs only at the end of LoadData.
            ResetGuestCooldownTimer();

            SetBundleSaleStartTime(PrideRixSave.Instance.CurrentTime, "StarterPack");
            SaveData();
        }
        // A saved time more than an hour ahead of the clock means the clock moved backwards.
        // Timestamps are moved back to now so offline earnings, gacha timers and sale windows
        // start fresh from the current time.
        if (LastSaveTime > PrideRixSave.Instance.CurrentTime + Constants.HourLength)
        {
            LastSaveTime = PrideRixSave.Instance.CurrentTime;
            DailyBonusAdsMultiplierExpiryTime = -1;
            foreach (var item in _PlayerGenerators)
            {
                // Only generators that have started production, meaning LastCompletionTime is zero
                // or more, get their completion time moved to now.
                if (_PlayerGenerators[item.Key].LastCompletionTime >= 0)
                { 
                    _PlayerGenerators[item.Key].LastCompletionTime = LastSaveTime;
                }
            }
            // Keys are copied first so the dictionary is not written while it is being enumerated.
            List<string> keysToUpdate = new List<string>();
            foreach (var item in _TimeUntilGachaBoxFree)
            {
                keysToUpdate.Add(item.Key);
            }
            for (int i = 0; i < keysToUpdate.Count; ++i)
            {
                GachaDataObject gachaData = Data.GetGachaData(keysToUpdate[i]);
                if (gachaData != null)
                {
                    // Restarts each box's full wait from now, using FreeTimeInHours when the box
                    // is defined, or three hours otherwise.
                    _TimeUntilGachaBoxFree[keysToUpdate[i]] = LastSaveTime + gachaData.FreeTimeInHours * Constants.HourLength;
                }
                else
                {
                    _TimeUntilGachaBoxFree[keysToUpdate[i]] = LastSaveTime + Constants.HourLength * 3;
                }
            }
            keysToUpdate.Clear();
            foreach (var item in _BundleStartSaleDate)
            {
                keysToUpdate.Add(item.Key);
            }
            // Every known bundle sale is placed 72 hours before now, so
            // GetTimeSinceBundleSaleStartTime reports at least that much elapsed time.
            double old = LastSaveTime - Constants.HourLength * 72;
            for (int i = 0; i < keysToUpdate.Count; ++i)
            {
                _BundleStartSaleDate[keysToUpdate[i]] = old;
            }
            SaveData();
        }
        // The index is rebuilt from scratch on every load, so upgrades from a previously loaded
        // scenario do not carry over.
        Upgrades.Clear();
        Upgrades.Add("all", new List<UpgradeData>());
        Upgrades.Add("global", new List<UpgradeData>());
        Upgrades.Add("generators", new List<UpgradeData>());
        Upgrades.Add("host", new List<UpgradeData>());
        Upgrades.Add("guest", new List<UpgradeData>());

        if(Data.Upgrades != null)
        {
            for (int i = 0; i < Data.Upgrades.UpgradeList.Length; i++)
            {
                UpgradeData currentData = Data.Upgrades.UpgradeList[i];
                Upgrades["all"].Add(currentData);
                if (!Upgrades.ContainsKey(currentData.Target))
                {
                    Upgrades.Add(currentData.Target, new List<UpgradeData>());
                }
                // An upgrade appears in "all" and in the bucket named by its Target.
                Upgrades[currentData.Target].Add(currentData);
            }
        }


        for (int i = 0; i < Data.Generators.Length; i++)
        {
            // Every shard multiplier's costume link is cleared first, so links set by an earlier
            // load do not survive.
            for (int j = 0; j < Data.Generators[i].ShardMultipliers.Length; j++)
            {
                Data.Generators[i].ShardMultipliers[j].UnlockCostume = null;
            }
        }

        for (int i = 0; i < Data.Costumes.Length; i++)
        {
            // Only a costume's first gate is used. For example, TubRank 3 on the generator at
            // index 2 links that level and gives a SortValue of 302, so costumes sort by rank and
            // then by generator order.
            if (Data.Costumes[i].Gates.Length > 0)
            {
                for (int j = 0; j < Data.Generators.Length; j++)
                {
                    if (Data.Generators[j].ID == Data.Costumes[i].Gates[0].GeneratorID)
                    {
                        Data.Generators[j].SetCostumeForLevel(Data.Costumes[i].Gates[0].TubRank, Data.Costumes[i]);
                        Data.Costumes[i].SortValue = Data.Costumes[i].Gates[0].TubRank * 100 + j;
                    }
                }
            }
        }

        // Permanent perks are applied before the regular upgrades. Both need the generators that
        // Init created.
        UpdatePermanentUpgrades();
        UpdateUpgradesInternal();

        _IsDataLoaded = true;

        return true;
    }

    /// <summary>
    /// Only marks the state dirty. Update performs the write at the next save window.
    /// </summary>
    public void SaveData()
    {
        _ShouldSave = true;
    }

    /// <summary>
    /// Writes immediately without clearing _ShouldSave, so a pending deferred save still runs
    /// afterwards.
    /// </summary>
    public void ForceSave()
    {
        SaveInternal();
    }

    /// <summary>
    /// Defers the recompute to the next Update, so several purchases in one frame cost one pass.
    /// </summary>
    public void UpdateUpgrades()
    {
        _ShouldUpdateUpgrades = true;
    }
    
    public void ForceUpdateUpgrades()
    {
        UpdateUpgradesInternal();
    }

    /// <summary>
    /// Resets every permanent value and each generator's permanent multipliers to neutral, then
    /// reapplies each owned perk in Data order. Multiplier types compound: two 0.9 cooldown perks
    /// on all generators give 0.81. Flat increases add up, and TapPPSIncrease is a percentage
    /// divided by 100.
    /// </summary>
    public void UpdatePermanentUpgrades()
    {
        PermanentGuestFrequencyMultiplier = 1;
        PermanentHostPPSIncrease = 0;
        PermanentHostTapMultiplier = 1;
        PermanentHostFlatIncrease = 0;
        PermanentTubPriceMultiplier = 1;
        PermanentPerkPriceMultiplier = 1;
        PermanentHostGeneratorMultiplier = 1;

        var generatorIter = _PlayerGenerators.GetEnumerator();
        while(generatorIter.MoveNext())
        {
            GeneratorInstance value = generatorIter.Current.Value;
            value.PermanentCurrencyMultiplier = 1;
            value.PermanentCooldownMultiplier = 1;
        }
        
        PermanentAutoGenerators.Clear();

        // Perks not listed in Data.PermanentUpgrades have no effect even if they are recorded as
        // bought.
        for (int i = 0; i < Data.PermanentUpgrades.UpgradeList.Length; i++)
        {
            PermanentUpgradeData data = Data.PermanentUpgrades.UpgradeList[i];
            if (_PermanentUpgradesPurchased.Contains(data.ID))
            {
                switch (data.Type)
                {
                    case PermanentUpgradeData.PermanentUpgradeType.AutoCollect:
                        {
                            for (int j = 0; j < data.Targets.Length; ++j)
                            {
                                PermanentAutoGenerators.Add(data.Targets[j]);
                            }
                            break;
                        }
                    case PermanentUpgradeData.PermanentUpgradeType.CooldownMultiplier:
                        {
                            for (int j = 0; j < data.Targets.Length; ++j)
                            {
                                // The target "generators" applies the value to every generator.
                                // Any other target applies only if a generator with that ID
                                // exists.
                                if (data.Targets[j] == "generators")
                                {
                                    generatorIter = _PlayerGenerators.GetEnumerator();
                                    while (generatorIter.MoveNext())
                                    {
                                        GeneratorInstance value = generatorIter.Current.Value;
                                        value.PermanentCooldownMultiplier *= data.Value;
                                    }
                                }
                                else
                                {
                                    if (_PlayerGenerators.ContainsKey(data.Targets[j]))
                                    {
                                        _PlayerGenerators[data.Targets[j]].PermanentCooldownMultiplier *= data.Value;
                                    }
                                }
                            }
                            break;
                        }
                    case PermanentUpgradeData.PermanentUpgradeType.CurrencyMultiplier:
                        {
                            for (int j = 0; j < data.Targets.Length; ++j)
                            {
                                if (data.Targets[j] == "generators")
                                {
                                    generatorIter = _PlayerGenerators.GetEnumerator();
                                    while (generatorIter.MoveNext())
                                    {
                                        GeneratorInstance value = generatorIter.Current.Value;
                                        value.PermanentCurrencyMultiplier *= (Quad)data.Value;
                                    }
                                }
                                else if (data.Targets[j] == "host")
                                {
                                    PermanentHostGeneratorMultiplier *= data.Value;
                                }
                                else
                                {
                                    if (_PlayerGenerators.ContainsKey(data.Targets[j]))
                                    {
                                        _PlayerGenerators[data.Targets[j]].PermanentCurrencyMultiplier *= (Quad)data.Value;
                                    }
                                }
                            }
                            break;
                        }
                    case PermanentUpgradeData.PermanentUpgradeType.Discount:
                        {
                            for (int j = 0; j < data.Targets.Length; ++j)
                            {
                                if(data.Targets[j] == "generators")
                                {
                                    // Discounts subtract from 1 rather than multiply. For example,
                                    // 0.3 and 0.5 discounts give 0.2, and a further 0.5 is clamped
                                    // to 0.
                                    PermanentTubPriceMultiplier = Math.Max(PermanentTubPriceMultiplier - data.Value, 0);
                                }
                                else if(data.Targets[j] == "perks")
                                {
                                    PermanentPerkPriceMultiplier = Math.Max(PermanentPerkPriceMultiplier - data.Value, 0);
                                }
                            }
                            break;
                        }
                    case PermanentUpgradeData.PermanentUpgradeType.GuestFrequency:
                        {
                            PermanentGuestFrequencyMultiplier *= data.Value;
                            break;
                        }
                    case PermanentUpgradeData.PermanentUpgradeType.HostFlatIncrease:
                        {
                            PermanentHostFlatIncrease += data.Value;
                            break;
                        }
                    case PermanentUpgradeData.PermanentUpgradeType.TapMultiplier:
                        {
                            PermanentHostTapMultiplier *= data.Value;
                            break;
                        }
                    case PermanentUpgradeData.PermanentUpgradeType.TapPPSIncrease:
                        {
                            PermanentHostPPSIncrease += data.Value / 100.0;
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// True for a specific ID or when a perk covers every generator through the "generators" entry.
    /// </summary>
    public bool HasPermanentAutoGenerator(string id)
    {
        return PermanentAutoGenerators.Contains(id) || PermanentAutoGenerators.Contains("generators");
    }

    public UpgradeData FindUpgrade(string ID)
    {
        return FindUpgrade("all", ID);
    }

    /// <summary>
    /// A linear search of one target bucket. It returns null for an unknown target or ID.
    /// </summary>
    public UpgradeData FindUpgrade(string target, string ID)
    {
        if (!Upgrades.ContainsKey(target))
        {
            return null;
        }

        foreach (UpgradeData data in Upgrades[target])
        {
            if (data.ID == ID)
            {
                return data;
            }
        }
        return null;
    }

    public int GetNumGenerators(string id)
    {
        if (_PlayerGenerators.ContainsKey(id) == true)
        {
            return _PlayerGenerators[id].Owned;
        }
        return 0;
    }

    /// <summary>
    /// When the first units arrive, the generator's completion clock starts now, so offline
    /// catch-up does not count time from before they were owned.
    /// </summary>
    public void IncreaseOwnedGenerators(string id, int amount)
    {
        if (_PlayerGenerators.ContainsKey(id) == true)
        {
            if(_PlayerGenerators[id].Owned == 0)
            {
                _PlayerGenerators[id].LastCompletionTime = PrideRixSave.Instance.CurrentTime;
            }
            _PlayerGenerators[id].Owned += amount;
        }
        else
        {
            _PlayerGenerators[id].Owned = amount;
            _PlayerGenerators[id].LastCompletionTime = PrideRixSave.Instance.CurrentTime;
        }
        SaveData();
    }

    public GeneratorInstance GetGeneratorData(string id)
    {
        if (_PlayerGenerators.ContainsKey(id))
        {
            return _PlayerGenerators[id];
        }
        return null;
    }
    
    /// <summary>
    /// Returns the instance for the last generator in Data order.
    /// </summary>
    public GeneratorInstance GetLastGeneratorData()
    {
        return GetGeneratorData(Data.Generators[Data.Generators.Length - 1].ID);
    }

    /// <summary>
    /// Negative amounts spend currency. Only gains raise TotalCurrencyEarned and the lifetime
    /// total. Achievements fire on the call that crosses each threshold, compared before and after:
    /// going from 900 to 1100 crosses 1000, but 1100 to 1300 does not.
    /// </summary>
    public void ChangeCurrency(Quad amount)
    {
        if(amount > 0)
        {
            TotalCurrencyEarned += amount;
            PrideRixSave.Instance.IncreaseLifetimeEarnedCurrency(amount);
        }
        
        Quad after = Currency + amount;
        // Achievement thresholds are checked only for an authenticated Social.localUser in the
        // scenario with ID "StandardScenario".
        if(Social.localUser.authenticated && Data.ID == "StandardScenario")
        {
            if (Currency < 1000 && after >= 1000)
            {
                AchievementController.Instance.UpdatedAchievement("Bubbles_Thousand", 100.0);
            }
            if (Currency < 1000000 && after >= 1000000)
            {
                AchievementController.Instance.UpdatedAchievement("Bubbles_Million", 100.0);
            }
            if (Currency < 1000000000 && after >= 1000000000)
            {
                AchievementController.Instance.UpdatedAchievement("Bubbles_Billion", 100.0);
            }
            if (Currency < 1000000000000 && after >= 1000000000000)
            {
                AchievementController.Instance.UpdatedAchievement("Bubbles_Trillion", 100.0);
            }
            if (Currency < 1000000000000000 && after >= 1000000000000000)
            {
                AchievementController.Instance.UpdatedAchievement("Bubbles_Quadrillion", 100.0);
            }

        }
        Currency = after;

        SaveData();
    }

    public void ChangePremiumCurrency(double amount)
    {
        PremiumCurrency += amount;
        SaveData();
    }

    public void ChangePrestigeCurrency(long amount)
    {
        PrestigeCurrency += amount;
        SaveData();
    }

    /// <summary>
    /// Accepts negative amounts, but the result is clamped up to MinimumDuckyBank.
    /// </summary>
    public void AddToDuckyBank(double amount)
    {
        _DuckyBankReward += amount;
        if(_DuckyBankReward < MinimumDuckyBank)
        {
            _DuckyBankReward = MinimumDuckyBank;
        }
        SaveData();
    }

    /// <summary>
    /// Moves the pooled amount into the bank and empties the pool, then applies the same minimum
    /// clamp.
    /// </summary>
    public void AddPoolToDuckyBank()
    {
        _DuckyBankReward += DuckyBankAdditiveForNextFrame;
        DuckyBankAdditiveForNextFrame = 0;
        if (DuckyBankReward < MinimumDuckyBank)
        {
            _DuckyBankReward = MinimumDuckyBank;
        }
        SaveData();
    }

    public void AddToDuckyBankPool(double amount)
    {
        DuckyBankAdditiveForNextFrame += amount;
    }

    /// <summary>
    /// An AutoCollect upgrade counts as level 1 when a permanent perk already covers its target,
    /// even if it was never bought.
    /// </summary>
    public int GetUpgradeCount(string id)
    {
        UpgradeData upgradeData = FindUpgrade(id);
        if (upgradeData.Type == UpgradeData.UpgradeType.AutoCollect && HasPermanentAutoGenerator(upgradeData.Target))
        {
            return 1;
        }
        if (_PurchasedUpgrades.ContainsKey(id))
        {
            return _PurchasedUpgrades[id];
        }
        return 0;
    }

    public void PurchasedUpgrade(string id, int level, bool forceUpdate = true)
    {
        // Only raises levels. A level at or below the current count, including a level-1
        // AutoCollect already covered by a perk, changes nothing and logs nothing.
        if (GetUpgradeCount(id) < level)
        {
            _PurchasedUpgrades[id] = level;
            SaveData();
            // Passing false skips the immediate recompute, so the caller must trigger one, for
            // example through UpdateUpgrades after a batch.
            if (forceUpdate)
            {
                ForceUpdateUpgrades();
            }
            AnalyticsManager.Instance.TrackEvent("PerkPurchase", new Dictionary<string, object> { { "ID", id }, { "Level", level }, { "Playtime", PrideRixSave.Instance.TotalPlayTime / 60} });
        }
    }

    public int GetPurchasedUpgradeCount()
    {
        return _PurchasedUpgrades.Count;
    }
    
    public bool HasPermanentUpgrade(string id)
    {
        return _PermanentUpgradesPurchased.Contains(id);
    }

    /// <summary>
    /// Recomputes permanent values straight away. Regular upgrades are not recomputed here.
    /// </summary>
    public void PurchasedPermanentUpgrade(string id)
    {
        if (HasPermanentUpgrade(id) == false)
        {
            _PermanentUpgradesPurchased.Add(id);
            SaveData();
            UpdatePermanentUpgrades();
            AnalyticsManager.Instance.TrackEvent("CosmicPerkPurchase", new Dictionary<string, object> { { "ID", id }, { "Playtime", PrideRixSave.Instance.TotalPlayTime / 60 } });
        }
    }

    public bool HasPurchasedBundle(string id)
    {
        return _BundlesPurchased.Contains(id);
    }

    /// <summary>
    /// Records a bundle ID once and schedules a save. Repeat purchases of the same ID change
    /// nothing.
    /// </summary>
    public void PurchaseBundle(string id)
    {
        if (HasPurchasedBundle(id) == false)
        {
            _BundlesPurchased.Add(id);
            SaveData();
        }
    }

    /// <summary>
    /// Stores an absolute time and does not flag a save itself, so the value reaches disk with the
    /// next save triggered elsewhere.
    /// </summary>
    public void ChangeBoxFreeTime(double time, string BoxID)
    {
        if (_TimeUntilGachaBoxFree.ContainsKey(BoxID))
        { 
            _TimeUntilGachaBoxFree[BoxID] = time;
        }
        else
        {
            _TimeUntilGachaBoxFree.Add(BoxID, time);
        }
    }

    /// <summary>
    /// Returns the seconds remaining, which are negative once the box is already free. An unknown
    /// box returns -1.
    /// </summary>
    public double GetBoxFreeTime(string BoxID)
    {
        if (_TimeUntilGachaBoxFree.ContainsKey(BoxID))
        {
            return _TimeUntilGachaBoxFree[BoxID] - PrideRixSave.Instance.CurrentTime;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Stores an absolute time and does not flag a save; the value is written with the next save.
    /// </summary>
    public void SetBundleSaleStartTime(double time, string bundleID)
    {
        if (_BundleStartSaleDate.ContainsKey(bundleID))
        {
            _BundleStartSaleDate[bundleID] = time;
        }
        else
        {
            _BundleStartSaleDate.Add(bundleID, time);
        }
    }

    /// <summary>
    /// Returns the seconds since the sale started, or -1 for a bundle that has no start time.
    /// </summary>
    public double GetTimeSinceBundleSaleStartTime(string bundleID)
    {
        if (_BundleStartSaleDate.ContainsKey(bundleID))
        {
            return PrideRixSave.Instance.CurrentTime - _BundleStartSaleDate[bundleID];
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// For example, base 1 plus flat 2 gives 3, times a tap multiplier of 2 and a global multiplier
    /// of 1.5 gives 9, and an ad multiplier of 2 makes 18. Adding 0.05 of an automatic income of
    /// 100 gives 23. The ad multiplier scales only the tap part, not the income share.
    /// </summary>
    public Quad GetHostTapAmount()
    {
        Quad totalAmount = ((Quad)Data.HostBaseTapCurrency + PermanentHostFlatIncrease) * HostTapMultiplier * GlobalCurrencyMultiplier * PermanentHostTapMultiplier;
        if (DailyBonusAdsMultiplierExpiryTime > PrideRixSave.Instance.CurrentTime)
        {
            totalAmount *= PrideRixSave.Instance.CurrentScenario.Data.BonusAdRewardMultiplier;
        }
        // Only automatically completing generators feed the income share, and zero income is not
        // replaced by the base-cost fallback.
        return totalAmount + ((HostPPSIncrease + PermanentHostPPSIncrease) * GetGeneratorsPPS(true, false));
    }


    public Quad GetDragBonusUseMultiplier()
    {
        if(HostDrag != null)
        {
            return HostDrag.UseMultiplier;
        }
        return 1;
    }

    public double GetDragBonusCooldownTime()
    {
        if (HostDrag != null)
        {
            return HostDrag.CooldownTime;
        }
        return 1;
    }

    public DragBonusData GetDragBonusData()
    {
        return HostDrag;
    }

    /// <summary>
    /// Collects income earned while away. When enough time has passed for the double-earnings
    /// prompt, the earnings are left for the caller to credit. Otherwise they are credited here and
    /// the global save is written.
    /// </summary>
    public void CalculateStartupEarnings()
    {
        ShouldPromptForDoubleEarnings = false;
        ShouldPlayGhostMinigame = false;
        StartupEarnings = UpdatePlayerGenerators();
        if (StartupEarnings >= 1 && LastSaveTime != 0)
        {
            if (PrideRixSave.Instance.CurrentTime >= LastSaveTime + PrideRixSave.Instance.CurrentScenario.Data.TimeUntilReturnDoubleAd)
            {
                ShouldPromptForDoubleEarnings = true;
                if (PrideRixSave.Instance.CurrentTime >= LastSaveTime + PrideRixSave.Instance.CurrentScenario.Data.TimeUntilGhostsMinigame)
                {
                    double timeDifference = PrideRixSave.Instance.CurrentTime - LastSaveTime;
                    ShouldPlayGhostMinigame = true;
                    // Caps ghost-minigame earnings at the minigame window. For example, with a
                    // window of 3600 and 7200 seconds away, the earnings are halved.
                    StartupEarnings *= PrideRixSave.Instance.CurrentScenario.Data.TimeUntilGhostsMinigame / timeDifference;
                }
            }
            else
            {
                ChangeCurrency(StartupEarnings);
                PrideRixSave.Instance.SaveData();
            }
        }
    }


    public bool CheckCostumeOwned(string id)
    {
        return (_HostCostumesOwned.ContainsKey(id) && _HostCostumesOwned[id]);
    }

    /// <summary>
    /// Returns false and changes nothing for a costume that Init never registered.
    /// </summary>
    public bool ChangeCostumeOwned(string id, bool b)
    {
        if (_HostCostumesOwned.ContainsKey(id))
        {
            _HostCostumesOwned[id] = b;
            SaveData();
            return true;
        }
        return false;
    }

    public bool CheckCostumeEquipped(string id)
    {
        return (HostEquippedCostume == null)?false : id == HostEquippedCostume.ID;
    }

    /// <summary>
    /// Equips only a registered costume that is marked as owned, and returns false otherwise.
    /// </summary>
    public bool ChangeCostumeEquipped(string id)
    {
        if (_HostCostumesOwned.ContainsKey(id))
        {
            foreach (CostumeDataObject costume in Data.Costumes)
            {
                if (costume.ID == id && _HostCostumesOwned[costume.ID])
                {
                    HostEquippedCostume = costume;
                    SaveData();
                    return true;
                }
            }
        }
        return false;
    }

    public int GetInventoryAmount(string id)
    {
        if(_Inventory.ContainsKey(id))
        {
            return _Inventory[id];
        }
        return 0;
    }
    
    /// <summary>
    /// For example, holding 3 and changing by -5 is refused and returns false. An unknown ID
    /// accepts only positive amounts, so a zero or negative change to a missing item also returns
    /// false.
    /// </summary>
    public bool ChangeInventory(string id, int amount)
    {
        if (_Inventory.ContainsKey(id))
        {
            if (_Inventory[id] + amount >= 0)
            {
                _Inventory[id] += amount;
                SaveData();
                return true;
            }
            return false;
        }
        else
        {
            if (amount > 0)
            {
                _Inventory.Add(id, amount);
                SaveData();
                return true;
            }
            return false;
        }
    }

    public Quad GetProductionAmount(string id)
    {
        return GetProductionAmount(id, PrideRixSave.Instance.CurrentTime);
    }

    public Quad GetProductionAmount(GeneratorInstance generator)
    {
        return GetProductionAmount(generator, PrideRixSave.Instance.CurrentTime);
    }

    public Quad GetProductionAmount(string id, double time)
    {
        if (_PlayerGenerators.ContainsKey(id))
        {
            return GetProductionAmount(_PlayerGenerators[id], time);
        }
        return 0;
    }

    /// <summary>
    /// The ad bonus is tested against the given time rather than now, so during offline catch-up
    /// only completions at or before the expiry earn it.
    /// </summary>
    public Quad GetProductionAmount(GeneratorInstance generator, double time)
    {
        Quad currentAmount = generator.GetProductionAmount();
        if(DailyBonusAdsMultiplierExpiryTime >= time)
        {
            currentAmount *= PrideRixSave.Instance.CurrentScenario.Data.BonusAdRewardMultiplier;
        }
        return currentAmount;
    }

    public string GetTarget()
    {
        if(HostDrag != null)
        {
            return HostDrag.Target;
        }
        return String.Empty;
    }

    public double GetExpiry()
    {
        if (HostDrag != null)
        {
            return HostDrag.ExpiryTime;
        }
        return -1;
    }

    /// <summary>
    /// Returns the drag multiplier only when the drag bonus currently targets this generator ID.
    /// </summary>
    public Quad GeneratorDragBonus(string id)
    {
        if(HostDrag.Target == id)
        {
            return HostDrag.UseMultiplier;
        }
        return 1;
    }

    public DragBonusData GetDragBonusForTarget(string targetID)
    {
        if (HostDrag != null)
        { 
            if(HostDrag.Target == targetID)
            {
                return HostDrag;
            }
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Finds the first generator in Data order that has no units owned. It is true only when that
    /// generator is tubID, and false when every generator is owned.
    /// </summary>
    public bool IsNextUnlockedTub(string tubID)
    {
        for (int i = 0; i < Data.Generators.Length; ++i)
        {
            GeneratorInstance generator = _PlayerGenerators[Data.Generators[i].ID];
            if (generator.Owned == 0)
            {
                return Data.Generators[i].ID == tubID;
            }
        }
        return false;
    }

    #region Local Methods
    /// <summary>
    /// Generator instances are always replaced, which discards any previous progress until the file
    /// reloads it. Costume entries are added only when missing, so ownership kept in memory
    /// survives a reload, and the default costume is equipped only when its entry is first created.
    /// </summary>
    private void Init()
    {
        for (int i = 0; i < Data.Generators.Length; i++)
        {
            GeneratorInstance instance = new GeneratorInstance();
            instance.Info = Data.Generators[i];
            _PlayerGenerators[Data.Generators[i].ID] = instance;
        }

        foreach(CostumeDataObject costume in Data.Costumes)
        {
            if(_HostCostumesOwned.ContainsKey(costume.ID) == false)
            {
                bool isDefault = costume.ID == "costume_default";
                if(isDefault)
                {
                    HostEquippedCostume = costume;
                }
                _HostCostumesOwned.Add(costume.ID, isDefault);
            }
        }

        _Inited = true;
    }

    private bool _ShouldUpdateUpgrades = false;
    /// <summary>
    /// Rebuilds every regular upgrade effect from neutral values. Each upgrade's value is applied
    /// once per owned level, so a ×2 global upgrade at level 3 gives ×8. Generator-wide values are
    /// set before each generator's own UpdateUpgrades runs, and HostDrag's timings are reset before
    /// host upgrades change its multiplier.
    /// </summary>
    private void UpdateUpgradesInternal()
    {
        HostTapMultiplier = 1.0;
        HostPPSIncrease = 0;
        GlobalCurrencyMultiplier = 1.0;
        GeneratorCurrencyMultiplier = 1.0;
        GeneratorCooldownMultiplier = 1.0;
        GuestCurrencyMultiplier = 1.0;
        TapTimeDurationIncrease = 0;

        var generatorIter = _PlayerGenerators.GetEnumerator();
        while (generatorIter.MoveNext())
        {
            GeneratorInstance value = generatorIter.Current.Value;
            // Generators refresh their upgrade state before the generator-wide multipliers below
            // are rebuilt.
            value.UpdateUpgradeResetLevel();
        }

        ScenarioInstance instance = PrideRixSave.Instance.CurrentScenario;

        List<UpgradeData> globalUpgrades = instance.Upgrades["global"];
        for (int i = 0; i < globalUpgrades.Count; i++)
        {
            UpgradeData data = globalUpgrades[i];
            for (int level = instance.GetUpgradeCount(data.ID); level > 0; level--)
            {
                switch (data.Type)
                {
                    case UpgradeData.UpgradeType.CurrencyMultiplier:
                        {
                            GlobalCurrencyMultiplier *= (Quad)data.Value;
                            break;
                        }
                    case UpgradeData.UpgradeType.UseTimeAddition:
                        {
                            TapTimeDurationIncrease += data.Value;
                            break;
                        }
                }
            }
        }
        // The prestige bonus is applied after the global upgrades and is computed in float. For
        // example, 50 prestige currency multiplies by 1.5.
        GlobalCurrencyMultiplier *= (Quad)(double)(1.0f + (float)PrestigeCurrency / 100.0f);

        List<UpgradeData> generatorUpgrades = instance.Upgrades["generators"];
        for (int i = 0; i < generatorUpgrades.Count; i++)
        {
            UpgradeData data = generatorUpgrades[i];
            for (int level = instance.GetUpgradeCount(data.ID); level > 0; level--)
            {
                switch (data.Type)
                {
                    case UpgradeData.UpgradeType.CurrencyMultiplier:
                        {
                            GeneratorCurrencyMultiplier *= (Quad)data.Value;
                            break;
                        }
                    case UpgradeData.UpgradeType.CooldownMultiplier:
                        {
                            GeneratorCooldownMultiplier *= data.Value;
                            break;
                        }
                }
            }
        }

        var iter = _PlayerGenerators.GetEnumerator();
        while (iter.MoveNext())
        {
            GeneratorInstance value = iter.Current.Value;
            value.UpdateUpgrades();
        }

        // Drag timings always come from scenario data. Only UseMultiplier is then raised by host
        // CurrencyMultiplier upgrades.
        HostDrag.UseTime = instance.Data.FlybyData.TotalBurstDuration;
        HostDrag.CooldownTime = Data.HostCooldownTime;                     
        HostDrag.UseMultiplier = 1.0;

        List<UpgradeData> hostUpgrades = instance.Upgrades["host"];
        for (int i = 0; i < hostUpgrades.Count; i++)
        {
            UpgradeData data = hostUpgrades[i];
            for (int level = instance.GetUpgradeCount(data.ID); level > 0; level--)
            {
                switch (data.Type)
                {
                    case UpgradeData.UpgradeType.TapMultiplier:
                        {
                            HostTapMultiplier *= (Quad)data.Value;
                            break;
                        }
                    case UpgradeData.UpgradeType.TapPPSIncrease:
                        {
                            HostPPSIncrease += data.Value / 100.0;
                            break;
                        }
                    case UpgradeData.UpgradeType.CurrencyMultiplier:
                        {
                            HostDrag.UseMultiplier *= (Quad)data.Value;
                            break;
                        }
                }
            }
        }

        List<UpgradeData> guestUpgrades = instance.Upgrades["guest"];
        for (int i = 0; i < guestUpgrades.Count; i++)
        {
            UpgradeData data = guestUpgrades[i];
            for (int level = instance.GetUpgradeCount(data.ID); level > 0; level--)
            {
                switch (data.Type)
                {
                    case UpgradeData.UpgradeType.CurrencyMultiplier:
                        {
                            GuestCurrencyMultiplier *= data.Value;
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Each generator completes cycles repeatedly until TryAutoCompletion reports no more are due.
    /// Every cycle is valued at its own completion time. The total is returned but not added to
    /// Currency, and it is zero before Init.
    /// </summary>
    public Quad UpdatePlayerGenerators()
    {
        Quad totalEarnings = 0;
        if (_Inited == true)
        {
            var iter = _PlayerGenerators.GetEnumerator();
            while (iter.MoveNext())
            {
                Quad earnings = 0;
                while (iter.Current.Value.TryAutoCompletion(PrideRixSave.Instance.CurrentTime))
                {
                    earnings += GetProductionAmount(iter.Current.Key, iter.Current.Value.LastCompletionTime);
                }
                totalEarnings += earnings;
            }
        }
        return totalEarnings;
    }

    /// <summary>
    /// Clears run progress: currency, earned totals, bought upgrades, meter and each generator.
    /// Prestige and premium currency, perks, costumes, inventory and PrestigeCount are kept.
    /// Permanent values are recomputed now, while regular upgrades wait for the next Update.
    /// </summary>
    public void PrestigeReset()
    {
        CanPrestige = false;
        BoughtPrestige = false;

        TapTimeMeterFillAmount = 0;

        EarnedPrestigeCurrency = -1;
        Currency = 0;
        TotalCurrencyEarned = 0;

        _PurchasedUpgrades.Clear();

        var iter = _PlayerGenerators.GetEnumerator();
        while (iter.MoveNext())
        {
            iter.Current.Value.PrestigeReset();
        }

        SaveData();

        UpdateUpgrades();
        UpdatePermanentUpgrades();
    }

    public void AddPrestige()
    {
        PrestigeCount++;
    }

    /// <summary>
    /// A linear scan comparing the code string against each stored code.
    /// </summary>
    public bool HasRedeemedCode(string code)
    {
        for(int i = 0; i < _RedeemedCodes.Count; i++)        
        {
            if(code == _RedeemedCodes[i])
            {
                return true;
            }
        }
        return false;
    }

    public void AddRedeemedCode(string code)
    {
        if(HasRedeemedCode(code) == false)
        {
            _RedeemedCodes.Add(code);
        }
    }

    public float GetTutorialCheckpoint(string code)
    {
        if(_TutorialCheckpoints.ContainsKey(code))
        {
            return _TutorialCheckpoints[code];
        }
        return 0;
    }
    
    /// <summary>
    /// Sets the dirty flag directly, which has the same effect as SaveData. Each call is also
    /// reported to analytics.
    /// </summary>
    public void SetTutorialCheckpoint(string code, float value)
    {
        _TutorialCheckpoints[code] = value;
        _ShouldSave = true;
        AnalyticsManager.Instance.TrackEvent("TutorialCheckpoint", new Dictionary<string, object> { { "Type", code }, { "Value", value }, { "Playtime", PrideRixSave.Instance.TotalPlayTime / 60 } });
    }

    /// <summary>
    /// For example, a TotalCurrencyEarned of four times PrestigeDivisor gives a square root of 2,
    /// and 150 × 2 = 300. The cast truncates any fraction.
    /// </summary>
    public long GetCurrentPrestigeEarnings()
    {
        return (long)(150 * Math.Sqrt((double)TotalCurrencyEarned / Data.PrestigeDivisor));
    }

    /// <summary>
    /// By default only automatically completing generators count. With giveBaseCost, zero income is
    /// replaced by an estimate from the first generator: base income 4 over completion time 2, with
    /// neutral multipliers and no prestige, gives 2.
    /// </summary>
    public Quad GetGeneratorsPPS(bool onlyAutomatic = true, bool giveBaseCost = false)
    {
        Quad totalPPS = 0;
        var generatorIter = _PlayerGenerators.GetEnumerator();
        while (generatorIter.MoveNext())
        {
            if (!onlyAutomatic || generatorIter.Current.Value.AutoCompletes)
            {
                totalPPS += generatorIter.Current.Value.GetProductionPerSecond();
            }
        }
        if (giveBaseCost && totalPPS == 0)
        {
            GeneratorInstance firstGenerator = _PlayerGenerators[Data.Generators[0].ID];
            totalPPS = (Quad)firstGenerator.Info.BaseIncome * firstGenerator.PermanentCurrencyMultiplier / (Quad)(firstGenerator.Info.BaseCompletionTime * firstGenerator.PermanentCooldownMultiplier) * (Quad)(double)(1.0f + (float)PrestigeCurrency / 100.0f);
        }
        return totalPPS;
    }

    /// <summary>
    /// Converts the fraction back to taps, rounds, adds the new taps and divides again. For
    /// example, with TapsToFill 20, a fill of 0.25 is 5 taps, and one more tap gives 0.3. The
    /// rounding keeps float drift out of the stored fraction. No upper clamp is applied here.
    /// </summary>
    public void IncreaseTapTimeMeterByTap(int taps)
    {
        TapTimeMeterFillAmount = (float)Math.Round(TapTimeMeterFillAmount * Data.TapTimeData.TapsToFill + taps) / (float)Data.TapTimeData.TapsToFill;
        _ShouldSave = true;
    }
    
    public void ResetTapTimeMeter()
    {
        TapTimeMeterFillAmount = 0;
        _ShouldSave = true;
    }
    
    public float GetTapTimeMaxTime()
    {
        return (float)(PrideRixSave.Instance.CurrentScenario.Data.TapTimeData.TimeActive + TapTimeDurationIncrease);
    }

    /// <summary>
    /// Draws a fresh countdown between the minimum and maximum, scaled by the guest frequency perk.
    /// For example, a 60 to 120 range with a multiplier of 0.8 gives 48 to 96.
    /// </summary>
    public void ResetGuestCooldownTimer()
    {
        _GuestCooldownTimer = UnityEngine.Random.Range((float)Data.MinGuestCooldownTime, (float)Data.MaxGuestCooldownTime) * PermanentGuestFrequencyMultiplier;
        _GuestDisappearTime = -1;
    }

    /// <summary>
    /// Marks the countdown inactive while the guest is visible and sets an absolute leave time a
    /// random span from now.
    /// </summary>
    public void SetGuestDisappearTime()
    {
        _GuestCooldownTimer = Constants.GuestCooldownTimerInactive;
        _GuestDisappearTime = PrideRixSave.Instance.CurrentTime + UnityEngine.Random.Range((float)Data.MinGuestAppearTime, (float)Data.MaxGuestAppearTime);
    }

    /// <summary>
    /// Counts down only while the timer is zero or more, and returns true once it reaches zero. A
    /// save is flagged only when the timer crosses a 10-second boundary: 25 to 19 saves, 25 to 21
    /// does not.
    /// </summary>
    public bool DecreaseCooldownTimer(float amount)
    {
        if (_GuestCooldownTimer >= 0)
        {
            int oldTimerFloor = Mathf.FloorToInt((float)_GuestCooldownTimer / 10.0f);
            _GuestCooldownTimer -= amount;
            int newTimerFloor = Mathf.FloorToInt((float)_GuestCooldownTimer / 10.0f);
            if(newTimerFloor < oldTimerFloor)
            {
                _ShouldSave = true;
            }

            if (_GuestCooldownTimer <= 0)
            {
                return true;
            }
        }
        return false;
    }

    public bool GuestCooldownTimerIsInactive()
    {
        return _GuestCooldownTimer == Constants.GuestCooldownTimerInactive;
    }


    /// <summary>
    /// After the ninth call in a run, the count wraps to 0, so it stays between 0 and 8. The
    /// timestamp goes on the current scenario, which Update uses to end the run.
    /// </summary>
    public void IncreaseBubbleCollectedSound()
    {
        ++BubblesCollectedSinceBracket;
        if (BubblesCollectedSinceBracket > 8)
        {
            BubblesCollectedSinceBracket = 0;
        }
        PrideRixSave.Instance.CurrentScenario.LastBubbleCollectTime = PrideRixSave.Instance.CurrentTime;
    }

    /// <summary>
    /// True only when every generator's level from its shards is 10 or more. It is also true when
    /// there are no generators.
    /// </summary>
    public bool AllGeneratorsMaxLevel()
    {
        var iter = _PlayerGenerators.GetEnumerator();
        while (iter.MoveNext())
        {
            if (iter.Current.Value.Info.GetLevel(iter.Current.Value.Shards) < 10)
            {
                return false;
            }
        }
        return true;
    }
    #endregion

    #region Local Methods
    /// <summary>
    /// Serializes the whole state in one pass and overwrites the scenario file synchronously.
    /// LastSaveTime is stamped first so it is included. Key names must match what LoadData reads,
    /// and several differ from field names: DuckyBank, NextGhostTime and BundleSaleStartTime.
    /// </summary>
    private void SaveInternal()
    {
        LastSaveTime = PrideRixSave.Instance.CurrentTime;

        StringBuilder builder = new StringBuilder();
        JsonWriter jsonWriter = new JsonWriter(builder);
        jsonWriter.PrettyPrint = true;

        jsonWriter.WriteObjectStart();

        jsonWriter.WritePropertyName("Currency");
        jsonWriter.Write(Currency.ToString());

        jsonWriter.WritePropertyName("TotalCurrencyEarned");
        jsonWriter.Write(TotalCurrencyEarned.ToString());

        jsonWriter.WritePropertyName("PremiumCurrency");
        jsonWriter.Write(PremiumCurrency);

        jsonWriter.WritePropertyName("PrestigeCurrency");
        jsonWriter.Write(PrestigeCurrency);

        jsonWriter.WritePropertyName("BuyMode");
        jsonWriter.Write(CurrentBuyMode.ToString());

        jsonWriter.WritePropertyName("Generators");
        jsonWriter.WriteObjectStart();

        var generatorIter = _PlayerGenerators.GetEnumerator();
        while (generatorIter.MoveNext())
        {
            GeneratorInstance generator = generatorIter.Current.Value;
            jsonWriter.WritePropertyName(generatorIter.Current.Key);
            // Each generator writes its own object under its ID, which LoadData reads back with
            // GeneratorInstance.LoadFromJSON.
            generator.SaveToJSON(jsonWriter);
        }

        jsonWriter.WriteObjectEnd();

        jsonWriter.WritePropertyName("PurchasedUpgrades");
        jsonWriter.WriteArrayStart();
        var upgradeIter = _PurchasedUpgrades.GetEnumerator();
        while(upgradeIter.MoveNext())
        {
            jsonWriter.WriteObjectStart();
            jsonWriter.WritePropertyName("id");
            jsonWriter.Write(upgradeIter.Current.Key);
            jsonWriter.WritePropertyName("count");
            jsonWriter.Write(upgradeIter.Current.Value);
            jsonWriter.WriteObjectEnd();
        }
        jsonWriter.WriteArrayEnd();

        jsonWriter.WritePropertyName("PermanentUpgrades");
        jsonWriter.WriteArrayStart();
        for(int i = 0; i < _PermanentUpgradesPurchased.Count; ++i)
        {
            jsonWriter.Write(_PermanentUpgradesPurchased[i]);
        }
        jsonWriter.WriteArrayEnd();
        
        jsonWriter.WritePropertyName("LastSaveTime");
        jsonWriter.Write(LastSaveTime);
        
        jsonWriter.WritePropertyName("DragBonus");
        // Only ID, Target and ExpiryTime of the drag bonus are written.
        HostDrag.SaveToJSON(jsonWriter);

        jsonWriter.WritePropertyName("DailyBonusAdsMultiplierExpiryTime");
        jsonWriter.Write(DailyBonusAdsMultiplierExpiryTime);

        jsonWriter.WritePropertyName("DailyBonusAdsMultiplierNextResetTime");
        jsonWriter.Write(DailyBonusAdsMultiplierNextResetTime);

        jsonWriter.WritePropertyName("EarnedPrestigeCurrency");
        jsonWriter.Write(EarnedPrestigeCurrency);

        jsonWriter.WritePropertyName("TimeUntilGachaBoxFree");
        jsonWriter.WriteObjectStart();
        var boxIter = _TimeUntilGachaBoxFree.GetEnumerator();
        while (boxIter.MoveNext())
        {
            jsonWriter.WritePropertyName(boxIter.Current.Key);
            jsonWriter.Write(boxIter.Current.Value);
        }
        jsonWriter.WriteObjectEnd();

        jsonWriter.WritePropertyName("CanPrestige");
        jsonWriter.Write(CanPrestige);

        jsonWriter.WritePropertyName("BoughtPrestige");
        jsonWriter.Write(BoughtPrestige);

        jsonWriter.WritePropertyName("Inventory");
        jsonWriter.WriteObjectStart();
        var iter = _Inventory.GetEnumerator();
        while (iter.MoveNext())
        {
            jsonWriter.WritePropertyName(iter.Current.Key);
            jsonWriter.Write(iter.Current.Value);
        }
        jsonWriter.WriteObjectEnd();

        jsonWriter.WritePropertyName("Costumes");
        jsonWriter.WriteObjectStart();
        jsonWriter.WritePropertyName("AvailableCostumes");
        jsonWriter.WriteArrayStart();
        var costumeIter = _HostCostumesOwned.GetEnumerator();
        // Each costume is written as a one-key object so LoadData can take the ID from the
        // element's first key.
        while(costumeIter.MoveNext())
        {
            jsonWriter.WriteObjectStart();
            jsonWriter.WritePropertyName(costumeIter.Current.Key);
            jsonWriter.Write(costumeIter.Current.Value);
            jsonWriter.WriteObjectEnd();
        }
        jsonWriter.WriteArrayEnd();
        jsonWriter.WritePropertyName("EquippedCostume");
        // A missing equipped costume is written as "costume_default".
        jsonWriter.Write((HostEquippedCostume == null)?("costume_default"):(HostEquippedCostume.ID));
        jsonWriter.WriteObjectEnd();

        jsonWriter.WritePropertyName("RedeemedCodes");
        jsonWriter.WriteArrayStart();
        for(int i = 0; i < _RedeemedCodes.Count; ++i)
        {
            jsonWriter.Write(_RedeemedCodes[i]);
        }
        jsonWriter.WriteArrayEnd();

        jsonWriter.WritePropertyName("TutorialCheckpoints");
        jsonWriter.WriteArrayStart();
        var checkpointIter = _TutorialCheckpoints.GetEnumerator();

        while (checkpointIter.MoveNext())
        {
            jsonWriter.WriteObjectStart();
            jsonWriter.WritePropertyName("key");
            jsonWriter.Write(checkpointIter.Current.Key);
            jsonWriter.WritePropertyName("value");
            jsonWriter.Write(checkpointIter.Current.Value);
            jsonWriter.WriteObjectEnd();
        }

        jsonWriter.WriteArrayEnd();

        jsonWriter.WritePropertyName("DuckyBank");
        jsonWriter.Write(_DuckyBankReward);

        jsonWriter.WritePropertyName("NextGhostTime");
        jsonWriter.Write(NextGhostSpawnTime);

        jsonWriter.WritePropertyName("TapTimeMeterFillAmount");
        jsonWriter.Write(TapTimeMeterFillAmount);

        jsonWriter.WritePropertyName("GuestDisappearTime");
        jsonWriter.Write(_GuestDisappearTime);

        jsonWriter.WritePropertyName("GuestCooldownTimer");
        jsonWriter.Write(_GuestCooldownTimer);

        jsonWriter.WritePropertyName("BundlesPurchased");
        jsonWriter.WriteArrayStart();
        for (int i = 0; i < _BundlesPurchased.Count; ++i)
        {
            jsonWriter.Write(_BundlesPurchased[i]);
        }
        jsonWriter.WriteArrayEnd();

        jsonWriter.WritePropertyName("BundleSaleStartTime");
        jsonWriter.WriteObjectStart();
        var saleIter = _BundleStartSaleDate.GetEnumerator();
        while (saleIter.MoveNext())
        {
            jsonWriter.WritePropertyName(saleIter.Current.Key);
            jsonWriter.Write(saleIter.Current.Value);
        }
        jsonWriter.WriteObjectEnd();

        jsonWriter.WritePropertyName("PrestigeCount");
        jsonWriter.Write(PrestigeCount);

        jsonWriter.WriteObjectEnd();
        // Overwrites the file named after Data.ID, the same path LoadData reads.
        System.IO.File.WriteAllText(Application.persistentDataPath + "/" + Data.ID + ".json", builder.ToString());
    }
    #endregion
    #region Local Methods
    /// <summary>
    /// Only the "cooldown" target has behaviour. Once its expiry passes, the bonus moves to "idle"
    /// with an expiry of -1, which the outer check then skips. Other targets pass through
    /// unchanged.
    /// </summary>
    private void UpdateDragBonuses()
    {
        if (HostDrag.ExpiryTime != -1 || HostDrag.Target != "idle")
        {
            switch (HostDrag.Target)
            {
                case "cooldown":
                    {
                        if (HostDrag.ExpiryTime < PrideRixSave.Instance.CurrentTime)
                        {
                            HostDrag.Target = "idle";
                            HostDrag.ExpiryTime = -1;
                            SaveData();
                        }
                        break;
                    }
            }
        }
    }
    #endregion
}
