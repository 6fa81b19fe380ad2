/*
 * Adds an animated close to the base popup. Closing fires the Animator's Close trigger, and a
 * coroutine waits for that animation to finish before it pops the backdrop and reports the popup
 * closed. IsClosing covers that waiting window. Reopening during the window cancels the wait, pops
 * the backdrop itself and plays ReOpen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimatedPopupView : Popup
{
    [SerializeField] private Animator _PopupAnimationController = null;
    private Coroutine _ClosingCoroutine = null;

    public bool IsClosing { get; private set; }

    protected override void HandlePopupDidOpen()
    {
        base.HandlePopupDidOpen();
    }

    protected override void HandlePopupWillClose()
    {
        InvokePopupWillClose();

        IsClosing = true;
        _PopupAnimationController.SetTrigger("Close");
        _ClosingCoroutine = StartCoroutine(WaitForCloseAnimation());
    }

    public override void OpenPopup()
    {
        if (IsClosing)
        {
            if (_ClosingCoroutine != null)
            {
                // The stopped coroutine would have popped the backdrop, so the pop is done here
                // instead.
                StopCoroutine(_ClosingCoroutine);
                _ClosingCoroutine = null;

                if (Backdrop)
                {
                    Backdrop.PopState();
                }
            }

            IsClosing = false;
            _PopupAnimationController.SetTrigger("ReOpen");
            _IsOpen = false;
        }

        base.OpenPopup();
    }

    public override void ClosePopup()
    {
        if (_IsOpen)
        {
            _IsOpen = false;
            HandlePopupWillClose();
        }
    }

    public IEnumerator WaitForCloseAnimation()
    {
        // Waits one frame so the Animator has taken the Close trigger before its state is read.
        yield return null;

        while (_PopupAnimationController.IsInTransition(0) || _PopupAnimationController.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return null;
        }

        if (Backdrop)
        {
            Backdrop.PopState();
        }

        IsClosing = false;
        _ClosingCoroutine = null;
        HandlePopupDidClose();
    }
}
