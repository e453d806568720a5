/*
 * Casts a damaging area around a point for a caster. ActualAction checks the caster, stores the
 * talent values and starts the Action coroutine. Action first attaches timed particles to enemy
 * soldiers and buildings inside the radius, spawns an area effect and plays a sound. After a short
 * wait it deals damage to everything in range in repeated ticks until the duration ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CursedGround : TalentEffectBase {
	Vector3 _spawnPos = Vector3.zero;
	LeaderTalentValues _tv = new LeaderTalentValues();
	List<BaseSoldierAI> _enemyList;
	List<Building> _enemyBuildsList;

	/// <summary>
	/// Keeps the shared enemy soldier and building lists that Action scans on every pass.
	/// </summary>
	public CursedGround() {
		_enemyList = BaseSoldierAI.EnemyInstances;
		_enemyBuildsList = Building.AllInstances;
	}

	public override void ActualAction (GameObject caller, Vector3 spawnPos, LeaderTalentValues tv) {
		leaderObject = caller;
		_spawnPos = spawnPos;
		// An invalid caster still has its special attack stopped, so it is not left waiting on an
		// effect that never runs.
		if(!IsLeaderValid()) {
			if(leaderSquadMember)
				leaderSquadMember.StopSpecialAttack();
			return;
		}
		_tv = tv;
		_spawnPos = spawnPos;
		StartCoroutine(Action());
	}

	IEnumerator Action() {
		// Squaring the radius lets the checks compare against squared 2D distances: area 5 gives
		// 25, so a target 4 units away (16) is inside.
		float sqrArea = _tv.area * _tv.area;
		if(_enemyList.Count > 0) {
			Object particle = Resources.Load("Particles/CursedLandParticleUnit");
			for(int j = 0; j < _enemyList.Count; ++j) {
				BaseSoldierAI enemy = _enemyList[j];
				if(ToolKit.SqrDistance2D(_spawnPos, enemy.transform.position) <= sqrArea) { //if inside area
					if(particle) {
						GameObject o = Instantiate(particle, enemy.transform.position, Quaternion.identity) as GameObject;
						o.transform.parent = enemy.transform;
						o.transform.position = Vector3.zero;
						
						if(o) {
							o.transform.parent = enemy.transform;
							o.transform.localPosition = Vector3.zero;
							o.transform.localScale = Vector3.one;
							o.transform.localRotation = Quaternion.identity;
							
							// Each particle is destroyed after the talent duration, counted from
							// its spawn.
							Destroy(o, _tv.duration);
						} else { Debug.LogError("Unable to spawn unit particles"); }
						
					}
				}
			}
		}
		if(_enemyBuildsList.Count > 0) {
			Object particle = Resources.Load("Particles/CursedLandParticleUnit");
			for(int j = 0; j < _enemyBuildsList.Count; ++j) {
				Building building = _enemyBuildsList[j];
				if(ToolKit.SqrDistance2D(_spawnPos, building.transform.position) <= sqrArea) { //if inside area
					if(particle) {
						GameObject o = Instantiate(particle, building.transform.position, Quaternion.identity) as GameObject;
						o.transform.parent = building.transform;
						o.transform.position = Vector3.zero;
						
						if(o) {
							o.transform.parent = building.transform;
							o.transform.localPosition = Vector3.zero;
							o.transform.localScale = Vector3.one;
							o.transform.localRotation = Quaternion.identity;
							
							Destroy(o, _tv.duration);
						} else { Debug.LogError("Unable to spawn building particles"); }
					}
				}
			}
		}
		Object cursedGround = Resources.Load("Particles/CursedLandParticleArea");
		if(cursedGround) {
			GameObject o = Instantiate(cursedGround, _spawnPos, Quaternion.identity) as GameObject;
			
			if(o) {
				Destroy(o, _tv.duration);
			} else { Debug.LogError("Unable to spawn Leader particles"); }
			
		}
		AudioManager.sharedInstance.PlaySound("SFX/witch_doctor_cursedland", true);
		yield return new WaitForSeconds(1.1f);
		if(leaderSquadMember)
			leaderSquadMember.StopSpecialAttack();
		
		// The timer starts after the 1.1 second wait, so damage keeps ticking about 1.1 seconds
		// after the particles are gone.
		float endTime = Time.time + _tv.duration;
		float tick = 0.2f; //Time between dmg in seconds
		while(Time.time < endTime) {
			// Counting down means an entry removed during the pass does not make the loop skip the
			// next one.
			for(int t = _enemyList.Count-1; t >= 0; t--) {
				if(_enemyList[t] == null)
					continue;
				if (ToolKit.SqrDistance2D(_spawnPos, _enemyList[t].cachedTransform.position) <= sqrArea) {
					// Damage per tick is damage times 0.2, truncated to an int: 50 gives 10 and 12
					// gives 2.
					_enemyList[t].Takehit((int)(_tv.damage * tick), eWeaponTypes.NONE, leaderObject, true, false);
				}
			}
			for(int t = _enemyBuildsList.Count-1; t >= 0; t--) {
				if(_enemyBuildsList[t] == null)
					continue;
				if (ToolKit.SqrDistance2D(_spawnPos, _enemyBuildsList[t].cachedTransform.position) <= sqrArea) {
					_enemyBuildsList[t].Takehit((int)(_tv.damage * tick), leaderObject, eWeaponTypes.NONE, false);
				}
			}
			yield return new WaitForSeconds(0.2f);
		}
	}
}
