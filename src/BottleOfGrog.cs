/*
 * Heals player units standing near a chosen point over time and marks the area with effects.
 * ActualAction spends one consumable unless a replay is running, then reads the stack count and
 * the duration, which comes from durationForReplay during replay. It attaches a particle to each
 * player unit within m_Range of the point, spawns an area particle, and starts DelayedGrogRepair.
 * The coroutine relies on stacksToUse, timeToUse, location and playerUnits being set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BottleOfGrog : PlaceableItem
{
	private int stacksToUse;

	private float timeToUse;

	private List<BaseSoldierAI> playerUnits;

	private Vector3 location;

	public override void ActualAction(Vector3 pos)
	{
		if (!ReplayManager.Instance.IsReplaying())
		{
			MissionManager.Instance.UseConsumable(PowerupType.BottleOfGrog, 1);
		}
		// The power value is made positive with Mathf.Abs, so a negative configured value still
		// heals.
		stacksToUse = Mathf.Abs(UnitManager.Instance.GetUnitConsumablePower_STUN(PowerupType.BottleOfGrog));
		timeToUse = ((!ReplayManager.Instance.IsReplaying()) ? UnitManager.Instance.GetUnitConsumableDuration_ENRAGE(PowerupType.BottleOfGrog) : durationForReplay);
		location = pos;
		CallDurationBar(location, Vector3.zero, timeToUse);
		UnityEngine.Object original = Resources.Load("Particles/GrogParticleUnit");
		playerUnits = BaseSoldierAI.PlayerInstances;
		if (playerUnits.Count > 0)
		{
			// Squared range is compared with squared 2D distance, which avoids a square root per
			// unit.
			float num = m_Range * m_Range;
			foreach (BaseSoldierAI playerUnit in playerUnits)
			{
				// A unit is skipped if it is out of range or the unit particle failed to load.
				if (!(ToolKit.SqrDistance2D(location, playerUnit.transform.position) <= num) || !original)
				{
					continue;
				}
				GameObject gameObject = UnityEngine.Object.Instantiate(original, playerUnit.transform.position, Quaternion.identity) as GameObject;
				if ((bool)gameObject)
				{
					// Parenting makes the particle follow the unit, and the local transform is
					// reset to sit on it.
					gameObject.transform.parent = playerUnit.transform;
					gameObject.transform.localPosition = Vector3.zero;
					gameObject.transform.localScale = Vector3.one;
					gameObject.transform.localRotation = Quaternion.identity;
					// The particle is destroyed after the effect duration, so it lasts exactly as
					// long as the healing.
					UnityEngine.Object.Destroy(gameObject, timeToUse);
				}
				else
				{
					Debug.LogError("Unable to spawn unit particles");
				}
			}
		}
		UnityEngine.Object original2 = Resources.Load("Particles/GrogParticleArea");
		if ((bool)original2)
		{
			GameObject gameObject2 = UnityEngine.Object.Instantiate(original2, pos, Quaternion.identity) as GameObject;
			if ((bool)gameObject2)
			{
				UnityEngine.Object.Destroy(gameObject2, timeToUse);
			}
		}
		AudioManager.sharedInstance.PlaySound("SFX/rum_used", true);
		StartCoroutine(DelayedGrogRepair());
	}

	private IEnumerator DelayedGrogRepair()
	{
		float timeStamp = Time.time + timeToUse;
		float tickInterval = 0.5f;
		// Heal per tick is stacks times 0.5; for example 3 stacks give 1.5, with the fraction
		// carried over to later ticks when applied.
		float healAmountPerTick = (float)stacksToUse * tickInterval;
		float healCarried = 0f;
		float healRadiusSqr = m_Range * m_Range;
		if (playerUnits.Count > 0)
		{
			// Healing runs before each wait, so the first tick is immediate; a 5 second duration
			// gives about 10 ticks, and zero gives none.
			while (Time.time < timeStamp)
			{
				healCarried += healAmountPerTick;
				// With 3 stacks the carried value goes 1.5, 2.0, 1.5, so ticks heal 1, 2, 1 and so
				// on.
				int healThisTick = (int)healCarried;
				healCarried -= healThisTick;
				for (int i = 0; i < playerUnits.Count; i++)
				{
					// Range is checked again every tick, so units that walk in or out gain or lose
					// the healing.
					if (ToolKit.SqrDistance2D(location, playerUnits[i].transform.position) <= healRadiusSqr)
					{
						playerUnits[i].AddHitpoints(healThisTick);
					}
				}
				yield return new WaitForSeconds(tickInterval);
			}
		}
	}
}
