/*
 * Shields player soldiers near a leader for a set time. ActualAction stores the leader and talent
 * values, then adds particles to soldiers in range and an aura to the leader. It plays a sound and
 * starts Execute, which reapplies damage mitigation once per second and resets every soldier at
 * the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShieldOthers : TalentEffectBase
{
	private LeaderTalentValues skillValues = new LeaderTalentValues();

	private List<BaseSoldierAI> soldierInstances = BaseSoldierAI.PlayerInstances;

	public override void ActualAction(GameObject objectReceiveSkill, Vector3 hitPos, LeaderTalentValues skillValues)
	{
		this.leaderObject = objectReceiveSkill;
		// Execute reads range and duration from this field, so it is assigned before the coroutine
		// starts.
		this.skillValues = skillValues;

		if(!IsLeaderValid())
		{
			if(leaderSquadMember)
				leaderSquadMember.StopSpecialAttack();

			return;
		}

		if(soldierInstances.Count > 0) {
			Object particle = Resources.Load("Particles/ShieldothersParticleUnit");
			for(int i = 0; i < soldierInstances.Count; i++) {
				BaseSoldierAI soldier = soldierInstances[i];
				// Comparing squared values skips a square root: range 5 admits soldiers up to
				// squared 2D distance 25.
				float range = skillValues.range * skillValues.range;
				if(ToolKit.SqrDistance2D(leaderObject.transform.position, soldier.transform.position) <= range) {
					//spawn particles effect
					if(particle) {
						GameObject newParticleObject = Instantiate(particle, soldier.transform.position, Quaternion.identity) as GameObject;
						newParticleObject.transform.parent = soldier.transform;
						newParticleObject.transform.position = Vector3.zero;
						if(newParticleObject) {
							newParticleObject.transform.parent = soldierInstances[i].transform;
							newParticleObject.transform.localPosition = Vector3.zero;
							newParticleObject.transform.localScale = Vector3.one;
							newParticleObject.transform.localRotation = Quaternion.identity;
							Destroy(newParticleObject, skillValues.duration);
						}
						else
							Debug.LogError("Unable to spawn unit particles");
					}
				}
			}
		}

		Object aura = Resources.Load("Particles/ShieldothersParticleLeader");
		if(aura) {
			GameObject newAuraObject = Instantiate(aura, leaderObject.transform.position, Quaternion.identity) as GameObject;
			if(newAuraObject) {
				newAuraObject.transform.parent = objectReceiveSkill.transform;
				Destroy(newAuraObject, skillValues.duration);
			}
			else
				Debug.LogError("Unable to spawn Leader particles");
		}

		AudioManager.sharedInstance.PlaySound("SFX/brewmaster_shield");

		StartCoroutine(Execute());

		if(leaderSquadMember)
			leaderSquadMember.StopSpecialAttack();

	}

	private IEnumerator Execute() {

		// Example: duration 5 started at time 10 ticks near 10, 11, 12, 13 and 14, then exits and
		// resets all soldiers.
		float endTime = Time.time + skillValues.duration;
		float rangeSquared = skillValues.range * skillValues.range;

		if(soldierInstances.Count > 0) {
			while(Time.time < endTime) {

				for(int index = 0; index < soldierInstances.Count; index++) {
					// Distance is rechecked each tick against the leader's current position, so
					// soldiers who walk out of range lose mitigation at the next tick.
					if(ToolKit.SqrDistance2D(leaderObject.transform.position, soldierInstances[index].transform.position) <= rangeSquared) {
						soldierInstances[index].SetMitigate(skillValues.receivedDamage, true);
					}
					else
						soldierInstances[index].SetMitigate(1, false);

				}
				yield return new WaitForSeconds(1);
			}

			// Every soldier goes back to factor 1 with mitigation off, including those never in
			// range.
			for(int index = 0; index < soldierInstances.Count; index++)
				soldierInstances[index].SetMitigate(1, false);
		}
	}
}
