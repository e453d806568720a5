/*
 * A tappable seagull that exists only on enemy stronghold levels and is destroyed on any other
 * level. With StrictFollow and a path, movement is handed to the path's follower; otherwise a
 * coroutine steers the bird from waypoint to waypoint and restarts the route once it passes the
 * last one. Respawn hides the renderer and collider and sets a wake-up time, and WakeFromSleep
 * shows them again. A tap on a visible, awake bird may give a seagull reward.
 */
using UnityEngine;
using System.Collections;

public class BirdAI : TappableAnimal
{
	[Tooltip("Spawn the bird on a random waypoint instead of the first one")]
	public bool randomStartPoint = true;

	public ShipPathCreator path;
	[Tooltip("If true the object follow the path strictly. \nOtherwise only tries to target the waypoints using steering behaviour.")]
	public bool StrictFollow;
	[Tooltip("Rotation speed when using steering behaviour")]
	public float RotationSpeed = 5.0f;
	[Tooltip("Pick next waypoint when it gets closer than this distance.\nOnly used when using steering behaviour")]
	public float PickNextWaypointDistance = 2;
	[Tooltip("Move speed")]
	public float MoveSpeed = 2.0f;
	
	/// <summary>
	/// Index of the waypoint being steered toward; the waypoint before it (nextWaypoint-1) is the
	/// start of the current segment, so the index stays at least 1.
	/// </summary>
	int nextWaypoint = 1;
	Renderer _renderer;
	
	[HideInInspector]
	public Renderer cachedRenderer
	{
		get
		{
			if ( !_renderer )
			{
				_renderer = GetComponentInChildren<Renderer>();
			}
			return _renderer;
		}
	}
	
	public override void Start()
	{
		base.Start();
		if ( GameManager.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD )
		{
			UnityEngine.Object.Destroy(gameObject);
			return;
		}
		
		if(StrictFollow && path)
		{
			ShipPathCreator.ShipPathFollower follower = path.AddFollower(cachedGameObject);
			if ( null != follower )
			{
				follower.speed = MoveSpeed;
			}
		}else
		{
			StartCoroutine(NotStrictFollow());
		}
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		// Only strict followers were registered with the path, so only they are removed from it.
		if(StrictFollow)
		{
			if(path)
			{
				path.RemoveFollower(cachedGameObject);
			}
		}
	}
	
	public override void OnPress()
	{
		// Taps are ignored before the wake-up time and while the bird is hidden.
		if ( wakeupTime > Time.time )
		{
			return;
		}
		if ( cachedRenderer && !cachedRenderer.enabled )
		{
			return;
		}
		// A roll above 0.25, about a 75% chance per tap, grants the seagull reward and shows the
		// pearl amount at the bird's position.
		if ( StatType == MissionManager.StatsTypes.BIRDS_POPPED && Random.Range(0f,1f) > 0.25f )
		{
			GameManager.Instance.AddReward( RewardEventTypes.SEAGULL, 0 );
			GUIManager.Instance.ShowCollectMessage3D( GameManager.Instance.pearlPerSeagull,"PearlShop_Pearl_Currency", cachedTransform.position, Color.white );
		}
		base.OnPress();
	}
	
	public override void Respawn()
	{
		if(path != null)
		{
			FindFirstWayPoint();
		}
		// The bird reappears through WakeFromSleep, which the steering loop calls every frame.
		wakeupTime = Time.time + SleepTime;
		
		if ( cachedRenderer )
		{
			cachedRenderer.enabled = false;
		}
		if ( cachedCollider )
		{
			cachedCollider.enabled = false;
		}
	}
	
