/*
 * Tries to show a localized notification popup. If the popup appears, it waits frame by frame
 * until the popup closes and then saves data before finishing. Loading and saving read and write
 * nothing.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class PromptForAdNotificationAction : Action
{

	public override IEnumerator Execute()
	{
		bool promptShown = Singleton<NotificationsController>.Instance.TryToShowPopup(Singleton<StringLocalization>.Instance.GetString("string_Notification_MultiplierText"));
		if (promptShown)
		{
			while (Singleton<NotificationsController>.Instance.IsPopupOpen())
			{
				yield return null;
			}

			Singleton<PrideRixSave>.Instance.SaveData();
		}

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		return true;
	}

	public override bool SaveToJSON(JsonWriter jsonWriter)
	{
		return true;
	}
}
