/*
 * Keeps one persistent object that schedules local Android notifications and registers the device
 * for push messages. Awake keeps the first instance and registers with Google Cloud Messaging; the
 * token it receives is stored statically and passed to the support SDK. AddScheduledNotifications
 * does nothing until the main tutorials are done. It then works out delays for troops,
 * construction, boosts, shop buffs, the card game and return reminders, plus the daily chest after
 * a server reply, and passes each through Schedule. Pausing or resuming the app clears
 * notifications already shown.
 */
using System;
using System.Collections.Generic;
using Area730.Notifications;
using Prime31;
using UnityEngine;

public class NotificationManager : MonoBehaviour
{
	private static DateTime startTime = NetworkManager.GetCurrentUTCTime();

	/// <summary>
	/// Static, so ids keep rising across every Schedule call for the whole process.
	/// </summary>
	private static int nextNotificationId = 0;

	private static NotificationManager instance = null;

	/// <summary>
	/// Empty until push registration succeeds.
	/// </summary>
	public static string m_NotificationToken = string.Empty;

	private static bool isChecked = false;

	public static NotificationManager Instance
	{
		get
		{
			return NotificationManager.instance;
		}
	}

	/// <summary>
	/// A second copy destroys its own GameObject and returns false, so Awake skips Init. The first
	/// copy survives scene loads.
	/// </summary>
	private bool AttemptToBecomeInstance()
	{
		if (NotificationManager.instance != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return false;
		}
		ToolKit.DontDestroyOnLoad(base.gameObject);
		NotificationManager.instance = this;
		return true;
	}

	private void Awake()
	{
		if (!this.AttemptToBecomeInstance())
		{
			return;
		}
		this.Init();
	}

	public void ScheduleComeBackNotifications(int baseValue, int nextValue)
	{
	}

