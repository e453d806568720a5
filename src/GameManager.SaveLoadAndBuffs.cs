/*
 * Part of the game manager that talks to the server and keeps local state in step with the
 * replies. It handles tribe application and attack or message replies, sends the local player's
 * profile as a JSON save, and starts level loads by build index or asset bundle name. It also
 * tracks card game draws and parses the store catalog into _storeDatas. Buff setters write a boost
 * amount and end time into LocalPlayerData and then call SavePlayerData(false). GetGoldMultiplier
 * and GetRumMultiplier read those same fields back, so a setter's change shows up in the next
 * multiplier read. Save requests share saveRequestId and deferredSaveRequest, and level loads
 * share activeLevelData, levelToLoad and newDynamicLevelId with the loading coroutines.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public partial class GameManager : MonoBehaviour
{
	internal ChatMessageCountHandler GetChatMessageCountHandler()
	{
		return this._chatMessageCountHandler;
	}

	internal void OnInventoryDataReceived(string _data)
	{
		// Unity's overloaded equality reports a destroyed MonoBehaviour as null, so a reply that
		// arrives after this manager was destroyed is dropped here.
		if (this == null)
		{
			return;
		}
		// The application list is rebuilt from scratch, so names from an earlier reply never
		// linger alongside the new ones.
		this.GetTribeApplications().Clear();
		JSONObject jsonobject = new JSONObject(_data, -2, false, false);
		// Only a top-level value with exactly one child is read, and that child's list holds the
		// entries. For example, {"k":["a","b"]} fills the list with "a" and "b". Any other shape
		// leaves the list empty, but the flag and event below still run.
		if (jsonobject.list != null && jsonobject.list.Count == 1)
		{
			using (List<JSONObject>.Enumerator enumerator = jsonobject.list[0].list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					JSONObject jsonobject2 = enumerator.Current;
					this.GetTribeApplications().Add(jsonobject2.str);
				}
			}
		}
		this.fhq = false;
		// Listeners are raised even when the reply was empty or malformed, so they must cope with
		// an empty application list.
		if (GameManager.onTribeRequestsChanged != null)
		{
			GameManager.onTribeRequestsChanged();
		}
	}

	internal void OnApplicationsDataReceived(string _data)
	{
		if (this == null)
		{
			return;
		}
		// The list is emptied but not refilled from this reply. Only the count of the
		// "applications" array is kept, so a reply with three entries sets the request number to
		// 3.
		this.GetTribeApplications().Clear();
		JSONObject jsonobject = new JSONObject(_data, -2, false, false);
		// A missing or non-container "applications" field leaves SetTribeRequestNumber uncalled. fhq is still reset
		// and OnGangProfileUpdateEvt still raised.
		if (jsonobject["applications"] != null && jsonobject["applications"].isContainer)
		{
			this.SetTribeRequestNumber(jsonobject["applications"].list.Count);
		}
		this.fhq = false;
		if (GameManager.OnGangProfileUpdateEvt != null)
		{
			GameManager.OnGangProfileUpdateEvt();
		}
	}

	internal bool HasLocalBattleWith(string hashID)
	{
		// sentFriendRequests holds FriendInvite entries. An empty collection returns false without
		// comparing anything.
		if (this.sentFriendRequests.Count > 0)
		{
			foreach (FriendInvite battle in this.sentFriendRequests)
			{
				// A battle matches in either direction: this player as invite_from against hashID as invite_to,
				// or the reverse.
				if ((battle.invite_to == hashID && battle.invite_from == this.GetPlayerId()) || (battle.invite_to == this.GetPlayerId() && battle.invite_from == hashID))
				{
					return true;
				}
			}
		}
		return false;
	}

	internal void SavePlayerData(bool use_safe)
	{
		// Without a player id there is nothing to key the save on, so no request is built and
		// nothing is queued.
		if (string.IsNullOrEmpty(this.LocalPlayerData.GetPlayerId()))
		{
			UnityEngine.Debug.LogError("GameManager.SavePlayerData() NOT SAVING SHIT NO PLAYERID");
			return;
		}
		JSONObject jsonobject = new JSONObject(JSONObject.Type.OBJECT);
		jsonobject.AddField("version", PlayerData.PLAYER_DATA_VERSION);
		jsonobject.AddField("playerid", this.LocalPlayerData.GetPlayerId());
		// The name is URL-escaped and the linked account id is Base64-encoded before they go into
		// the payload. The other numeric and string fields go in as read.
		jsonobject.AddField("name", NetworkManager.EscapeUrl(this.LocalPlayerData.GetPlayerName()));
		jsonobject.AddField("facebook_id", NetworkManager.EncodeToBase64(this.LocalPlayerData.GetLinkedAccountId()));
		jsonobject.AddField("gold", this.LocalPlayerData.GetGold());
		jsonobject.AddField("rum", this.LocalPlayerData.GetRum());
		jsonobject.AddField("skulls", this.LocalPlayerData.GetSkulls());
		jsonobject.AddField("pearls", this.LocalPlayerData.GetGems());
		jsonobject.AddField("special_event_valentine", this.LocalPlayerData.GetTokens());
		jsonobject.AddField("xp", this.LocalPlayerData.GetExperience());
		jsonobject.AddField("xplevel", this.LocalPlayerData.GetLevel());
		jsonobject.AddField("mansionlevel", this.LocalPlayerData.GetMansionLevel());
		jsonobject.AddField("lighthouse_level", this.LocalPlayerData.GetTowerLevel());
		jsonobject.AddField("colonyprogress", this.LocalPlayerData.GetLastCampaignCompleted());
		jsonobject.AddField("tribechatid", this.LocalPlayerData.GetTribeChatID());
		jsonobject.AddField("gold_buff", this.LocalPlayerData.GetCoinBoostAmount());
		// All boost end times and the tutorial start time are formatted with the fi-FI culture, so
		// whatever reads these strings must parse that date format.
		jsonobject.AddField("gold_buff_end", this.LocalPlayerData.GetCoinBoostEndTime().ToString(new CultureInfo("fi-FI")));
		jsonobject.AddField("rum_buff", this.LocalPlayerData.GetRumBoostAmount());
		jsonobject.AddField("rum_buff_end", this.LocalPlayerData.GetRumBoostEndTime().ToString(new CultureInfo("fi-FI")));
		jsonobject.AddField("pearl_gold_buff", this.LocalPlayerData.GetPearlCoinBoostAmount());
		jsonobject.AddField("pearl_rum_buff", this.LocalPlayerData.GetPearlRumBoostAmount());
		jsonobject.AddField("pearl_rum_buff_end", this.LocalPlayerData.GetPearlRumBoostEndTime().ToString(new CultureInfo("fi-FI")));
		jsonobject.AddField("pearl_gold_buff_end", this.LocalPlayerData.GetPearlCoinBoostEndTime().ToString(new CultureInfo("fi-FI")));
		jsonobject.AddField("special_gold_buff", this.LocalPlayerData.GetSpecialCoinBoostAmount());
		jsonobject.AddField("special_rum_buff", this.LocalPlayerData.GetSpecialRumBoostAmount());
		jsonobject.AddField("special_gold_buff_end", this.LocalPlayerData.GetSpecialCoinBoostEndTime().ToString(new CultureInfo("fi-FI")));
		jsonobject.AddField("special_rum_buff_end", this.LocalPlayerData.GetSpecialRumBoostEndTime().ToString(new CultureInfo("fi-FI")));
		jsonobject.AddField("walllevel", this.LocalPlayerData.GetShieldLevel());
		jsonobject.AddField("total_play_time", this.LocalPlayerData.GetTotalPlayTime());
		jsonobject.AddField("tutorial_started", this.LocalPlayerData.GetTutorialStartTime().ToString(new CultureInfo("fi-FI")));
		jsonobject.AddField("analytics_data", this.LocalPlayerData.GetAnalyticsData());
		jsonobject.AddField("unirate_conditions", this.LocalPlayerData.GetRatingData());
		jsonobject.AddField("pirate_level_flags", this.LocalPlayerData.GetPirateLevelFlags());
		jsonobject.AddField("support_id", this.LocalPlayerData.GetSupportId());
		// The event type is stored by its enum name. The language and retention reward are read
		// from LocalPlayerData like the fields above.
		jsonobject.AddField("last_event", this.specialEventType.ToString());
		jsonobject.AddField("lang", this.LocalPlayerData.GetLanguage());
		jsonobject.AddField("retention_id", this.LocalPlayerData.GetRetentionReward());
		// The push token is sent only when it is non-empty and differs from the last one sent.
		// lastSentPushToken records what was sent, so later saves omit it.
		if (this.lastSentPushToken != NotificationManager.m_NotificationToken && NotificationManager.m_NotificationToken != string.Empty)
		{
			jsonobject.AddField("push_token", NotificationManager.m_NotificationToken);
			this.lastSentPushToken = NotificationManager.m_NotificationToken;
		}
		// The id is read back out of the built JSON, so it is exactly the value written under
		// "playerid".
		string text = jsonobject["playerid"].str;
		// The safe path cancels any still-pending save request (saveRequestId, where -1 means none)
		// and queues a new one. It also drops any deferred snapshot in deferredSaveRequest.
		if (use_safe)
		{
			this.deferredSaveRequest = null;
			if (this.saveRequestId != -1)
			{
				NetworkManager.Instance.CancelNetworkRequest(this.saveRequestId);
			}
			GameManager gameManager = this;
			NetworkManager instance = NetworkManager.Instance;
			string id = text;
			Hashtable hashtable = new Hashtable();
			hashtable.Add("id", text);
			hashtable.Add("data", jsonobject.Print(false));
			// The returned id is kept so a later safe save can cancel this request.
			// OnPlayerSaveCallbackReceived resets it to -1.
			gameManager.saveRequestId = instance.BeginNetworkRequest(new PlayerRequest2(id, hashtable, new Action<string>(this.OnPlayerSaveCallbackReceived), false));
			return;
		}
		// deferredSaveRequest holds the latest deferred snapshot. The coroutine starts only when none
		// is pending, so repeated calls replace the payload instead of starting more coroutines.
		if (this.deferredSaveRequest == null)
		{
			// WaitForNetworkManager is started only for the first deferred save. Later calls just
			// overwrite deferredSaveRequest below, so the most recent snapshot is the one left for
			// it.
			base.StartCoroutine(this.WaitForNetworkManager());
		}
		GameManager gameManager2 = this;
		string id2 = text;
		Hashtable hashtable2 = new Hashtable();
		hashtable2.Add("id", text);
		hashtable2.Add("data", jsonobject.Print(false));
		// The deferred request uses the same callback as the safe path, so either route resets
		// saveRequestId and raises accountUpdated on reply.
		gameManager2.deferredSaveRequest = new PlayerRequest2(id2, hashtable2, new Action<string>(this.OnPlayerSaveCallbackReceived), false);
	}

	/// <summary>
	/// Clearing saveRequestId stops the next safe save from cancelling a request that has already
	/// finished.
	/// </summary>
	private void OnPlayerSaveCallbackReceived(string _data)
	{
		if (this == null)
		{
			return;
		}
		this.saveRequestId = -1;
		if (GameManager.accountUpdated != null)
		{
			GameManager.accountUpdated();
		}
	}

	internal void LoadLevel(int level, LevelType type)
	{
		// The player's stronghold defaults the id to the local player's id. Other types get an empty id.
		this.LoadLevel(level, type, (type != LevelType.PLAYER_STRONGHOLD) ? string.Empty : Instance.GetPlayerId(), string.Empty, string.Empty);
	}

	internal void LoadLevel(int level, LevelType type, string id, string persist, string file_name)
	{
		GUIManager.Instance.ShowLoadingScreen();
		if (type == LevelType.FRIEND_STRONGHOLD)
		{
			// For a friend's stronghold, a player data request is fired with an empty callback.
			// The visit counter is then bumped locally, before the level has loaded.
			NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(id, true, new Action<string>(delegate(string _www_data)
			{
			})));
			PlayerData player_data = this.LocalPlayerData;
			player_data.SetFriendsVisited(player_data.GetFriendsVisited() + 1);
		}
		// Listeners get the level type before activeLevelData changes, so during this event they
		// still see the previous level's data.
		if (GameManager.OnLevelLoadRequested != null)
		{
			GameManager.OnLevelLoadRequested(type);
		}
		// Level data is set before WaitForFirstLoadingScreen starts: the Loader scene it loads is
		// the trampoline, whose LoadLevelCoroutine pass loads levelToLoad or newDynamicLevelId.
		this.activeLevelData = new LevelData(level, type, id, persist);
		this.levelToLoad = file_name;
		this.newDynamicLevelId = level;
		// The build index, or -1 for bundle levels, goes into newDynamicLevelId and the name into
		// levelToLoad. These are the values the loading coroutines use.
		base.StartCoroutine(this.WaitForFirstLoadingScreen());
	}

	internal void LoadLevel(string level, LevelType type)
	{
		this.LoadLevel(level, type, (type != LevelType.PLAYER_STRONGHOLD) ? string.Empty : Instance.GetPlayerId(), string.Empty);
	}

	internal void LoadLevel(string level, LevelType type, string id, string persist)
	{
		int num = -1;
		// A scene in the build list is loaded by its index. A name that is not found is logged,
		// and the load still goes ahead with index -1.
		if (!BuildScenes.Instance.IsAssetBundleLevel(level))
		{
			num = BuildScenes.Instance.GetIndexOfLevel(level);
			if (num == -1)
			{
				UnityEngine.Debug.LogError("The scene \"" + level + "\" could not be found!");
			}
			this.LoadLevel(num, type, id, persist, level);
		}
		else
		{
			// Asset bundle levels have no build index, so -1 is passed and only the name in
			// levelToLoad identifies the level.
			this.LoadLevel(-1, type, id, persist, level);
		}
	}

	/// <summary>
	/// Loads the resource named levelToLoad plus "_shared" from the bundle. The handler
	/// unsubscribes itself before the bundle is destroyed, so it runs once per request.
	/// </summary>
	private void loadLevelBundle(AssetBundleRequest bundle)
	{
		if (this == null)
		{
			return;
		}
		bundle.OnLoaded -= new AssetBundleRequest.BundleDelegate(this.loadLevelBundle);
		bundle.LoadResource(this.levelToLoad + "_shared");
		UnityEngine.Object.Destroy(bundle);
		// sharedBundleLoaded records that the shared part has loaded.
		this.sharedBundleLoaded = true;
	}

	/// <summary>
	/// Loads the resource named levelToLoad itself and clears assetRequest. It then unsubscribes,
	/// destroys the bundle and starts LoadingLevelRoutine to continue the load.
	/// </summary>
	private void loadSharedLevelBundle(AssetBundleRequest bundle)
	{
		this.assetRequest = null;
		bundle.LoadResource(this.levelToLoad);
		bundle.OnLoaded -= new AssetBundleRequest.BundleDelegate(this.loadSharedLevelBundle);
		UnityEngine.Object.Destroy(bundle);
		base.StartCoroutine(this.LoadingLevelRoutine());
	}

	/// <summary>
	/// Unity sends this message with the build index after a scene finishes loading. All follow-up
	/// work is handed to LoadLevelCoroutine.
	/// </summary>
	private void OnLevelWasLoaded(int level)
	{
		base.StartCoroutine(this.LoadLevelCoroutine(level));
	}

	/// <summary>
	/// Level config, units, colonies and player properties are loaded in this order, all through
	/// the singleton Instance rather than this object.
	/// </summary>
	internal void LoadLeadersAndTreasures()
	{
		Instance.LoadLevelConfig();
		UnitManager.Instance.LoadUnits();
		Instance.LoadColonies();
		Instance.updatePlayerProps();
	}

	internal void SetLeader(UnitTypes type)
	{
		LeaderManager.Instance.Leader = type;
	}

	internal void ShowUnitIntros()
	{
		// Nothing happens while levelUpWaiting is set or the intro queue is empty.
		if (this.levelUpWaiting || this.availableLevelUps.Count == 0)
		{
			return;
		}
		// HandleXPEvent works through the queued level-ups in availableLevelUps.
		base.StartCoroutine(this.HandleXPEvent());
	}

	private bool CanShowUnitIntro()
	{
		// Intros play only in the player's stronghold with no tutorial running, no loading screen, and no
		// in-game window, account dialog, production screen, radial menu or reward panel open.
		return TutorialsManager.Instance && TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.NONE && GUIManager.Instance && !GUIManager.Instance.loadingSreenIsOn && !GUIManager.Instance.AnyInGameWindowVisible && !(SelectAccountDialog.instance) && !(ProductionScreen.instance) && !RadialMenu.current && !RewardPanel.instance && this.CurrentLevel != null && this.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD;
	}

	internal bool IsDailyCardGameActive()
	{
		// The game counts as active by default: with no app parameters, or no "DailyCardGame" key,
		// state stays 1.
		int state = 1;
		if (LocalGame.appParameters != null && LocalGame.appParameters.HasField("DailyCardGame"))
		{
			string key = "DailyCardGame";
			JSONObject field;
			if (LocalGame.appParameters.HasField(key))
			{
				field = LocalGame.appParameters.GetField("DailyCardGame");
			}
			else
			{
				UnityEngine.Debug.LogError("LocalGame.GetAppParameterValue NO PARAMETER " + key);
				field = new JSONObject(JSONObject.Type.NULL);
			}
			// A present key gives its boolean: true keeps state 1 and false sets it to 0.
			state = ((!field.b) ? 0 : 1);
		}
		// The result is cached in dailyCardGameActive as well as returned.
		this.dailyCardGameActive = state > 0;
		return this.dailyCardGameActive;
	}

	internal void ShowDailyCardGame()
	{
		// The panel and its DailyCardGame component are both checked, so Init is skipped if either
		// is missing. Init receives the counts stored by OnGoCardGame.
		UIPanel uipanel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.CARD_GAME, true);
		if (uipanel)
		{
			DailyCardGame component = uipanel.GetComponent<DailyCardGame>();
			if (component)
			{
				component.Init(this.cardGameDraws, this.cardGameDays);
			}
		}
	}

	internal void LeaveAttack(string type)
	{
		Hashtable hashtable = new Hashtable();
		JSONObject jsonobject = new JSONObject(JSONObject.Type.OBJECT);
		// The body is {"action":"leave","playerid":...}. The type argument is passed as the
		// request's id, not as a field of the body.
		jsonobject.AddField("action", "leave");
		jsonobject.AddField("playerid", Instance.GetPlayerId());
		NetworkManager instance = NetworkManager.Instance;
		string hashid = type;
		Hashtable hashtable2 = hashtable;
		hashtable.Add("data", jsonobject.Print(false));
		instance.BeginNetworkRequest(new OutboundTribeRequest(hashid, hashtable2, new Action<string>(delegate(string _www_data)
		{
			// Once the server replies, the war state is cleared and the current panel is closed at
			// once. The social hub then opens on its friends tab.
			this.setWarState(string.Empty);
			GUIManager.Instance.HideCurrentInGamePanelImmediate();
			UIPanel uipanel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SOCIAL_HUB, true);
			if (uipanel)
			{
				MenuWindow component = uipanel.GetComponent<MenuWindow>();
				if (component)
				{
					component.SetTabActive((int) MenuWindow.MENU_WINDOW_TYPE.MENU_WINDOW_FACEBOOK_FRIENDS);
				}
			}
		}), false));
	}

	internal void RequestAttacks()
	{
		// Only a null id skips the request. An empty id still requests the path "/attack/".
		if (this.GetPlayerId() == null)
		{
			return;
		}
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/attack/" + this.GetPlayerId(), null, new Action<string>(this.OnGetAttackSelfData), true, 0));
	}

	private void OnGetAttackSelfData(string www_data)
	{
		JSONObject jsonobject = new JSONObject(www_data, -2, false, false);
		if (!jsonobject)
		{
			return;
		}
		JSONObject field = jsonobject.GetField("attacks");
		// A reply counts only if it parses and holds an "attacks" field with a list. An empty list
		// is ignored, and any entries go to HandleAttackNotice in one coroutine.
		if (!field || field.list == null)
		{
			return;
		}
		if (field.list.Count > 0)
		{
			base.StartCoroutine(this.HandleAttackNotice(field));
		}
	}

	internal void RequestMessages()
	{
		if (this.GetPlayerId() == null)
		{
			return;
		}
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/messages/" + this.GetPlayerId(), null, new Action<string>(this.OnGetMessage), false, 1000));
	}

	private void OnGetMessage(string www_data)
	{
		JSONObject jsonobject = new JSONObject(www_data, -2, false, false);
		// Both a null result and a JSON null count as no message. The same applies to a missing
		// "message" field below.
		if (jsonobject == null || jsonobject.IsNull)
		{
			return;
		}
		JSONObject field = jsonobject.GetField("message");
		if (field == null || field.IsNull)
		{
			return;
		}
		base.StartCoroutine(this.HandleDialogBroadcast(field));
	}

	private void OnGoCardGame(string data)
	{
		// The draws are marked received before parsing; the card game is available while draws are left.
		this.setdrawsReceived(true);
		this.IsCardGameAvailable = false;
		JSONObject jsonobject = new JSONObject(data, -2, false, false);
		if (!jsonobject)
		{
			return;
		}
		// Draws default to 0 and days to 1. For example, {"draws":3,"days":2} makes the game
		// available, and ShowDailyCardGame later passes 3 and 2 to Init.
		this.cardGameDraws = jsonobject.GetInt("draws", 0);
		this.cardGameDays = jsonobject.GetInt("days", 1);
		this.IsCardGameAvailable = this.cardGameDraws > 0;
	}

	internal void SetGoldBuff(int amount_100th, int duration)
	{
		// The amount is in hundredths and duration is in whole hours. For example, 150 and 24
		// store a 1.5 boost that ends 24 hours from the current UTC time.
		this.LocalPlayerData.SetCoinBoostAmount((float)amount_100th / 100f);
		this.LocalPlayerData.SetCoinBoostEndTime(NetworkManager.GetCurrentUTCTime() + new TimeSpan(duration, 0, 0));
		// The deferred save path is used, so several buff changes in a row leave only the last
		// snapshot pending.
		this.SavePlayerData(false);
	}

	internal void SetRumBuff(int amount_100th, int duration)
	{
		this.LocalPlayerData.SetRumBoostAmount((float)amount_100th / 100f);
		this.LocalPlayerData.SetRumBoostEndTime(NetworkManager.GetCurrentUTCTime() + new TimeSpan(duration, 0, 0));
		this.SavePlayerData(false);
	}

	internal void SetPearlGoldBuff(int amount_100th, int duration)
	{
		// As with the plain buffs, amount_100th 50 stores 0.5 and duration counts hours. The end
		// time is set before the amount, but both are written before the save.
		this.LocalPlayerData.SetPearlCoinBoostEndTime(NetworkManager.GetCurrentUTCTime() + new TimeSpan(duration, 0, 0));
		this.LocalPlayerData.SetPearlCoinBoostAmount((float)amount_100th / 100f);
		this.SavePlayerData(false);
	}

	internal void SetPearlRumBuff(int amount_100th, int duration)
	{
		this.LocalPlayerData.SetPearlRumBoostEndTime(NetworkManager.GetCurrentUTCTime() + new TimeSpan(duration, 0, 0));
		this.LocalPlayerData.SetPearlRumBoostAmount((float)amount_100th / 100f);
		this.SavePlayerData(false);
	}

	internal void SetSpecialGoldBuff(int amount_100th)
	{
		DateTime t = NetworkManager.GetCurrentUTCTime();
		// Special buffs take their duration from easterBoostDuration hours instead of a parameter.
		DateTime dateTime = t.AddHours((double)Instance.easterBoostDuration);
		this.LocalPlayerData.SetSpecialCoinBoostEndTime(dateTime);
		this.LocalPlayerData.SetSpecialCoinBoostAmount((float)amount_100th / 100f);
		this.SavePlayerData(false);
	}

	internal void SetSpecialRumBuff(int amount_100th)
	{
		DateTime t = NetworkManager.GetCurrentUTCTime();
		DateTime dateTime = t.AddHours((double)Instance.easterBoostDuration);
		this.LocalPlayerData.SetSpecialRumBoostEndTime(dateTime);
		this.LocalPlayerData.SetSpecialRumBoostAmount((float)amount_100th / 100f);
		this.SavePlayerData(false);
	}

	internal bool IsGoldBuffActive()
	{
		// The boost counts as active up to and including its end time. The multipliers below add
		// it only while the current time is strictly before the end.
		return this.LocalPlayerData.GetCoinBoostEndTime() >= NetworkManager.GetCurrentUTCTime();
	}

	internal bool IsRumBuffActive()
	{
		return this.LocalPlayerData.GetRumBoostEndTime() >= NetworkManager.GetCurrentUTCTime();
	}

	internal float GetGoldMultiplier()
	{
		// Each active bonus adds to the base of 1. For example, an active coin boost of 0.5 plus
		// an offer buff worth 1.25 adds 0.5 and 0.25, giving 1.75.
		float multiplier = 1f;
		if (NetworkManager.GetCurrentUTCTime() < this.LocalPlayerData.GetCoinBoostEndTime())
		{
			multiplier += this.LocalPlayerData.GetCoinBoostAmount();
		}
		if (NetworkManager.GetCurrentUTCTime() < this.LocalPlayerData.GetSpecialCoinBoostEndTime())
		{
			multiplier += this.LocalPlayerData.GetSpecialCoinBoostAmount();
		}
		if (NetworkManager.GetCurrentUTCTime() < this.LocalPlayerData.GetPearlCoinBoostEndTime())
		{
			multiplier += this.LocalPlayerData.GetPearlCoinBoostAmount();
		}
		if (BuffManager.Instance && BuffManager.Instance.GetIsBuffActive(true, BuffID.OFFER_GOLD_BOOST))
		{
			// The offer buff value is a full multiplier, so 1 is taken off it to get the bonus
			// part before adding.
			float offerBonus = BuffManager.Instance.GetBuffValue(true, BuffID.OFFER_GOLD_BOOST) - 1f;
			multiplier += offerBonus;
		}
		return multiplier;
	}

	internal float GetRumMultiplier()
	{
		// Built the same way as the gold multiplier, from the rum boost, special, pearl and offer
		// fields.
		float multiplier = 1f;
		if (NetworkManager.GetCurrentUTCTime() < this.LocalPlayerData.GetRumBoostEndTime())
		{
			multiplier += this.LocalPlayerData.GetRumBoostAmount();
		}
		if (NetworkManager.GetCurrentUTCTime() < this.LocalPlayerData.GetSpecialRumBoostEndTime())
		{
			multiplier += this.LocalPlayerData.GetSpecialRumBoostAmount();
		}
		if (NetworkManager.GetCurrentUTCTime() < this.LocalPlayerData.GetPearlRumBoostEndTime())
		{
			multiplier += this.LocalPlayerData.GetPearlRumBoostAmount();
		}
		if (BuffManager.Instance && BuffManager.Instance.GetIsBuffActive(true, BuffID.OFFER_RUM_BOOST))
		{
			float offerBonus = BuffManager.Instance.GetBuffValue(true, BuffID.OFFER_RUM_BOOST) - 1f;
			multiplier += offerBonus;
		}
		return multiplier;
	}

	internal bool HasPassiveTalent()
	{
		return LeaderManager.Instance.Passive_Talent != TalentTypes.NONE;
	}

	private void RequestStoreData()
	{
		// isStoreDataLoaded stays false until the store reply arrives.
		this.isStoreDataLoaded = false;
		// When the dataset is already loaded, the store request goes out at once. Otherwise the
		// store is requested from the fallback callback after the dataset request.
		if (DatasetLoader.IsLoaded)
		{
			this.OnServerConfigReady();
			return;
		}
		DatasetLoader.OnFallback += new Action(this.OnServerConfigReady);
		NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 1000));
	}

	private void OnServerConfigReady()
	{
		// The handler unsubscribes first, so a later fallback event does not request the store
		// again.
		DatasetLoader.OnFallback -= new Action(this.OnServerConfigReady);
		DatasetLoader.RequestDataset("store", new Action<string>(this.OnStoreConfigReceived));
	}

	private void OnStoreConfigReceived(string _config_data)
	{
		// isStoreDataLoaded is set even when the data is invalid. It marks that a reply came, not that it was
		// usable.
		this.isStoreDataLoaded = true;
		JSONObject jsonobject = new JSONObject(_config_data, -2, false, false);
		if (jsonobject)
		{
			JSONObject field = jsonobject.GetField("store");
			if (field && field.Count > 0)
			{
				for (int i = 0; i < field.list.Count; i++)
				{
					JSONObject jsonobject2 = field.list[i];
					if (jsonobject2)
					{
						// UNIT_CHEAT is used as the default here, so an entry with no category, or
						// an unparsable one, is logged and skipped along with entries that name
						// UNIT_CHEAT.
						StoreCategory category = jsonobject2.GetEnum<StoreCategory>("category", StoreCategory.UNIT_CHEAT);
						if (category == StoreCategory.UNIT_CHEAT)
						{
							UnityEngine.Debug.LogError("Invalid store category " + jsonobject2.Print(false));
						}
						else
						{
							StoreData storeData = new StoreData();
							storeData.productId = jsonobject2.GetString("productId", string.Empty);
							storeData.currency = jsonobject2.GetEnum<StoreCurrency>("currency", storeData.currency);
							storeData.price = jsonobject2.GetFloat("price", 0f);
							// The dollar price copies the server price, and the formatted price is
							// just that float turned into text with the current culture.
							storeData.dollarPrice = storeData.price;
							storeData.formattedPrice = storeData.price.ToString();
							storeData.yield = jsonobject2.GetInt("yield", 0);
							storeData.yieldType = jsonobject2.GetEnum<InGameCurrency>("yield_type", InGameCurrency.NONE);
							storeData.localizationKey = jsonobject2.GetString("LOCALIZATION", string.Empty);
							storeData.priority = jsonobject2.GetInt("priority", 0);
							storeData.fuseboxxKey = jsonobject2.GetString("fuseboxx_key", string.Empty);
							storeData.duration = jsonobject2.GetInt("duration", 0);
							storeData.offer = jsonobject2.GetBool("offer", false);
							storeData.cooldown = jsonobject2.GetInt("cooldown", 0);
							storeData.chest = jsonobject2.GetString("chest", string.Empty);
							JSONObject field2 = jsonobject2.GetField("chest_details");
							if (field2)
							{
								storeData.chestDetails = new ChestDetails
								{
									totalCards = field2.GetInt("total_cards", 0),
									slots = field2.GetInt("slots", 0),
									rarityGuaranteeAmount = field2.GetInt("card_guarantee", 0),
									rarityGuaranteeType = field2.GetEnum<eCardRarity>("rarity_guarantee", eCardRarity.NONE)
								};
								// Any entry with chest_details is treated as a chest, whatever
								// yield_type said.
								storeData.yieldType = InGameCurrency.CHEST;
							}
							// Offers are kept in the catalog but hidden from the normal store
							// listing.
							storeData.showInStore = !storeData.offer;
							// Entries are grouped by category in server order, and duplicates are
							// kept. _storeDatas is not cleared here, so a second reply appends to it.
							if (this._storeDatas.ContainsKey(category))
							{
								this._storeDatas[category].Add(storeData);
							}
							else
							{
								List<StoreData> list = new List<StoreData>();
								list.Add(storeData);
								this._storeDatas.Add(category, list);
							}
						}
					}
				}
			}
			else
			{
				UnityEngine.Debug.LogError("Store list empty");
			}
		}
		else
		{
			UnityEngine.Debug.LogError("Store data invalid");
		}
	}

	private void GetSpecialEventsData()
	{
		// Every key shares the SetServerEventAlternate callback, so SetServerEventAlternate must tell the replies apart from their
		// content. The replies may arrive in any order.
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_RUNNING_ALTERNATE", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_NEXT_START_DATE_ALTERNATE", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_NEXT_END_DATE_ALTERNATE", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_TYPE_ALTERNATE", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_NOTIFICATION_1_ALTERNATE", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_NOTIFICATION_2_ALTERNATE", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_NOTIFICATION_3_ALTERNATE", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_NOTIFICATION_4_ALTERNATE", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_NOTIFICATION_5_ALTERNATE", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BUNNY_MIN_RESPAWN_TIME", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BUNNY_MAX_RESPAWN_TIME", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BUNNY_REWARD_TREASURE", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BUNNY_REWARD_CATCH", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("EASTER_BOOST_DURATION", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SHOW_WATCH_AD", new Action<string>(this.SetServerEventAlternate), true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("WATCH_AD_REWARD", new Action<string>(this.SetServerEventAlternate), true));
	}
}
