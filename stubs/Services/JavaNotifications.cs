// Stand-in for the game's Java plugin com.jalratra.notifications.NotificationsManager (device notifications): records and logs what is scheduled and cancelled.
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
	public class NotificationsStandIn
	{
		public class Notification
		{
			public int AndroidID;
			public string Title;
			public string Message;
			public int FireInSeconds;
		}

		// What the device holds now (one per Android ID, the later replacing the earlier), and what was cancelled, in order.
		public static readonly List<Notification> Scheduled = new List<Notification>();
		public static readonly List<Notification> Cancelled = new List<Notification>();

		public static void ScheduleLocalNotification(int androidId, string title, string message, int fireInSeconds)
		{
			Debug.Log("[Notifications] Scheduled #" + androidId + " in " + fireInSeconds + "s: " + title + " / " + message);
			Scheduled.RemoveAll(notification => notification.AndroidID == androidId);
			Scheduled.Add(new Notification { AndroidID = androidId, Title = title, Message = message, FireInSeconds = fireInSeconds });
		}

		public static void CancelLocalNotification(int androidId)
		{
			Debug.Log("[Notifications] Cancelled #" + androidId);
			Cancelled.AddRange(Scheduled.FindAll(notification => notification.AndroidID == androidId));
			Scheduled.RemoveAll(notification => notification.AndroidID == androidId);
		}

		public static void CancelAllLocalNotifications()
		{
			Debug.Log("[Notifications] Cancelled all (" + Scheduled.Count + ")");
			Cancelled.AddRange(Scheduled);
			Scheduled.Clear();
		}
	}
}