	/// <summary>
	/// This fires on both pause and resume, and shown notifications are cleared either way.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		this.ClearReceivedNotifications();
	}

	private int CalcDaysInSeconds(int days)
	{
		// Example: 1 gives 86400 and 7 gives 604800.
		return days * 24 * 60 * 60;
	}

	private void OnDestroy()
	{
		// Only the live instance clears the static field and unsubscribes; a duplicate destroyed
		// in Awake never subscribed.
		if (NotificationManager.instance == this)
		{
			NotificationManager.instance = null;
			GoogleCloudMessagingManager.registrationSucceededEvent -= new Action<string>(this.RegOnSuccessExec);
		}
	}

	public void Schedule(int seconds, string msg, string group = "NONE", int priority = 1)
	{
		string title = "Raids of Glory";
		TimeSpan delay = new TimeSpan(0, 0, seconds);
		// Post-increment gives each notification its own id: 0, 1, 2 and so on.
		int nextNotificationId = NotificationManager.nextNotificationId;
		NotificationManager.nextNotificationId = nextNotificationId + 1;
		NotificationBuilder notificationBuilder = new NotificationBuilder(nextNotificationId, title, msg);
		// Builds a one-shot notification that cancels itself and uses a fixed title and icons.
		notificationBuilder.setTicker("New notification arrived!").setDefaults(1).setAlertOnlyOnce(true).setDelay(delay).setRepeating(false).setAutoCancel(true).setSmallIcon("notify_icon_small").setLargeIcon("notify_icon_large");
		AndroidNotifications.scheduleNotification(notificationBuilder.build());
	}

	private void AfterSchedule()
	{
	}

	public void CancelScheduledNotifications()
	{
		AndroidNotifications.cancelAll();
	}

	public void AddScheduledNotifications()
	{
		// Returns without scheduling when there is no tutorials manager or main tutorials remain.
		if (!TutorialsManager.Instance)
		{
			return;
		}
		if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			return;
		}
		this.AddUnitCreationNotification();
		this.AddBuildingNotification();
		this.AddPearlBoosterNotifications();
		this.AddBuffsCanBuyNotification();
		this.AddComeBackNotifications();
		this.CalculateCardGameNotifications();
		// The daily chest needs the server's answer, so it is scheduled later in
		// DailyChestCallback.
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/dailychest/" + GameManager.Instance.GetPlayerId(), null, new Action<string>(this.DailyChestCallback), false, 1000));
	}

	private void AddUnitCreationNotification()
	{
		this.CancelScheduledNotificationsByGroup("UnitQueue");
		if (!BuildingManager.mainBarracks)
		{
			return;
		}
		if (!BuildingManager.mainBarracks.HasData)
		{
			return;
		}
		int num = (int)BuildingManager.mainBarracks.Data.GetTotalQueueTimeLeft(false).TotalSeconds;
		// Only more than one second counts. A remaining 0.9 s truncates to 0 and is skipped.
		if (num > 1)
		{
			this.Schedule(num, Language.Get("NOTIFICATION_TROOPS_READY", "Notifications"), "UnitQueue", 1);
		}
	}

	private void AddBuildingNotification()
	{
		this.CancelScheduledNotificationsByGroup("Carpenter");
		TimeSpan t = TimeSpan.Zero;
		// Takes the longest remaining construction among upgrading buildings, so the notice
		// matches when every build is done. Null entries are skipped.
		for (int i = 0; i < Building.AllInstances.Count; i++)
		{
			Building building = Building.AllInstances[i];
			if (!(building == null))
			{
				if (building.Upgrading)
				{
					TimeSpan constructionTimeLeft = building.GetConstructionTimeLeft();
					if (t < constructionTimeLeft)
					{
						t = constructionTimeLeft;
					}
				}
			}
		}
		int num = (int)t.TotalSeconds;
		if ((float)num > 1f)
		{
			this.Schedule(num, Language.Get("NOTIFICATION_CARPENTERS_FREE", "Notifications"), "Carpenter", 1);
		}
	}

	private void CalculateCardGameNotifications()
	{
		this.CancelScheduledNotificationsByGroup("CardGame");
		DateTime now = DateTime.Now;
		DateTime first;
		DateTime second;
		DateTime third;
		// Before 10:00 local time with the card game available, the notices are today, tomorrow
		// and the day after at 10:00; otherwise they start tomorrow. Example: at 08:30 the first
		// comes in 5400 s; at 14:00 it comes in 72000 s.
		if (now.Hour < 10 && GameManager.Instance.IsCardGameAvailable)
		{
			first = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 10, 0, 0);
			second = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 10, 0, 0).AddDays(1.0);
			third = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 10, 0, 0).AddDays(2.0);
		}
		else
		{
			first = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 10, 0, 0).AddDays(1.0);
			second = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 10, 0, 0).AddDays(2.0);
			third = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 10, 0, 0).AddDays(3.0);
		}
		int firstSeconds = (int)first.Subtract(now).TotalSeconds;
		int secondSeconds = (int)second.Subtract(now).TotalSeconds;
		int thirdSeconds = (int)third.Subtract(now).TotalSeconds;
		if ((float)firstSeconds > 1f)
		{
			this.Schedule(firstSeconds, Language.Get("NOTIFICATION_DAILYCARDGAME_OLD", "Notifications"), "CardGame", 1);
		}
		if ((float)secondSeconds > 1f)
		{
			this.Schedule(secondSeconds, Language.Get("NOTIFICATION_DAILYCARDGAME_OLD", "Notifications"), "CardGame", 1);
		}
		if ((float)thirdSeconds > 1f)
		{
			this.Schedule(thirdSeconds, Language.Get("NOTIFICATION_DAILYCARDGAME_OLD", "Notifications"), "CardGame", 1);
		}
	}

	private void DailyChestCallback(string res)
	{
		this.CancelScheduledNotificationsByGroup("DailyChest");
		JSONObject jsonobject = new JSONObject(res, -2, false, false);
		// A null or empty reply schedules nothing.
		if (jsonobject == null || jsonobject.IsNull)
		{
			return;
		}
		bool available = false;
		available = jsonobject.GetField("available").b;
		if (available)
		{
			DateTime now = DateTime.Now;
			DateTime chestTime;
			// Targets the next noon UTC. Example: at 09:00 UTC it is 3 h away; at 15:00 UTC it is
			// 21 h away.
			if (DateTime.UtcNow.Hour < 12)
			{
				chestTime = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 12, 0, 0);
			}
			else
			{
				chestTime = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 12, 0, 0).AddDays(1.0);
			}
			// The date was built with no kind set, and ToLocalTime treats that as UTC, so the
			// result can be compared with local now.
			chestTime = chestTime.ToLocalTime();
			TimeSpan timeSpan = chestTime.Subtract(now);
			int num = (int)timeSpan.TotalSeconds;
			if ((float)num > 1f)
			{
				this.Schedule(num, Language.Get("NOTIFICATION_DAILYCHEST_AVAILABLE", "Notifications"), "DailyChest", 1);
			}
		}
	}

	private void AddPearlBoosterNotifications()
	{
		// Each boost's remaining time is its end minus the network UTC time. Only positive spans
		// are scheduled.
		TimeSpan t = TimeSpan.Zero;
		DateTime dateTime = GameManager.Instance.LocalPlayerData.GetCoinBoostEndTime();
		t = dateTime.Subtract(NetworkManager.GetCurrentUTCTime());
		if (t.TotalSeconds > 0.0)
		{
			this.CancelScheduledNotificationsByGroup("Pearl_Gold_Boost");
			this.Schedule((int)t.TotalSeconds, Language.Get("GOLD_BOOST_TIME_RUNNING_OUT", "Notifications"), "Pearl_Gold_Boost", 1);
		}
		t = TimeSpan.Zero;
		dateTime = GameManager.Instance.LocalPlayerData.GetRumBoostEndTime();
		t = dateTime.Subtract(NetworkManager.GetCurrentUTCTime());
		if (t.TotalSeconds > 0.0)
		{
			this.CancelScheduledNotificationsByGroup("Pearl_Rum_Boost");
			this.Schedule((int)t.TotalSeconds, Language.Get("RUM_BOOST_TIME_RUNNING_OUT", "Notifications"), "Pearl_Rum_Boost", 1);
		}
		t = TimeSpan.Zero;
		t = GameManager.Instance.LocalPlayerData.GetPearlLeaderXpBoostEndTime().Subtract(NetworkManager.GetCurrentUTCTime());
		if (t.TotalSeconds > 0.0)
		{
			this.CancelScheduledNotificationsByGroup("Pearl_LeaderXP_Boost");
			this.Schedule((int)t.TotalSeconds, Language.Get("LEADERXP_BOOST_TIME_RUNNING_OUT", "Notifications"), "Pearl_LeaderXP_Boost", 1);
		}
	}

	private void AddBuffsCanBuyNotification()
	{
		ActiveBuffContainer activeBuffContainer = BuffManager.Instance.GetPlayerActiveBuffs();
		List<ActiveBuff> allBuffs = activeBuffContainer.activeBuffs;
		for (int i = 0; i < allBuffs.Count; i++)
		{
			// Unexpired buffs outside OFFERS each get a notice at their end time, grouped under
			// the buff id in upper case. {X} becomes the buff's name and {Y} the shop's name.
			if (allBuffs[i].endTime > NetworkManager.GetCurrentUTCTime())
			{
				if (allBuffs[i].buff.buffCategory != BuffCategory.OFFERS)
				{
					this.CancelScheduledNotificationsByGroup(allBuffs[i].buff.buffId.ToString().ToUpper());
					TimeSpan timeSpan = allBuffs[i].endTime.Subtract(NetworkManager.GetCurrentUTCTime());
					string text = Language.Get("BUFF_SHOP_BOOST_RUNNING_OUT", "Text");
					string msg = text.Replace("{X}", Language.Get(allBuffs[i].buff.buffNameLocalizationId, "Text")).Replace("{Y}", Language.Get("BUFF_SHOP", "Buildings"));
					int seconds = (int)timeSpan.TotalSeconds;
					string group = allBuffs[i].buff.buffId.ToString().ToUpper();
					this.Schedule(seconds, msg, group, 1);
				}
			}
		}
	}

	private void AddComeBackNotifications()
	{
		// Reminders fall 1, 3 and 7 days after this call: 86400, 259200 and 604800 s.
		this.Schedule(this.CalcDaysInSeconds(1), Language.Get("NOTIFICATION_COME_BACK_1", "Notifications"), "COME_BACK", 1);
		this.Schedule(this.CalcDaysInSeconds(3), Language.Get("NOTIFICATION_COME_BACK_2", "Notifications"), "COME_BACK", 1);
		this.Schedule(this.CalcDaysInSeconds(7), Language.Get("NOTIFICATION_COME_BACK_3", "Notifications"), "COME_BACK", 1);
	}

	public void CancelScheduledNotificationsByGroup(string group)
	{
	}

	public void ClearReceivedNotifications()
	{
		AndroidNotifications.clearAll();
	}

	private void Init()
	{
		GoogleCloudMessaging.register(Config.GetPushSenderId());
		// Subscribes to registration success. The handler unsubscribes itself, so only the first
		// token is handled.
		GoogleCloudMessagingManager.registrationSucceededEvent += new Action<string>(this.RegOnSuccessExec);
	}

	private void IfSuccessCode(string obj)
	{
		// Does nothing until the network is initialised, and installs the support SDK if needed
		// before passing the token.
		if (!NetworkManager.m_Initialized)
		{
			return;
		}
		if (!GameManager.Instance.HelpshiftInstalled)
		{
			GameManager.Instance.InstallHelpshift();
		}
		Helpshift.HelpshiftSdk helpshiftSdk = Helpshift.HelpshiftSdk.getInstance();
		helpshiftSdk.registerDeviceToken(obj);
	}

	private void RegOnSuccessExec(string registrationId)
	{
		GoogleCloudMessagingManager.registrationSucceededEvent -= new Action<string>(this.RegOnSuccessExec);
		NotificationManager.m_NotificationToken = registrationId;
		this.IfSuccessCode(NotificationManager.m_NotificationToken);
	}
}
