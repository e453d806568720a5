/*
 * Runs a delayed smash talent: ActualAction stores the leader and values, then either ends the
 * special attack at once or starts SmashRoutine. The routine turns the leader toward the squad's
 * current target and spawns two-second particles at the leader and on a forearm bone. It then
 * plays a sound, waits one second and deals finalDamage to a soldier or building under the target.
 * It ends the special attack when it finishes or when the bone is missing.
 */
using System;
using System.Collections;
using UnityEngine;

public class Smash : TalentEffectBase
{
	/// <summary>
	/// Replaced by the values passed to ActualAction; the routine reads finalDamage from it only
	/// after its one-second wait.
	/// </summary>
	private LeaderTalentValues leaderValues = new LeaderTalentValues();

	public Smash()
	{
	}

	public override void ActualAction(GameObject leader, Vector3 targetPosition, LeaderTalentValues values)
	{
		leaderObject = leader;
		leaderValues = values;
		// When IsLeaderValid() fails no coroutine runs, so the special attack must be stopped here or it
		// would never end.
		if (!IsLeaderValid())
		{
			if (leaderSquadMember)
			{
				leaderSquadMember.StopSpecialAttack();
			}
		}
		else
		{
			StartCoroutine(SmashRoutine());
		}
	}

	private IEnumerator SmashRoutine()
	{
		if (!leaderSquadMember || !leaderObject)
		{
			yield break;
		}
		bool handMissing = false;
		// The target is null when the squad has no objective; each later use checks it first.
		Squad.TargetObjective objective = leaderSquadMember.GetSquad().GetTarget();
		GameObject target = (objective != null) ? objective.TargetGameObject : null;
		if (target)
		{
			leaderObject.transform.LookAt(target.transform.position);
		}
		UnityEngine.Object leaderParticlePrefab = Resources.Load("Particles/SmashParticleLeader");
		if (leaderParticlePrefab)
		{
			GameObject leaderParticles = UnityEngine.Object.Instantiate(leaderParticlePrefab, leaderObject.transform.position, Quaternion.identity) as GameObject;
			if (leaderParticles)
			{
				if (target)
				{
					leaderParticles.transform.LookAt(target.transform);
				}
				UnityEngine.Object.Destroy(leaderParticles, 2f);
			}
		}
		// The weapon particles attach to this bone path; if the rig lacks it, the attack ends
		// without particles, sound or damage.
		Transform hand = leaderObject.transform.FindChild("Bip02/Bip02 Spine/Bip02 Spine1/Bip02 R UpperArm/Bip02 R Forearm");
		if (hand == null)
		{
			Debug.LogError("Can't find hand of a leader");
			if (leaderSquadMember)
			{
				leaderSquadMember.StopSpecialAttack();
			}
			handMissing = true;
		}
		if (handMissing)
		{
			yield break;
		}
		UnityEngine.Object weaponParticlePrefab = Resources.Load("Particles/SmashParticleWeapon");
		if (weaponParticlePrefab)
		{
			GameObject weaponParticles = UnityEngine.Object.Instantiate(weaponParticlePrefab, hand.transform.position, Quaternion.identity) as GameObject;
			weaponParticles.transform.parent = hand.transform;
			weaponParticles.transform.localPosition = Vector3.zero;
			if (weaponParticles)
			{
				UnityEngine.Object.Destroy(weaponParticles, 2f);
			}
			else
			{
				Debug.LogError("Unable to spawn weapon particles");
			}
		}
		AudioManager.sharedInstance.PlaySound("SFX/dalton_smash", true);
		// The target is checked again after the wait, since it may have been destroyed meanwhile.
		yield return new WaitForSeconds(1f);
		if (target)
		{
			// If the target holds both a soldier and a building, each takes the full damage.
			BaseSoldierAI soldier = target.GetComponentInChildren<SquadMemberAI>();
			if (soldier)
			{
				soldier.Takehit(leaderValues.finalDamage, eWeaponTypes.NONE, null, true, false);
			}
			Building building = target.GetComponentInChildren<Building>();
			if (building)
			{
				building.Takehit(leaderValues.finalDamage, null, eWeaponTypes.NONE, false);
			}
		}
		if (leaderSquadMember)
		{
			leaderSquadMember.StopSpecialAttack();
		}
	}
}
