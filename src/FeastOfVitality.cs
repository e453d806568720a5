/*
 * Heals a squad leader for unit deaths while the leader lives. ActualAction subscribes SoldierDied
 * to the static BaseSoldierAI.UnitDied event, attaches a particle effect to the leader and starts
 * a coroutine that turns the death count into hitpoints once per second. SoldierDied and the
 * coroutine share soldiersThatDied, and OnDestroy removes the handler.
 */
using UnityEngine;
using System.Collections;

public class FeastOfVitality : TalentEffectBase
{
	private BaseSoldierAI squadLeaderAI;
	private GameObject particle;
	private int soldiersThatDied = 0;
	private LeaderTalentValues values = new LeaderTalentValues();

	public FeastOfVitality() { }

	public override void ActualAction(GameObject leader, Vector3 p, LeaderTalentValues values)
	{
		leaderObject = leader;
		this.values = values;

		if (!IsLeaderValid()) return;

		squadLeaderAI = leader.GetComponent<BaseSoldierAI>();
		if (squadLeaderAI == null) return;
		
		BaseSoldierAI.UnitDied += SoldierDied;

		GameObject particlePrefab = Resources.Load("Particles/GrogForAllParticleLeader") as GameObject;
		
		if (particlePrefab)
		{
			particle = Instantiate(particlePrefab, leaderObject.transform.position, Quaternion.identity) as GameObject;
			if (particle)
			{
				particle.transform.parent = leader.transform;
				particle.transform.localPosition = Vector3.zero;
				particle.transform.localScale = Vector3.one;
				particle.transform.localRotation = Quaternion.identity;
			}
			else Debug.LogError("Unable to spawn Leader particles");
		}

		StartCoroutine(LeaderHitpointsUpdate());
	}

	IEnumerator LeaderHitpointsUpdate()
	{
		// The heal per death is computed once when the coroutine starts. For example, heal 0.05
		// and maxHitpoints 200 give 10 per death, so three deaths in one tick add 30, truncated to
		// an int.
		float healPerTurn = values.heal * squadLeaderAI.maxHitpoints;
		
		while (squadLeaderAI.isAlive)
		{
			if (soldiersThatDied > 0)
			{
				squadLeaderAI.AddHitpoints((int)(healPerTurn * soldiersThatDied), false);
				soldiersThatDied = 0;
			}

			yield return new WaitForSeconds(1F);
		}
	}

	private void OnDestroy()
	{
		BaseSoldierAI.UnitDied -= SoldierDied;
	}

	private void SoldierDied(BaseSoldierAI dyingUnit)
	{
		// Counts every death the event reports, whatever unit it is.
		soldiersThatDied++;
	}
}
