// Stand-in for Area730's Android local notifications plug-in (Area730.Notifications): built
// notifications are kept in a list of scheduled ones, each with the time it is due; nothing is
// shown. cancelAll drops every scheduled notification, clearAll the ones already due (those the
// device would be showing).
using System;
using System.Collections.Generic;

namespace Area730.Notifications
{
	public class Notification
	{
		public int Id { get; internal set; }
		public string Body { get; internal set; }
		public TimeSpan Delay { get; internal set; }
		public bool Repeating { get; internal set; }
		/// <summary>When it is due (UTC), set when it is scheduled.</summary>
		public DateTime DueTime { get; internal set; }

		internal Notification Copy()
		{
			return (Notification)MemberwiseClone();
		}
	}

	public class NotificationBuilder
	{
		private readonly Notification notification;

		public NotificationBuilder(int id, string title, string body)
		{
			notification = new Notification { Id = id, Body = body };
		}

		public NotificationBuilder setTicker(string ticker)
		{
			return this;
		}

		public NotificationBuilder setDefaults(int defaults)
		{
			return this;
		}

		public NotificationBuilder setAlertOnlyOnce(bool alertOnlyOnce)
		{
			return this;
		}

		public NotificationBuilder setDelay(TimeSpan delay)
		{
			notification.Delay = delay;
			return this;
		}

		public NotificationBuilder setRepeating(bool repeating)
		{
			notification.Repeating = repeating;
			return this;
		}

		public NotificationBuilder setAutoCancel(bool autoCancel)
		{
			return this;
		}

		public NotificationBuilder setSmallIcon(string smallIcon)
		{
			return this;
		}

		public NotificationBuilder setLargeIcon(string largeIcon)
		{
			return this;
		}

		public Notification build()
		{
			// A copy, so later setter calls do not change what was built.
			return notification.Copy();
		}
	}

	public static class AndroidNotifications
	{
		private static readonly List<Notification> scheduled = new List<Notification>();

		/// <summary>The scheduled notifications, in the order they were scheduled.</summary>
		public static IList<Notification> ScheduledNotifications
		{
			get { return scheduled.AsReadOnly(); }
		}

		/// <summary>Schedules it (one with the same id is replaced).</summary>
		public static void scheduleNotification(Notification notification)
		{
			notification.DueTime = DateTime.UtcNow + notification.Delay;
			scheduled.RemoveAll(n => n.Id == notification.Id);
			scheduled.Add(notification);
		}

		public static void cancelAll()
		{
			scheduled.Clear();
		}

		public static void clearAll()
		{
			DateTime now = DateTime.UtcNow;
			scheduled.RemoveAll(n => n.DueTime <= now && !n.Repeating);
		}
	}
}
