/*
 * Keeps one persistent instance that records gameplay events into a ReplayRecord, uploads it when
 * a stronghold fight ends, and plays back a stored or fetched record. Recording needs NewRecording
 * first, then StartRecording and RecordEvent calls, and ends with EndAndUploadRecording, which
 * moves the record into the playback slot. Playback runs only while no recording is pending and
 * steps through events in a coroutine by elapsed time. StopPlaying clears spawned soldiers,
 * buildings and pickups and restarts playback, while server replies arrive through callbacks that
 * set the replay id or load the playback record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReplayManager : MonoBehaviour
{
	private static ReplayManager m_instance;
	
	/// <summary>
	/// Whole seconds of replay left, recomputed each frame as duration minus elapsed time; reported
	/// only while a replay runs.
	/// </summary>
	private int m_Time;
	
	private bool m_ReplayIsRunning;
	
	private ReplayRecord m_RecordForUpload;
	
	private ReplayRecord m_RecordForPlayback;
	
	private IEnumerator m_PlaybackRoutine;
	
	/// <summary>
	/// Server-assigned id of the last uploaded replay, cleared by NewRecording and Upload and
	/// filled by OnReplayPosted.
	/// </summary>
	private string m_Id = string.Empty;
	
	internal string GetReplayId()
	{
		return m_Id;
	}
	
	/// <summary>
	/// The first instance to wake claims the static slot and survives scene loads; any later copy
	/// destroys its own GameObject and returns false.
	/// </summary>
	private bool Init()
	{
		if (m_instance != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return false;
		}
		ToolKit.DontDestroyOnLoad(base.gameObject);
		m_instance = this;
		return true;
	}
	
	private void Awake()
	{
		if (!Init())
		{
			return;
		}
	}
	
	public static ReplayManager Instance
	{
		get
		{
			return m_instance;
		}
	}
	
	/// <summary>
	/// Snapshots both players' ids and names plus the scene and level type of the current level;
	/// the event timer starts separately in StartRecording.
	/// </summary>
	internal void NewRecording()
	{
		m_RecordForUpload = new ReplayRecord();
		m_RecordForUpload.m_AttackerId = GameManager.Instance.GetPlayerId();
		m_RecordForUpload.m_AttackerName = GameManager.Instance.GetPlayerName();
		m_RecordForUpload.m_VictimId = GameManager.Instance.CurrentLevel.PlayerId;
		m_RecordForUpload.m_VictimName = GameManager.Instance.CurrentLevel.PlayerName;
		m_RecordForUpload.m_SceneName = BuildScenes.Instance.GetSceneNameByID(GameManager.Instance.CurrentLevel.LevelIdx);
		m_RecordForUpload.m_LevelType = GameManager.Instance.CurrentLevel.LevelType;
		m_Id = string.Empty;
	}
	
	internal void StartRecording()
	{
		if (!NewRecordingExists())
		{
			return;
		}
		m_RecordForUpload.StartEventTimer();
	}
	
	internal bool IsRecording()
	{
		return m_RecordForUpload != null && m_RecordForUpload.IsEventTimerRunning();
	}
	
	internal bool NewRecordingExists()
	{
		return m_RecordForUpload != null;
	}
	
	/// <summary>
	/// The EndEvent is added before the upload check, so it counts towards the event threshold.
	/// Uploaded or not, the finished record becomes the playback record so it can be replayed
	/// locally.
	/// </summary>
	internal void EndAndUploadRecording(bool won)
	{
		if (!NewRecordingExists())
		{
			return;
		}
		RecordEvent(new EndEvent());
		m_RecordForUpload.m_AttackerWon = won;
		if (ShouldUpload())
		{
			Upload();
		}
		m_RecordForPlayback = m_RecordForUpload;
		m_RecordForUpload = null;
	}
	
	/// <summary>
	/// Only stronghold levels with at least three events and a duration of ten seconds or more
	/// pass; a 9.5 second raid stays local.
	/// </summary>
	private bool ShouldUpload()
	{
		if (!NewRecordingExists())
		{
			return false;
		}
		if (m_RecordForUpload.m_LevelType != LevelType.ENEMY_STRONGHOLD && m_RecordForUpload.m_LevelType != LevelType.FRIEND_STRONGHOLD)
		{
			return false;
		}
		if (m_RecordForUpload.GetEventCount() <= 2)
		{
			return false;
		}
		if (m_RecordForUpload.m_Duration < 10f)
		{
			return false;
		}
		return true;
	}
	
	private void Upload()
	{
		if (m_RecordForUpload == null)
		{
			return;
		}
		if (RaidManager.Instance == null)
		{
			return;
		}
		if (NetworkManager.Instance == null)
		{
			return;
		}
		if (GameManager.Instance == null)
		{
			return;
		}
		JSONObject jSONObject = m_RecordForUpload.Save();
		jSONObject.AddField("AttackId", RaidManager.Instance.GetLastAttackId());
		if (NetworkManager.ReplaysEnabled)
		{
			NetworkManager instance = NetworkManager.Instance;
			// The reply may come back after EndAndUploadRecording has moved the record into the
			// playback slot, which is why OnReplayPosted copies the id onto it.
			string text = "/replay/" + GameManager.Instance.GetPlayerId();
			Hashtable hashtable = new Hashtable();
			hashtable.Add("data", jSONObject.Print());
			instance.BeginNetworkRequest(new NetworkRequest(text, hashtable, OnReplayPosted, false, 0));
		}
		m_Id = string.Empty;
	}
	
	private void OnReplayPosted(string o)
	{
		JSONObject jSONObject = new JSONObject(o);
		if (jSONObject.HasField("insertId"))
		{
			m_Id = jSONObject["insertId"].str;
		}
		if (m_RecordForPlayback != null)
		{
			m_RecordForPlayback.m_Id = m_Id;
		}
	}
	
	internal void RecordEvent(ReplayEvent event_)
	{
		if (!NewRecordingExists())
		{
			return;
		}
		m_RecordForUpload.RecordEvent(event_);
	}
	
	internal void FetchReplay(string id)
	{
		// Cleared first so ReplayDataExists reports false until the reply loads; a failed load
		// leaves it null too.
		m_RecordForPlayback = null;
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/replaydata/" + id, null, OnReplayDataReceived, false, 0));
	}
	
	private void OnReplayDataReceived(string s)
	{
		JSONObject jSONObject = new JSONObject(s);
		if (jSONObject != null)
		{
			m_RecordForPlayback = new ReplayRecord();
			if (!m_RecordForPlayback.Load(jSONObject))
			{
				m_RecordForPlayback = null;
				Debug.LogError(base.name + "OnReplayDataReceived() Failed to Load!");
			}
		}
	}
	
	internal ReplayRecord GetReplayRecord()
	{
		// A pending recording takes priority over the playback record.
		return (!NewRecordingExists()) ? m_RecordForPlayback : m_RecordForUpload;
	}
	
	internal bool IsReplaying()
	{
		// Also true on any REPLAY level, even before the playback coroutine has started.
		return m_ReplayIsRunning || (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.REPLAY);
	}
	
	internal bool ReplayDataExists()
	{
		return m_RecordForPlayback != null;
	}
	
	internal bool HasReplayFor(string id)
	{
		return m_RecordForPlayback != null && m_RecordForPlayback.m_Id == id;
	}
	
	internal string GetReplaySceneName()
	{
		return (m_RecordForPlayback != null) ? m_RecordForPlayback.m_SceneName : string.Empty;
	}
	
	internal int GetReplayableTimeRemaining()
	{
		return (!m_ReplayIsRunning) ? 0 : m_Time;
	}
	
	internal void Playback()
	{
		if (NewRecordingExists())
		{
			return;
		}
		if (m_RecordForPlayback == null)
		{
			return;
		}
		m_PlaybackRoutine = PlayThenReset();
		StartCoroutine(m_PlaybackRoutine);
	}
	
	private IEnumerator PlayThenReset()
	{
		if (m_RecordForPlayback.GetEventCount() <= 0)
		{
			yield break;
		}
		m_RecordForPlayback.Reset();
		// Waits for the loading screen to close plus one more frame, so the clock starts only once
		// the scene is showing.
		while (GUIManager.Instance.loadingSreenIsOn)
		{
			yield return null;
		}
		yield return null;
		m_ReplayIsRunning = true;
		float timeSinceStart = 0f;
		float startTime = Time.time;
		int nextEventIdx = 0;
		ReplayEvent @event = m_RecordForPlayback.GetEvent(nextEventIdx);
		while (true)
		{
			timeSinceStart = Time.time - startTime;
			m_Time = (int)(m_RecordForPlayback.m_Duration - timeSinceStart);
			// Fires every event whose timestamp has passed, so several can run in one frame: at
			// 2.3 s elapsed, events stamped 1.0, 2.0 and 2.2 all execute. The batch stops early if
			// EndReplay clears the running flag.
			while (@event != null && @event.m_Time < timeSinceStart && m_ReplayIsRunning)
			{
				@event.Execute();
				@event = m_RecordForPlayback.GetEvent(++nextEventIdx);
			}
			// Leaves the loop once no next event is returned or the replay was stopped.
			if (@event == null || !m_ReplayIsRunning)
			{
				break;
			}
			yield return null;
		}
		m_Time = 0;
		EndReplay();
	}
	
	private void EndReplay()
	{
		// The flag guard means repeated calls restore time scale and refresh the speed button
		// label only once.
		if (m_ReplayIsRunning)
		{
			m_ReplayIsRunning = false;
			GameManager.Instance.SetTimeScale(1);
			ReplaySpeedButton replaySpeedButton = UnityEngine.Object.FindObjectOfType<ReplaySpeedButton>();
			if (replaySpeedButton != null)
			{
				replaySpeedButton.UpdateLabel();
			}
		}
	}
	
	internal void StopPlaying()
	{
		EndReplay();
		if (m_PlaybackRoutine != null)
		{
			StopCoroutine(m_PlaybackRoutine);
		}
		// Removes spawned objects so a restart does not pile on top of them; Playback then resets
		// the record and runs from the first event.
		BaseSoldierAI[] array = UnityEngine.Object.FindObjectsOfType(typeof(BaseSoldierAI)) as BaseSoldierAI[];
		BaseSoldierAI[] array2 = array;
		for (int i = 0; i < array2.Length; i++)
		{
			BaseSoldierAI baseSoldierAI = array2[i];
			UnityEngine.Object.Destroy(baseSoldierAI.gameObject);
		}
		Building[] array3 = UnityEngine.Object.FindObjectsOfType(typeof(Building)) as Building[];
		Building[] array4 = array3;
		foreach (Building building in array4)
		{
			UnityEngine.Object.Destroy(building.gameObject);
		}
		Pickup[] array5 = UnityEngine.Object.FindObjectsOfType(typeof(Pickup)) as Pickup[];
		Pickup[] array6 = array5;
		foreach (Pickup pickup in array6)
		{
			UnityEngine.Object.Destroy(pickup.gameObject);
		}
		GameManager.Instance.SetTimeScale(1);
		Playback();
	}
	
	private void OnLevelWasLoaded(int level)
	{
		// A scene change mid-replay clears the flag, so the still-running coroutine exits its loop
		// on its next frame.
		if (m_ReplayIsRunning)
		{
			EndReplay();
		}
	}
}
