/*
 * Heals player soldiers around a target point over time. ActualAction spends one charge, reads
 * heal per second and duration from UnitManager, shows a duration bar, attaches a particle to each
 * soldier in range and starts HealAllies. HealAllies then heals whoever is within range every half
 * second until the duration ends. Both methods share explosionCenter, soldiersList and the two
 * power values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GangBottleOfGrog : PlaceableItem
{
	// power up variables
	private int healTickHeartsAmount;
	private float powerUpDuration;
	List< BaseSoldierAI > soldiersList = null;
	Vector3 explosionCenter;

	public override void ActualAction( Vector3 a_position ) 
	{
		MissionManager.Instance.UseConsumable( PowerupType.GangBottleOfGrog, 1 );		

		// Abs makes the per-second heal non-negative whatever sign the configured value has.
		healTickHeartsAmount = Mathf.Abs( UnitManager.Instance.GetUnitConsumablePower_STUN(PowerupType.GangBottleOfGrog) );
		powerUpDuration = UnitManager.Instance.GetUnitConsumablePower_ENRAGE(PowerupType.GangBottleOfGrog);	
		
		GameObject effect = null;
		float sqrRange = (m_Range * m_Range);		
		explosionCenter = a_position;
		
		CallDurationBar(a_position, Vector3.zero, powerUpDuration);
		Object unitEffect = Resources.Load("Particles/GrogParticleUnit");
		
		soldiersList = BaseSoldierAI.PlayerInstances;
		
		if( soldiersList.Count > 0 )
		{
			foreach( BaseSoldierAI battleUnit in soldiersList )
			{
				// Range uses squared 2D distance, so height is ignored and no square root is
				// needed.
				if( ToolKit.SqrDistance2D(explosionCenter,battleUnit.transform.position) <= sqrRange )
				{
					if( unitEffect )
					{
						effect = Object.Instantiate(unitEffect,  battleUnit.transform.position , Quaternion.identity ) as GameObject;
				
						if( effect )
						{
							// Parenting makes the effect follow the soldier. It is destroyed when
							// the powerup ends.
							effect.transform.parent = battleUnit.transform;
							effect.transform.localPosition = Vector3.zero;
							effect.transform.localScale = Vector3.one;
							effect.transform.localRotation =Quaternion.identity;

							Destroy(effect, powerUpDuration);
						}
						else
							Debug.LogError("Unable to spawn unit particles");
					}	
				}
			}
		}
		
		Object explosionArea = Resources.Load("Particles/GangItems/GangHealParticleArea");
		if ( explosionArea ) 
		{
			
			GameObject explosion = Object.Instantiate(explosionArea, a_position, Quaternion.identity) as GameObject;
			if ( explosion ) 
			{
				Destroy(explosion, powerUpDuration);
			}
		}
		
		AudioManager.sharedInstance.PlaySound( "SFX/gang_heal", true );


		StartCoroutine(HealAllies());
	}

	IEnumerator HealAllies()
	{
		float endTime = Time.time + powerUpDuration; // End Time
		float tickRate = 0.5f;

		// The heal value is per second, so each 0.5 s tick gets half and the fraction is carried
		// over. For example, 3 hearts per second gives 1.5 per tick, applied as 1, 2, 1, 2.
		float healAmount = (healTickHeartsAmount * tickRate);
		float healCarried = 0f;
		float sqrRange = (m_Range * m_Range);
		
		if( soldiersList.Count <= 0 )
			yield break;

		while( Time.time < endTime )
		{
			healCarried += healAmount;
			int healThisTick = (int) healCarried;
			healCarried -= healThisTick;
			for( int i = 0;i < soldiersList.Count; ++ i )
			{
				// Range is checked again every tick, so soldiers who walk in or out start or stop
				// being healed.
				if( ToolKit.SqrDistance2D(explosionCenter,soldiersList[i].transform.position) <= sqrRange )
				{
					soldiersList[i].AddHitpoints( healThisTick );
				}
			}

			yield return new WaitForSeconds(tickRate);
		}

		yield break;
	}


}
