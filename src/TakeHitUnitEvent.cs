/*
 * Records one unit taking a hit as a replay event that can be saved to and loaded from JSON and
 * later played back. The attacker is stored as an index into the shared record, not as an object
 * reference. On playback that index is resolved back to a game object, and the stored damage and
 * weapon are applied to its soldier component as a replayed hit.
 */
using UnityEngine;

public class TakeHitUnitEvent : ReplayEvent
{
	private int m_KillerIdx;

	private int m_Damage;

	private eWeaponTypes m_Weapon;

	private float m_Force;

	public TakeHitUnitEvent(GameObject killer, int damage, eWeaponTypes weapon, float force = 0f)
	{
		// Stores the attacker as its index in the record, so the event can be written to JSON and
		// matched to an object again on playback.
		m_KillerIdx = m_Record.GetIndexByObject(killer);
		m_Damage = damage;
		m_Weapon = weapon;
		m_Force = force;
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public TakeHitUnitEvent(JSONObject json)
	{
		Load(json);
	}

	public override void Execute()
	{
		// If the index was absent in the JSON, Load set it to -1. An index that resolves to no
		// object, or to one without BaseSoldierAI, is logged and the event is skipped.
		GameObject objectByIndex = m_Record.GetObjectByIndex(m_KillerIdx);
		if (objectByIndex == null || objectByIndex.GetComponent<BaseSoldierAI>() == null)
		{
			Debug.LogError(GetType() + ": No object with index " + m_KillerIdx + "!");
			return;
		}
		BaseSoldierAI component = objectByIndex.GetComponent<BaseSoldierAI>();
		component.Takehit(m_Damage, m_Weapon, null, true, true);
	}

	public override JSONObject Save()
	{
		JSONObject jSONObject = base.Save();
		jSONObject.AddField("K", m_KillerIdx);
		jSONObject.AddField("D", m_Damage);
		// SWORD is left out to keep the JSON small. This works because Load falls back to SWORD
		// when "A" is missing, so the weapon survives a save and load.
		if (m_Weapon != eWeaponTypes.SWORD)
		{
			jSONObject.AddField("A", m_Weapon.ToString());
		}
		jSONObject.AddField("F", m_Force);
		return jSONObject;
	}

	public override bool Load(JSONObject jsonObj)
	{
		if (!base.Load(jsonObj))
		{
			return false;
		}
		// Missing fields fall back to -1 for the index and to 0 for damage and force.
		m_KillerIdx = ((!jsonObj.HasField("K")) ? (-1) : ((int)jsonObj["K"].n));
		m_Damage = ((!jsonObj.HasField("D")) ? 0 : ((int)jsonObj["D"].n));
		m_Weapon = eWeaponTypes.SWORD;
		if (jsonObj.HasField("A"))
		{
			// The stored name is parsed over the SWORD default already set just above.
			ToolKit.TryParseEnum(ref m_Weapon, jsonObj["A"].str);
		}
		m_Force = ((!jsonObj.HasField("F")) ? 0f : jsonObj["F"].n);
		return true;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_KillerIdx + " Damage " + m_Damage + " Weapon " + m_Weapon + " Force " + m_Force;
	}
}
