/*
 * Leader talent that, 1.1 seconds after activation, applies a zombie-powder effect to each living
 * player soldier within range of the clicked point and attaches a timed particle to each. It then
 * spawns an area particle parented to the leader, plays a sound and ends the leader's special
 * attack. ActualAction stores the talent values and target, then either stops the special attack
 * at once for an invalid leader or starts the ProgressTalent coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ZombiePowder : TalentEffectBase
{
	private Vector3 m_PlayerClickTarget = Vector3.zero;
	private LeaderTalentValues TalentValues = new LeaderTalentValues();
	private List<BaseSoldierAI> m_SoldierList = BaseSoldierAI.PlayerInstances;
	/// <summary>
	/// Gathers each soldier the powder was applied to.
	/// </summary>
	private List<BaseSoldierAI> m_Nearby = new List<BaseSoldierAI>();

	public override void ActualAction (GameObject bearer, Vector3 target, LeaderTalentValues data)
	{
		TalentValues = data;
		m_PlayerClickTarget = target;
		leaderObject = bearer;
		// With an invalid leader no effect, particle or sound runs; only the special attack is
		// stopped.
		if(!IsLeaderValid())
		{
			if(leaderSquadMember != null)
			{
				leaderSquadMember.StopSpecialAttack();
			}
			
			return;
		}

		StartCoroutine(ProgressTalent());
	}

	private IEnumerator ProgressTalent()
	{
		// Soldiers are only checked after the delay, so those that move in or out of range
		// meanwhile are judged by their new position.
		yield return new WaitForSeconds(1.1f);

		if(m_SoldierList.Count > 0)
		{
			Object m_ZombiePowderTroop = Resources.Load("Particles/ZombiePowderParticleUnit");
			// Range is squared to match SqrDistance2D: range 5 gives 25, so a soldier 4 away (16)
			// is hit and one 6 away (36) is not.
			float m_TroopRangeSqr = TalentValues.range * TalentValues.range;
			for(int i = 0; i < m_SoldierList.Count; ++i)
			{
				BaseSoldierAI target = m_SoldierList[i];
				if(m_SoldierList[i] != null && m_SoldierList[i].isAlive && ToolKit.SqrDistance2D(m_PlayerClickTarget, target.transform.position) <= m_TroopRangeSqr)
				{
					if(m_ZombiePowderTroop)
					{
						GameObject m_TroopEffect = Instantiate(m_ZombiePowderTroop, target.transform.position, Quaternion.identity) as GameObject;
						m_TroopEffect.transform.parent = target.transform;
						m_TroopEffect.transform.position = Vector3.zero;
						if(m_TroopEffect)
						{
							// The particle is reparented to the soldier and reset to local zero so
							// it follows the soldier, and it is destroyed after the talent
							// duration.
							m_TroopEffect.transform.parent = m_SoldierList[i].transform;
							m_TroopEffect.transform.localPosition = Vector3.zero;
							m_TroopEffect.transform.localScale = Vector3.one;
							m_TroopEffect.transform.localRotation = Quaternion.identity;
							Destroy(m_TroopEffect, TalentValues.duration);
						}
						else { Debug.LogError("Unable to spawn unit particles"); }
					}
					
					// The effect is applied even when the particle asset failed to load.
					m_SoldierList[i].SetZombiePowderInc(TalentValues.baseDamage, TalentValues.receivedDamage, TalentValues.speedUp, TalentValues.duration);
					m_Nearby.Add(m_SoldierList[i]);
				}
			}
		}
		
		Object m_ZombiePowderLocation = Resources.Load("Particles/ZombiePowderParticleArea");
		if(m_ZombiePowderLocation)
		{
			GameObject m_LocationEffect = Instantiate(m_ZombiePowderLocation, m_PlayerClickTarget, Quaternion.identity) as GameObject;
			if(m_LocationEffect)
			{
				// Spawned at the click point but parented to the leader, so it moves with the
				// leader and lasts the talent duration.
				m_LocationEffect.transform.parent = this.leaderObject.transform;
				Destroy(m_LocationEffect, TalentValues.duration);
			}
			else { Debug.LogError("Unable to spawn Leader particles"); }
		}
		
		AudioManager.sharedInstance.PlaySound("SFX/witch_doctor_zombiepowder", true);
		
		// The special attack ends only after every effect is applied.
		if(leaderSquadMember != null)
		{
			leaderSquadMember.StopSpecialAttack();
		}
	}
}
