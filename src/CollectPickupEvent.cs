/*
 * Records a pickup being collected during a replay as the pickup's record index plus gold and rum
 * amounts, and saves them under short keys. On playback it finds the pickup again by that index
 * and replays its collect effect.
 */
using UnityEngine;

public class CollectPickupEvent : ReplayEvent
{
	private int pickupId;

	private int gold;

	private int rum;

	public CollectPickupEvent(GameObject pickupObject, int gold, int rum)
	{
		// The object is stored as an index from the record, so the event holds no direct object
		// reference and can be saved as a number.
		this.pickupId = this.m_Record.GetIndexByObject(pickupObject);
		this.gold = gold;
		this.rum = rum;
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public CollectPickupEvent(JSONObject json)
	{
		Load(json);
	}

	public override void Execute()
	{
		GameObject objectByIndex = this.m_Record.GetObjectByIndex(this.pickupId);
		if (objectByIndex == null || objectByIndex.GetComponent<Pickup>() == null)
		{
			Debug.LogError(string.Concat(new object[]
			{
				base.GetType(),
				": No object with index ",
				this.pickupId,
				"!"
			}));
			return;
		}
		Pickup component = objectByIndex.GetComponent<Pickup>();
		component.CollectFX(this.gold, this.rum);
	}

	public override JSONObject Save()
	{
		JSONObject jsonObject = base.Save();
		jsonObject.AddField("K", this.pickupId);
		jsonObject.AddField("G", this.gold);
		jsonObject.AddField("S", this.rum);
		return jsonObject;
	}

	public override bool Load(JSONObject json)
	{
		if (!base.Load(json))
		{
			return false;
		}
		// Missing fields fall back to -1 for the index and 0 for the amounts; the result is true
		// whenever the base load succeeds.
		this.pickupId = ((!json.HasField("K")) ? -1 : ((int)json["K"].n));
		this.gold = ((!json.HasField("G")) ? 0 : ((int)json["G"].n));
		this.rum = ((!json.HasField("S")) ? 0 : ((int)json["S"].n));
		return true;
	}

	public override string DebugPrint()
	{
		return base.GetType() + " Id " + this.pickupId;
	}
}
