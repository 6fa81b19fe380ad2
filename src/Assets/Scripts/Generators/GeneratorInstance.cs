/*
 * Holds the per-save state of one generator (count owned, shards, completion and storing
 * timestamps, stored currency and saved blitz entities) and reads and writes it as LitJson.
 * Production amount and completion time come from the static Info data, multiplied by
 * upgrade-derived multipliers, permanent multipliers and the current scenario's global
 * multipliers. UpdateUpgrades rebuilds the upgrade multipliers from the scenario's purchase
 * counts, so it has to run again after purchases or shard changes before the timing and production
 * getters reflect them. UpgradeAvailable caches its answer until ResetCheckingUpgrades clears the
 * flag, and several mutators save the scenario immediately.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using JalraTra.Core.Common;
using JalraTra.Core.UI;
using Quadruple;

public class GeneratorInstance
{
	public GeneratorDataObject Info;
	public int Owned;
	public int SeenShardLevel;

	/// <summary>
	/// Cache flag for UpgradeAvailable: once set, later calls return the stored result and price
	/// without rescanning until ResetCheckingUpgrades clears it.
	/// </summary>
	private bool _CheckedAvaiableUpgrades;
	private bool _UpgradesAvailable;
	private bool _AutoCompletes;

	/// <summary>
	/// Price of the first upgrade UpgradeAvailable found buyable; only read when _UpgradesAvailable
	/// is true.
	/// </summary>
	private Quad _AvailableUpgradePrice = 0;

	/// <summary>
	/// -1 means no host is inside; HostEntered stores the current time, and any value of 0 or more
	/// makes TryAutoCompletion return false.
	/// </summary>
	private double _HostEnterTime = -1;

	/// <summary>
	/// While this list has any entry, AutoCompletes reports false and TryCollect refuses, so the
	/// generator neither auto-completes nor can be collected by hand.
	/// </summary>
	public List<BlitzEntityView.BlitzEntitySaveData> BlitzEntities = new List<BlitzEntityView.BlitzEntitySaveData>();

	#region Properties

	public int Shards { get; private set; }
	/// <summary>
	/// A negative value means the timer has not started: the first TryAutoCompletion or TryCollect
	/// only seeds it with the current time and reports no completion.
	/// </summary>
	public double LastCompletionTime = -1;
	public double LastStoringTime = -1;

	public bool AutoCompletes
	{
		get
		{
			return BlitzEntities.Count <= 0 && _AutoCompletes;
		}
	}
	/// <summary>
	/// Both upgrade multipliers are assigned only in UpdateUpgrades; CooldownMultiplier keeps the
	/// double default of 0 until then, which makes GetCompletionTime return 0.
	/// </summary>
	public Quad CurrencyMultiplier { get; private set; }
	public double CooldownMultiplier { get; private set; }
	public Quad PermanentCurrencyMultiplier = 1;
	public double PermanentCooldownMultiplier = 1;
	public Color CurrentColor { get; private set; }
    public int PurchasesSinceLastDuckyBankIncrease { get; private set; }
	public int UpgradeResetLevel { get; private set; }

	public double HostEnterTime
	{
		get
		{
			return _HostEnterTime;
		}
	}

	public Quad StoredCurrency { get; set; }

	#endregion

	/// <summary>
	/// Owned and LastCompletionTime are required: if either fails to parse, nothing is assigned and
	/// false is returned. The other keys are optional and leave the current values in place when
	/// missing. Blitz entries are appended to the existing list, and any entry whose own
	/// LoadFromJSON fails is skipped.
	/// </summary>
	public bool LoadFromJSON(JsonData jsonData)
	{
		int owned = 0;
		double lastCompletionTime = 0;
		int shards = 0;
        int purchases = 0;
		double hostEnterTime = -1;

		if (Utils.ParseJson(jsonData, "Owned", out owned) &&
			Utils.ParseJson(jsonData, "LastCompletionTime", out lastCompletionTime))
		{
			this.Owned = owned;
			this.LastCompletionTime = lastCompletionTime;

			if (Utils.ParseJson(jsonData, "Shards", out shards))
			{
				this.Shards = shards;
			}

			if (Utils.ParseJson(jsonData, "HostEnterTime", out hostEnterTime))
			{
				this._HostEnterTime = hostEnterTime;
			}

			double lastStoringTime = 0;
			if (Utils.ParseJson(jsonData, "LastStoringTime", out lastStoringTime))
			{
				this.LastStoringTime = lastStoringTime;
			}

			string storedCurrency = string.Empty;
			if (Utils.ParseJson(jsonData, "StoredCurrency", out storedCurrency))
			{
				// Stored currency is read back from a string because SaveToJSON writes it with
				// ToString.
				this.StoredCurrency = Quad.Parse(storedCurrency);
			}

			if (Utils.ParseJson(jsonData, "PurchasesSinceLastDuckyBankIncrease", out purchases))
			{
				this.PurchasesSinceLastDuckyBankIncrease = purchases;
			}

			int seenLevel = 0;
			if (Utils.ParseJson(jsonData, "SeenShardLevel", out seenLevel))
			{
				this.SeenShardLevel = seenLevel;
			}

			JsonData blitzGenerators;
			// The "GeneratorGhosts" key holds the blitz entity array, matching the name SaveToJSON
			// writes.
			if (Utils.GetJsonData(jsonData, "GeneratorGhosts", out blitzGenerators))
			{
				for (int i = 0; i < blitzGenerators.Count; i++)
				{
					BlitzEntityView.BlitzEntitySaveData gen = new BlitzEntityView.BlitzEntitySaveData();
					if (gen.LoadFromJSON(blitzGenerators[i]))
					{
						this.BlitzEntities.Add(gen);
					}
				}
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// Writes one object with the same keys LoadFromJSON reads, followed by the blitz entity array;
	/// the multipliers and UpgradeResetLevel are not written here. The method always returns true.
	/// </summary>
	public bool SaveToJSON(JsonWriter jsonWriter)
	{
		jsonWriter.WriteObjectStart();
		jsonWriter.WritePropertyName("Owned");
		jsonWriter.Write(Owned);
		jsonWriter.WritePropertyName("LastCompletionTime");
		jsonWriter.Write(LastCompletionTime);
		jsonWriter.WritePropertyName("Shards");
		jsonWriter.Write(Shards);
		jsonWriter.WritePropertyName("StoredCurrency");
		jsonWriter.Write(StoredCurrency.ToString());
		jsonWriter.WritePropertyName("LastStoringTime");
		jsonWriter.Write(LastStoringTime);
		jsonWriter.WritePropertyName("HostEnterTime");
		jsonWriter.Write(_HostEnterTime);
		jsonWriter.WritePropertyName("PurchasesSinceLastDuckyBankIncrease");
		jsonWriter.Write(PurchasesSinceLastDuckyBankIncrease);
		jsonWriter.WritePropertyName("SeenShardLevel");
		jsonWriter.Write(SeenShardLevel);

		jsonWriter.WritePropertyName("GeneratorGhosts");
		jsonWriter.WriteArrayStart();
		foreach (BlitzEntityView.BlitzEntitySaveData gen in this.BlitzEntities)
		{
			gen.SaveToJSON(jsonWriter);
		}
		jsonWriter.WriteArrayEnd();

		jsonWriter.WriteObjectEnd();

		return true;
	}

	/// <summary>
	/// Auto-completion advances LastCompletionTime by exactly one completion time rather than
	/// jumping to `time`, so leftover progress carries over and the caller can call repeatedly to
	/// catch up. With a completion time of 5, last = 10 and time = 23, the first call moves last to
	/// 15 and returns true, the second moves it to 20 and returns true, and the third returns false
	/// because 23 &lt; 25.
	/// </summary>
	public bool TryAutoCompletion(double time)
	{
		bool actualAutoCompleted = this.AutoCompletes;
		if (!actualAutoCompleted || this.Owned <= 0 || this.HostEnterTime >= 0)
		{
			return false;
		}

		if (this.LastCompletionTime < 0d)
		{
			LastCompletionTime = time;
			return false;
		}
		if (time >= this.LastCompletionTime + this.GetCompletionTime())
		{
			this.LastCompletionTime += this.GetCompletionTime();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Manual collection resets LastCompletionTime to the current time, so any time past the
	/// completion point is discarded, unlike auto-completion. The blitz check is separate because
	/// AutoCompletes is already false while blitz entities exist, so it alone would not block
	/// collection.
	/// </summary>
	public bool TryCollect()
	{
		if (this.BlitzEntities.Count > 0)
		{
			return false;
		}

		if (this.AutoCompletes || this.Owned <= 0)
		{
			return false;
		}

		if (this.LastCompletionTime < 0d)
		{
			LastCompletionTime = Singleton<PrideRixSave>.Instance.CurrentTime;
			return false;
		}
		if (Singleton<PrideRixSave>.Instance.CurrentTime >= this.LastCompletionTime + this.GetCompletionTime())
		{
			LastCompletionTime = Singleton<PrideRixSave>.Instance.CurrentTime;
			return true;
		}
		return false;
	}

	public Quad GetProductionPerSecond()
	{
		// The amount comes from the scenario's GetProductionAmount for this generator and is
		// divided by the cycle length; for example, 100 per cycle with a 4-second cycle gives 25
		// per second.
		return Singleton<PrideRixSave>.Instance.CurrentScenario.GetProductionAmount(this) / (Quad)GetCompletionTime();
	}

	public Quad GetProductionAmount()
	{
		return Info.GetProductionAmount(Owned) * CurrencyMultiplier * PermanentCurrencyMultiplier * Singleton<PrideRixSave>.Instance.CurrentScenario.GlobalCurrencyMultiplier * Singleton<PrideRixSave>.Instance.CurrentScenario.GeneratorCurrencyMultiplier;
	}

	public double GetCompletionTime()
	{
		return Info.GetCompletionTime() * CooldownMultiplier * PermanentCooldownMultiplier * Singleton<PrideRixSave>.Instance.CurrentScenario.GeneratorCooldownMultiplier;
	}

	/// <summary>
	/// Takes the purchase count of the last ResetUpgrades-type entry in the scenario's upgrade list
	/// for this generator; a missing key yields an empty list and a count of 0. The level only ever
	/// rises. When it does, each of this generator's upgrade IDs is passed to the scenario's
	/// PurchasedUpgrade with the new level and false.
	/// </summary>
	public void UpdateUpgradeResetLevel()
	{
		int resetCount = 0;
		var datas = Singleton<PrideRixSave>.Instance.CurrentScenario.Upgrades.ContainsKey(Info.ID) ? Singleton<PrideRixSave>.Instance.CurrentScenario.Upgrades[Info.ID] : new List<UpgradeData>();
		for (int i = 0; i < datas.Count; i++)
		{
			if (datas[i].Type == UpgradeData.UpgradeType.ResetUpgrades)
			{
				resetCount = Singleton<PrideRixSave>.Instance.CurrentScenario.GetUpgradeCount(datas[i].ID);
			}
		}

		if (resetCount > UpgradeResetLevel)
		{
			UpgradeResetLevel = resetCount;
			for (int i = 0; i < Info.Upgrades.Length; i++)
			{
				Singleton<PrideRixSave>.Instance.CurrentScenario.PurchasedUpgrade(Info.Upgrades[i], UpgradeResetLevel, false);
			}
		}
	}

	/// <summary>
	/// Rebuilds everything from scratch on each call: the colour goes back to StartColor, the auto
	/// flag to the scenario's permanent auto-generator status, and both multipliers to 1. Each
	/// upgrade is then applied once per purchase, so a currency upgrade with value 2 bought 3 times
	/// gives 8x. The colour ends as the IconColor of the last currency upgrade applied.
	/// ResetUpgrades entries match no case and change nothing.
	/// </summary>
	public void UpdateUpgrades()
	{
		CurrentColor = Info.StartColor;

		_AutoCompletes = Singleton<PrideRixSave>.Instance.CurrentScenario.HasPermanentAutoGenerator(Info.ID);
		CurrencyMultiplier = 1;
		CooldownMultiplier = 1;
		if (Singleton<PrideRixSave>.Instance.CurrentScenario.Upgrades.ContainsKey(Info.ID))
		{
			var datas = Singleton<PrideRixSave>.Instance.CurrentScenario.Upgrades[Info.ID];
			for (int i = 0; i < datas.Count; i++)
			{
				var data = datas[i];
				var upgradeCount = Singleton<PrideRixSave>.Instance.CurrentScenario.GetUpgradeCount(data.ID);
				for (int j = 0; j < upgradeCount; j++)
				{
					switch (data.Type)
					{
						case UpgradeData.UpgradeType.AutoCollect:
							_AutoCompletes = true;
							break;
						case UpgradeData.UpgradeType.CurrencyMultiplier:
							this.CurrentColor = data.IconColor;
							CurrencyMultiplier *= data.Value;
							break;
						case UpgradeData.UpgradeType.CooldownMultiplier:
							CooldownMultiplier *= data.Value;
							break;
					}
				}
			}
		}

        // The shard count maps to a level, and that level's factor scales the cycle length on top
        // of the upgrade multipliers.
        int level = Info.GetLevel(Shards);
        CooldownMultiplier *= Info.GetMultiplierForLevel(level);
	}

	/// <summary>
	/// Walks Info.Upgrades in order and considers only upgrades whose purchase count is not above
	/// UpgradeResetLevel, meaning not yet bought at this reset level. ResetUpgrades is skipped once
	/// a reset has happened. The first upgrade whose unlock quantity is met by Owned is taken; a
	/// locked upgrade earlier in the list does not stop the scan. The result is cached.
	/// </summary>
	public bool UpgradeAvailable(out Quad price)
	{
		if (!_CheckedAvaiableUpgrades)
		{
			_CheckedAvaiableUpgrades = true;
			_UpgradesAvailable = false;
			_AvailableUpgradePrice = 0;
			for (int i = 0; i < Info.Upgrades.Length; i++)
			{
				if(Singleton<PrideRixSave>.Instance.CurrentScenario.GetUpgradeCount(Info.Upgrades[i]) <= UpgradeResetLevel)
				{
					UpgradeData current = Singleton<PrideRixSave>.Instance.CurrentScenario.FindUpgrade(Info.Upgrades[i]);

					if (current != null && current.Type == UpgradeData.UpgradeType.ResetUpgrades && UpgradeResetLevel > 0)
						continue;

					if (current != null && GetUpgradeUnlockQuantity(current, UpgradeResetLevel) <= Owned)
					{
						_AvailableUpgradePrice = this.GetUpgradeCost(current, UpgradeResetLevel);
						_UpgradesAvailable = true;
						break;
					}
				}
			}
		}
		price = _UpgradesAvailable ? _AvailableUpgradePrice : 0;
		return _UpgradesAvailable;
	}

    /// <summary>
    /// Walks the upgrades in order: each one already bought at the current reset level updates the
    /// last target, and the first one not yet bought sets the next target and ends the walk. For
    /// example, unlock quantities 25, 50 and 100 with purchase counts 1, 1 and 0 give last = 50 and
    /// next = 100. When all are bought, the clamp below makes next equal last.
    /// </summary>
    public void GetAvailableUpgradeTargets(out float lastOwnedUpgrade, out float nextAvailableUpgrade)
    {
        int lastTargetNum = 0;
        int newTargetNum = 0;
        for (int i = 0; i < Info.Upgrades.Length; i++)
        {
            UpgradeData current = Singleton<PrideRixSave>.Instance.CurrentScenario.FindUpgrade(Info.Upgrades[i]);

            if (current != null)
            {
                if (current.Type == UpgradeData.UpgradeType.ResetUpgrades && UpgradeResetLevel > 0)
                    continue;

                if (Singleton<PrideRixSave>.Instance.CurrentScenario.GetUpgradeCount(Info.Upgrades[i]) <= UpgradeResetLevel)
                {
                    newTargetNum = GetUpgradeUnlockQuantity(current, UpgradeResetLevel);
                    break;
                }
                else
                    lastTargetNum = GetUpgradeUnlockQuantity(current, UpgradeResetLevel);
            }
        }

        if (newTargetNum < lastTargetNum)
            newTargetNum = lastTargetNum;

        lastOwnedUpgrade = lastTargetNum;
        nextAvailableUpgrade = newTargetNum;
    }

	/// <summary>
	/// Gets the number owned that unlocks the upgrade at the given reset level.
	/// </summary>
	/// <returns>The unlock quantity.</returns>
	/// <param name="data">Data.</param>
	/// <param name="resetLevel">Reset level.</param>
	public int GetUpgradeUnlockQuantity(UpgradeData data, int resetLevel)
	{
		// Each reset level adds 1000 to the base quantity, so a base of 25 at reset level 2
		// unlocks at 2025.
		return data.UnlockQuantity + (1000 * resetLevel);
	}

	/// <summary>
	/// Gets the full upgrade cost at the given reset level.
	/// </summary>
	/// <returns>The upgrade cost.</returns>
	/// <param name="data">Data.</param>
	/// <param name="resetLevel">Reset level.</param>
	public Quad GetUpgradeCost(UpgradeData data, int resetLevel)
	{
		if (resetLevel == 0)
		{
			return data.Cost * Singleton<PrideRixSave>.Instance.CurrentScenario.PermanentPerkPriceMultiplier;
		}
		// After a reset, the price is derived from the generator's next purchase cost at the
		// raised unlock quantity, times 4, instead of the upgrade's listed cost.
		var unlockQuantity = GetUpgradeUnlockQuantity(data, resetLevel);
		var cost = Info.GetNextCost(unlockQuantity, 1);
		return cost * 4 * Singleton<PrideRixSave>.Instance.CurrentScenario.PermanentPerkPriceMultiplier;
	}

    /// <summary>
    /// The count is clamped at 0, so 2 plus -5 gives 0, and the scenario is saved after every
    /// change.
    /// </summary>
    public void AddPurchasesSinceLastDuckyBankIncrease(int amount)
    {
        this.PurchasesSinceLastDuckyBankIncrease += amount;
        if (this.PurchasesSinceLastDuckyBankIncrease < 0)
        {
            this.PurchasesSinceLastDuckyBankIncrease = 0;
        }
        Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
    }

    /// <summary>
    /// Shards are saved at once, but the shard-level cooldown factor only changes on the next
    /// UpdateUpgrades.
    /// </summary>
    public void AddShards(int num)
    {
        this.Shards += num;
        Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
    }

	/// <summary>
	/// A prestige reset zeroes only Owned; shards, timers, stored currency and blitz entities stay.
	/// </summary>
	public void PrestigeReset()
	{
		this.Owned = 0;
	}

	/// <summary>
	/// Forces the next UpgradeAvailable call to rescan, for example after a purchase or a change to
	/// Owned.
	/// </summary>
	public void ResetCheckingUpgrades()
	{
		_CheckedAvaiableUpgrades = false;
	}

	/// <summary>
	/// Recording a host entry pauses auto-completion until HostExited sets the time back to -1;
	/// both save at once.
	/// </summary>
	public void HostEntered()
	{
		_HostEnterTime = Singleton<PrideRixSave>.Instance.CurrentTime;
		Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
	}

	public void HostExited()
	{
		_HostEnterTime = -1;
		Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
	}
}
