using UnityEngine;

/// <summary>
/// Projectile that flies an arc from where it was spawned to the point its target stood on when the
/// target was set, and explodes there. Subclasses decide what the explosion does.
/// </summary>
public abstract class BallisticProjectile : MonoBehaviour
{
	public GameObject Instigator;

	protected int damage;
	protected float splashRadius;
	protected bool damagePlayerUnits;
	protected bool damageBuildings;
	protected Vector3 finalTargetPosition;

	/// <summary>
	/// Ground speed in units per second.
	/// </summary>
	public float Speed = 8f;

	/// <summary>
	/// Height of the arc above the straight line between start and target.
	/// </summary>
	public float Height = 2f;

	private GameObject m_target;
	private Transform m_Transform;
	private Vector3 m_StartPosition;
	private float m_FlightTime;
	private float m_Elapsed;
	private bool m_Flying;
	private bool m_Exploded;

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

	public int Damage
	{
		get { return damage; }
		set { damage = value; }
	}

	public float SplashRadius
	{
		get { return splashRadius; }
		set { splashRadius = value; }
	}

	public bool DamagePlayerUnits
	{
		get { return damagePlayerUnits; }
		set { damagePlayerUnits = value; }
	}

	public bool DamageBuildings
	{
		get { return damageBuildings; }
		set { damageBuildings = value; }
	}

	/// <summary>
	/// Setting the target fixes the landing point and starts the flight from the current position.
	/// A null target removes the projectile.
	/// </summary>
	public GameObject Target
	{
		get { return m_target; }
		set
		{
			m_target = value;
			if (m_target == null)
			{
				Object.Destroy(base.gameObject);
				return;
			}
			finalTargetPosition = m_target.transform.position;
			m_StartPosition = cachedTransform.position;
			m_Elapsed = 0f;
			m_Flying = true;
		}
	}

	protected virtual void Update()
	{
		if (!m_Flying || m_Exploded)
		{
			return;
		}

		// The flight time is taken each frame, so a Speed set after the target still applies.
		float groundDistance = ToolKit.Distance2D(m_StartPosition, finalTargetPosition);
		m_FlightTime = (Speed > 0f) ? (groundDistance / Speed) : 0f;
		m_Elapsed += Time.deltaTime;

		float t = (m_FlightTime > 0f) ? Mathf.Clamp01(m_Elapsed / m_FlightTime) : 1f;
		Vector3 position = Vector3.Lerp(m_StartPosition, finalTargetPosition, t);
		// A parabola that is 0 at both ends and Height in the middle.
		position.y += 4f * Height * t * (1f - t);

		Vector3 direction = position - cachedTransform.position;
		if (direction.sqrMagnitude > 0.0001f)
		{
			cachedTransform.rotation = Quaternion.LookRotation(direction);
		}
		cachedTransform.position = position;

		if (t >= 1f)
		{
			m_Exploded = true;
			Explode();
		}
	}

	protected abstract void Explode();
}
