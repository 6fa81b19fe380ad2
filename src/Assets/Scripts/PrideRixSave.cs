/*
 * Keeps the player's settings and progress in a singleton that is loaded from and written to a
 * JSON file under the persistent data path. Init sets a running clock in seconds since the Unix
 * epoch, loads the file (which may load a ScenarioInstance from the Scenarios array), and then
 * schedules local notifications from that scenario's timers. LateUpdate advances the clock and
 * play time each frame. Setters only raise the _ShouldSave flag, and LateUpdate writes the whole
 * file at most once per frame when it is set. LoadScenario and LoadNextScenario swap the current
 * scenario and force-save the old one first.
 */
using System;
using JalraTra.Core.Common;
using JalraTra.Core.Notifications;
using System.IO;
using UnityEngine;
using LitJson;
using Quadruple;

public class PrideRixSave : Singleton<PrideRixSave> 
{
	/// <summary>
	/// File name relative to Application.persistentDataPath; LoadData and SaveInternal both join
	/// the two with "/".
	/// </summary>
	private static string _SaveLocation = "save.json";
	
	public int PremiumCurrency
	{
		get;
		set;
	}

	/// <summary>
	/// Scenario definitions in progression order; LoadScenario matches on ID and LoadNextScenario
	/// walks this order.
	/// </summary>
	public ScenarioDataObject[] Scenarios;

	public ScenarioInstance CurrentScenario
	{
		get;
		private set;
	}

	private bool _SoundEnabled = true;

	private int _NotificationsStatus = NotificationsStatuses.On;
	private int _RateStatus = 1;
	/// <summary>
	/// Stays int.MaxValue until a saved value is loaded, DefaultRatingPromptLastTime sets it to 0
	/// or RefreshRatingPromptLastTime sets it to CurrentTime.
	/// </summary>
	private double _RatingsPromptLastTime = int.MaxValue;
	public bool CheckedNotificationsForGhostsMinigame = false;
	public bool CheckedNotificationsForFreeBox = false;

	/// <summary>
	/// Dirty flag consumed in LateUpdate, so several changes in one frame cost one file write.
	/// </summary>
	private bool _ShouldSave;

	private bool _IsDataLoaded;

	// Time with respect to unix timestamp (sort of)
	
	private double _CurrentTime;
	/// <summary>
	/// A value of 0 means no notification is held; each SetNotificationFor... method cancels a
	/// positive ID before scheduling again. These IDs are not saved, which is why
	/// ScheduleAllNotifications cancels everything first.
	/// </summary>
	private int _FreeJuiceBoxNotificationID;
	private int _DoubleSudsNotificationID;
	private int _GhostsAppearNotificationID;
	private double _TotalPlayTime;

	private bool _HasMadePurchase;

	private bool _HasSeenDuckyBankSalePopup;

	public delegate void SoundVolumeDelegate(float volume);
	public event SoundVolumeDelegate OnSoundVolumeChanged;

	public double CurrentTime
	{
		get { return _CurrentTime; }
	}

	public int NotificationsStatus
	{
		get { return _NotificationsStatus; }
	}

	public double RatingsPromptLastTime
	{
		get { return _RatingsPromptLastTime; }
	}

	public int RateStatus
	{
		get { return _RateStatus; }
	}

	public bool SoundEnabled
	{
		get { return _SoundEnabled; }
	}

	public double TotalPlayTime
	{
		get {return _TotalPlayTime;}
	}

	public bool HasMadePurchase
	{
		get {return _HasMadePurchase;}
	}

	/// <summary>
	/// The setter does not raise _ShouldSave, so the new value reaches disk only on the next save
	/// caused by something else.
	/// </summary>
	public bool HasSeenDuckBankSalePopup
	{
		get {return _HasSeenDuckyBankSalePopup;}
		set {_HasSeenDuckyBankSalePopup = value;}
	}

	public string CurrentScenarioID
	{
		get;
		set;
	}

	// Telemetry Values

	/// <summary>
	/// The lifetime prestige currency.
	/// </summary>
	public double LifetimePrestigeCurrency{get;private set; }

	/// <summary>
	/// The lifetime earned currency.
	/// </summary>
	public Quad LifetimeEarnedCurrency{get;private set;}

	// End Telemetry values

	protected override void Init()
	{
		base.Init();

		// When the base class reports quitting, loading and scheduling are both skipped.
		if (!_Quitting) 
		{
			// Seconds since the epoch, taken from local DateTime.Now and kept to milliseconds,
			// e.g. 1,500,000,000,123.4 ms rounds to ...123 and becomes 1,500,000,000.123 s.
			_CurrentTime = Math.Round((System.DateTime.Now - new System.DateTime(1970, 1, 1)).TotalMilliseconds)/1000.0;
	
			LoadData();

			ScheduleAllNotifications();
		}
	}

