/*
 * Keeps open popups in the order they last opened. ActivePopup is the latest one still open, and
 * reading it prunes destroyed or closed entries.
 */
using System.Collections.Generic;
using JalraTra.Core.Common;

public class PopupManager : Singleton<PopupManager>
{
	private List<Popup> _OpenPopups = new List<Popup>();

	public Popup ActivePopup
	{
		get
		{
			_OpenPopups.RemoveAll(x => x == null || !x.IsOpen);
			return _OpenPopups.Count > 0 ? _OpenPopups[_OpenPopups.Count - 1] : null;
		}
	}

	public void SetActive(Popup popup, bool open)
	{
		_OpenPopups.Remove(popup);
		if (open)
		{
			_OpenPopups.Add(popup);
		}
	}
}
