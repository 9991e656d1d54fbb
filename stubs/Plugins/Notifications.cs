// Stand-in for the UTNotifications plug-in's Manager: keeps what it was told (the push switch and the
// local notifications posted) instead of reaching the device.
using System.Collections.Generic;

namespace UTNotifications
{
	public class Manager
	{
		public class Posted
		{
			public string title, text, profile;
			public int id;
		}

		public static Manager Instance { get; } = new Manager();

		public bool Initialized { get; private set; }
		public bool PushNotificationsEnabled { get; private set; }
		public readonly List<Posted> Notifications = new List<Posted>();

		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
		{
			Initialized = true;
			return true;
		}

		public void SetPushNotificationsEnabled(bool enable) { PushNotificationsEnabled = enable; }

		public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<object> buttons = null)
		{
			Notifications.Add(new Posted { title = title, text = text, id = id, profile = notificationProfile });
		}
	}
}