	private void LateUpdate()
	{
		// The clock is advanced by unscaled frame time rather than by re-reading the system clock,
		// so Time.timeScale does not slow it.
		_CurrentTime += Time.unscaledDeltaTime;
		_TotalPlayTime += Time.unscaledDeltaTime;

		if (_ShouldSave) 
		{
			_ShouldSave = false;
			SaveInternal();
		}
	}

	public void LoadData()
	{
		var saveFile = Application.persistentDataPath + "/" + _SaveLocation;

		if (File.Exists(saveFile))
		{
			string contents = File.ReadAllText(saveFile);

			// Each key is applied only when Utils.ParseJson returns true; otherwise the field
			// keeps its current value, so a file missing a key leaves that default in place.
			JsonData data = JsonMapper.ToObject(contents);

			int premiumCurrencyValue = 0;
			if(Utils.ParseJson(data, "PremiumCurrency", out premiumCurrencyValue))
			{
				PremiumCurrency = premiumCurrencyValue;
			}

			int savedNotifications = 0;
			if(Utils.ParseJson(data, "NotificationsStatus", out savedNotifications))
			{
				_NotificationsStatus = savedNotifications;
			}
			
			int savedRateStatus = 0;
			if(Utils.ParseJson(data, "RateStatus", out savedRateStatus))
			{
				_RateStatus = savedRateStatus;
			}
			
			double savedRatingsPromptLastTime = 0;
			if(Utils.ParseJson(data, "RatingsPromptLastTime", out savedRatingsPromptLastTime))
			{
				_RatingsPromptLastTime = savedRatingsPromptLastTime;
			}

			bool notificationFreeBoxActive = false;
			if(Utils.ParseJson(data, "FreeBoxNotification", out notificationFreeBoxActive))
			{
				CheckedNotificationsForFreeBox = notificationFreeBoxActive;
			}

			bool notificationGhostsActive = false;
			if(Utils.ParseJson(data, "GhostsNotification", out notificationGhostsActive))
			{
				CheckedNotificationsForGhostsMinigame = notificationGhostsActive;
			}

			bool savedSoundEnabled = false;
			if(Utils.ParseJson(data, "SoundEnabled", out savedSoundEnabled))
			{
				// Going through SetSoundOnInternal updates SFXController and volume listeners
				// without queueing a save.
				SetSoundOnInternal(savedSoundEnabled);
			}

			string currentScenario = string.Empty;
			if(Utils.ParseJson(data, "CurrentScenario", out currentScenario))
			{
				// LoadScenario also sets CurrentScenarioID and queues a save; the saved
				// CurrentScenarioID read below can then overwrite that ID.
				LoadScenario(currentScenario);
			}

			double savedTotalPlayTime = 0;
			if(Utils.ParseJson(data, "TotalPlayTime", out savedTotalPlayTime))
			{
				_TotalPlayTime = savedTotalPlayTime;
			}

			bool savedHasMadePurchase = false;
			if(Utils.ParseJson(data, "HasMadePurchase", out savedHasMadePurchase))
			{
				_HasMadePurchase = savedHasMadePurchase;
			}

			bool savedHasSeenPopup = false;
			if(Utils.ParseJson(data, "HasSeenDuckyBankSalePopup", out savedHasSeenPopup))
			{
				_HasSeenDuckyBankSalePopup = savedHasSeenPopup;
			}

			string savedScenarioID;

			if(Utils.ParseJson(data, "CurrentScenarioID", out savedScenarioID))
			{
				CurrentScenarioID = savedScenarioID;
			}

			string telemEarnedCurrencyString = string.Empty;
			if(Utils.ParseJson(data,"LifetimeEarnedCurrency",out telemEarnedCurrencyString))
			{
				// Quad values are stored as strings and parsed back; when the key is absent the
				// total resets to zero, unlike the other fields.
				this.LifetimeEarnedCurrency = Quad.Parse(telemEarnedCurrencyString);
			}
			else 
			{
				LifetimeEarnedCurrency =  (Quad)0L;
			}

			double telemLifetimePrestigeCurrency = 0;
			if(Utils.ParseJson(data,"LifetimePrestigeCurrency",out telemLifetimePrestigeCurrency))
			{
				LifetimePrestigeCurrency =  telemLifetimePrestigeCurrency;
			}
			else
			{
				LifetimePrestigeCurrency = 0.0f;
			}

		} else 
		{
			// First run: defaults are set and SaveData queues creation of the file on the next
			// LateUpdate.
			PremiumCurrency = 0;
			_TotalPlayTime = 0;

			LifetimePrestigeCurrency = 0;
			LifetimeEarnedCurrency = (Quad)0L;

			_HasMadePurchase = false;
			_HasSeenDuckyBankSalePopup = false;

			CurrentScenarioID = "StandardScenario";

			SaveData();
		}

		_IsDataLoaded = true;
	}