	protected override bool WakeFromSleep()
	{
		if(Sleeping)
		{
			return false;
		}
		// Birds stay hidden while any main tutorial remains to be done.
		if ( TutorialsManager.Instance != null && TutorialsManager.Instance.AnyMainTutorialsLeftToDo() )
		{
			return false;
		}
		bool appear = false;
		if (cachedRenderer)
		{
			if (!cachedRenderer.enabled)
			{
				cachedRenderer.enabled	= true;
				appear = true;
			}
		}
		if ( cachedCollider && !cachedCollider.enabled )
		{
			cachedCollider.enabled = true;
			appear = true;
		}
		if(appear)
		{
			Appear();
		}
		// Returns true once the bird is awake, even if it was already visible; Appear runs only
		// when the bird changes from hidden to shown.
		return true;
	}

	void FindFirstWayPoint()
	{
		if ( path == null )
			return;
		
		if(StrictFollow)
		{
			//pick a starting position on the path
			for(int i = 0;i<path.allFollowers.Count;i++)
			{
				ShipPathCreator.ShipPathFollower follower = path.allFollowers[i];
				if(follower == null )
				{
					continue;
				}
				if ( follower.obj != cachedGameObject )
				{
					continue;
				}
				
				// A strict follower jumps to a random point along the spline and continues from
				// there.
				follower.Progress = Random.Range(0,1f);
				this.cachedTransform.position = Spline.Interp(follower.path.WayPoints,follower.Progress,EasingType.SineInOut,true,true);
				return;
			}
		}else
		{
			if ( path.WayPoints != null && path.WayPoints.Length > 1 )
			{
				if (randomStartPoint)
				{
					// Unity's integer Range excludes its upper bound: with 6 waypoints this picks
					// 1, 2 or 3. The bird is then placed up to 90% of the way along the chosen
					// segment.
					nextWaypoint = UnityEngine.Random.Range(1, path.WayPoints.Length - 2);
				}
				
				else
					nextWaypoint = 1;
				
				this.cachedTransform.position = Vector3.Lerp(path.WayPoints[nextWaypoint-1].position, path.WayPoints[nextWaypoint].position,  UnityEngine.Random.Range(0f, .9f));
				this.cachedTransform.LookAt(path.WayPoints[nextWaypoint]);
			}
		}
	}
	
	IEnumerator NotStrictFollow()
	{
		if(path == null)
			yield break;
		
		if(path.WayPoints.Length < 2)
			yield break;
		
		yield return null;
		
		cachedTransform.position = path.WayPoints[nextWaypoint - 1].position;
		cachedTransform.LookAt(path.WayPoints[nextWaypoint]);

		Vector3 axis = Vector3.forward;
		Transform target = null;
		float distance = 0;
		
		while ( true )
		{
			if ( nextWaypoint < path.WayPoints.Length )
			{
				target = path.WayPoints[nextWaypoint];
				axis = target.position - cachedTransform.position;
				distance = axis.magnitude;
				// Once within PickNextWaypointDistance, the bird targets the next waypoint and
				// does not move in this frame.
				if(distance < PickNextWaypointDistance)
				{
					nextWaypoint++;
					yield return null;
					continue;
				}
			}

			if ( nextWaypoint >= path.WayPoints.Length )
			{
				// After the last waypoint, FindFirstWayPoint places the bird on a new segment and
				// the route starts over.
				FindFirstWayPoint();
			}
			else if (!Sleeping)
			{
				Quaternion rot = Quaternion.LookRotation(axis);
				cachedTransform.rotation = Quaternion.Slerp(cachedTransform.rotation, rot, RotationSpeed * Time.deltaTime);
				float curSpeed = MoveSpeed;
				if ( Time.deltaTime > 0f )
				{
					// Caps the speed so one frame can't cover more than the remaining distance:
					// 0.1 units away at 0.02 s allows at most 5 units/s.
					curSpeed = Mathf.Clamp(curSpeed,0,distance / Time.deltaTime);
				}
				cachedTransform.position += cachedTransform.forward * curSpeed * Time.deltaTime;
			}
			// Called every frame, whether or not the bird moved, so it reappears as soon as
			// Sleeping is false.
			WakeFromSleep();
			yield return null;
		}
	}
}
