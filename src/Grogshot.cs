using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Leader talent that throws grog: every living player soldier within the talent's range of the
/// aim point is healed by the heal share of its maximum hitpoints.
/// </summary>
public class Grogshot : TalentEffectBase
{
	private LeaderTalentValues grogValues = new LeaderTalentValues();

	private List<BaseSoldierAI> soldierInstances = BaseSoldierAI.PlayerInstances;

	public override void ActualAction(GameObject leader, Vector3 targetPosition, LeaderTalentValues values)
	{
		leaderObject = leader;
		grogValues = values;

		if (!IsLeaderValid())
		{
			if (leaderSquadMember)
			{
				leaderSquadMember.StopSpecialAttack();
			}
			return;
		}

		// A zero position means no aim point was given; the grog lands on the leader then.
		Vector3 center = (targetPosition != Vector3.zero) ? targetPosition : leaderObject.transform.position;
		// Squared 2D distances avoid a square root; a range of 4 compares against 16.
		float rangeSquared = grogValues.range * grogValues.range;

		Object particle = Resources.Load("Particles/GrogParticleUnit");
		for (int i = 0; i < soldierInstances.Count; i++)
		{
			BaseSoldierAI soldier = soldierInstances[i];
			if (soldier == null || !soldier.isAlive)
			{
				continue;
			}
			if (ToolKit.SqrDistance2D(center, soldier.transform.position) > rangeSquared)
			{
				continue;
			}

			// The cast truncates: heal 0.25 on 90 hitpoints gives 22.
			soldier.AddHitpoints((int)(grogValues.heal * soldier.maxHitpoints));

			if (particle)
			{
				GameObject particleObject = Instantiate(particle, soldier.transform.position, Quaternion.identity) as GameObject;
				if (particleObject)
				{
					particleObject.transform.parent = soldier.transform;
					particleObject.transform.localPosition = Vector3.zero;
					particleObject.transform.localScale = Vector3.one;
					particleObject.transform.localRotation = Quaternion.identity;
					Destroy(particleObject, 2f);
				}
				else
					Debug.LogError("Unable to spawn unit particles");
			}
		}

		Object area = Resources.Load("Particles/GrogParticleArea");
		if (area)
		{
			GameObject areaObject = Instantiate(area, center, Quaternion.identity) as GameObject;
			if (areaObject)
			{
				Destroy(areaObject, 2f);
			}
		}

		AudioManager.sharedInstance.PlaySound("SFX/rum_used", true);

		if (leaderSquadMember)
			leaderSquadMember.StopSpecialAttack();
	}
}
