using UnityEngine;

/// <summary>
/// Replay event that sets off a trap or hidden defence, with the unit that walked into it.
/// </summary>
public class DefensiveTriggerEvent : ReplayEvent
{
	private int m_BuildingIdx;
	private int m_UnitIdx;

	/// <summary>
	/// A null unit (the trap was hit rather than walked into) is stored as index -1.
	/// </summary>
	public DefensiveTriggerEvent(GameObject building, GameObject unit)
	{
		m_BuildingIdx = m_Record.GetIndexByObject(building);
		m_UnitIdx = m_Record.GetIndexByObject(unit);
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public DefensiveTriggerEvent(JSONObject json)
	{
		Load(json);
	}

	public override void Execute()
	{
		GameObject obj = m_Record.GetObjectByIndex(m_BuildingIdx);
		DefensiveBuilding defence = (obj != null) ? obj.GetComponentInChildren<DefensiveBuilding>() : null;
		if (defence == null)
		{
			Debug.LogError(GetType() + ": No object with index " + m_BuildingIdx + "!");
			return;
		}
		GameObject unit = m_Record.GetObjectByIndex(m_UnitIdx);
		defence.Trigger((unit != null) ? unit.GetComponent<SquadMemberAI>() : null);
	}

	public override JSONObject Save()
	{
		JSONObject json = base.Save();
		json.AddField("K", m_BuildingIdx);
		json.AddField("U", m_UnitIdx);
		return json;
	}

	public override bool Load(JSONObject json)
	{
		if (!base.Load(json))
		{
			return false;
		}
		m_BuildingIdx = json.HasField("K") ? (int)json["K"].n : -1;
		m_UnitIdx = json.HasField("U") ? (int)json["U"].n : -1;
		return true;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_BuildingIdx + " Unit " + m_UnitIdx;
	}
}
