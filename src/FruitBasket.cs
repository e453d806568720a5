/*
 * Stores the leader and the talent values, then checks the leader; if it is valid, a coroutine
 * spawns Values.amount pooled pieces at the leader's position. Each piece gets a random rotation,
 * flies off and explodes on its own. One second after the launch sound the leader's special attack
 * is stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Leader talent that scatters m_Values.amount exploding pieces around the leader.
/// </summary>
public class FruitBasket : TalentEffectBase {
	
	GameObject m_PiecesPrefab;
	/// <summary>
	/// Collects every piece this component has launched, across calls; nothing here clears it.
	/// </summary>
	List<FruitBasketPieces> m_PiecesList = new List<FruitBasketPieces>();
	
	LeaderTalentValues m_Values = new LeaderTalentValues();
	
	public override void ActualAction(GameObject Leader , Vector3 Position , LeaderTalentValues Values)
	{
		m_PiecesPrefab = Resources.Load ( "Projectiles/FruitPiece" ) as GameObject;
		
		leaderObject = Leader;
		m_Values = Values;
		// Without a valid leader no pieces are launched and the special attack ends at once.
		if (!IsLeaderValid()){
			if (leaderSquadMember != null)
				leaderSquadMember.StopSpecialAttack();
			return;
		}
		StartCoroutine ( FruitBasketLaunch() );
	}
	
	IEnumerator FruitBasketLaunch()
	{
		if ( m_PiecesList != null )
		{
			for ( int i = 0 ; i < m_Values.amount ; ++i )
			{
				GameObject obj = (GameObject)ObjectPoolManager.CreatePooled (m_PiecesPrefab , leaderObject.transform.position , Quaternion.identity);
				if ( obj != null )
					obj.transform.rotation = Random.rotation;
					
				FruitBasketPieces piece = obj.GetComponent<FruitBasketPieces>();
				if ( piece == null )
				{
					// A prefab that lacks the piece component gets one added, so Go can still be
					// called.
					piece = obj.AddComponent<FruitBasketPieces>();
				}
		
				m_PiecesList.Add ( piece );
				piece.Go ( leaderObject , leaderObject.transform.position , m_Values.range , m_Values.area , m_Values.finalDamage );
			}
		}
		
		AudioManager.sharedInstance.PlaySound("SFX/dalton_smash", true);
		
		// The special attack ends after a fixed second, while pieces fly for 0.5 to 1.5 seconds,
		// so some may still be in the air.
		yield return new WaitForSeconds(1f);
		
		if ( leaderSquadMember != null )
			leaderSquadMember.StopSpecialAttack ();
	}
}
