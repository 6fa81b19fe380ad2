/*
 * Plays a DOTween pop-in on open, scaling from 0.95 to 1 over 0.25s with OutBack easing before
 * base open handling runs, and closes at once.
 */
using DG.Tweening;

public class PopupView : Popup
{
	///////////////////////////////////////
	// Virtual
	///////////////////////////////////////
	protected override void HandlePopupDidOpen()
	{
		transform.localScale = new UnityEngine.Vector3(0.95f, 0.95f, 1f);
		transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack).OnComplete(() =>
		{
			base.HandlePopupDidOpen();
		});
	}

	protected override void HandlePopupWillClose()
	{
		InvokePopupWillClose();
		HandlePopupDidClose();
	}
}
