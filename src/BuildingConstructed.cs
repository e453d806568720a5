/*
 * Makes a new building or scaffold spring up into place. Awake records the resting position and
 * drops the object 10 units, and Update drives a damped spring back toward rest. After 2 seconds
 * the object snaps to rest and the component removes itself, while Start plays a sound chosen by
 * isScaffold.
 */
using System;
using UnityEngine;

public class BuildingConstructed : MonoBehaviour
{
	private Vector3 m_originalPosition;

	private float m_velocity;

	public bool isScaffold;

	private float m_stiffnessCoef = 128f;

	private float m_viscosityCoef = 10f;

	private float m_time = 2f;

	private void Awake()
	{
		if (base.gameObject != null)
		{
			// Any position above 18 is replaced by a fixed point before it is recorded as the
			// resting position.
			if (base.transform.position.y > 18f)
			{
				base.transform.position = new Vector3(3.713f, 12.05f, 15.279f);
			}
			this.m_originalPosition = base.gameObject.transform.position;
			Vector3 position = base.gameObject.transform.position;
			position.y -= 10f;
			base.gameObject.transform.position = position;
			this.m_velocity = 0f;
			this.m_time = 2f;
		}
	}

	private void Start()
	{
        if (isScaffold)
        {
            AudioManager.sharedInstance.PlaySound("construction_short_01", true);
        }
        else
        {
            AudioManager.sharedInstance.PlaySound("SFX/building_ready", true);
        }
	}

	private void Update()
	{
		Vector3 position = base.gameObject.transform.position;
		float offset = position.y - this.m_originalPosition.y;
		// Damped spring: acceleration = −128·offset − 10·velocity. On the first frame the offset
		// is −10 and the velocity 0, giving an acceleration of 1280; at deltaTime 0.02 the
		// velocity becomes 25.6 and the step 0.512.
		float acceleration = offset * -this.m_stiffnessCoef - this.m_velocity * this.m_viscosityCoef;
		this.m_velocity += acceleration * Time.deltaTime;
		float step = this.m_velocity * Time.deltaTime;
		this.m_time -= Time.deltaTime;
		// When the timer runs out, the object is placed exactly at rest and only this component is
		// destroyed, not the game object.
		if (this.m_time < 0f)
		{
			base.gameObject.transform.position = this.m_originalPosition;
			this.m_velocity = 0f;
			UnityEngine.Object.Destroy(this);
		}
		else
		{
			position.y += step;
			base.gameObject.transform.position = position;
		}
	}
}