	public void SaveData()
	{
		// Only flags the save; the write happens in LateUpdate.
		_ShouldSave = true;
	}

	/// <summary>
	/// Has to run after a scenario is loaded, because each setter below schedules nothing while
	/// CurrentScenario is null.
	/// </summary>
	public void ScheduleAllNotifications()
	{
		// Cancel all the scheduled notifications
		NotificationManager.Instance.CancelAllLocalNotifications();
		
		SetNotificationForFreeJuiceBox();
		SetNotificationForDoubleSuds();
		SetNotificationForGhostsAppear();
	}
	
	public void SetNotificationForFreeJuiceBox()
	{
		// Cancel any notifications we have currently scheduled
		if(_FreeJuiceBoxNotificationID > 0)
		{
			NotificationManager.Instance.CancelNotification(_FreeJuiceBoxNotificationID);
			_FreeJuiceBoxNotificationID = 0;
		}
		
		if(CurrentScenario != null)
		{
			// Scheduled only for a positive wait, and the seconds are truncated to int, e.g. 90.9
			// becomes 90.
			double timeUntilFreeBox = CurrentScenario.GetBoxFreeTime("GreatBox");
			// Set notification for next free box, and save notification ID
			if(timeUntilFreeBox > 0)
			{
				_FreeJuiceBoxNotificationID = NotificationManager.Instance.ScheduleNotification("FreeJuiceBox", (int)(timeUntilFreeBox));		
			}
		}
	}
	
	public void SetNotificationForDoubleSuds()
	{
		// Cancel notification for Double suds
		if(_DoubleSudsNotificationID > 0)
		{
			NotificationManager.Instance.CancelNotification(_DoubleSudsNotificationID);
			_DoubleSudsNotificationID = 0;
		}
		
		// The delay is the expiry minus now, e.g. expiry at CurrentTime + 1800.6 schedules in 1800
		// seconds; an expiry already past schedules nothing.
		if(CurrentScenario != null && CurrentScenario.DailyBonusAdsMultiplierExpiryTime > CurrentTime)
		{
			// Set notification for Double suds, and save notification ID
			_DoubleSudsNotificationID = NotificationManager.Instance.ScheduleNotification("DoubleSuds", (int)(CurrentScenario.DailyBonusAdsMultiplierExpiryTime - CurrentTime));		
		}
	}
	
	public void SetNotificationForGhostsAppear()
	{
		// Cancel notification for Ghost Minigame
		if(_GhostsAppearNotificationID > 0)
		{
			NotificationManager.Instance.CancelNotification(_GhostsAppearNotificationID);
			_GhostsAppearNotificationID = 0;
		}
		
		// Set notification for Ghost Minigame, and save notification ID
		if (CurrentScenario != null) {
			// Unlike the other two, this schedules whenever a scenario exists, without checking
			// that the time is positive.
			_GhostsAppearNotificationID = NotificationManager.Instance.ScheduleNotification ("GhostsReady", (int)CurrentScenario.Data.TimeUntilGhostsMinigame);		
		}
	}
	
	public void SetNotificationsStatus(int notificationStatus)
	{
		_NotificationsStatus = notificationStatus;
		_ShouldSave = true;
	}

	public void SetRateStatus(int rateStatus)
	{
		_RateStatus = rateStatus;
		_ShouldSave = true;			
	}

	public void DefaultRatingPromptLastTime()
	{
		_RatingsPromptLastTime = 0;
		_ShouldSave = true;	
	}

	public void RefreshRatingPromptLastTime()
	{
		_RatingsPromptLastTime = CurrentTime;
		_ShouldSave = true;	
	}
	
	public void SetSoundOn(bool enabled)
	{
		SetSoundOnInternal(enabled);
		
		_ShouldSave = true;
	}
	
	/// <summary>
	/// Requires CurrentScenario to be set on the first purchase, since it starts the "UpsellPack"
	/// bundle sale timer at the current time.
	/// </summary>
	public void SetHasMadePurchase()
	{
		//If the user never made a purchase in the past
		if(!_HasMadePurchase)
		{
			//Start the bundleSale timer ticking, only counts down when playing though.
			CurrentScenario.SetBundleSaleStartTime(Singleton<PrideRixSave>.Instance.CurrentTime, "UpsellPack");
		}

		_HasMadePurchase = true;
		_ShouldSave = true;
	}
	
