/*
 * Records a replay as an ordered list of events, each stamped with seconds since StartEventTimer,
 * and writes it to JSON or reads it back. Until StartEventTimer is called, every event is stamped
 * 0. RecordEvent can fold a new event into the previous one through MergeTo instead of adding it.
 * A separate index-to-GameObject table lets events refer to scene objects by number, and
 * SkipObject keeps those numbers in step during playback. Save stores metadata as plain fields and
 * the events as LZF-compressed, Base64 JSON, which Load reverses for version 2 and later.
 */
#define TRACE
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class ReplayRecord
{
	/// <summary>
	/// Kept in recording order; the last entry is the one a new event may merge into.
	/// </summary>
	private List<ReplayEvent>     m_EventList = new List<ReplayEvent>();
	/// <summary>
	/// Time.time when the timer started; event times subtract it, e.g. a start at 12.5 and an event
	/// at 15.0 give 2.5.
	/// </summary>
	private float                 m_TimeBeforeFirstEvent;
	private bool                  m_EventTimerRunning;
	/// <summary>
	/// Keys come from m_ObjectRecordCounter, which only grows until Reset, so a removed index is
	/// never handed out again.
	/// </summary>
	private Dictionary<int, GameObject>  m_ObjectRecords = new Dictionary<int, GameObject>();
	private int                   m_ObjectRecordCounter = 0;

    private string m_id = null;
    private string m_attackerId = null;
    private string m_attackerName = null;
    private string m_victimId = null;
    private string m_victimName = null;
    private string m_sceneName = null;
    private LevelType m_levelType = LevelType.NONE;
    private float m_duration = 0f;
    private bool m_attackerWon = false;

  public ReplayRecord()
  {
    // The start time is set here, but the timer is not running yet.
    m_TimeBeforeFirstEvent = Time.time;
    m_EventTimerRunning = false;
  }

  /// <summary>
  /// Written by Save; Load decompresses "Events" only when the stored version is 2 or more.
  /// </summary>
  public static int SAVE_DATA_VERSION = 2;

    public string m_Id
    {
        get
        {
            return this.m_id;
        }
        set
        {
            this.m_id = value;
        }
    }

    public string m_AttackerId
    {
        get
        {
            return this.m_attackerId;
        }
        set
        {
            this.m_attackerId = value;
        }
    }

    public string m_AttackerName
    {
        get
        {
            return this.m_attackerName;
        }
        set
        {
            this.m_attackerName = value;
        }
    }

    public string m_VictimId
    {
        get
        {
            return this.m_victimId;
        }
        set
        {
            this.m_victimId = value;
        }
    }

    public string m_VictimName
    {
        get
        {
            return this.m_victimName;
        }
        set
        {
            this.m_victimName = value;
        }
    }

    public string m_SceneName
    {
        get
        {
            return this.m_sceneName;
        }
        set
        {
            this.m_sceneName = value;
        }
    }

    public LevelType m_LevelType
    {
        get
        {
            return this.m_levelType;
        }
        set
        {
            this.m_levelType = value;
        }
    }

    public float m_Duration
    {
        get
        {
            return this.m_duration;
        }
        set
        {
            this.m_duration = value;
        }
    }

    public bool m_AttackerWon
    {
        get
        {
            return this.m_attackerWon;
        }
        set
        {
            this.m_attackerWon = value;
        }
    }

  public void Reset()
  {
    // Only the object table, the counter and the timer are reset; recorded events and metadata
    // stay.
    m_ObjectRecords.Clear();
    m_ObjectRecordCounter = 0;
    m_EventTimerRunning = false;
    CardManager.ClearReplayDeck();
  }

  public void RecordEvent(ReplayEvent evt, bool updateEventTime=false)
  {
    if (evt == null)
      return;

    if (m_EventTimerRunning)
    {
      // m_Duration follows the time of the latest recorded event.
      evt.m_Time = Time.time - m_TimeBeforeFirstEvent;
      m_Duration = evt.m_Time;
    }
    else
    {
      // Before StartEventTimer, both the event time and the duration are forced to 0.
      m_Duration = evt.m_Time = 0f;
    }

    if (m_EventList.Count > 0)
    {
      // If the previous event absorbs this one, it is not added, but m_Duration has already taken
      // its time.
      if (evt.MergeTo(m_EventList[m_EventList.Count - 1]))
      {
        return;
      }
    }

    m_EventList.Add(evt);
  }

  public void StartEventTimer()
  {
    m_EventTimerRunning = true;
    m_TimeBeforeFirstEvent = Time.time;
  }

  public bool IsEventTimerRunning()
  {
    return m_EventTimerRunning;
  }

  public int GetEventCount()
  {
    return m_EventList.Count;
  }

  public ReplayEvent GetEvent(int index)
  {
    // A negative or too-large index returns null instead of throwing.
    return ((m_EventList == null) || (m_EventList.Count<=index) || (index<0)) ? null : m_EventList[index];
  }

  public int AddObject(GameObject obj)
  {
    // Unity's bool conversion also treats a destroyed object as missing.
    if (!obj)
      return -1;

    // ContainsValue scans every entry, so each add costs time in proportion to the table size.
    if (m_ObjectRecords.ContainsValue(obj))
    {
      Debug.LogError(GetType() + ".AddObject() Object already exists!");
      return -1;
    }

    // For example, the first object gets key 0 and the counter moves to 1, so 0 is returned.
    m_ObjectRecords.Add(m_ObjectRecordCounter, obj);

    m_ObjectRecordCounter++;
    return (m_ObjectRecordCounter - 1);
  }

  /// <summary>
  /// Uses up the next index with no object, for a replayed spawn that made none, so later indices
  /// still match the recording.
  /// </summary>
  public void SkipObject()
  {
    m_ObjectRecordCounter++;
  }

  public void RemoveObject(GameObject obj)
  {
    if (!obj)
      return;

    // An unknown object gives -1, and removing -1 does nothing because no key below 0 is ever
    // added.
    RemoveObjectAt(GetIndexByObject(obj));
  }

  public void RemoveObjectAt(int index)
  {
    m_ObjectRecords.Remove(index);
  }

  public GameObject GetObjectByIndex(int index)
  {
    if (m_ObjectRecords.ContainsKey(index))
    {
      return m_ObjectRecords[index];
    }

    return null;
  }

  public int GetIndexByObject(GameObject obj)
  {
    if (obj == null)
      return -1;

    // A linear search that returns the first key whose value equals the object.
    foreach(KeyValuePair<int, GameObject> pair in m_ObjectRecords)
    {
      if (obj.Equals(pair.Value))
        return pair.Key;
    }

    return -1;
  }

  public JSONObject Save()
  {
    JSONObject replayRecord = new JSONObject(JSONObject.Type.OBJECT);

    // These metadata fields are stored as plain strings, numbers and booleans beside the
    // compressed events.
    replayRecord.AddField("AttackerId", m_AttackerId.ToString());
    replayRecord.AddField("AttackerName", m_AttackerName.ToString());
    replayRecord.AddField("VictimId", m_VictimId.ToString());
    replayRecord.AddField("VictimName", m_VictimName.ToString());
    replayRecord.AddField("SceneName", m_SceneName.ToString());
    replayRecord.AddField("LevelType", m_LevelType.ToString());
    replayRecord.AddField("Duration", m_Duration);
    replayRecord.AddField("AttackerWon", m_AttackerWon);
    replayRecord.AddField("Version", ReplayRecord.SAVE_DATA_VERSION);
    replayRecord.AddField("EventCount", m_EventList.Count);

    StringBuilder debugStr = new StringBuilder(128);
    debugStr.Append("Save Replay:\n\n");
    debugStr.Append(replayRecord.Print(true)).Append("\n\n");
    
    JSONObject eventJsonList = new JSONObject(JSONObject.Type.OBJECT);
    foreach (ReplayEvent evt in m_EventList)
    {
      eventJsonList.Add(evt.Save());
    }

    // Events are printed compactly, ASCII-encoded, LZF-compressed and stored as a Base64 string.
    byte[] uncompressed = System.Text.Encoding.ASCII.GetBytes(eventJsonList.Print(false));
    byte[] compressed = LzfCodec.Compress(uncompressed);
    replayRecord.AddField("Events", System.Convert.ToBase64String(compressed));
    
    debugStr.Append("\nUncompressed size: ").Append(uncompressed.Length.ToString());
    debugStr.Append("\nCompressed size: ").Append(compressed.Length.ToString());
    
    return replayRecord;
  }

  public bool Load(JSONObject jsonData)
  {
    // Without an "Events" field the record counts as unreadable, and nothing is changed.
    if ((jsonData == null) || (jsonData["Events"] == null))
    {
      Debug.LogError(GetType() + ".Load() Corrupted data");
      return false;
    }

    // A missing version counts as 0, so "Events" is read as an uncompressed JSON list.
    int loadVersion = jsonData.HasField("Version") ? (int)jsonData["Version"].n : 0;

    // Missing string fields become empty strings.
    m_Id = jsonData.HasField("_id") ? jsonData["_id"].str : string.Empty;
    m_AttackerId = jsonData.HasField("AttackerId") ? jsonData["AttackerId"].str : string.Empty;
    m_AttackerName = jsonData.HasField("AttackerName") ? jsonData["AttackerName"].str : string.Empty;
    m_VictimId = jsonData.HasField("VictimId") ? jsonData["VictimId"].str : string.Empty;
    m_VictimName = jsonData.HasField("VictimName") ? jsonData["VictimName"].str : string.Empty;
    m_SceneName = jsonData.HasField("SceneName") ? jsonData["SceneName"].str : string.Empty;
    m_AttackerWon = jsonData.HasField("AttackerWon") ? jsonData["AttackerWon"].b : false;
    LevelType lvlType = LevelType.NONE;
    // If the level type does not parse, m_LevelType keeps its current value.
    if (ToolKit.TryParseEnum<LevelType>(ref lvlType, jsonData["LevelType"].str))
    {
      m_LevelType = lvlType;
    }

    if (loadVersion >= 2)
    {
      byte[] compressed = System.Convert.FromBase64String(jsonData["Events"].str);
      byte[] uncompressed = LzfCodec.Decompress(compressed); 
      // Replacing the field with parsed JSON lets the loop below read both formats the same way.
      jsonData["Events"] = new JSONObject(System.Text.Encoding.ASCII.GetString(uncompressed), -2, false, false);
    }
    foreach (JSONObject evtJson in jsonData["Events"].list)
    {
      // "O" holds the short type name that picks the event class.
      if ((evtJson == null) || (evtJson["O"] == null))
      {
        Debug.LogError(GetType() + ".Load() Skipping broken event");
        continue;
      }

      try
      {
        Type type = ReplayEvent.GetTypeByShortName(evtJson["O"].str);
        if (type != null)
        {
          // The event class is built through its constructor that takes the event's JSONObject.
          ReplayEvent evt = (ReplayEvent)System.Activator.CreateInstance(type, new object[]{evtJson});
          if (evt != null)
          {
            m_EventList.Add(evt);
            // After the loop, m_Duration equals the time of the last event loaded.
            m_Duration = evt.m_Time;
          }
          else
          {
            Debug.LogError(GetType() + ".Load() Failed to instantiate " + ReplayEvent.GetTypeByShortName(evtJson["O"].str).ToString());
          }
        }
        else // Just skip unknown replay event types, some modifications are probably not backwards compatible
        {
          Debug.LogError(GetType() + ".Load() Unknown event type " + evtJson["O"].str);
        }
      }
      catch (Exception e)
      {
        // One failing event is logged and skipped, and Load still returns true.
        Debug.LogError(GetType() + ".Load() Exception while loading event " + evtJson["O"].str +  " : " + e.Message);
      }
    }

    return true;
  }
}
