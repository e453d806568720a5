using UnityEngine;

/// <summary>
/// Replay event that sets a squad member's target and starts its attack on it.
/// </summary>
public class AttackUnitEvent : ReplayEvent
{
	private int m_UnitIdx;
	private int m_TargetIdx;

	/// <summary>
	/// Unit and target are stored as record indices so the event can be saved and resolved again
	/// on replay.
	/// </summary>
	public AttackUnitEvent(GameObject unit, GameObject target)
	{
		m_UnitIdx = m_Record.GetIndexByObject(unit);
		m_TargetIdx = m_Record.GetIndexByObject(target);
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public AttackUnitEvent(JSONObject json)
	{
		Load(json);
	}

	public override void Execute()
	{
		GameObject unit = m_Record.GetObjectByIndex(m_UnitIdx);
		if (unit == null || unit.GetComponent<SquadMemberAI>() == null)
		{
			Debug.LogError(GetType() + ": No object with index " + m_UnitIdx + "!");
			return;
		}
		SquadMemberAI member = unit.GetComponent<SquadMemberAI>();

		// The squad takes the recorded target, so the whole squad fights what it fought when
		// recording; a target that is gone leaves the squad's own target in place.
		GameObject target = m_Record.GetObjectByIndex(m_TargetIdx);
		if (target != null && member.GetSquad() != null)
		{
			member.GetSquad().userTarget = new Squad.TargetObjective(target);
		}
		member.InitAttack();
		member.ReplayStateChange();
	}

	public override JSONObject Save()
	{
		JSONObject json = base.Save();
		json.AddField("K", m_UnitIdx);
		json.AddField("G", m_TargetIdx);
		return json;
	}

	public override bool Load(JSONObject json)
	{
		if (!base.Load(json))
		{
			return false;
		}
		// Missing fields load as index -1, which Execute then fails to resolve.
		m_UnitIdx = json.HasField("K") ? (int)json["K"].n : -1;
		m_TargetIdx = json.HasField("G") ? (int)json["G"].n : -1;
		return true;
	}

	/// <summary>
	/// A repeated attack of the same unit on the same target adds nothing to the replay.
	/// </summary>
	public override bool MergeTo(ReplayEvent e)
	{
		AttackUnitEvent other = e as AttackUnitEvent;
		return other != null && other.m_UnitIdx == m_UnitIdx && other.m_TargetIdx == m_TargetIdx;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_UnitIdx + " Target " + m_TargetIdx;
	}
}