	private void SetSoundOnInternal(bool enabled)
	{
		_SoundEnabled = enabled;
		
		Singleton<SFXController>.Instance.SetSoundEnabled(_SoundEnabled);
		
		// Listeners get volume 1 when sound is on and 0 when it is off.
		if(OnSoundVolumeChanged != null)	OnSoundVolumeChanged(_SoundEnabled ? 1.0f : 0.0f);
	}
	
	private void SaveInternal()
	{
		// Key names written here must match the ones LoadData reads, or the value falls back to
		// its default on the next load.
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		JsonWriter writer =  new JsonWriter(sb);

		writer.PrettyPrint = true;

		writer.WriteObjectStart();

		writer.WritePropertyName("NotificationsStatus");
		writer.Write(_NotificationsStatus);
		
		writer.WritePropertyName("RateStatus");
		writer.Write(_RateStatus);
		
		writer.WritePropertyName("RatingsPromptLastTime");
		writer.Write(_RatingsPromptLastTime);
		
		writer.WritePropertyName("PremiumCurrency");
		writer.Write(PremiumCurrency);
		
		writer.WritePropertyName("FreeBoxNotification");
		writer.Write(CheckedNotificationsForFreeBox);
		
		writer.WritePropertyName("GhostsNotification");
		writer.Write(CheckedNotificationsForGhostsMinigame);

		writer.WritePropertyName("SoundEnabled");
		writer.Write(SoundEnabled);

		writer.WritePropertyName("TotalPlayTime");
		writer.Write(_TotalPlayTime);

		writer.WritePropertyName("CurrentScenarioID");
		writer.Write(CurrentScenarioID);

		writer.WritePropertyName("HasMadePurchase");
		writer.Write(_HasMadePurchase);

		writer.WritePropertyName("HasSeenDuckyBankSalePopup");
		writer.Write(_HasSeenDuckyBankSalePopup);

		writer.WritePropertyName ("LifetimePrestigeCurrency");
		writer.Write (LifetimePrestigeCurrency);

		writer.WritePropertyName ("LifetimeEarnedCurrency");
		writer.Write (LifetimeEarnedCurrency.ToString());

		// The CurrentScenario key is written only while a scenario is loaded.
		if (CurrentScenario != null) {
		writer.WritePropertyName ("CurrentScenario");
		writer.Write (CurrentScenario.Data);
		}

		writer.WriteObjectEnd();

		// The whole file is rewritten synchronously on each save.
		File.WriteAllText (Application.persistentDataPath + "/" + _SaveLocation, sb.ToString());
	}

	/// <summary>
	/// Force-saves the scenario being replaced, then does a linear search where the first ID match
	/// wins; it returns false with CurrentScenario unchanged when no ID matches.
	/// </summary>
	public bool LoadScenario(string id)
	{
		if (CurrentScenario != null)
		{
			CurrentScenario.ForceSave();
		}

		for (int i = 0; i < Scenarios.Length; i++)
		{
			if (Scenarios[i].ID == id)
			{
				CurrentScenario = new ScenarioInstance();
				CurrentScenario.LoadData(Scenarios[i]);
				
				CurrentScenarioID = id;
				SaveData();

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Needs at least one scenario. Example with three: current at index 2 moves to 3, which is at
	/// least the length, so it wraps to 0; an ID not in the list leaves index 0 and moves to 1.
	/// </summary>
	public void LoadNextScenario()
	{
		if (CurrentScenario == null)
		{
			LoadScenario(Scenarios[0].ID);
		}
		else
		{
			// Find out which scenario we are currently on, then advance one (the coded progression)
			int index = 0;

			for (int i = 0; i < Scenarios.Length; i++)
			{
				if (Scenarios[i].ID == CurrentScenarioID)
				{
					index = i;
					break;
				}
			}

			index++;
			if (index >= Scenarios.Length)
			{
				index = 0; //Loop forever
			}

			LoadScenario(Scenarios[index].ID);
		}
	}

	public void IncreaseLifetimePrestigeCurrency(double amount)
	{
		LifetimePrestigeCurrency += amount;
		_ShouldSave = true;
	}

	public void IncreaseLifetimeEarnedCurrency(Quad amount)
	{
		LifetimeEarnedCurrency += amount;
		_ShouldSave = true;
	}

	public void UpdateLeaderboardForCurrency()
	{
		// Base-10 logarithm of the lifetime total, e.g. 1,000,000 earned gives 6.0 as the
		// leaderboard score.
		Quad rankingProgress = (Quad) (Quad.Log(LifetimeEarnedCurrency) / Quad.Log((Quad) 10L));
		double leaderboardProgress = (double) rankingProgress;

		Debug.Log("New Guava Ranking is: " + leaderboardProgress.ToString() + " from " + LifetimeEarnedCurrency.ToString());
		LeaderboardController.Instance.UpdatedHighscore(leaderboardProgress);
	}
}
