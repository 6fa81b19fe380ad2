/*
 * Schedules and cancels Android local notifications from a configured list of named templates by
 * calling a Java-side manager through AndroidJavaObject, and can cap how many fire close together.
 * Init localizes the templates, restores the authorization flag from PlayerPrefs, opens the Java
 * connection and clears pending notifications, so it must run before any scheduling or cancelling
 * call. ScheduleNotification records each entry in a private list that the cancel methods keep in
 * step with the Java side, and the period cap reads that list to decide whether to drop the new
 * notification or cancel an older one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Serialization;
using JalraTra.Core.Common;

namespace JalraTra.Core.Notifications
{
	public class NotificationManager : Singleton<NotificationManager> 
	{
		/// <summary>
		/// A named template set up in the inspector; Name is the lookup key for
		/// ScheduleNotification.
		/// </summary>
		[Serializable]
		public class Notification
		{
			public string Name;
			public string Title;
			public string Message;
			/// <summary>
			/// Higher values count as less preferred when the period cap must choose which entry to
			/// drop.
			/// </summary>
			public int Preference = 0;
			/// <summary>
			/// Scheduled entries of a template with this set are not counted by the period cap and
			/// are never cancelled by it.
			/// </summary>
			public bool IgnorePreference = false;
			/// <summary>
			/// Sent to the Java manager as the identifier both when scheduling and when cancelling.
			/// </summary>
			public int AndroidID = 0;
		}
		
		/// <summary>
		/// Pairs a template with the data sent for it and its expected fire time, which the period
		/// cap compares against.
		/// </summary>
		private class ScheduledNotification
		{
			public ScheduledNotification(Notification notification, LocalNotification localNotification, DateTime fireDate)
			{
				Notification = notification;
				LocalNotification = localNotification;
				FireDate = fireDate;
			}
			
			public Notification Notification { get; private set; }
			
			public LocalNotification LocalNotification { get; private set; }
			
			public DateTime FireDate { get; private set; }
		}
		
		[StructLayout(LayoutKind.Sequential)]
		protected struct LocalNotification
		{
			[MarshalAs (UnmanagedType.I4)]
			public int Identifier;
			
			[MarshalAs (UnmanagedType.LPStr)]
			public string Title;
			
			[MarshalAs (UnmanagedType.LPStr)]
			public string Message;
			
			[MarshalAs (UnmanagedType.I4)]
			public int Badge;
			
			[MarshalAs (UnmanagedType.I4)]
			public int FireInSeconds;
		};

		public string GCMSenderID;

		// Parameters for controlling total number of notifications over a span of time
		public int PeriodLength = 60 * 60 * 24; // Sec
		/// <summary>
		/// Zero or less turns the period cap off; otherwise at most this many counted entries may
		/// fall within half of PeriodLength either side of a new fire time.
		/// </summary>
		public int NotificationsPerPeriod = 0;

		public List <Notification> LocalNotifications = new List<Notification>();
		
		private const string NotificationPreferenceKey = "NotificationManager.Authorized";
		private bool _Authorized = false;
		/// <summary>
		/// The setter writes to PlayerPrefs only on a change, storing 1 or 0 and saving at once.
		/// </summary>
		public bool Authorized 
		{ 
			get { return _Authorized; } 
			set {
					if (_Authorized == value)
					{
						return;
					}
					
					_Authorized = value;
					if (_Authorized)
						PlayerPrefs.SetInt(NotificationPreferenceKey, 1);
					else
						PlayerPrefs.SetInt(NotificationPreferenceKey, 0);
					
					
					PlayerPrefs.Save();
				} 
		}
		
		/// <summary>
		/// Starts at 1, so a return of 0 from ScheduleNotification can mean nothing was scheduled.
		/// </summary>
		private int _CurrentID = 1;
		private List<ScheduledNotification> _ScheduledNotifications = new List<ScheduledNotification>();
		
		// Java NotificationManager for Android communication
		private AndroidJavaObject _JavaNotificationsManager;
		
		
		protected override void Init() 
		{
			base.Init();
			
			// Localize strings
			foreach (Notification localNotification in LocalNotifications)
			{
				// Overwrites the template texts, so the localized strings replace the keys for the
				// rest of the run.
				localNotification.Title = StringLocalization.Instance.GetString(localNotification.Title);
				localNotification.Message = StringLocalization.Instance.GetString(localNotification.Message);
			}
			
			// Get player preferences
			if (PlayerPrefs.GetInt(NotificationPreferenceKey) == 0)
				Authorized = false;
			else
				Authorized = true;
				
			// Create a connection to the Java NotificationsManager
			_JavaNotificationsManager = new AndroidJavaObject("com.jalratra.notifications.NotificationsManager");
			
			// Clears anything still pending on the Java side and the local list, so the manager
			// starts from an empty schedule.
			CancelAllLocalNotifications();
		}
		
		private void OnApplicationPause(bool pauseStatus)
		{

		}

		public void RegisterForNotifications()
		{
			FuseManager.Instance.ManualRegisterForPushNotifications(GCMSenderID);
		}
		
		/// <summary>
		/// Returns the new entry's ID, or 0 when the name is unknown or the cap rejects it.
		/// </summary>
		public int ScheduleNotification(string notificationName, int scheduleInSeconds)
		{
			Notification notificationToSchedule = FindNotification(notificationName);
			
			// Is notification present
			if (notificationToSchedule == null)
			{
				Logging.Log(Logging.Level.Error, typeof(NotificationManager).Name, "Could not find local notification with name [" + notificationName + "].");
				return (0);
			}

			// ====================================================================================================
			//	Take preference for current and surrounding period of time into account
			// ====================================================================================================
			DateTime Now 		 = DateTime.Now;
			DateTime scheduledAt = Now.AddSeconds(scheduleInSeconds);

			if (NotificationsPerPeriod > 0)
			{
				
				double scheduledTimeSeconds = Utils.ConvertDateTimeToSeconds (scheduledAt);
				
				// Create a list of similiar notifications
				List<ScheduledNotification> notificationsInPeriod = new List<ScheduledNotification> ();
				for (int i = 0; i < _ScheduledNotifications.Count; i++)
				{
					ScheduledNotification similarNotification = _ScheduledNotifications[i];

					
					// With PeriodLength 86400 the window is 43200 seconds either side, so an entry
					// due 10 hours after the new fire time counts and one due 13 hours after does
					// not.
					if (similarNotification.Notification.IgnorePreference == false && Mathf.Abs((float)(scheduledTimeSeconds - Utils.ConvertDateTimeToSeconds(similarNotification.FireDate))) < PeriodLength * 0.5f)
					{
						notificationsInPeriod.Add (similarNotification);
					}
				}
				
				// Return if too many similar notifications or figure out which one to ignore
				if (notificationsInPeriod.Count >= NotificationsPerPeriod)
				{
					// Find least preferred notification
					ScheduledNotification ignoreNotification = null;
					// Picks the entry with the highest Preference above the new one's; with a new
					// Preference of 2 and entries of 1, 3 and 5, the entry with 5 is cancelled.
					for (int i = 0; i < notificationsInPeriod.Count; i++)
					{
						ScheduledNotification similarNotification = notificationsInPeriod[i];
						
						// Do not even consider notifications with lower preference than new one
						if (similarNotification.Notification.Preference > notificationToSchedule.Preference)
						{
							// First found
							if (ignoreNotification == null)
							{
								ignoreNotification = similarNotification;
							}
							// Find less prefered
							else if (ignoreNotification.Notification.Preference < similarNotification.Notification.Preference)
							{
								ignoreNotification = similarNotification;
							}
						}
					}
					
					// Ignore scheduling notification
					if (ignoreNotification == null)
					{
						// Every entry in the window has a Preference no higher than the new one's,
						// so the new notification is dropped.
						return (0);
					}
					// Cancel less preferred notification in period
					else
					{
						LocalNotification localNotification = ignoreNotification.LocalNotification;
						// Frees a slot by cancelling the chosen entry, which also removes it from
						// the list.
						CancelNotification(localNotification.Identifier);
					}
				}
			}

			LocalNotification androidNotification = new LocalNotification();

			// Shared data
			androidNotification.Identifier = _CurrentID;
			androidNotification.FireInSeconds = scheduleInSeconds;
			androidNotification.Title = StringLocalization.Instance.GetString (notificationToSchedule.Title);
			androidNotification.Message = StringLocalization.Instance.GetString (notificationToSchedule.Message);
			androidNotification.Badge = 1;
			
			// Android notification
			_JavaNotificationsManager.CallStatic("scheduleLocalNotification",notificationToSchedule.AndroidID, androidNotification.Title, androidNotification.Message, androidNotification.FireInSeconds);

			// Store scheduled notification
			ScheduledNotification newNotification = new ScheduledNotification (notificationToSchedule, androidNotification, DateTime.Now.AddSeconds (scheduleInSeconds));
			// Kept so CancelNotification can find it by ID and later scheduling calls can weigh
			// its fire time.
			_ScheduledNotifications.Add (newNotification);
				
			_CurrentID += 1;

			Logging.Log(Logging.Level.Verbose, typeof(NotificationManager).Name, "Scheduling notification [" + notificationToSchedule.Name + "] in [" + scheduleInSeconds + "s].");

				
			return androidNotification.Identifier;
		}
		
		/// <summary>
		/// Unknown IDs are ignored; a found entry is cancelled on the Java side by its template's
		/// AndroidID and removed from the list.
		/// </summary>
		public void CancelNotification(int notificationID)
		{
			ScheduledNotification notificationToCancel = FindScheduledNotification(notificationID);

			// Found registered notification
			if (notificationToCancel != null)
			{
				// Android cancel
				_JavaNotificationsManager.CallStatic("cancelLocalNotification", notificationToCancel.Notification.AndroidID);

				// Remove from scheduled notifications
				_ScheduledNotifications.Remove(notificationToCancel);

				Logging.Log(Logging.Level.Verbose, typeof(NotificationManager).Name, "Clearing notification [" + notificationToCancel.Notification.Name + "].");
				
			}
		}

		public void CancelAllLocalNotifications()
		{
			// Android cancel
			_JavaNotificationsManager.CallStatic("cancelAllLocalNotifications");
			
			_ScheduledNotifications.Clear();
		}
		
		/// <summary>
		/// Returns the first template whose Name matches exactly, or null.
		/// </summary>
		private 	Notification 	 FindNotification(			string notificationName)		{ return LocalNotifications.Find(delegate(Notification x) 				{ return x.Name.Equals(notificationName); }); }
		/// <summary>
		/// Returns the entry with the given ID, or null.
		/// </summary>
		private 	ScheduledNotification FindScheduledNotification(int 	 notificationID) 	{ return _ScheduledNotifications.Find(delegate(ScheduledNotification x) { return x.LocalNotification.Identifier == notificationID; }); }
	}
}
