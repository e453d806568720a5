using UnityEngine;
using System.Collections;

/// <summary>
/// One piece of a cluster bomb: it arcs from the drop point to a random spot within range and
/// explodes there, hurting enemy units and buildings in its splash range, then removes itself.
/// </summary>
public class MineShot : MonoBehaviour
{
	Vector3 m_StartPosition;
	Vector3 m_DestPosition;

	float m_SplashRange;
	int m_Damage;

	float m_FlightTime = 1f;
	float m_ArcHeight = 2f;

	internal void Init(Vector3 position, float range, float splashRange, int damage)
	{
		m_SplashRange = splashRange;
		m_Damage = damage;

		m_StartPosition = position;
		// A random heading and a distance between half and the full range.
		m_DestPosition = position + (Quaternion.Euler(0f, Random.Range(0f, 359f), 0f) * (Vector3.forward * Random.Range(range * 0.5f, range)));
		ToolKit.DropToGround(ref m_DestPosition, 50f, 0.025f);
		m_FlightTime = Random.Range(0.5f, 1.5f);

		transform.position = position;

		StopAllCoroutines();
		StartCoroutine(Fly());
	}

	IEnumerator Fly()
	{
		float elapsed = 0f;
		while (elapsed < m_FlightTime)
		{
			elapsed += Time.deltaTime;
			float t = Mathf.Clamp01(elapsed / m_FlightTime);
			Vector3 position = Vector3.Lerp(m_StartPosition, m_DestPosition, t);
			// A parabola that is 0 at both ends and m_ArcHeight in the middle.
			position.y += 4f * m_ArcHeight * t * (1f - t);
			transform.position = position;
			yield return null;
		}

		transform.position = m_DestPosition;

		new ExplosiveDamage(null, m_DestPosition, m_SplashRange, m_Damage,
		                    null, 1.0f, "SFX/explosion_0", true, true, -1, false);

		// The cluster bomb waits until every piece is destroyed.
		Destroy(gameObject);
	}
}
