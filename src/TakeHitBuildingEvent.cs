/*
 * Records damage dealt to a building so that a replay can apply it again. The event stores the
 * building's record index, the damage and the attacker weapon, writes them to JSON under short
 * keys and reads them back, and can fold itself into another matching event.
 */
using UnityEngine;

/// <summary>
///   <para>Building take hit event.</para>
/// </summary>
public class TakeHitBuildingEvent : ReplayEvent
{
	public int m_ObjectKey;

	public int m_DamageAmount;

	public eWeaponTypes m_AttackerWeapon;

	public TakeHitBuildingEvent(GameObject gameObject, int damageAmount, eWeaponTypes attackerWeapon)
	{
		// Stores the record index rather than the object, so playback can find the building again
		// through GetObjectByIndex.
		this.m_ObjectKey = m_Record.GetIndexByObject(gameObject);
		this.m_DamageAmount = damageAmount;
		this.m_AttackerWeapon = attackerWeapon;
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public TakeHitBuildingEvent(JSONObject json)
	{
		Load(json);
	}

	/// <summary>
	///   <para>Play the event.</para>
	/// </summary>
	public override void Execute()
	{
		GameObject objectByIndex = this.m_Record.GetObjectByIndex(this.m_ObjectKey);
		// A missing object, or one without a Building, logs an error and the event is skipped.
		if (objectByIndex == null || objectByIndex.GetComponent<Building>() == null)
		{
			Debug.LogError(base.GetType() + ": No object with index " + this.m_ObjectKey + "!");
			return;
		}
		Building component = objectByIndex.GetComponent<Building>();
		if (component)
		{
			component.Takehit(this.m_DamageAmount, null, this.m_AttackerWeapon, true);
		}
	}

	public override JSONObject Save()
	{
		JSONObject jSONObject = base.Save();
		jSONObject.AddField("K", this.m_ObjectKey);
		jSONObject.AddField("D", this.m_DamageAmount);
		// SWORD is left out of the output; Load defaults to SWORD, so the value still round-trips.
		if (this.m_AttackerWeapon != eWeaponTypes.SWORD)
		{
			jSONObject.AddField("A", this.m_AttackerWeapon.ToString());
		}
		return jSONObject;
	}

	public override bool Load(JSONObject json)
	{
		if (!base.Load(json))
		{
			return false;
		}

		// A missing K gives -1 and a missing D gives 0.
		this.m_ObjectKey = !json.HasField("K") ? -1 : (int)json["K"].n;
		this.m_DamageAmount = !json.HasField("D") ? 0 : (int)json["D"].n;
		this.m_AttackerWeapon = eWeaponTypes.SWORD;
		if (json.HasField("A"))
		{
			ToolKit.TryParseEnum<eWeaponTypes>(ref this.m_AttackerWeapon, json["A"].str);
		}
		return true;
	}

	/// <summary>
	/// Adds this event's damage into e when e is a TakeHitBuildingEvent on the same building, with
	/// the same weapon, within 0.5 seconds. For example, e at 10.2s with 30 damage and this at
	/// 10.5s with 20 leaves e at 50 and returns true; otherwise nothing changes and false is
	/// returned.
	/// </summary>
	public override bool MergeTo(ReplayEvent e)
	{
		if (e == null || e.GetType() != typeof(TakeHitBuildingEvent))
		{
			return false;
		}
		if (Mathf.Abs(e.m_Time - this.m_Time) > 0.5f)
		{
			return false;
		}
		TakeHitBuildingEvent takeHitBuildingEvent = (TakeHitBuildingEvent)e;
		if (takeHitBuildingEvent.m_ObjectKey != this.m_ObjectKey)
		{
			return false;
		}
		if (takeHitBuildingEvent.m_AttackerWeapon != this.m_AttackerWeapon)
		{
			return false;
		}
		takeHitBuildingEvent.m_DamageAmount += this.m_DamageAmount;
		return true;
	}

	public override string DebugPrint()
	{
		return base.GetType() + " Idx " + this.m_ObjectKey + " Damage " + this.m_DamageAmount + " Weapon " + this.m_AttackerWeapon;
	}
}
