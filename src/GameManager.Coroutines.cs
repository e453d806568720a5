/*
 * Coroutines that order waits around scene loading, saving, level-ups and server polling. One
 * clears every persistent object and reloads the "Loader" scene once pending receipt validation
 * ends or times out. Others load a level, send a deferred save, show level-up rewards one window
 * at a time, show a broadcast message, and poll for friend, brawl and chat data until a restart
 * dialog appears. They share static flags such as isLoadingLevel and ApplicationIsRestarting with
 * the rest of the class. Most loops wait for the stronghold level, a player id and a hidden
 * loading screen before they act.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameManager : MonoBehaviour
{
	private IEnumerator WaitForValidationBeforeStarting()
	{
		if (PurchaseManager.validateReceiptInProgress)
		{
			// The budget is TimeoutStep plus five, reduced by 0.5 every half-second yield, so the
			// wait ends when validation clears or the budget runs out; a TimeoutStep of 10 allows
			// at most 30 rounds.
			PurchaseManager.validateReceiptWait = NetworkManager.TimeoutStep + 5;
			while (PurchaseManager.validateReceiptInProgress && PurchaseManager.validateReceiptWait > 0)
			{
				PurchaseManager.validateReceiptWait -= 0.5f;
				yield return Yielders.Get(0.5f);
			}
			// A save deferred during validation is sent before the flag is forced false.
			if (deferredSaveRequest != null)
			{
				SavePlayerData(true);
			}
			yield return Yielders.Get(0.5f);
			PurchaseManager.validateReceiptInProgress = false;
		}
		// The jui flag gets its own bounded wait with a fresh budget.
		if (PurchaseManager.jui)
		{
			PurchaseManager.validateReceiptWait = NetworkManager.TimeoutStep + 5;
			while (PurchaseManager.jui && PurchaseManager.validateReceiptWait > 0)
			{
				PurchaseManager.validateReceiptWait -= 0.5f;
				yield return Yielders.Get(0.5f);
			}
		}
		GUIManager.Instance.ShowLoadingScreen();
		UnityEngine.Object original = Resources.Load("BackgroundCamera");
		// The background camera survives the teardown below and is destroyed one second after the
		// scene load call, so a camera exists while scenes are cleared.
		GameObject gameObject = ((!original) ? null : (UnityEngine.Object.Instantiate(original) as GameObject));
		Camera camera = ((!gameObject) ? null : gameObject.GetComponent<Camera>());
		SetTimeScale(1);
		// ApplicationIsRestarting stays true only until this manager's own object is destroyed
		// further down.
		GameManager.ApplicationIsRestarting = true;
		ToolKit.ClearAllAnimations();
		if (PurchaseManager.Instance != null)
		{
			PurchaseManager.Instance.juo();
		}
		BuildScenes.Instance.OnRestart();
		Building.ClearInstances();
		NGAnalyticsSender nGAnalyticsSender = UnityEngine.Object.FindObjectOfType<NGAnalyticsSender>();
		if ((bool)nGAnalyticsSender)
		{
			nGAnalyticsSender.Init();
		}
		yield return Yielders.EndOfFrame;
		List<GameObject> list = new List<GameObject>();
		DontDestroyOnLoad[] array = UnityEngine.Object.FindObjectsOfType<DontDestroyOnLoad>();
		foreach (DontDestroyOnLoad dontDestroyOnLoad in array)
		{
			// These null checks skip components whose objects are already gone.
			if (!(dontDestroyOnLoad == null) && !(dontDestroyOnLoad.gameObject == null))
			{
				dontDestroyOnLoad.SendMessage("OnApplicationRestart", SendMessageOptions.DontRequireReceiver);
				list.Add(dontDestroyOnLoad.gameObject);
			}
		}
		// Every persistent object gets OnApplicationRestart one frame before any of them is
		// destroyed, so receivers can still reach each other.
		yield return null;
		int i;
		for (i = 0; i < list.Count; i++)
		{
			GameObject gameObject2 = list[i];
			// The background camera and this manager's object are spared here; the manager is
			// destroyed last, after the loop.
			if (gameObject2 == null || gameObject2 == gameObject || gameObject2 == base.gameObject)
				continue;
			UnityEngine.Object.DestroyImmediate(gameObject2);
		}
		list.Clear();
		UnityEngine.Object.DestroyImmediate(base.gameObject);
		GameManager.ApplicationIsRestarting = false;
		// Any main camera other than the background one is switched off before the scene load.
		if ((bool)Camera.main && Camera.main != camera)
		{
			Camera.main.enabled = false;
		}
		Loader.Running = false;
		Application.LoadLevel("Loader");
		if ((bool)Camera.main)
		{
			Camera.main.enabled = true;
		}
		// A value of -1 is the never-sleep setting, so the screen does not dim.
		Screen.sleepTimeout = -1;
		if (gameObject != null)
		{
			UnityEngine.Object.Destroy(gameObject, 1f);
		}
		// The analytics sender found before the teardown is started again after the load call.
		if ((bool)nGAnalyticsSender)
		{
			nGAnalyticsSender.Start();
		}
	}

	private IEnumerator WaitOnRestartDialog()
	{
		// The GUI manager may not exist yet, so this checks once per frame.
		while (GUIManager.Instance == null)
		{
			yield return Yielders.EndOfFrame;
		}
		GUIManager.Instance.ShowLoadingScreen();
		yield return null;
	}

	private IEnumerator WaitForFirstLoadingScreen()
	{
		// isLoadingLevel stays true through the load and the asset unload, which makes
		// HandleDialogBroadcast keep waiting.
		GameManager.isLoadingLevel = true;
		yield return Yielders.EndOfFrame;
		Application.LoadLevel("Loader");
		yield return Resources.UnloadUnusedAssets();
		GC.Collect();
		GameManager.isLoadingLevel = false;
	}

	private IEnumerator WaitForNetworkManager()
	{
		yield return Yielders.Get(1.5f);

		// A saveRequestId of -1 means no save is in flight; the loop waits until other code sets
		// it back, then sends the deferred request and stores its id.
		while (saveRequestId != -1)
		{
			yield return null;
		}
		yield return Yielders.EndOfFrame;
		if (deferredSaveRequest != null && (bool)NetworkManager.Instance)
		{
			saveRequestId = NetworkManager.Instance.BeginNetworkRequest(deferredSaveRequest);
		}
		// The deferred request is cleared whether or not a network manager was there to send it.
		deferredSaveRequest = null;
	}

	private IEnumerator CheckForOldCharacter()
	{
		while (GetPlayerId() == string.Empty)
		{
			yield return null;
		}
		// When the stored event type no longer matches the current one, every event and mission
		// counter below is reset to zero.
		if (specialEventType != LocalPlayerData.GetCurrentEventType())
		{
			SessionEventPickups = 0;
			SessionEventFlowers = 0;
			SpecialEvent_NumHeartsGiven = 0;
			SpecialEvent_NumHeartsReceived = 0;
			StartingProbeCount = 0;
			StartingEggPlantAdCount = 0;
			CurrentMissionReward = 0;
			PlayerProgressWithCurrentMission = 0;
			ProgressSpentOnCurrentMission = 0;
			TreasureChestCollectCnt = 0;
			ratsCaught = 0;
			seagullsCaught = 0;
			pearlChestsFound = 0;
			fgw = 0;
		}
	}

	private IEnumerator HandleXPEvent()
	{
		// Only one call may wait at a time, and a second call returns at once; levels added during
		// a run stay in availableLevelUps for the waiting call.
		if (levelUpWaiting)
		{
			yield break;
		}
		levelUpWaiting = true;
		while (levelUpRunning)
		{
			yield return null;
		}
		if (availableLevelUps.Count == 0)
		{
			levelUpWaiting = false;
			yield break;
		}
		while (!CanShowUnitIntro())
		{
			yield return null;
		}
		levelUpWaiting = false;
		levelUpRunning = true;
		// Copying before clearing means levels added while windows are open go to a later run
		// instead of changing this loop.
		List<int> levels = new List<int>(availableLevelUps);
		availableLevelUps.Clear();
		for (int j = 0; j < levels.Count; j++)
		{
			int i = levels[j];
			XpLevel value;
			// An unknown level is logged and skipped, and it grants no rewards.
			if (!xpLevelInfo.TryGetValue(i, out value))
			{
				Debug.LogError("XPLevel " + i + " not found");
				continue;
			}
			LocalPlayerData.SetLevel(i);
			AddGold(value.rewardgold, false);
			AddRum(value.rewardrum, false);
			SetSkullAmount(GetSkullAmount() + value.rewardskulls);
			if (OnLevelUp != null)
			{
				OnLevelUp(i);
			}
			EventManager.Instance.AddAPIEvent(PirateEventCreator.ReachedLevel(PirateEventCreator.LevelUpType.PlayerLevel, i, value.rewardskulls, value.rewardgold, value.rewardrum));
			ShowLevelUpWindow(value);
			// Each window must close before the next level's rewards are granted.
			while ((bool)LevelUpWindow.instance)
			{
				yield return null;
			}
			yield return null;
		}
		levelUpRunning = false;
	}

	public IEnumerator HandleDialogBroadcast(JSONObject result)
	{
		// The start asks for it while it still loads: the dialog waits until the player is home,
		// as the start closes the windows open before.
		while (GUIManager.Instance.AnyInGameWindowVisible || GUIManager.Instance.loadingSreenIsOn || isLoadingLevel
			|| GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD)
		{
			yield return null;
		}
		string message = string.Empty;
		// If the result has no "message" field, nothing is shown.
		if (result.GetField(ref message, "message"))
		{
			UIPanel uIPanel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.BROADCAST_MESSAGE, true);
			if ((bool)uIPanel)
			{
				BroadcastMessagesPanel component = uIPanel.GetComponent<BroadcastMessagesPanel>();
				if ((bool)component)
				{
					component.SetMessage(message);
				}
			}
		}
	}

	private IEnumerator DownloadRemotePlayersData()
	{
		// The loop ends only once a RestartDialog instance exists, and then pollingRemotePlayers
		// goes back to false.
		pollingRemotePlayers = true;
		while (RestartDialog.instance == null)
		{
			while (GUIManager.Instance.loadingSreenIsOn)
			{
				yield return null;
			}
			while (checkingFriendRequests || GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD || string.IsNullOrEmpty(GetPlayerId()))
			{
				yield return null;
			}
			// This stops if the manager was destroyed during the waits.
			if (this == null)
			{
				yield break;
			}
			checkFriendInvites(string.Empty);
			brawlEnemyUpdateDone(string.Empty);
			yield return pollInterval;
		}
		pollingRemotePlayers = false;
	}

	private IEnumerator SetupChat()
	{
		// A live count handler means a chat loop is already running; both handlers are set to null
		// when a restart dialog ends the loop, so a later call can start a new one.
		if (_chatMessageCountHandler != null)
		{
			yield break;
		}
		_chatMessageCountHandler = new ChatMessageCountHandler();
		_chatTimestampHandler = new ChatTimestampHandler();
		ChatTimestampHandler.LoadLastRead();
		while (RestartDialog.instance == null)
		{
			while (GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD || string.IsNullOrEmpty(GetPlayerId()) || GUIManager.Instance.loadingSreenIsOn)
			{
				yield return null;
			}
			NetworkManager networkManager = NetworkManager.Instance;
			// A count request goes out on every round, and its reply goes to the count handler.
			NetworkRequest netData = new NetworkRequest("/count_message/" + GetPlayerId(), null, new Action<string>(_chatMessageCountHandler.OnPlayerPollCompleted), false, 0);
			networkManager.BeginNetworkRequest(netData);
			yield return pollInterval;
		}
		_chatMessageCountHandler = null;
		_chatTimestampHandler = null;
	}

	private Action<string> CreateVisitFriendStrongholdCallback(string friendId)
	{
		return delegate(string json)
		{
			JSONObject jSONObject = new JSONObject(json, -2, false, false);
			bool status = has_player_info(friendId);
			string item = (((object)jSONObject["tribe"] == null) ? string.Empty : jSONObject["tribe"].str);
			// Same tribe holds only when both ids match and are non-empty.
			bool flag = item == getTribeId() && item != string.Empty;
			int num = 0;
			// The score is 10 for player info plus same tribe, 1 for player info only, 2 for same
			// tribe only, and 0 for neither.
			if (status && flag)
			{
				num = 10;
			}
			else if (status)
			{
				num = 1;
			}
			else if (flag)
			{
				num = 2;
			}
			// A missing xplevel field counts as level 0.
			int n = (((object)jSONObject["xplevel"] == null) ? 0 : ((int)jSONObject["xplevel"].n));
			EventManager.Instance.AddEvent(PirateEventCreator.VisitFriendStronghold(n, num));
		};
	}

	private Predicate<ColonyData> MatchColonyId(string tribe)
	{
		return (ColonyData x) => x.ColonyId == tribe;
	}

	private IEnumerator LoadingLevelRoutine()
	{
		GameManager.isLoadingLevel = true;
		// Loading waits for the shared bundle and one more frame; OnLevelLoaded gets
		// activeLevelData before isLoadingLevel is cleared.
		while (!sharedBundleLoaded)
		{
			yield return null;
		}
		yield return null;
		yield return Application.LoadLevelAsync(levelToLoad);
		levelToLoad = string.Empty;
		yield return Resources.UnloadUnusedAssets();
		GC.Collect();
		if (GameManager.OnLevelLoaded != null)
		{
			GameManager.OnLevelLoaded(activeLevelData);
		}
		GameManager.isLoadingLevel = false;
	}
}
