/*
 * Opening activates the object, pushes a backdrop state, registers with PopupManager and calls
 * HandlePopupDidOpen. Closing pops that state and runs HandlePopupWillClose, which unregisters the
 * popup and hides the object through HandlePopupDidClose; subclasses may override these steps.
 */
using UnityEngine;

public class Popup : MonoBehaviour
{
	[SerializeField]
	private Backdrop _Backdrop = null;

	public bool ShowBackdrop = true;
	public bool CloseBackdropOnClick = false;

	protected bool _IsOpen;

	public bool IsOpen
	{
		get { return _IsOpen; }
	}

	protected Backdrop Backdrop
	{
		get { return _Backdrop; }
	}

	#region Unity Overrides

	protected virtual void Awake()
	{
		// OpenPopup sets _IsOpen before activating, and a first activation runs Awake, so this
		// check keeps a popup that was opened while inactive on screen.
		if (!_IsOpen)
		{
			gameObject.SetActive(false);
		}
	}

	#endregion

	#region Public Methods

	public virtual void OpenPopup()
	{
		if (_IsOpen)
		{
			return;
		}

		_IsOpen = true;
		gameObject.SetActive(true);

		if (Backdrop)
		{
			Backdrop.PushState(ShowBackdrop ? Backdrop.StateType.Show : Backdrop.StateType.Hide, HandleBackdropClick);
		}

		// Reading Instance creates a PopupManager if none exists and the game is not quitting.
		if (PopupManager.Instance)
		{
			PopupManager.Instance.SetActive(this, true);
		}

		HandlePopupDidOpen();
	}

	public virtual void ClosePopup()
	{
		if (_IsOpen)
		{
			_IsOpen = false;

			if (Backdrop)
			{
				Backdrop.PopState();
			}

			HandlePopupWillClose();
		}
	}

	public void EnableCloseBackdrop()
	{
		CloseBackdropOnClick = true;
	}

	#endregion

	#region Protected Methods

	protected virtual void HandlePopupDidOpen()
	{
	}

	protected virtual void HandlePopupWillClose()
	{
		InvokePopupWillClose();
		HandlePopupDidClose();
	}

	protected virtual void HandlePopupDidClose()
	{
		if (!_IsOpen)
		{
			gameObject.SetActive(false);
		}
	}

	protected void InvokePopupWillClose()
	{
		if (PopupManager.Initialized)
		{
			PopupManager.Instance.SetActive(this, false);
		}
	}

	#endregion

	#region Private Methods

	private void HandleBackdropClick()
	{
		if (CloseBackdropOnClick)
		{
			ClosePopup();
		}
	}

	#endregion
}
