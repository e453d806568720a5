using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameManager : MonoBehaviour
{
	/// <summary>
	/// Restarts the game: waits for pending receipt checks, shows a loading screen, tears down
	/// persistent objects and this manager, then reloads the Loader scene.
	/// </summary>
	private IEnumerator WaitForValidationBeforeStarting()
	{
		if (PurchaseManager.validateReceiptInProgress)
		{
			// The wait budget is counted down by 0.5 per half-second tick, so it is in seconds: a
			// value of 7 allows about 14 ticks, roughly 7 seconds.
			PurchaseManager.validateReceiptWait = NetworkManager.idx + 5;
			while (PurchaseManager.validateReceiptInProgress && PurchaseManager.validateReceiptWait > 0)
			{
				PurchaseManager.validateReceiptWait -= 0.5f;
				yield return Yielders.Get(0.5f);
			}
			if (fey != null)
			{
				fui(true);
			}
			yield return Yielders.Get(0.5f);
			// The flag is cleared even when the wait timed out, so a stalled check cannot block a
			// later restart.
			PurchaseManager.validateReceiptInProgress = false;
		}
		if (PurchaseManager.jui)
		{
			// Same bounded wait as above, using the same budget variable reset to a fresh value.
			PurchaseManager.validateReceiptWait = NetworkManager.idx + 5;
			while (PurchaseManager.jui && PurchaseManager.validateReceiptWait > 0)
			{
				PurchaseManager.validateReceiptWait -= 0.5f;
				yield return Yielders.Get(0.5f);
			}
		}
		GUIManager.Instance.ShowLoadingScreen();
		UnityEngine.Object original = Resources.Load("BackgroundCamera");
		// The background camera is spawned before teardown so something keeps rendering while
		// scene objects are destroyed.
		GameObject gameObject = ((!original) ? null : (UnityEngine.Object.Instantiate(original) as GameObject));
		Camera camera = ((!gameObject) ? null : gameObject.GetComponent<Camera>());
		fjc(1);
		// Set before teardown so code reacting to destruction can tell a restart from a normal
		// shutdown.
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
		// Waits a frame so the loading screen is drawn before the heavy teardown begins.
		yield return Yielders.EndOfFrame;
		List<GameObject> list = new List<GameObject>();
		DontDestroyOnLoad[] array = UnityEngine.Object.FindObjectsOfType<DontDestroyOnLoad>();
		foreach (DontDestroyOnLoad dontDestroyOnLoad in array)
		{
			if (!(dontDestroyOnLoad == null) && !(dontDestroyOnLoad.gameObject == null))
			{
				// Persistent objects are notified first and only destroyed a frame later, giving
				// handlers time to run.
				dontDestroyOnLoad.SendMessage("OnApplicationRestart", SendMessageOptions.DontRequireReceiver);
				list.Add(dontDestroyOnLoad.gameObject);
			}
		}
		yield return null;
		int i;
		for (i = 0; i < list.Count; i++)
		{
			GameObject gameObject2 = list[i];
			// The background camera and this manager are skipped here; the camera must outlive the
			// scene load and this manager is destroyed separately below.
			if (gameObject2 == null || gameObject2 == gameObject || gameObject2 == base.gameObject)
				continue;
			UnityEngine.Object.DestroyImmediate(gameObject2);
		}
		list.Clear();
		// Destroying this object does not stop the coroutine at once, so the remaining steps still
		// run in this call.
		UnityEngine.Object.DestroyImmediate(base.gameObject);
		GameManager.ApplicationIsRestarting = false;
		// Any other main camera is disabled so only the background camera renders during the load.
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
		Screen.sleepTimeout = -1;
		if (gameObject != null)
		{
			// Kept for one second after the load call so the screen is not left without a camera.
			UnityEngine.Object.Destroy(gameObject, 1f);
		}
		if ((bool)nGAnalyticsSender)
		{
			nGAnalyticsSender.Start();
		}
	}

	private IEnumerator WaitOnRestartDialog()
	{
		while (GUIManager.Instance == null)
		{
			yield return Yielders.EndOfFrame;
		}
		GUIManager.Instance.ShowLoadingScreen();
		yield return null;
	}

	private IEnumerator WaitForFirstLoadingScreen()
	{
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

		// A value of -1 means no request is outstanding; a new one is only sent after the previous
		// one clears.
		while (fhs != -1)
		{
			yield return null;
		}
		yield return Yielders.EndOfFrame;
		if (fey != null && (bool)NetworkManager.Instance)
		{
			fhs = NetworkManager.Instance.igp(fey);
		}
		// Cleared whether or not it was sent, so the same data is never sent twice.
		fey = null;
	}

	private IEnumerator CheckForOldCharacter()
	{
		while (flm() == string.Empty)
		{
			yield return null;
		}
		if (fgl != ffo.jip())
		{
			fkl(0);
			fqd(0);
			fqb(0);
			fpz(0);
			fpx(0);
			fph(0);
			fpf(0);
			fpd(0);
			fpj(0);
			fpl(0);
			fpp(0);
			fpr(0);
			fpt(0);
			fpv(0);
			fgw = 0;
		}
	}

	private IEnumerator HandleXPEvent()
	{
		// Only one caller may queue behind a running level-up sequence; extra calls return at
		// once.
		if (fhz)
		{
			yield break;
		}
		fhz = true;
		while (fhy)
		{
			yield return null;
		}
		if (ffz.Count == 0)
		{
			yield break;
		}
		while (!fuu())
		{
			yield return null;
		}
		fhz = false;
		fhy = true;
		// The queue is copied and cleared first so levels added while this runs are handled by the
		// next call.
		List<int> levels = new List<int>(ffz);
		ffz.Clear();
		for (int j = 0; j < levels.Count; j++)
		{
			int i = levels[j];
			ds value;
			if (!ffq.TryGetValue(i, out value))
			{
				Debug.LogError("XPLevel " + i + " not found", 0);
				continue;
			}
			fkw(i);
			fjr(value.aio, false);
			fjz(value.aip, false);
			fkf(fke() + value.aiq);
			ffh(j);
			EventManager.Instance.AddAPIEvent(PirateEventCreator.ReachedLevel(PirateEventCreator.LevelUpType.PlayerLevel, i, value.aiq, value.aio, value.aip));
			ftc(value);
			// Each reward waits for the level-up window to close before the next one is shown.
			while ((bool)LevelUpWindow.instance)
			{
				yield return null;
			}
			yield return null;
		}
		fhy = false;
	}

	public IEnumerator HandleDialogBroadcast(JSONObject result)
	{
		while (GUIManager.Instance.AnyInGameWindowVisible)
		{
			yield return null;
		}
		string message = string.Empty;
		if (result.GetField(ref message, "message"))
		{
			UIPanel uIPanel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.BROADCAST_MESSAGE, true);
			if ((bool)uIPanel)
			{
				BroadcastMessagesPanel component = uIPanel.GetComponent<BroadcastMessagesPanel>();
				if ((bool)component)
				{
					component.bmd(message);
				}
			}
		}
	}

	private IEnumerator DownloadRemotePlayersData()
	{
		fho = true;
		while (RestartDialog.instance == null)
		{
			while (GUIManager.Instance.loadingSreenIsOn)
			{
				yield return null;
			}
			while (fhn || GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD || string.IsNullOrEmpty(flm()))
			{
				yield return null;
			}
			// A destroyed MonoBehaviour compares equal to null in Unity, so this stops polling
			// once the manager is gone.
			if (this == null)
			{
				yield break;
			}
			fua(string.Empty);
			ftv(string.Empty);
			yield return fhd;
		}
		fho = false;
	}

	private IEnumerator SetupChat()
	{
		// A non-null handler means polling is already running; this prevents a second poll loop.
		if (ffm != null)
		{
			yield break;
		}
		ffm = new ChatMessageCountHandler();
		ffn = new ChatTimestampHandler();
		ChatTimestampHandler.dil();
		while (RestartDialog.instance == null)
		{
			while (GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD || string.IsNullOrEmpty(flm()) || GUIManager.Instance.loadingSreenIsOn)
			{
				yield return null;
			}
			NetworkManager networkManager = NetworkManager.Instance;
			h netData = new h("/count_message/" + flm(), null, new Action<string>(ffm.OnPlayerPollCompleted), false, 0);
			networkManager.igo(netData);
			yield return fhd;
		}
		ffm = null;
		ffn = null;
	}

	private Action<string> CreateVisitFriendStrongholdCallback(string friendId)
	{
		return delegate(string json)
		{
			JSONObject jSONObject = new JSONObject(json, -2, false, false);
			bool status = ftu(friendId);
			string item = (((object)jSONObject["tribe"] == null) ? string.Empty : jSONObject["tribe"].str);
			// An empty tribe never counts as a match, even when both sides are empty.
			bool flag = item == flf() && item != string.Empty;
			int num = 0;
			// Score: 10 for both conditions, 1 for the status alone, 2 for a tribe match alone,
			// otherwise 0.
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
		while (!fhv)
		{
			yield return null;
		}
		// Waits one extra frame after the gate opens before starting the async load.
		yield return null;
		yield return Application.LoadLevelAsync(fhw);
		fhw = string.Empty;
		yield return Resources.UnloadUnusedAssets();
		GC.Collect();
		if (GameManager.fib != null)
		{
			GameManager.fib(fgz);
		}
		GameManager.isLoadingLevel = false;
	}
}
