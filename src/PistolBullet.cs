/*
 * Moves a projectile that homes in on a GameObject and damages it on arrival. Setting Target aims
 * the bullet and caches the target's BaseSoldierAI and Building components. Each Update re-aims at
 * the target's current position and moves forward at bulletSpeed units per second. Within 0.5
 * units the bullet hits. It destroys itself if the target is gone, dead or destroyed, or if it
 * reaches height 0. HitTarget applies Damage as an ARROW hit and then destroys the bullet.
 */
using UnityEngine;

public class PistolBullet : MonoBehaviour
{
	public GameObject Instigator;
	private Vector3 m_vectormove_target;
	private GameObject m_target;
	protected BaseSoldierAI unitTarget;
	protected Building buildingTarget;
	private int m_damage;
	private bool m_bDamagePlayerUnits;
	private Transform m_Transform;
	private float bulletSpeed;

	public int Damage
	{
		get
		{
			return m_damage;
		}
		set
		{
			m_damage = value;
		}
	}

	public bool DamagePlayerUnits
	{
		get
		{
			return m_bDamagePlayerUnits;
		}
		set
		{
			m_bDamagePlayerUnits = value;
		}
	}

	public Transform cachedTransform
	{
		get
		{
			// Fetches the Transform on first use and keeps it, so each frame avoids another
			// transform lookup.
			if (!m_Transform)
			{
				m_Transform = base.transform;
			}
			return m_Transform;
		}
	}

	public GameObject Target
	{
		get
		{
			return m_target;
		}
		set
		{
			m_target = value;
			// Assigning null destroys the bullet at once instead of leaving it without a target.
			if (m_target != null)
			{
				m_vectormove_target = m_target.transform.position;
				cachedTransform.LookAt(m_vectormove_target);
				unitTarget = m_target.GetComponent<BaseSoldierAI>();
				buildingTarget = m_target.GetComponent<Building>();
			}
			else
			{
				Object.Destroy(base.gameObject);
			}
		}
	}

	public PistolBullet()
	{
		// 20 units per second, roughly 0.33 units per frame at 60 frames per second.
		bulletSpeed = 20f;
	}

	private void Update()
	{
		if (m_target == null)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			if ((bool)unitTarget && !unitTarget.isAlive)
			{
				Object.Destroy(base.gameObject);
				return;
			}
			if ((bool)buildingTarget && buildingTarget.Destroyed)
			{
				Object.Destroy(base.gameObject);
				return;
			}
			Transform transform = cachedTransform;
			m_vectormove_target = m_target.transform.position;
			transform.LookAt(m_vectormove_target);
			transform.position += transform.forward * bulletSpeed * Time.deltaTime;
			float num = Vector3.Distance(transform.position, m_vectormove_target);
			// Distance is checked after moving, so a bullet that comes within 0.5 units on this
			// frame hits on the same frame.
			if (num <= 0.5f)
			{
				HitTarget();
			}
			else if (transform.position.y <= 0f)
			{
				Object.Destroy(base.gameObject);
			}
		}
	}

	private void HitTarget()
	{
		// A unit component takes precedence; if the target has both, only the unit is damaged.
		if (unitTarget != null)
		{
			unitTarget.Takehit(Damage, eWeaponTypes.ARROW, Instigator, true, false);
		}
		else if (buildingTarget != null)
		{
			buildingTarget.Takehit(Damage, Instigator, eWeaponTypes.ARROW, false);
		}
		Object.Destroy(base.gameObject);
	}
}
