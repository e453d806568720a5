/*
 * Flies one piece in an arc from a start point to a random spot around it, then creates an
 * ExplosiveDamage there and destroys the piece a second later. Go sets all the flight values and
 * starts the StartMovement coroutine, which moves the piece each frame until its time runs out.
 */
using UnityEngine;
using System.Collections;

public class FruitBasketPieces : MonoBehaviour {

	GameObject		m_ExplosionPrefab;
	GameObject		m_Leader;
	
	Vector3			m_DestVector;
	
	float			m_Area;
	float			m_Range;
	int				m_FinalDamage;
	
	float			m_AngleReduction = 10f;
	float			m_Timer = 1f;
	float			m_CurrentTime;
		
	float			m_StartSpeed;
	float			m_ConstantSpeed;
	
	internal void Go ( GameObject Leader , Vector3 Position , float Range , float Area , int FinalDamage)
	{
		m_ExplosionPrefab = Resources.Load ( "Particles/Explosions/Explosion03_Prefab" ) as GameObject;
		m_Leader = Leader;
		
		m_Range = Range;
		m_Area = Area;
		m_FinalDamage = FinalDamage;
		
		// Turns a flat 45-degree unit vector by a random yaw and scales it to between half and all
		// of Range, so a Range of 10 lands the target 5 to 10 units away at the same height.
		m_DestVector = Position + ( Quaternion.Euler(0f , Random.Range(0f,359f) , 0f) * ( new Vector3(1f,0f,1f).normalized * Random.Range(m_Range/2,m_Range)) );
		m_Timer = Random.Range (0.5f , 1.5f);
		
		transform.position = Position;
		m_CurrentTime = 0;
		
		float distance = Vector3.Distance(Position, m_DestVector);
		// With this forward speed the piece covers the horizontal distance in exactly m_Timer; for
		// example, 6 units over 1.2 seconds gives 5 units per second.
		m_ConstantSpeed = distance/m_Timer;
		// Upward speed starts at 0.5*10*t and falls by 10 per second; with t = 1 it starts at 5
		// and ends at -5, making an arc.
		m_StartSpeed = 0.5f* m_AngleReduction * m_Timer;
		
		// Facing a level target keeps local up equal to world up, so the y term in StartMovement
		// is pure height and z moves toward the target.
		transform.rotation = Quaternion.LookRotation( m_DestVector - Position); 
		
		StartCoroutine( StartMovement () );
	}
	
	
	IEnumerator StartMovement ()
	{
		while ( m_CurrentTime < m_Timer )
		{
			transform.Translate (0, ( m_StartSpeed - (m_AngleReduction * m_CurrentTime) ) * Time.deltaTime , m_ConstantSpeed * Time.deltaTime , Space.Self );
			m_CurrentTime += Time.deltaTime;
			yield return null;
		}
		
		// The blast goes off where the last frame leaves the piece, which can differ slightly from
		// m_DestVector.
		new ExplosiveDamage(m_Leader, 
		gameObject.transform.position, 
		m_Area, 
		m_FinalDamage, 
		m_ExplosionPrefab, 
		1f, 
		"SFX/explosion_0"
		);
		
		Destroy(gameObject, 1f);
	}
}
