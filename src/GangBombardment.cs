/*
 * Drops a delayed barrage of shells around the targeted point. ActualAction spends one charge,
 * stores hitPos, plays an area effect and starts SpawnExplosions. SpawnExplosions waits, reads
 * damage and shell count from UnitManager, shows a duration bar and fires one ExplosiveDamage per
 * shell at a random offset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GangBombardment : PlaceableItem
{
	public int ArtillyShells = 5;
	
	public override void ActualAction( Vector3 a_position ) 
	{
		MissionManager.Instance.UseConsumable( PowerupType.GangBombardment, 1 );
		
		hitPos = a_position;
		
		Object explosionArea = Resources.Load("Particles/GangItems/GangBombardmentParticleArea");
		if ( explosionArea ) 
		{
			Quaternion quat = Quaternion.identity;
			GameObject explosion = Object.Instantiate(explosionArea, a_position, quat) as GameObject;
			if ( explosion ) 
			{
				Destroy(explosion, 8);
			}
		}

		StartCoroutine(SpawnExplosions());
	}


	IEnumerator SpawnExplosions()
	{
		yield return new WaitForSeconds(Random.Range(0.75f, 2));

		int damage = UnitManager.Instance.GetUnitConsumablePower_STUN(PowerupType.GangBombardment);
		// The shell count comes from the ENRAGE power value and replaces the inspector default of
		// 5.
		ArtillyShells = (int) UnitManager.Instance.GetUnitConsumablePower_ENRAGE(PowerupType.GangBombardment);

		GameObject shockWave = Resources.Load("Particles/GangItems/GangBombardmentParticle") as GameObject;
		
		List<float> list = new List<float>();
		float time = 0;
		time += Random.Range(0.75f, 2);
		
		// Delays are drawn up front so the duration bar can show their sum. For example, 5 shells
		// of 0.4 s plus a first draw of 1 s gives a 3 s bar.
		for(int i = 0; i < ArtillyShells; ++i)
		{
			float artillyShellTime = Random.Range(0.35f, 0.5f);
			time += artillyShellTime;
			list.Add(artillyShellTime);
		}

		CallDurationBar(hitPos, Vector3.zero, time);
		
		for( int i = 0; i < ArtillyShells; ++i)
		{ 
			yield return new WaitForSeconds(list[i]);
			
			// The offset has length r·√2 for a random r up to m_Range, so shells can land about
			// 1.41·m_Range away. Random.Range(0,359) with ints yields whole degrees from 0 to 358.
			Vector3 effectVector = (new Vector3(1,0,1) * Random.Range(0,m_Range));
			Vector3 effect = Quaternion.Euler(0, Random.Range(0,359), 0) * effectVector;

			
			Vector3 newPos = hitPos + effect;

			new ExplosiveDamage(null, newPos, 1.8f, damage,
				                shockWave, 1.0f, "SFX/gang_bombardment", true, true, -1, false);
		}

		yield break;
	}
}
