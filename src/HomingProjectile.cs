using UnityEngine;

/// <summary>
/// Projectile that follows a moving target after Shoot and deals its damage once on arrival. It
/// removes itself when the target is gone, dead or destroyed.
/// </summary>
public class HomingProjectile : MonoBehaviour
{
	public GameObject Instigator;
	public int Damage;
	public Transform Target;

	private Transform m_Transform;
	private BaseSoldierAI m_UnitTarget;
	private Building m_BuildingTarget;
	private float m_Speed;
	private float m_Offset;
	private bool m_Shot;

	public Transform cachedTransform
	{
		get
		{
			if (!m_Transform)
			{
				m_Transform = base.transform;
			}
			return m_Transform;
		}
	}

	/// <summary>
	/// Starts the flight at speed units per second, aiming offset units above the target's pivot.
	/// </summary>
	public void Shoot(float speed = 10f, float offset = 0f)
	{
		if (Target == null)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		m_Speed = speed;
		m_Offset = offset;
		m_UnitTarget = Target.GetComponent<BaseSoldierAI>();
		m_BuildingTarget = Target.GetComponent<Building>();
		cachedTransform.LookAt(AimPoint());
		m_Shot = true;
	}

	private Vector3 AimPoint()
	{
		return Target.position + Vector3.up * m_Offset;
	}

	private void Update()
	{
		if (!m_Shot)
		{
			return;
		}
		if (Target == null || ((bool)m_UnitTarget && !m_UnitTarget.isAlive) || ((bool)m_BuildingTarget && m_BuildingTarget.Destroyed))
		{
			Object.Destroy(base.gameObject);
			return;
		}

		Vector3 aim = AimPoint();
		Vector3 position = cachedTransform.position;
		float step = m_Speed * Time.deltaTime;
		// Arrival is when this frame's step reaches the aim point, so a fast projectile cannot
		// overshoot it.
		if (Vector3.Distance(position, aim) <= Mathf.Max(step, 0.5f))
		{
			cachedTransform.position = aim;
			HitTarget();
			return;
		}
		cachedTransform.LookAt(aim);
		cachedTransform.position = position + cachedTransform.forward * step;
	}

	private void HitTarget()
	{
		m_Shot = false;
		if (m_UnitTarget != null)
		{
			m_UnitTarget.Takehit(Damage, eWeaponTypes.ARROW, Instigator, true, false);
		}
		else if (m_BuildingTarget != null)
		{
			m_BuildingTarget.Takehit(Damage, Instigator, eWeaponTypes.ARROW, false);
		}
		Object.Destroy(base.gameObject);
	}
}
