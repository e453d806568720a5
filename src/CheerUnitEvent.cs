using UnityEngine;

/// <summary>
/// Replay event that makes a unit cheer.
/// </summary>
public class CheerUnitEvent : ReplayEvent
{
	private int m_UnitIdx;

	public CheerUnitEvent(GameObject unit)
	{
		m_UnitIdx = m_Record.GetIndexByObject(unit);
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public CheerUnitEvent(JSONObject json)
	{
		Load(json);
	}

	public override void Execute()
	{
		GameObject unit = m_Record.GetObjectByIndex(m_UnitIdx);
		if (unit == null || unit.GetComponent<BaseSoldierAI>() == null)
		{
			Debug.LogError(GetType() + ": No object with index " + m_UnitIdx + "!");
			return;
		}
		unit.GetComponent<BaseSoldierAI>().StartCheering();
	}

	public override JSONObject Save()
	{
		JSONObject json = base.Save();
		json.AddField("K", m_UnitIdx);
		return json;
	}

	public override bool Load(JSONObject json)
	{
		if (!base.Load(json))
		{
			return false;
		}
		m_UnitIdx = json.HasField("K") ? (int)json["K"].n : -1;
		return true;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_UnitIdx;
	}
}
