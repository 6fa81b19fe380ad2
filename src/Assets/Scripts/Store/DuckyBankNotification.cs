/*
 * Shows a ducky bank notification using the same four-state animation pattern as the costume
 * notification. Instead of a queue it keeps one pending flag, and it holds back while a costume
 * notification is active. ShowNotification updates the reward text. Depending on the state, it
 * replays the text, reopens from closing, or marks the notification pending. A reminder popup
 * request is stored in _ShowPopup, and TryShowPopup fulfils it once, at the start of opening or on
 * reaching Open.
 */
using UnityEngine;
using TMPro;
using JalraTra.Core.Common;
using JalraTra.Audio;
using Quadruple;

public class DuckyBankNotification : MonoBehaviour
{
    public enum State
    {
        Closed,
        Opening,
        Open,
        Closing,
    }

    [SerializeField]
    private CostumeBankNotification _CostumeNotification = null;
    [SerializeField]
    private Animator _BodyAnimator = null;
    [SerializeField]
    private Animator _TextAnimator = null;
    [SerializeField]
    private TextMeshProUGUI _DisplayText = null;
    [SerializeField]
    private DuckyReminderPopup _ReminderPopup = null;

    [SerializeField]
    private float _MaxOpenTime = 0.5f;

    private float _Timer = 0.0f;
    private State _State = State.Closed;
    private bool _ShowNotification = false;
    private bool _ShowPopup = false;

    public void Update()
    {
        switch (_State)
        {
            case State.Closed:
                {
                    // Wait if we're showing another notification.
                    if (_ShowNotification && !_CostumeNotification.NotificationActive)
                    {
                        _BodyAnimator.SetTrigger("Open");
                        _State = State.Opening;

                        _ShowNotification = false;

                        // The reminder popup opens as soon as the banner starts opening.
                        TryShowPopup();
                    }
                    break;
                }
            case State.Opening:
                {
                    var state = _BodyAnimator.GetCurrentAnimatorStateInfo(0);
                    if (state.IsName("Base.Open"))
                    {
                        _Timer = 0.0f;
                        _State = State.Open;
                        _TextAnimator.SetTrigger("Play");
                        // This only opens the popup if a request arrived while the banner was
                        // opening, because the earlier call cleared the flag.
                        TryShowPopup();
                    }
                    break;
                }
            case State.Open:
                {
                    _Timer += Time.deltaTime;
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
                    }
                    else if (_BodyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Base.Opening"))
                    {
                        _Timer = 0.0f;
                        _State = State.Opening;
                    }
                    break;
                }
        }
    }

    public void ShowNotification(bool shouldShowPopup)
    {
        if(shouldShowPopup)
        {
            _ShowPopup = true;
        }

        // While Open, the text is replayed, and the timer reset below extends the display time.
        if (_State == State.Open)
        {
            _TextAnimator.SetTrigger("Play");
            TryShowPopup();
        }
        else if (_State == State.Closing)
        {
            _BodyAnimator.SetTrigger("Open");
            _State = State.Opening;
            TryShowPopup();
        }
        else if (_State == State.Closed)
        {
            // From Closed, opening is left to Update so that the costume notification check
            // applies. In Opening, only the timer and the text are updated here.
            _ShowNotification = true;
        }

        _Timer = 0;

        string symbol;
        string name;
        var duckyValue = "<sprite name=\"Ducks\">" + FormattingHelpers.SudCountToString((Quad)Singleton<PrideRixSave>.Instance.CurrentScenario.DuckyBankReward, out symbol, out name);
        _DisplayText.SetText(duckyValue + string.Empty + symbol);
    }

    public void TryShowPopup()
    {
        if(_ShowPopup)
        {
            // The flag is cleared so that each request opens the popup only once.
            _ReminderPopup.OpenPopup();
            _ShowPopup = false;
        }
    }

    public void ShowSalePopup()
    {
        // The sale variant opens straight away and ignores the pending popup flag.
        _ReminderPopup.OpenPopup(true);
    }

    public bool IsPopupOpen()
    {
        return _ReminderPopup.IsOpen();
    }
}
