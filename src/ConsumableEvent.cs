/*
 * Records one consumable use in a battle so that a replay can re-create it. The first constructor
 * captures the powerup type, world position and duration. Save writes them into the base event's
 * JSON under short keys, and the JSON constructor restores them through Load. At playback, Execute
 * spawns a new GameObject with the matching component and passes it the stored values.
 */
using UnityEngine;

public class ConsumableEvent : ReplayEvent
{
	#region Data

	/// <summary>
	/// Saved under key Y as the enum member's name, so Load can parse it back only while that name
	/// exists.
	/// </summary>
	PowerupType type;
	Vector3 position;
	/// <summary>
	/// Defaults to 0 when omitted. The gang powerups ignore it in Execute.
	/// </summary>
	float duration;

	#endregion Data
	#region Event
	public ConsumableEvent(PowerupType t, Vector3 p, float d = 0f)
	{
		type = t;
		position = p;
		duration = d;
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public ConsumableEvent(JSONObject json)
	{
		Load(json);
	}

	public override void Execute()
	{
		switch (type)
		{
			// Single-player consumables replay through ReplayAction with the recorded duration.
			// The gang ones below call ActualAction with the position only.
			case PowerupType.BottleOfGrog: new GameObject("BottleOfGrog").AddComponent<BottleOfGrog>().ReplayAction(position, duration); break;
			case PowerupType.FoofPowder: new GameObject("FoofPowder").AddComponent<VoodooDoll>().ReplayAction(position, duration); break;
			case PowerupType.GrenadeBomb: new GameObject("GrenadeBomb").AddComponent<GrenadeBomb>().ReplayAction(position, duration); break;
			case PowerupType.ShipSupport: new GameObject("ShipSupport").AddComponent<ShipSupport>().ReplayAction(position, duration); break;
			case PowerupType.ControlBomb: new GameObject("ControlBomb").AddComponent<ControlBomb>().ReplayAction(position, duration); break;
			case PowerupType.EnragePotion: new GameObject("EnragePotion").AddComponent<EnragePotion>().ReplayAction(position, duration); break;

			case PowerupType.GangBottleOfGrog: new GameObject("GangBottleOfGrog").AddComponent<GangBottleOfGrog>().ActualAction(position); break;
			case PowerupType.GangBombardment: new GameObject("GangBombardment").AddComponent<GangBombardment>().ActualAction(position); break;
			case PowerupType.GangClusterBomb: new GameObject("GangClusterBomb").AddComponent<GangClusterBomb>().ActualAction(position); break;

			// These types are recorded but spawn nothing on playback.
			case PowerupType.InsultingSword: break;
			case PowerupType.FogInJar: break;
			case PowerupType.Repair: break;
			case PowerupType.EnchantedPowder: break;
			case PowerupType.TarPotion: break;
		}
	}

	public override JSONObject Save()
	{
		JSONObject eventData = base.Save();
		eventData.AddField("Y", type.ToString());

		JSONObject pos = new JSONObject(JSONObject.Type.OBJECT);
		pos.AddField("x", position.x);
		pos.AddField("y", position.y);
		pos.AddField("z", position.z);
		eventData.AddField("P", pos);

		eventData.AddField("F", duration);

		return eventData;
	}

	public override bool Load(JSONObject data)
	{
		if (!base.Load(data))
			return false;

		if (!data.HasField("Y"))
			return false;

		// If the name under Y does not parse, the whole event is rejected.
		if (!ToolKit.TryParseEnum<PowerupType>(ref type, data["Y"].str))
			return false;

		// Position is optional. Without P it stays at Vector3.zero for an event built from JSON.
		if (data.HasField("P"))
		{
			position.x = (float)data["P"]["x"].n;
			position.y = (float)data["P"]["y"].n;
			position.z = (float)data["P"]["z"].n;
		}

		duration = data.HasField("F") ? data["F"].n : 0.0f;

		return true;
	}

	#region Debug
	public override string DebugPrint()
	{
		return base.GetType().ToString() + " Type " + type;
	}

	#endregion
	#endregion Event
}
