using UnityEngine;

/// <summary>
/// Enrage potion items creates an area that gives units increased
/// attack speed and movement speed while they are inside the area.
/// </summary>
public class EnragePotion : PlaceableItem {

	#region Public methods

	/// <summary>
	/// Applies the effects to nearby units and display FX.
	/// </summary>
	/// <param name="pos">The position of the item on the map.</param>
	public override void ActualAction(Vector3 pos) {

		// Mission progress is counted only outside replays.
		if (!ReplayManager.Instance.IsReplaying()) {
			MissionManager.Instance.UseConsumable(PowerupType.EnragePotion, 1);
		}

		// calculate effects
		int attackSpeed = UnitManager.Instance.GetUnitConsumablePower_STUN(PowerupType.EnragePotion);
		int movementSpeed = UnitManager.Instance.GetUnitConsumablePower_ENRAGE(PowerupType.EnragePotion);
		// Replays use the fixed durationForReplay rather than the duration from UnitManager.
		float duration = ReplayManager.Instance.IsReplaying() ? durationForReplay : UnitManager.Instance.GetUnitConsumableDuration_ENRAGE(PowerupType.EnragePotion);

		// Converts whole percentages to fractions, so 25 becomes 0.25.
		float attackSpeedPercentage = attackSpeed * 0.01f;
		float movementSpeedPercentage = movementSpeed * 0.01f;
		// Squared so units can be tested against squared distances without a square root.
		float sqrRange = m_Range * m_Range;

		CallDurationBar(pos, Vector3.zero, duration);

		AudioManager.sharedInstance.PlaySound("enrage_potion_01", true);

		// display FX
		Object areaEffect = Resources.Load("Particles/EnrageParticleArea");
		if (areaEffect) {
			GameObject goAreaEffect = Instantiate(areaEffect, pos, Quaternion.identity) as GameObject;
			if (goAreaEffect) {
				// The area particles are removed when the effect ends, so they last exactly as
				// long as the buff.
				Destroy(goAreaEffect, duration);
			}
		}

		// apply effects to units
		UnitManager.Instance.Enrage(duration, attackSpeedPercentage, movementSpeedPercentage, pos, sqrRange);
	}
	#endregion
}
