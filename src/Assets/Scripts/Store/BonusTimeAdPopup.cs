/*
 * Runs a popup that offers an ad in exchange for bonus time. While the popup is open, Update
 * computes the remaining bonus time from the save data and shows it as text and as a fill bar. The
 * bar's color is picked from _TimerTweenColors by how full it is. PromptForAd opens the popup and
 * shows either the "full" layout or the normal one. Yes raises OnShowAd for a listener to act on,
 * and No closes the popup. OpenPopupAndWait lets a coroutine wait until the popup closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using JalraTra.Core.Common;

public class BonusTimeAdPopup : MonoBehaviour
{
    public delegate void BasicDelegate();

    public event BasicDelegate OnShowAd;

    [SerializeField]
    private Popup _PopupView = null;
    [SerializeField]
    private TextMeshProUGUI _NoTimeText = null;
    [SerializeField]
    private TextMeshProUGUI _AddTimeText = null;
    [SerializeField]
    private TextMeshProUGUI _TimeRemainingText = null;
    [SerializeField]
    private TextMeshProUGUI _MaxTimeText = null;
    [SerializeField]
    private TextMeshProUGUI _FullText = null;
    [SerializeField]
    private GameObject NoButton = null;
    [SerializeField]
    private GameObject YesButton = null;
    [SerializeField]
    private GameObject FullButton = null;
    [SerializeField]
    private Image _FillBar = null;
    [SerializeField]
    private Color[] _TimerTweenColors = null;

    private bool _Full = false;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if(_PopupView.IsOpen)
        {
            // Once the expiry time has passed, the remaining time is clamped to 0 so the text and
            // bar never show a negative value.
            double timeRemaining = Singleton<PrideRixSave>.Instance.CurrentScenario.DailyBonusAdsMultiplierExpiryTime - Singleton<PrideRixSave>.Instance.CurrentTime;
            if(timeRemaining < 0)
            {
                timeRemaining = 0;
            }
            _TimeRemainingText.text = Singleton<StringLocalization>.Instance.GetStringWithStringReplacement("string_BonusVideo_BonusTimeRemaining", "{value}", FormattingHelpers.TimeToString(timeRemaining));

            // Fill bar
            float fillAmount = (float)(timeRemaining / Singleton<PrideRixSave>.Instance.CurrentScenario.Data.MaxBonusAdRewardTime);
            // In full mode the bar is drawn completely filled whatever the remaining time is.
            if(_Full)
            {
                fillAmount = 1;
            }
            _FillBar.fillAmount = fillAmount;

            // Determines colour.
            float quarter = 1f / (float)_TimerTweenColors.Length;
            // Each color covers an equal band of the fill. With 4 colors the band is 0.25, so a
            // fill of 0.6 gives index 2. A fill of 1.0 gives 4, which the clamp below turns into
            // the last index, 3.
            int colorIndex = Mathf.FloorToInt(fillAmount / quarter);
            if (colorIndex >= _TimerTweenColors.Length)
            {
                colorIndex = _TimerTweenColors.Length - 1;
            }

            _FillBar.color = _TimerTweenColors[colorIndex];
        }
    }

    public IEnumerator OpenPopupAndWait()
    {
        // Always uses the normal, non-full layout.
        PromptForAd(false);

        // Yields one frame at a time until something closes the popup.
        while (_PopupView.IsOpen)
        {
            yield return null;
        }
    }

    public void PromptForAd(bool full = false)
    {
        _Full = full;

        // Skips reopening so that calling this again only refreshes the layout.
        if (!_PopupView.IsOpen)
        {
            _PopupView.OpenPopup();
        }

        // Update is called directly so the text and bar are filled in before the first frame
        // shows. Update only draws when the popup is open, which it is by this point.
        Update();

        if (full)
        {
            _MaxTimeText.gameObject.SetActive(true);
            _FullText.gameObject.SetActive(true);
            YesButton.SetActive(false);
            NoButton.SetActive(false);
            FullButton.SetActive(true);
            _AddTimeText.gameObject.SetActive(false);
            _NoTimeText.gameObject.SetActive(false);
            _TimeRemainingText.gameObject.SetActive(false);
        }
        else
        {
            _MaxTimeText.gameObject.SetActive(false);
            _FullText.gameObject.SetActive(false);
            YesButton.SetActive(true);
            NoButton.SetActive(true);
            FullButton.SetActive(false);
            // A positive expiry time is treated as an existing bonus, which shows the add-time and
            // remaining-time texts. Otherwise the no-time text is shown.
            if (Singleton<PrideRixSave>.Instance.CurrentScenario.DailyBonusAdsMultiplierExpiryTime > 0)
            {
                _AddTimeText.gameObject.SetActive(true);
                _NoTimeText.gameObject.SetActive(false);
                _TimeRemainingText.gameObject.SetActive(true);
            }
            else
            {
                _AddTimeText.gameObject.SetActive(false);
                _NoTimeText.gameObject.SetActive(true);
                _TimeRemainingText.gameObject.SetActive(false);
            }
        }
    }

    public void ClosePopup()
    {
        _PopupView.ClosePopup();
    }

    public void HandleYesPressed()
    {
        // With no subscribers nothing happens, and the popup stays open.
        OnShowAd?.Invoke();
    }

    public void HandleNoPressed()
    {
        ClosePopup();
    }
}
