using System.Collections;
using UnityEngine;

/// <summary>
/// Leader talent that slams the ground: after a one second windup every enemy building and enemy
/// unit within the talent's area is stunned for its duration.
/// </summary>
public class Stun : TalentEffectBase
{
	private Vector3 stunCenter = Vector3.zero;

	private LeaderTalentValues stunValues = new LeaderTalentValues();

	public override void ActualAction(GameObject leader, Vector3 targetPosition, LeaderTalentValues values)
	{
		leaderObject = leader;
		stunValues = values;
		// When IsLeaderValid() fails no coroutine runs, so the special attack is stopped here.
		if (!IsLeaderValid())
		{
			if (leaderSquadMember)
			{
				leaderSquadMember.StopSpecialAttack();
			}
			return;
		}
		// A zero position means no aim point was given; the slam is centred on the leader then.
		stunCenter = (targetPosition != Vector3.zero) ? targetPosition : leaderObject.transform.position;
		StartCoroutine(StunRoutine());
	}

	private IEnumerator StunRoutine()
	{
		Object leaderParticlePrefab = Resources.Load("Particles/SmashParticleLeader");
		if (leaderParticlePrefab)
		{
			GameObject leaderParticles = Object.Instantiate(leaderParticlePrefab, leaderObject.transform.position, Quaternion.identity) as GameObject;
			if (leaderParticles)
			{
				Object.Destroy(leaderParticles, 2f);
			}
		}
		AudioManager.sharedInstance.PlaySound("SFX/dalton_smash", true);

		yield return new WaitForSeconds(1f);

		// Both checks measure on the ground plane.
		BuildingManager.Instance.Stun(stunValues.duration, stunCenter, stunValues.area, true);
		UnitManager.Instance.Stun(stunValues.duration, stunCenter, stunValues.area, true);

		if (leaderSquadMember)
		{
			leaderSquadMember.StopSpecialAttack();
		}
	}
}
