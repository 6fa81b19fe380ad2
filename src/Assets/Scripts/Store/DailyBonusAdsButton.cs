/*
 * Shows the ad-earned bonus multiplier for the current scenario: a countdown while it is active,
 * and a colored or grey icon for whether another ad can be watched. Pressing the button opens a
 * popup, and the popup's OnShowAd event plays the video through the AdDisplayer on the same
 * GameObject. A completed ad extends the multiplier's expiry up to a cap, saves, and tells the
 * popup whether the cap was hit.
 */
using JalraTra.Core.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DailyBonusAdsButton : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI TimerText;
    [SerializeField]
    private GameObject TimerObject;
	[SerializeField]
	private BonusTimeAdPopup _Popup;
	[SerializeField]
	private GameObject _Icon;
	[SerializeField]
	private GameObject _GrayIcon;

	private AdDisplayer _AdDisplayer;

	// Use this for initialization
	public void Start ()
    {
		// Needs an AdDisplayer on the same GameObject; these subscriptions connect the ad results
		// and the popup to this button.
		_AdDisplayer = GetComponent<AdDisplayer>();
		_AdDisplayer.OnAdFailedToDisplay += HandleAdFailedToDisplay;
		_AdDisplayer.OnAdWillClose += HandleAdWillClose;
		_AdDisplayer.OnRewardedAdComplete += HandleRewardedAdComplete;
		_Popup.OnShowAd += ShowAd;
	}

    public void Update()
    {
        RefreshView();
    }

    public void RefreshView()
    {
        // The countdown shows while the current time has not passed the expiry.
        if (Singleton<PrideRixSave>.Instance.CurrentTime <= Singleton<PrideRixSave>.Instance.CurrentScenario.DailyBonusAdsMultiplierExpiryTime)
        {
            if (!TimerObject.activeSelf)
            {
                TimerObject.SetActive(true);
            }

            TimerText.text = FormattingHelpers.TimeToString(Singleton<PrideRixSave>.Instance.CurrentScenario.DailyBonusAdsMultiplierExpiryTime - Singleton<PrideRixSave>.Instance.CurrentTime, false);
        }
        else if (TimerObject.activeSelf)
        {
            TimerObject.SetActive(false);
        }
		// An ad counts as available when one is loaded and the expiry is more than 600 below the
		// cap. With time 1000 and max 3600, the threshold is 4000, so an expiry of 4200 greys the
		// icon.
		var available = _AdDisplayer.AdAvailable && Singleton<PrideRixSave>.Instance.CurrentScenario.DailyBonusAdsMultiplierExpiryTime < Singleton<PrideRixSave>.Instance.CurrentTime + Singleton<PrideRixSave>.Instance.CurrentScenario.Data.MaxBonusAdRewardTime - 600;
		_Icon.SetActive(available);
		_GrayIcon.SetActive(!available);
	}

    public void HandleButtonPressed()
    {
        // Presses are ignored during a mini game.
        if (Singleton<PrideRixSave>.Instance.CurrentScenario.InMiniGame)
            return;

        if (_AdDisplayer.AdAvailable)
		{
			StartCoroutine(PromptForProfitMultiplier());
		}
        else
        {
            Singleton<ErrorAnswerPopup>.Instance.OpenPopup(
                    Singleton<StringLocalization>.Instance.GetString("string_Error_NoAdsAvailableTitle"),
                    Singleton<StringLocalization>.Instance.GetString("string_Error_NoAdsAvailable"),
                    Singleton<StringLocalization>.Instance.GetString("string_Generic_OkButton"),
                    null);
        }
    }

	IEnumerator PromptForProfitMultiplier()
	{
		yield return _Popup.OpenPopupAndWait();
	}

	private void HandleRewardedAdComplete(AdDisplayer displayer, Dictionary<string, float> rewards)
	{
		var shortenTime = false;
		foreach (var kvp in rewards)
		{
			switch (kvp.Key)
			{
				case "BonusMultiplier":
					{
						// An active multiplier is extended. With time 1000, expiry 3000 and reward
						// 1800, the new expiry 4800 passes 4600 - 600, so it is set to the cap of
						// 4600 and shortenTime is set.
						if (Singleton<PrideRixSave>.Instance.CurrentScenario.DailyBonusAdsMultiplierExpiryTime > Singleton<PrideRixSave>.Instance.CurrentTime)
						{
							Singleton<PrideRixSave>.Instance.CurrentScenario.DailyBonusAdsMultiplierExpiryTime += Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BonusAdRewardTime;
							var timeCap = (Singleton<PrideRixSave>.Instance.CurrentTime + Singleton<PrideRixSave>.Instance.CurrentScenario.Data.MaxBonusAdRewardTime);
							if (Singleton<PrideRixSave>.Instance.CurrentScenario.DailyBonusAdsMultiplierExpiryTime > timeCap - 600)
							{
								shortenTime = true;
								Singleton<PrideRixSave>.Instance.CurrentScenario.DailyBonusAdsMultiplierExpiryTime = timeCap;
							}
						}
						else
						{
							// An expired multiplier restarts from the current time.
							Singleton<PrideRixSave>.Instance.CurrentScenario.DailyBonusAdsMultiplierExpiryTime = Singleton<PrideRixSave>.Instance.CurrentTime + Singleton<PrideRixSave>.Instance.CurrentScenario.Data.BonusAdRewardTime;
						}
					
						Singleton<PrideRixSave>.Instance.SetNotificationForDoubleSuds();
						
						Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
						break;
					}
			}
		}
		// Called whether or not a BonusMultiplier reward was present.
		_Popup.PromptForAd(shortenTime);
	}

	private void HandleAdWillClose(AdDisplayer displayer)
	{

	}

	private void HandleAdFailedToDisplay(AdDisplayer displayer)
	{
		
	}

	private void ShowAd()
	{
		_AdDisplayer.ShowVideo();
	}
}
