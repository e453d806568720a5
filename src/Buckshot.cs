/*
 * Leader talent that fires a delayed shot at a target point. ActualAction checks the leader and
 * stops its special attack. If the leader is invalid it returns there; otherwise it faces a
 * nonzero target and starts BuckshotDamage. The coroutine spawns leader and area particles that
 * last two seconds and plays a sound. After one second it applies explosive damage at the target
 * using the talent's area and final damage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Buckshot : TalentEffectBase
{
	private Vector3 targetPos = Vector3.zero;

	private LeaderTalentValues leaderTalentValues = new LeaderTalentValues();

	public override void ActualAction(GameObject caster, Vector3 targetLocation, LeaderTalentValues skillValues)
	{
		leaderObject = caster;
		leaderTalentValues = skillValues;
		if (!IsLeaderValid())
		{
			if ((bool)leaderSquadMember)
			{
				leaderSquadMember.StopSpecialAttack();
			}
			return;
		}
		// A zero target counts as none, so targetPos keeps its earlier value, which starts at
		// zero.
		if (targetLocation != Vector3.zero)
		{
			cachedTransform.LookAt(targetLocation);
			targetPos = targetLocation;
		}
		if ((bool)leaderSquadMember)
		{
			// The special attack ends as soon as the shot is scheduled, before the damage lands.
			leaderSquadMember.StopSpecialAttack();
		}
		base.StartCoroutine(BuckshotDamage());
	}

	private IEnumerator BuckshotDamage()
	{
		Object original = ResourceManager.Load("Particles/BuckshotParticleLeader");
		if ((bool)original)
		{
			GameObject gameObject = Object.Instantiate(original, leaderObject.transform.position, leaderObject.transform.rotation) as GameObject;
			if ((bool)gameObject)
			{
				Object.Destroy(gameObject, 2f);
			}
		}
		original = ResourceManager.Load("Particles/BuckshotParticleArea");
		if ((bool)original)
		{
			GameObject gameObject2 = Object.Instantiate(original, targetPos, leaderObject.transform.rotation) as GameObject;
			if ((bool)gameObject2)
			{
				Object.Destroy(gameObject2, 2f);
			}
		}
		AudioManager.sharedInstance.PlaySound("SFX/walker_buckshot", true);
		yield return new WaitForSeconds(1f);
		// A leader gone during the delay leaves the shot without a sender.
		new ExplosiveDamage(leaderSquadMember ? leaderSquadMember.cachedGameObject : null, targetPos, leaderTalentValues.area, leaderTalentValues.finalDamage, null, 1f, "walker_buckshot", true, true, -1f, true);
		// The leader is checked again because it may have been destroyed during the one second
		// delay.
		if ((bool)leaderSquadMember)
		{
			leaderSquadMember.StopSpecialAttack();
		}
	}
}
