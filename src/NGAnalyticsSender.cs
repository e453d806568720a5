using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class NGAnalyticsSender : EventSender {

	private const string CachedEventsKey = "analytics_cache";

	public static string m_AnalyticsServer;
	// Time in seconds of how often Analytics will be run. 0 or negative value will disable Analytics.
	public static float m_WaitTime;
	public static int maxSendAmount;

	public string m_AppKey = string.Empty;

	public static bool playerLoaded;

	public string m_Session;

	private List<LogEvent> m_EventList = new List<LogEvent>();

	private string m_CachedEndTimestamp;
	private string m_CachedPreviousSession;

	static NGAnalyticsSender() {
		m_AnalyticsServer = "https://analytics.gameservice.example:3004";
		m_WaitTime = 5f;
		maxSendAmount = 10;
	}

	#region Mono
	public override void Awake ()
	{
		base.Awake ();
		Init ();
	}

	public void Init()
	{
		playerLoaded = false;
		// Each launch gets a new session id from the device id plus the current server second.
		m_Session = GeneralTools.CalculateMD5Hash(SystemInfo.deviceUniqueIdentifier + GetTimeStamp());
		// Loads events left from the last run before anything new is queued, so old events are
		// sent first.
		LoadCachedData();
		StopAllCoroutines ();
	}

	public static string GetTimeStamp()
	{
		// Unix seconds of server time as a string, for example "1000000000".
		return ((int)(NetworkManager.GetCurrentUTCTime() - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
	}

	public void Start()
	{
		//Get the retention id, report the session and then send the information every m_WaitTime seconds
		StartCoroutine(GetRetentionUUID());
	}

	private IEnumerator IsSendingAnalytics()
	{
		// Setting m_WaitTime to 0 or less ends this loop after the current wait.
		while (m_WaitTime > 0)
		{
			//Do not waste resources sending empty data
			if(m_EventList.Count == 0)
			{
				yield return new WaitForSeconds(m_WaitTime);
				continue;
			}

			// Only the first maxSendAmount events go in each batch. The rest wait for later ticks.
			yield return StartCoroutine(SendData(ConstructData()));

			yield return new WaitForSeconds(m_WaitTime);
		}
		
	}

	void LoadCachedData()
	{
		// Nothing cached means nothing to restore. Session data then goes without "prev".
		if(!PlayerPrefs.HasKey(CachedEventsKey)) return;

		JSONObject object_data = new JSONObject(PlayerPrefs.GetString(CachedEventsKey));

		if(object_data.HasField("end_timestamp"))
			this.m_CachedEndTimestamp = object_data["end_timestamp"].str;

		if(object_data.HasField("previous_session"))
			this.m_CachedPreviousSession = object_data["previous_session"].str;

		if(object_data.HasField("events") && object_data["events"].type == JSONObject.Type.ARRAY)
		{
			foreach(JSONObject obj in object_data["events"].list)
			{
				m_EventList.Add(new LogEvent(obj));
			}
		}

		// The key is removed once loaded, so the same events are not restored twice on a later
		// launch.
		PlayerPrefs.DeleteKey(CachedEventsKey);
		PlayerPrefs.Save();
	}

	void CacheEvents()
	{
		// With analytics off, nothing is cached, so disabled runs leave no stored events.
		if(m_WaitTime <= 0) return;

		JSONObject object_data = new JSONObject(JSONObject.Type.OBJECT);

		object_data.AddField("end_timestamp", GetTimeStamp());
		// The current session is stored as the next launch's previous session, paired with this
		// end time.
		object_data.AddField("previous_session", m_Session);

		JSONObject event_list = new JSONObject(JSONObject.Type.ARRAY);
		object_data.AddField("events", event_list);

		foreach(LogEvent ev in m_EventList)
		{
			event_list.Add(ev.GetJSONObject());
		}

		PlayerPrefs.SetString(CachedEventsKey, object_data.Print());
		PlayerPrefs.Save();
	}

	void OnApplicationPause(bool pauseStatus) {
		if(pauseStatus == true)
		{
			//Pausing/backgrounding the app
			//Save all unsent analytics to be sent when the app has been loaded again
			CacheEvents();
		}
		else
		{
			//Back from resuming the app, all cached analytics would be in the session, this session
			PlayerPrefs.DeleteKey(CachedEventsKey);
			// Events cached at pause are still in memory, so the stored copy is dropped. Otherwise
			// the next launch would send them again.
			PlayerPrefs.Save();
		}
	}
	
	void OnApplicationQuit()
	{
		//Cache all of the data in case it never sent before quitting the app
		CacheEvents();
	}

	#endregion

	#region Public Methods

	private IEnumerator GetRetentionUUID()
	{
		//Wait for the player to be loaded
		while (!playerLoaded)
		{
			// Polls every 5 seconds until another part sets playerLoaded.
			yield return new WaitForSeconds(5f);
		}

		while (!GameManager.Instance)
		{
			yield return null;
		}

		if(string.IsNullOrEmpty(GameManager.Instance.LocalPlayerData.GetRetentionReward()))
		{
			string retention_uuid = string.Empty;

			// Retries every second with no limit while analytics is on and a server is set.
			while (m_WaitTime > 0 && !string.IsNullOrEmpty(m_AnalyticsServer))
			{
				WWWForm form = new WWWForm();
				form.AddField("pid", GameManager.Instance.GetPlayerId());

				WWW WWW_request = new WWW(m_AnalyticsServer + "/retention", form);
				//wait for responce
				yield return WWW_request;

				if(WWW_request.error == null)
				{
					//get data...parse it
					retention_uuid = WWW_request.text;
					//dispose of the www
					WWW_request.Dispose();
					break;
				}

				Debug.LogError("NGAnalaytics. Error when getting retention id: " + WWW_request.error);
				WWW_request.Dispose();
				//Any error...wait a second and try again
				yield return new WaitForSeconds(1f);
			}

			JSONObject json_data = new JSONObject(retention_uuid);
			// If the loop ended without a reply, or the reply has no "rid", the coroutine ends
			// here. Session data and the timed event sending then never start this run.
			if(!json_data.HasField("rid"))
			{
				yield break;
			}
			GameManager.Instance.LocalPlayerData.SetRetentionReward(json_data["rid"].str);
		}

		yield return StartCoroutine(SendSessionData());
	}

	private IEnumerator SendSessionData()
	{
		string install_date = string.Empty;
		// The install date is fixed at first run, as round-trip UTC text, even when analytics is
		// off.
		if(PlayerPrefs.HasKey("install_date"))
		{
			install_date = PlayerPrefs.GetString("install_date");
		}
		else
		{
			string now = DateTime.UtcNow.ToString("o");
			install_date = now;
			PlayerPrefs.SetString("install_date", now);
			PlayerPrefs.Save();
		}

		// Checked after the install date is stored, so the date is still recorded with analytics
		// disabled.
		if(m_WaitTime <= 0) yield break;

		SessionData session = new SessionData(m_AppKey, m_Session, m_CachedPreviousSession, m_CachedEndTimestamp, install_date);
		JSONObject object_data = new JSONObject(JSONObject.Type.OBJECT);
		object_data.AddField("session", session.GetJSONObject());

		// Session data is retried every second with no limit. Events are sent only after it
		// succeeds.
		while (!string.IsNullOrEmpty(m_AnalyticsServer))
		{
			WWWForm form = new WWWForm();
			form.AddField("data", object_data.Print());
			form.AddField("_chk", GeneralTools.CalculateMD5Hash(object_data.Print() + "AnalyticData"));

			WWW WWW_request = new WWW(m_AnalyticsServer, form.data);
			//wait for responce
			yield return WWW_request;

			if(WWW_request.error == null)
			{
				WWW_request.Dispose();
				break;
			}

			WWW_request.Dispose();
			//Any error...wait a second and try again
			yield return new WaitForSeconds(1f);
		}

		if(string.IsNullOrEmpty(m_AnalyticsServer)) yield break;

		//Send the information every m_WaitTime seconds
		yield return StartCoroutine(IsSendingAnalytics());
	}

	/// <summary>
	/// Constructs the data, to be sent to the server and to be verified, to see if the data has not been tempered with.
	/// </summary>
	/// <returns>The data.</returns>
	JSONObject ConstructData()
	{
		// Returns null when GameManager is missing. SendData then skips sending.
		if(!GameManager.Instance) return null;

		// JSON Events. These events holds the information to be used in analytics.
		JSONObject object_event = new JSONObject(JSONObject.Type.OBJECT);

		object_event.AddField("version", 1);
		object_event.AddField("appkey", m_AppKey);
		object_event.AddField("pid", GameManager.Instance.GetPlayerId());
		object_event.AddField("store", (int)(Config.GetStoreType()));

		// The events
		JSONObject json_array_playerevent = new JSONObject(JSONObject.Type.ARRAY);

		object_event.AddField("events",json_array_playerevent);
		// Sending the logevents stored in the list.
		int amount = 0;
		foreach(LogEvent evt in m_EventList)
		{
			json_array_playerevent.Add(evt.GetJSONObject());
			amount++;
			if(maxSendAmount <= amount)
				break;
		}

		JSONObject json_send = new JSONObject(JSONObject.Type.OBJECT);

		json_send.AddField("event", object_event);

		return json_send;
	}

	IEnumerator SendData(JSONObject data)
	{
		//Add check to see if the actaul string has been tempered with.
		if((data != null) && !string.IsNullOrEmpty(m_AnalyticsServer))
		{
			// This function transforms the string from the JSON, and tranform that string to a hash
			string datastring = data.Print();
			
			WWWForm form = new WWWForm();
			form.AddField("data",datastring);
			// The checksum is the MD5 of the exact posted text plus a fixed suffix, so data and
			// _chk must come from the same string.
			form.AddField("_chk",GeneralTools.CalculateMD5Hash(datastring + "AnalyticData") );

			WWW WWW_request = null;

			int index = 0;
			// At most NetworkManager.MaxErrors attempts, 2 seconds apart. On failure the
			// events stay queued for the next tick.
			while (index<NetworkManager.MaxErrors)
			{
				index++;
				WWW_request = new WWW(m_AnalyticsServer, form.data);
				//wait for responce
				yield return WWW_request;
				if(!string.IsNullOrEmpty(WWW_request.error))
				{
					yield return Yielders.Get(2f);
				}
				else
				{
					break;
				}
			}

			//Check for errors
			if(WWW_request != null && string.IsNullOrEmpty(WWW_request.error))
			{
				//Clear stored used events
				if(m_EventList.Count>maxSendAmount)
				{
					// Removes from the front only as many as were sent. Events added during the
					// request sit at the end and survive.
					m_EventList.RemoveRange(0, maxSendAmount);
				}
				else
				{
					m_EventList.Clear();
				}

			}
			else
			{
				Debug.LogError("NGAnalytics failed sending data with error: " + (WWW_request == null ? "<www null>" : WWW_request.error));
			}

		}

	}

	void RegisterEvent(EMEvent evt)
	{
		// With analytics off, events are dropped, not queued.
		if(m_WaitTime <= 0) return;

		LogEvent log = new LogEvent(evt, GetTimeStamp(), m_Session);
		m_EventList.Add(log);

	}

	public override void Send (EMEvent evt)
	{
		if(evt != null)
			RegisterEvent(evt);
	}
	
	public override void SendIAP (EMEvent evt)
	{
		if(evt != null)
			RegisterEvent(evt);
	}
	#endregion

	private sealed partial class LogEvent
	{
		// Dictionary for renaming. This is mainly because of an privious bug. The server were to be redone, but we wanted to see progress first.
		// At some point this map has to be updated or removed again. We have decided that Analytics is a strongly coupled system, thus this is not
		// needed. The server wont support any other event than what the game sends into the system.

		private static Dictionary<string,string> EVENT_MAPPING = new Dictionary<string, string>{
			{"Jail Status","jail"},
			{"Troops Queue Finish","troop_que_fnsh"},
			{"Total Usage","usage"},
			{"Target Use","target"},
			{"Bomb-o-Clock","bomb_clock"},
			{"Session Count Daily Missions","sessions"},
			{"Facebook Call completed","facebook_completed"},
			{"In-game Time spent","ingame_time"},
			{"Offline Mode","offline"},
			{"Number of Friends","total_friends"},
			{"Brawl Attacks Lost","brawl_attk_lost"},
			{"Cumulative Treasure Received","treasure_received"},
			{"Insta Finish Used","insta_finish"},
			{"Promoted times","promoted"},
			{"Skull Balance","_balance"},
			{"Gang Joined","gang"},
			{"Upgrade Troops","upgrade_roop"},
			{"Chests found","chest_found"},
			{"Multiplayer Defenses","multiplay_defense"},
			{"Building Upgrade Finish","building_upgrade_fnsh"},
			{"Division","win"},
			{"Stars gained","star_gain"},
			{"Chests Dropped","chest_drop"},
			{"Skull reward claimed","skull_reward"},
			{"In-game level time spent","ingame_level_time"},
			{"GameCenter Added","game_center"},
			{"Completed Daily Missions","daily_mission"},
			{"Consumable Queue Finish","consumable_que_fnsh"},
			{"# of Brawl Battles Fought","brawl_battles"},
			{"Instant finish used","instant_fnsh"},
			{"Premium Items","premium_item"},
			{"Time Spent in mission","mission_duration"},
			{"Skulls confirmation window","skull_confirm_window"},
			{"Purchase Made","purchase"},
			{"Multiplayer Attacks","multiplay_attak"},
			{"Guard Sea Dog","guard_clubber"},
			{"Campaign Last Completed","campaign_completed"},
			{"Bonus Skulls","bonus_skull"},
			{"Multiplayer Battles Fought","multiplay_battle"},
			{"Bralw rounds participated","brawl_rounds"},
			{"Units Spawned","unit_spawned"},
			{"Chests dropped","chest_drop"},
			{"Completed Mission","mission_complete"},
			{"Unit amount","unit"},
			{"Skulls spent","skull_spent"},
			{"Session count","sessions"},
			{"Coins Spent","coin_spent"},
			{"Demoted times","demoted"},
			{"Cumulative Treasure Sent","treasure_spent"},
			{"Builders","builder"},
			{"Completed Step","step"},
			{"Stay times","stay"},
			{"Skulls received","skull_received"},
			{"GameCenter added","game_center"},
			{"Brawl Defenses won","brawl_defense_won"},
			{"Sea-4","sea_4"},
			{"Skulls Spent","skull_spent"},
			{"Chests","chest"},
			{"Building Finish","building_fnsh"},
			{"Session Count","sessions"},
			{"In-game total time spent","ingame_time"},
			{"Brawl Attacks Won","brawl_attk_won"},
			{"Consumables Used","consumable"},
			{"Cumulative Visited Strongholds","visited_stronghold"},
			{"Stars Gained","star_gained"},
			{"Skulls","skull"}};


		private JSONObject object_event;

		/// <summary>
		/// Wraps an event restored from the cache as it was stored.
		/// </summary>
		public LogEvent(JSONObject data)
		{
			this.object_event = data;
		}

		public LogEvent(EMEvent evt, string time, string session)
		{
			object_event = CreateJSONObject(evt, time, session);
		}

		private JSONObject CreateJSONObject(EMEvent evt, string time, string session)
		{

			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);


			// Get time stamp.
			json.AddField ("_ts", time);
			// Get event name.
			json.AddField("event", evt.Name);
			// get data
			json.AddField("data", GetData(evt));

			json.AddField ("_s", session);
			return json;

		}

		public JSONObject GetJSONObject()
		{
			return this.object_event;
		}

		/// <summary>
		/// The event's fields as one JSON object: the parameter and each data entry, under their
		/// short analytics names; numbers and flags keep their type, anything else goes as text.
		/// </summary>
		private JSONObject GetData(EMEvent evt)
		{
			JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
			if (!string.IsNullOrEmpty(evt.ParamName))
			{
				data.AddField(GetRenamedEvent(evt.ParamName), evt.ParamValue);
			}
			if (evt.Data != null)
			{
				foreach (DictionaryEntry entry in evt.Data)
				{
					string key = GetRenamedEvent(entry.Key.ToString());
					object value = entry.Value;
					if (value == null)
						data.AddField(key, new JSONObject(JSONObject.Type.NULL));
					else if (value is bool)
						data.AddField(key, (bool)value);
					else if (value is int || value is long || value is short || value is byte || value is uint)
						data.AddField(key, Convert.ToInt64(value));
					else if (value is float || value is double || value is decimal)
						data.AddField(key, Convert.ToDouble(value));
					else
						data.AddField(key, value.ToString());
				}
			}
			return data;
		}

		private string GetRenamedEvent(string evt)
		{
			if(EVENT_MAPPING.ContainsKey(evt))
			{
				evt = EVENT_MAPPING[evt];
			} else
			{

				// Names not in the map become lowercase with spaces as underscores: "Coins Earned"
				// becomes "coins_earned".
				evt = evt.Replace(' ', '_').ToLower();

			}
			return evt;
		}

	}

	private sealed class SessionData
	{
		private JSONObject object_session;

		public SessionData(string app_key, string session, string previous_session, string previous_timestamp, string install_date)
		{
			object_session = new JSONObject(JSONObject.Type.OBJECT);
			object_session.AddField("_v", 3);
			object_session.AddField("app", app_key);
			if(!string.IsNullOrEmpty(previous_session))
			{
				// "prev" is added only when a previous session was restored from the cache.
				object_session.AddField("prev", CreatePrevious(previous_session, previous_timestamp));
			}
			object_session.AddField("pid", GameManager.Instance.GetPlayerId());
			object_session.AddField("rid", GameManager.Instance.LocalPlayerData.GetRetentionReward());
			object_session.AddField("_s", session);
			object_session.AddField("_ts", GetTimeStamp());
			object_session.AddField("idfa", ToolKit.GetIdfa());
			object_session.AddField("did", SystemInfo.deviceUniqueIdentifier);
			object_session.AddField("os", SystemInfo.operatingSystem);
			object_session.AddField("dev", SystemInfo.deviceModel);
			object_session.AddField("ver", NetworkManager.m_ClientVersion);
			object_session.AddField("sup", GameManager.Instance.LocalPlayerData.GetSupportId());
			object_session.AddField("fb", NetworkManager.EncodeToBase64(GameManager.Instance.LocalPlayerData.GetLinkedAccountId()));
			object_session.AddField("gc", GameManager.Instance.LocalPlayerData.GetSocialId());
			object_session.AddField("pname", GameManager.Instance.GetPlayerName());
			object_session.AddField("ses", EventManager.Instance.SessionCount);
			object_session.AddField("idate", install_date); // installation date
			object_session.AddField("offid", GameManager.Instance.LocalPlayerData.GetOfflineDataLogin());
			object_session.AddField("bundle", Application.bundleIdentifier);
			object_session.AddField("store", (int)(Config.GetStoreType()));
		}

		private JSONObject CreatePrevious(string session, string timestamp)
		{
			JSONObject prev = new JSONObject(JSONObject.Type.OBJECT);
			prev.AddField("_s", session);
			prev.AddField("_ts", timestamp);
			return prev;
		}

		public JSONObject GetJSONObject()
		{
			return this.object_session;
		}
	}
}
