using UnityEngine;

/// <summary>
/// The foof powder consumable: enemy buildings and enemy units within range of the drop point are
/// stunned for the item's duration.
/// </summary>
public class VoodooDoll : PlaceableItem
{
	public override void ActualAction(Vector3 position)
	{
		// Live use only: the item counts for missions and its duration comes from UnitManager; a
		// replay uses the recorded duration.
		if (!ReplayManager.Instance.IsReplaying())
			MissionManager.Instance.UseConsumable(PowerupType.FoofPowder, 1);

		float duration = !ReplayManager.Instance.IsReplaying() ? UnitManager.Instance.GetUnitConsumableDuration_ENRAGE(PowerupType.FoofPowder) : durationForReplay;

		// A replayed item is a new component that never went through OnActivate, so its range is
		// read here.
		if (ReplayManager.Instance.IsReplaying())
		{
			m_Range = UnitManager.Instance.GetUnitConsumableRange(PowerupType.FoofPowder);
		}

		CallDurationBar(position, Vector3.zero, duration);

		// Both checks measure on the ground plane.
		BuildingManager.Instance.Stun(duration, position, m_Range, true);
		UnitManager.Instance.Stun(duration, position, m_Range, true);
	}
}
