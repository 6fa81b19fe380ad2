/*
 * Drives a progress bar and countdown text from an elapsed and a maximum time, and switches to a
 * ready-to-collect state once the timer runs out. SetFill is the entry point: it sets the fill,
 * the Collectable flag and whether the countdown text or the ready objects are shown, and it uses
 * ActivateCollection to toggle the ready objects. Clicks are passed on through the OnClicked
 * event.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalraTra.Core.Common;

public class HostTimerView : GameObjectFollower
{

    [SerializeField]
    private TextMeshProUGUI TimerText;

    [SerializeField]
    private Image FillBar;

    [SerializeField]
    private DraggableIcon[] DraggableIcons;

    [SerializeField]
    private GameObject[] _ReadyToCollect;

    /// <summary>
    /// Only SetFill sets this. It is true once the elapsed time has reached the maximum.
    /// </summary>
    private bool _Collectable;

    public bool Collectable
    {
        get
        {
            return _Collectable;
        }
    }

    public delegate void OnClickedDelegate();
    public event OnClickedDelegate OnClicked;

    public void HandleClicked()
    {
        if (OnClicked != null)
        {
            OnClicked();
        }
    }

    [Serializable]
    public struct DraggableIcon
    {
        public string ID;
        public Image FrontImage;
        public Image BackImage;
    }

    public void SetFill( double elapseTime, double maxTime )
    {

        // Reaching or passing the maximum fills the bar completely and hides the countdown, so 12
        // of 10 seconds still shows a full bar.
        if ( maxTime <= elapseTime )
        {

            FillBar.fillAmount = 1;

            _Collectable = true;

            if ( TimerText.gameObject.activeSelf )
            {
                TimerText.gameObject.SetActive( false );
            }

            ActivateCollection( true );

            return;
        }

        ActivateCollection( false );

        FillBar.fillAmount = (float)elapseTime / (float)maxTime;
        // Rounded up so that a partial second still shows: 10 minus 7.2 gives 2.8, which is
        // displayed as 3.
        double remainingTime = Math.Ceiling( maxTime - elapseTime );

        _Collectable = false;

        if ( !TimerText.gameObject.activeSelf )
        {
            TimerText.gameObject.SetActive( true );
        }
        TimerText.text = FormattingHelpers.TimeToString( remainingTime, true );
    }

    public void ActivateCollection( bool activate )
    {

        for ( var i = 0; i < _ReadyToCollect.Length; i++ )
        {

            // Only objects whose state differs are changed, so repeated calls with the same value
            // do nothing.
            if ( _ReadyToCollect[i].activeSelf != activate )
            {
                _ReadyToCollect[i].SetActive( activate );
            }
        }

    }
}
