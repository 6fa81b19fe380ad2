/*
 * Drives a generator's progress overlay, which has three displays: a fast-auto graphic, a full
 * "ready to collect" state, and a regular countdown with a fill bar and remaining time. SetFill
 * chooses the display on each call. SetText updates every amount label and pulses them briefly
 * when the text changes. HandlePressed plays the collect animation on the full state and raises
 * OnClicked half a second later. _Popping keeps the full image visible during that pop until
 * PopComplete clears it.
 */
using DG.Tweening;
using JalraTra.Core.Common;
using Spine;
using Spine.Unity;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompletionBarView : GameObjectFollower
{
    [SerializeField]
    private GameObject Container;

    [SerializeField]
    private TextMeshProUGUI CompletionTime;

    [SerializeField]
    private Image FillBar;

    [SerializeField]
    private GameObject RegularImage;

    [SerializeField]
    private GameObject FullImage;

	[SerializeField]
	private GameObject FastAuto;

	[SerializeField]
    private GameObject Timer;

    [SerializeField]
    private GameObject FullEarnedAmount;

    [SerializeField]
    private GameObject FullEarnedSparkle;

    [SerializeField]
    private TextMeshProUGUI[] GenerationAmountText;

    [SerializeField]
    private SkeletonGraphic AutoGen_Skeleton;

    [SerializeField]
    private SkeletonGraphic Collect_Skeleton;

    public delegate void OnClickedDelegate();
    public event OnClickedDelegate OnClicked;

    private string _CurrentCompletionAmountText = string.Empty;

    private bool _Popping = false;

    private bool _PlayingResize;

    public void SetFill(double elapseTime, double maxTime, bool auto)
    {
		// An auto generator whose cycle is under one second shows FastAuto with the timer and
		// hides the full and regular images; e.g. maxTime 0.5 takes this branch on every call.
		if (auto && maxTime < 1d)
		{
			if (!FastAuto.activeSelf)
			{
				FastAuto.SetActive(true);
                Timer.SetActive(true);
			}

			if (FullImage.gameObject.activeSelf)
			{
				FullImage.gameObject.SetActive(false);
                FullEarnedAmount.SetActive(false);
                FullEarnedSparkle.SetActive(false);
                _Popping = false;
            }

			if (RegularImage.activeSelf)
			{
				RegularImage.SetActive(false);
			}
		}
		else
		{
			// Leaving fast-auto mode brings the regular image back.
			if (FastAuto.activeSelf)
			{
				RegularImage.SetActive(true);
				FastAuto.SetActive(false);
			}

			// Only manual generators reach the full state; an auto generator whose elapsed time
			// reaches maxTime stays in the countdown branch.
			if (!auto && maxTime <= elapseTime)
            {
                FullImage.gameObject.SetActive(true);

                FullEarnedAmount.SetActive(true);
                FullEarnedSparkle.SetActive(true);
                _Popping = false;
                Timer.SetActive(false);
            }
            else
            {
				FullEarnedAmount.SetActive(false);
				FullEarnedSparkle.SetActive(false);
				// While a pop animation runs, _Popping keeps FullImage shown over the countdown
				// until PopComplete hides it.
				FullImage.SetActive(_Popping);

				Timer.SetActive(true);
				RegularImage.SetActive(true);
				// Fill is the elapsed fraction, e.g. elapsed 3 of max 10 gives 0.3.
				FillBar.fillAmount = (float)elapseTime / (float)maxTime;

				// One second is added before formatting, so elapsed 9.4 of max 10 passes 1.6
				// rather than 0.6.
				double time = maxTime - elapseTime + 1;

				CompletionTime.text = FormattingHelpers.TimeToString(time, true);
			}
		}
    }

    public void SetText(string text)
    {
        bool playChildAnim = false;
        string textString = "<sprite name=\"Suds\"> " + text;
		for (int i = 0; i < GenerationAmountText.Length; i++)
        {
            // Only the first label is compared with the previous text; the first call, with
            // nothing stored yet, never pulses.
            if(i == 0 && !string.IsNullOrEmpty(_CurrentCompletionAmountText) && _CurrentCompletionAmountText != textString)
            {
                playChildAnim = true;
            }
            GenerationAmountText[i].text = textString;
         
        }
        
        _CurrentCompletionAmountText = textString;
        // The pulse is skipped while the object is inactive, because coroutines can't start there,
        // and while a pulse is already running.
        if(playChildAnim && this.gameObject.activeSelf && !_PlayingResize)
        {
            StartCoroutine(ShowResize());
        }
    }

    public void SetActive(bool active)
    {
        Container.SetActive(active);
    }

    public bool IsActive()
    {
        return Container.activeSelf;
    }

    public void HandlePressed()
    {
        // Presses are ignored during a mini game.
        if(Singleton<PrideRixSave>.Instance.CurrentScenario.InMiniGame)
        {
            return;
        }

        if(FullImage.gameObject.activeSelf)
        {
            // The collect animation is not restarted while it is already playing on track 0.
            if (Collect_Skeleton.AnimationState.GetCurrent(0).animation.name != "bubble_collect_FANCY_MK2")
            {
                _Popping = true;
                Collect_Skeleton.AnimationState.SetAnimation(0, "bubble_collect_FANCY_MK2", false);
                // Update(0) applies the new animation right away instead of waiting for the next
                // frame.
                Collect_Skeleton.Update(0);
                // Removing before adding leaves exactly one PopComplete subscription after
                // repeated presses.
                Collect_Skeleton.AnimationState.Complete -= PopComplete;
                Collect_Skeleton.AnimationState.Complete += PopComplete;

                StartCoroutine(DelayClickCallback());
            }
        }
    }

    /// <summary>
    /// When the pop finishes, the handler unsubscribes itself, loops the idle bubbles animation on
    /// track 0 and hides the full image.
    /// </summary>
    void PopComplete(TrackEntry trackEntry)
    {
        Collect_Skeleton.AnimationState.Complete -= PopComplete;
        Collect_Skeleton.AnimationState.SetAnimation(0, "bubble_collect_bubbles", true);
        FullImage.gameObject.SetActive(false);
        _Popping = false;
    }

    /// <summary>
    /// OnClicked fires 0.5 seconds after the press, whether or not the pop animation has finished
    /// by then.
    /// </summary>
    private IEnumerator DelayClickCallback()
    {
        yield return new WaitForSeconds(.5f);

        if (OnClicked != null)
        {
            OnClicked();
        }
    }


    /// <summary>
    /// Each label scales to 1.5 over 0.2 seconds and back to 1 over another 0.2 seconds;
    /// _PlayingResize stops SetText from starting overlapping pulses.
    /// </summary>
    private IEnumerator ShowResize()
    {
        _PlayingResize = true;
        for (int i = 0; i < GenerationAmountText.Length; i++)
        {
            GenerationAmountText[i].transform.DOScale(1.5f,.2f);

        }
        yield return new WaitForSeconds(.2f);
        for (int i = 0; i < GenerationAmountText.Length; i++)
        {
            GenerationAmountText[i].transform.DOScale(1f, .2f);
        }
        yield return new WaitForSeconds(.2f);
        _PlayingResize = false;
    }
}
