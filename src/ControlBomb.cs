/*
 * Puts nearby buildings of the listed types under control. ActualAction charges the consumable in
 * live play, gets the duration, starts the duration bar and calls SetControlled on each
 * undestroyed building that is in range.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlBomb : PlaceableItem
{
	#region Data

	public List<eBuildingType> AffectsBuildings = new List<eBuildingType>();

	float       duration;
	float       rangeSquerd;

	#endregion Data
	#region Action

	public override void ActualAction(Vector3 position)
	{
		if (!ReplayManager.Instance.IsReplaying())
			MissionManager.Instance.UseConsumable(PowerupType.ControlBomb, 1);

		duration = !ReplayManager.Instance.IsReplaying() ? (float)UnitManager.Instance.GetUnitConsumableDuration_ENRAGE(PowerupType.ControlBomb) : durationForReplay;

		// Replays use a fixed set of tower types and a range of 2 here, instead of the configured
		// values.
		if (ReplayManager.Instance.IsReplaying())
		{
			AffectsBuildings.Add(eBuildingType.ANTI_AIR_TOWER);
			AffectsBuildings.Add(eBuildingType.ARCHER_TOWER);
			AffectsBuildings.Add(eBuildingType.CANNON_TOWER);
			AffectsBuildings.Add(eBuildingType.VOODOO_TOWER);
			m_Range = 2.0f;
		}

		// Squared 2D distances are compared, so no square root is needed. With a range of 2 the
		// limit is 4, so a building 1.5 away (squared 2.25) is controlled.
		rangeSquerd = m_Range * m_Range;

		AudioManager.sharedInstance.PlaySound("control_doll_01", true);

		CallDurationBar(position, Vector3.zero, duration);

		for (int i = 0; i < Building.AllInstances.Count; i++)
		{
			if (Building.AllInstances[i] == null || Building.AllInstances[i].Destroyed)
				continue;

			Building bui = Building.AllInstances[i];

			if (AffectsBuildings.Contains(bui.buildingType))
			{
				if (ToolKit.SqrDistance2D(position, bui.transform.position) <= rangeSquerd)
				{
					bui.SetControlled(duration);
				}
			}
		}
	}
	#endregion Action
}
