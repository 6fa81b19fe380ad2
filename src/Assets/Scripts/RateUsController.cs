/*
 * Runs the rating prompt. Opening stamps the prompt time and clears the stars. Picking stars swaps
 * the not-now button for the rate button. Either button saves a rate status and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

using JalraTra.Core.Common;

public class RateUsController : Singleton<RateUsController>
{
	///////////////////////////////////////
	// Variables
	///////////////////////////////////////
	private int _StarFillAmount = 0;

	[SerializeField]
	private Popup _RatePopup = null;
	[SerializeField]
	private Image[] _StarFills = null;
	[SerializeField]
	private Button _NotNowButton = null;
	[SerializeField]
	private Button _RateUsButton = null;
	[SerializeField]
	private GameObject _DontShowOnContainer = null;

	///////////////////////////////////////
	// API
	///////////////////////////////////////
	public void OpenPopup()
	{
		PrideRixSave.Instance.RefreshRatingPromptLastTime();
		SetStarFills(0);
		_DontShowOnContainer.SetActive(false);
		_RatePopup.OpenPopup();
	}

	public void SetStarFills(int starsToFill)
	{
		_StarFillAmount = starsToFill;
		for (int i = 0; i < _StarFills.Length; i++)
		{
			// Stars fill left to right by index: with 3 stars to fill, indices 0 to 2 show and the
			// rest hide.
			_StarFills[i].gameObject.SetActive(starsToFill > i);
		}

		_NotNowButton.gameObject.SetActive(_StarFillAmount <= 0);
		_RateUsButton.gameObject.SetActive(_StarFillAmount > 0);
	}

	public void HandleDontShowMeClick()
	{
		_DontShowOnContainer.SetActive(!_DontShowOnContainer.activeSelf);
	}

	public void HandleNotNowClick()
	{
		if (_DontShowOnContainer.activeSelf)
		{
			PrideRixSave.Instance.SetRateStatus(RateStatuses.DontShowAgain);
		}
		else
		{
			// Without the opt-out toggle, the status advances to the next enum value instead of
			// stopping the prompt.
			PrideRixSave.Instance.SetRateStatus(PrideRixSave.Instance.RateStatus + 1);
		}
		_RatePopup.ClosePopup();
	}
	
	public void HandleRateUsClick()
	{
		PrideRixSave.Instance.SetRateStatus(RateStatuses.DontShowAgain);
		// A rating of 3 or fewer stars only shows a thank-you popup, while 4 or more opens the
		// listing URL; both paths have already set DontShowAgain.
		if (_StarFillAmount <= 3)
		{
			_RatePopup.ClosePopup();
			BasicAnswerPopup.Instance.OpenPopup(
				StringLocalization.Instance.GetString("string_ReviewPrompt_ThankYouTitle"),
				StringLocalization.Instance.GetString("string_ReviewPrompt_ThankYouMessage"),
				StringLocalization.Instance.GetString("string_Generic_OkButton"),
				null);
		}
		else
		{
			_RatePopup.ClosePopup();
			Application.OpenURL("market://details?id=com.jalratra.priderix");
		}
	}
}
