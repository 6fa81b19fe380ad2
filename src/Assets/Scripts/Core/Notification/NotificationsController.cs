/*
 * Asks the player, through the shared BasicAnswerPopup, whether to allow notifications, and stores
 * the answer in the save. TryToShowPopup opens the prompt and HandleAnswer receives the answer:
 * Button.Right saves On and registers with NotificationManager, and any other button saves
 * Unauthorized, which blocks later prompts. _PopupOpen stays true from opening until that answer
 * arrives.
 */
using JalraTra.Core.Common;
using JalraTra.Core.Notifications;

public class NotificationsController : Singleton<NotificationsController>
{
	private bool _PopupOpen;

	// Shows the prompt unless notifications are unavailable or were refused, or another answer popup is open; true when shown.
	public bool TryToShowPopup(string message)
	{
		// DontShowAgain is also 0, so it blocks the prompt just as Unauthorized does.
		int status = Singleton<PrideRixSave>.Instance.NotificationsStatus;
		if (_PopupOpen || status == NotificationsStatuses.Unavailable || status == NotificationsStatuses.Unauthorized || !Singleton<BasicAnswerPopup>.Instance.IsClosed())
		{
			return false;
		}

		_PopupOpen = true;
		Singleton<BasicAnswerPopup>.Instance.OpenPopupWithAnswer(
			Singleton<StringLocalization>.Instance.GetString("string_Notification_Title"),
			message,
			HandleAnswer,
			Singleton<StringLocalization>.Instance.GetString("string_Generic_NoButton"),
			Singleton<StringLocalization>.Instance.GetString("string_Generic_YesButton"));
		return true;
	}

	public bool IsPopupOpen()
	{
		return _PopupOpen;
	}

	private void HandleAnswer(BasicAnswerPopup.Button selectedButton)
	{
		if (selectedButton == BasicAnswerPopup.Button.Right)
		{
			Singleton<PrideRixSave>.Instance.SetNotificationsStatus(NotificationsStatuses.On);
			NotificationManager.Instance.RegisterForNotifications();
			NotificationManager.Instance.Authorized = true;
		}
		else
		{
			Singleton<PrideRixSave>.Instance.SetNotificationsStatus(NotificationsStatuses.Unauthorized);
		}

		_PopupOpen = false;
	}
}
