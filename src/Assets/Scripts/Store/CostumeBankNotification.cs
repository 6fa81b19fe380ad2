/*
 * Queues costume notifications and plays them one at a time through a four-state machine driven by
 * Update. Closed takes the next queued costume, starts the open animation and spawns its icon.
 * Opening waits until the animator reaches its Open state, and Open holds for _MaxOpenTime
 * seconds. Closing waits for the Closed state and then destroys the icons. DuckyBankNotification
 * reads NotificationActive so that it waits its turn.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using JalraTra.Core.Common;

public class CostumeBankNotification : MonoBehaviour
{
    public enum State
    {
        Closed,
        Opening,
        Open,
        Closing,
    }

    [SerializeField]
    private StoreScreenPopup _StorePopup = null;
    [SerializeField]
    private Animator _BodyAnimator = null;
    [SerializeField]
    private Animator _TextAnimator = null;
    [SerializeField]
    private Transform _IconContainer = null;

    [SerializeField]
    private float _MaxOpenTime = 0.5f;

    private float _Timer = 0.0f;
    private State _State = State.Closed;
    private List<CostumeDataObject> _QueuedNotifications = new List<CostumeDataObject>();

    private string _CurrentCostume = null;

    /// <summary>
    /// True while any animation phase is running or anything is still queued.
    /// </summary>
    public bool NotificationActive
    {
        get
        {
            return (_State != State.Closed || _QueuedNotifications.Count > 0);
        }
    }

    public void Update()
    {
        switch(_State)
        {
            case State.Closed:
            {
                // Check if popup available.
                if (_QueuedNotifications.Count > 0)
                {
                    var costume = _QueuedNotifications[0];
                    // A null entry is dropped without being shown, and the state stays Closed.
                    if (costume != null)
                    {
                        _CurrentCostume = costume.ID;

                        _BodyAnimator.SetTrigger("Open");
                        _State = State.Opening;
                        if (costume.Icon != null)
                        {
                            var iconObj = Instantiate(costume.Icon, _IconContainer);
                            iconObj.transform.localPosition = Vector3.zero;
                            iconObj.transform.localScale = Vector3.one;
                        }
                    }
                    // The entry is removed whether it was shown or skipped.
                    _QueuedNotifications.RemoveAt(0);
                }
                break;
            }
            case State.Opening:
            {
                // Polls layer 0 each frame until the animator's current state is named
                // "Base.Open".
                var state = _BodyAnimator.GetCurrentAnimatorStateInfo(0);
                if (state.IsName("Base.Open"))
                {
                    _Timer = 0.0f;
                    _State = State.Open;
                    _TextAnimator.SetTrigger("Play");
                }
                break;
            }
            case State.Open:
            {
                _Timer += Time.deltaTime;
                // With the default of 0.5, the notification stays fully open for half a second
                // before closing.
                if (_Timer >= _MaxOpenTime)
                {
                    _State = State.Closing;
                    _BodyAnimator.SetTrigger("Close");
                }
                break;
            }
            case State.Closing:
            {
                var state = _BodyAnimator.GetCurrentAnimatorStateInfo(0);
                if (state.IsName("Base.Closed"))
                {
                    _Timer = 0.0f;
                    _State = State.Closed;

                    // Every child of the container is removed, looping backwards so the indices
                    // stay valid.
                    for (int i = _IconContainer.childCount - 1; i >= 0; i--)
                    {
                        Destroy(_IconContainer.GetChild(i).gameObject);
                    }
                    _CurrentCostume = null;
                }
                break;
            }
        }
    }

    public void ShowNotification(CostumeDataObject costume)
    {
        _QueuedNotifications.Add(costume);
        // Resetting the timer while Open restarts the hold time for the costume currently shown.
        _Timer = 0;
    }

    public void HandlePressed()
    {
        // The costume ID is only set between opening and the end of closing, so pressing at any
        // other time does nothing.
        if(!string.IsNullOrEmpty(_CurrentCostume))
        {
            _StorePopup.OpenToCostumes(_CurrentCostume);
        }
    }
}
