/*
 * Drops a bomb that splits into pieces. ActualAction reads damage, the piece prefab and splash
 * range, spends one charge and plays drop effects. Two seconds later, DropExplosion damages the
 * area around hitPos and DoSmallBombs spawns pooled MineShot pieces, each set up with hitPos,
 * m_Range, splash range and piece damage. CleanUpMines removes destroyed entries from the piece
 * list until it is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GangClusterBomb : PlaceableItem
{
	public int ArtillyShells = 5;
	
	int baseDamage = 1;
	float clusterBombSplashRange = 2.5f;
	GameObject droppedObject;	
	GameObject clusterBombPiecePrefab;

	List<MineShot> mineShotList = new List<MineShot>();
	
	public override void ActualAction( Vector3 a_position ) 
	{
		baseDamage = UnitManager.Instance.GetUnitConsumablePower_STUN(PowerupType.GangClusterBomb);
		clusterBombPiecePrefab = Resources.Load("Misc/ClusterBomb01_Prefab") as GameObject;
		// The splash range is read from the piece type, and DropExplosion also uses it for the
		// main blast.
		clusterBombSplashRange = UnitManager.Instance.GetUnitConsumableRange(PowerupType.GangClusterBombPiece);	
		
		MissionManager.Instance.UseConsumable( PowerupType.GangClusterBomb, 1 );

		hitPos = a_position;
		
		Object dropexplosionArea = Resources.Load("Particles/GangItems/GangClusterDropParticle") as GameObject;
		if ( dropexplosionArea )
		{
			GameObject explosion = Object.Instantiate(dropexplosionArea,a_position, Quaternion.identity) as GameObject;
			if ( explosion ) 
			{
				Destroy(explosion, 10);
			}
		}
		
		AudioManager.sharedInstance.PlaySound( "SFX/gang_clusterbomb", true );
		
		// Invoke finds methods by their string name, so renaming DropExplosion or DoSmallBombs
		// silently stops them from running.
		Invoke("DropExplosion",2);
		Invoke("DoSmallBombs",2);

		StartCoroutine(CleanUpMines());
	}
	
	void DropExplosion()
	{
		// This makes the bomb do damage to enemies close by
		new ExplosiveDamage(null, hitPos, clusterBombSplashRange, baseDamage,
				            droppedObject, 1.0f, null, true, true, -1, false);
	}
	
	void DoSmallBombs()
	{
		// The piece count is the ENRAGE value of the main bomb, while damage is the STUN value of
		// the piece type.
		ArtillyShells = UnitManager.Instance.GetUnitConsumablePower_ENRAGE(PowerupType.GangClusterBomb);
		int damage = UnitManager.Instance.GetUnitConsumablePower_STUN(PowerupType.GangClusterBombPiece);
		
		if( mineShotList != null )
		{
			if( clusterBombPiecePrefab != null )
			{	
				for( int i = 0; i < ArtillyShells; i ++ )
				{
					// Spawn Object
					GameObject mineShotObj = ObjectPoolManager.CreatePooled( clusterBombPiecePrefab , hitPos , Quaternion.identity );
					if(mineShotObj != null)
					{
						// Each piece gets a random rotation, but MineShot.Init receives the same
						// hitPos and ranges for every piece.
						mineShotObj.transform.rotation = Random.rotation;
					}

					// Get or add a MineShot
					MineShot mineShot = mineShotObj.GetComponent<MineShot>();
					if( mineShot == null )
						mineShot = mineShotObj.AddComponent<MineShot>();

					mineShotList.Add(mineShot);
				
					// Setup MineShot
					mineShot.Init( hitPos , m_Range, clusterBombSplashRange, damage );
				}
				
			}
			
		}
	}

	IEnumerator CleanUpMines()
	{
		yield return new WaitForSeconds( 3 );

		// The 3 s wait lets DoSmallBombs, invoked at 2 s, fill the list first. Destroyed pieces
		// compare equal to null under Unity's ==, and they are removed back to front so RemoveAt
		// skips no entry.
		while( mineShotList.Count > 0 || this == null )
		{
			yield return new WaitForSeconds( 0.5f );

			// Remove any NULL
			for( int i = mineShotList.Count - 1; i>=0; -- i)
			{
				if( mineShotList[i] == null)
					mineShotList.RemoveAt(i);
			}
		}

		// Clean the list if all the items are destroyed
		mineShotList.Clear();

		yield break;
	}
	
}
