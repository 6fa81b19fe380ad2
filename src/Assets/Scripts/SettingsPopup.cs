/*
 * Backs the settings popup. It refuses to open during a mini game, pushes the currency leaderboard
 * before showing, and keeps the sound and notification on/off button pairs in step with the saved
 * values. Each click handler writes the save and then calls RefreshView so the buttons match. It
 * also links to support, switches scenario after saving the current one, and starts platform
 * social sign-in, which initializes leaderboards and achievements on success.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using JalraTra.Core.Common;
using JalraTra.Core.Notifications;
using JalraTra.Core.SceneManagement;

public class SettingsPopup : MonoBehaviour
{
	///////////////////////////////////////
	// Inspector
	///////////////////////////////////////
	[SerializeField]
	private Popup _PopupView = null;
	[SerializeField]
	private Button _SoundOn = null;
	[SerializeField]
	private Button _SoundOff = null;
	[SerializeField]
	private Button _NotificationOn = null;
	[SerializeField]
	private Button _NotificationOff = null;
	[SerializeField]
	private TextMeshProUGUI _BottomText = null;
	[SerializeField]
	private Button _CloseButton = null;
	[SerializeField]
	private Button _GameCenterButton = null;
	[SerializeField]
	private GameObject _GameCenterObject = null;

	///////////////////////////////////////
	// Unity
	///////////////////////////////////////
	public void Start()
	{
		CommonSettings settings = Resources.Load<CommonSettings>("PRCommonSettings");
		// The footer shows the version read from the PRCommonSettings resource.
		_BottomText.text = "v" + settings.Version + "\n© 2018 JalraTra Incorporated";
	}

	public void Update()
	{
	}

	///////////////////////////////////////
	// API
	///////////////////////////////////////
	public void OpenPopup()
	{
		// Opening is ignored while the current scenario is in a mini game.
		if (PrideRixSave.Instance.CurrentScenario.InMiniGame) return;

		// Update the leaderboard for currency right before we open
		PrideRixSave.Instance.UpdateLeaderboardForCurrency();

		_PopupView.OpenPopup();
		RefreshView();

		// The social sign-in container is hidden every time the popup opens.
		_GameCenterObject.gameObject.SetActive(false);
	}

	public bool IsOpen()
	{
		return _PopupView.IsOpen;
	}

	public void ClosePopup()
	{
		_PopupView.ClosePopup();
	}

	///////////////////////////////////////
	// Handlers
	///////////////////////////////////////

	public void HandleCloseClick()
	{
		ClosePopup();
	}

	public void RefreshView()
	{
		// The button for the current state is made non-interactable, so only the opposite choice
		// can be pressed; with sound on, only the off button responds.
		bool notifications = PrideRixSave.Instance.NotificationsStatus == NotificationsStatuses.On;
		_NotificationOn.interactable = !notifications;
		_NotificationOff.interactable = notifications;

		bool sound = PrideRixSave.Instance.SoundEnabled;
		_SoundOn.interactable = !sound;
		_SoundOff.interactable = sound;
	}

	public void HandleSupportClicked()
	{
		Application.OpenURL("https://www.jalratra.com/support/");
	}

	public void HandleSwitchScenarioClicked()
	{
		// The scenario is saved before the scene load so its data is written before leaving this
		// scene.
		PrideRixSave.Instance.CurrentScenario.SaveData();
		SceneLoader.Instance.LoadScene(new SceneLoader.SceneLoadDefinition("ScenarioSelect"));
	}

	public void HandleNotificationClicked(bool on)
	{
		if (on)
		{
			// Turning on does nothing extra when already on; otherwise it registers, marks the
			// manager authorized and schedules all notifications.
			if (PrideRixSave.Instance.NotificationsStatus != NotificationsStatuses.On)
			{
				PrideRixSave.Instance.SetNotificationsStatus(NotificationsStatuses.On);

				NotificationManager.Instance.RegisterForNotifications();
				NotificationManager.Instance.Authorized = true;

				PrideRixSave.Instance.ScheduleAllNotifications();
			}
		}
		else
		{
			PrideRixSave.Instance.SetNotificationsStatus(NotificationsStatuses.Unauthorized);
		}

		RefreshView();
	}

	public void HandleSoundClicked(bool on)
	{
		PrideRixSave.Instance.SetSoundOn(on);
		RefreshView();
	}

	public void HandleGameCenterPressed()
	{
		Social.localUser.Authenticate(OnAuthenticationSuccess);
	}

	private void OnAuthenticationSuccess(bool success)
	{
		if (success)
		{
			LeaderboardController.Instance.Initialize();
			AchievementController.Instance.Initialize();
		}
	}
}
