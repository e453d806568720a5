/*
 * Steers a ship each frame toward a rally point that Move sets. The ship eases its speed and turn
 * rate within configured intervals, turning either directly or toward a preferred side. A sine
 * pitch and a roll that follows yaw change are layered on top. Movement stops while Incapacitated,
 * but the pitch and roll still run.
 */
using UnityEngine;

public class ShipMove : MonoBehaviour
{

	[System.Serializable]
	public class ShipMovingConfig
	{
		public Interval angle;
		public Interval speed;
		public float acceleration = 10f;
		public float friction = 0.1f;
		public float speedLimitRatio = 1.75f;
	}

	public ShipMovingConfig config;

	private Vector3 lastPosition = Vector3.zero;
	private float currAngle;
	private float currSpeed;
	private int sideDirection;
	private RallyPoint rallyPoint;
	public float slow = 1f;

	private float timer_shipswave;

	public	bool			Incapacitated;

	void Awake()
	{

		// A random starting phase in 0 to 2π keeps several ships from bobbing in sync.
		timer_shipswave = Random.Range(0f, 1f) * Mathf.PI*2f;
		rallyPoint = RallyPoint.Create(transform, 3f);
		
 		currSpeed = config.speed.min;
	}

	void Update()
	{
		float deltaTime = Time.deltaTime;
		Moving(deltaTime);
	}

	public void Move(Vector3 dest, int side)
	{
		sideDirection = side;
		rallyPoint.transform.position = dest;
	}

	public void Stay()
	{
		currSpeed = 0f;
		currAngle = 0f;
	}

	
	private void Moving(float deltaTime)
	{
		Quaternion prevRotation = transform.rotation;

		if(Incapacitated == false)
		{
			rallyPoint.transform.LookAt(transform.position);
			rallyPoint.Inverse();

			// Inside a radius that grows with current speed, dir becomes -1 so speed and turn rate
			// ease down as the ship arrives.
			int dir = Utils.IsDistanceLow(rallyPoint.transform.position, transform.position, currSpeed * config.acceleration * 0.5f)?-1:1;
			
			currSpeed = config.speed.Lerp(deltaTime, config.acceleration, dir);
			currAngle = config.angle.Lerp(deltaTime, config.acceleration, dir) * deltaTime * slow;
			// The 1.25 factor scales the eased speed before it becomes this frame's displacement.
			Vector3 velocity = transform.forward * (currSpeed * 1.25f) + lastPosition;
			velocity = velocity * deltaTime;
			
			if (sideDirection == 0)
			{
				transform.rotation = Quaternion.Lerp(transform.rotation, rallyPoint.transform.rotation, currAngle);
			}
			else
			{
				//Determine rotating side
				Vector3 dirCenter = transform.forward;
				// Rotates the rally point's forward by the ship's heading angle from world
				// forward, giving the destination's direction relative to the ship's own heading.
				Vector3 dirDest = (Quaternion.AngleAxis (Mathf.Sign(dirCenter.x) * Vector3.Angle(transform.forward, Vector3.forward), Vector3.down)) * rallyPoint.transform.forward;
				
				// Side 1 expects the destination on the positive x side, any other nonzero side on
				// the negative side. Otherwise the ship keeps turning at the minimum rate in
				// sideDirection's sign.
				if ( (sideDirection == 1 && dirDest.x >= 0) || (sideDirection != 1 && dirDest.x <= 0) )
				{
					transform.rotation = Quaternion.Lerp(transform.rotation, rallyPoint.transform.rotation, currAngle);
				}
				else
				{
					//Rotating in my desired direction
					currAngle = config.angle.min * deltaTime;
					transform.Rotate(new Vector3(0f, sideDirection * currAngle, 0f));
				}
			}
			
			transform.position += velocity;
		}	
		float swave = shipswave();

		Quaternion rotation = transform.rotation;

		Vector3 subangle = rotation.eulerAngles - prevRotation.eulerAngles;

		float dif = subangle.y;

		// Roll follows this frame's yaw change: 0.02 degrees times 500 is 10, clamped to ±20. Z
		// then moves toward it at 10 degrees per second.
		float knockback = Mathf.Clamp(dif * 500f, -20f, 20f);
		float z = Mathf.MoveTowardsAngle(transform.eulerAngles.z,  knockback, Time.deltaTime * 10f);


		transform.eulerAngles = new Vector3(swave, transform.eulerAngles.y, z);
	}

	public bool ReachedDestination(float Precision = 1f) 
	{ 
		return Vector3.Distance(transform.position, rallyPoint.transform.position) < Precision;
	}

	private float shipswave()
	{

		float amplitudePitch = 3f;
		timer_shipswave += Time.deltaTime;
		// Wrapping keeps the phase within one period, so the pitch stays a smooth sine between -3
		// and 3 degrees.
		while (timer_shipswave > Mathf.PI*2.0f)
		{
			timer_shipswave -= Mathf.PI*2.0f;
		}
		float pitch = amplitudePitch * Mathf.Sin(timer_shipswave);

		return pitch;
	}

}
