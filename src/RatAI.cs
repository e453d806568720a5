/*
 * Drives a tappable rat that only wanders on player stronghold levels and destroys itself on any
 * other level. Each frame that WakeFromSleep allows, the rat picks a new heading 45 degrees left
 * or right at random intervals, eases toward it, and steps forward on the walkable NavMesh area.
 * If a step leaves the NavMesh, the rat respawns hidden next to a random building and reappears
 * after the sleep time. A press only counts while the rat is awake and visible.
 */
using UnityEngine;

public class RatAI : TappableAnimal
{
	[Tooltip("Speed of the rat")]
	public float Speed = 5f;

	[Tooltip("How fast the rat turns")]
	public float TurnSpeed = 30f;

	[Tooltip("Turn interval.\nControls how often the rat turns.\nThis is the minimum interval.")]
	public float TurnIntervalMin = 1f;

	[Tooltip("Turn interval.\nControls how often the rat turns.\nThis is the maximum interval.")]
	public float TurnIntervalMax = 2f;

	private float turnAngle;

	private float turnTimer;

	[HideInInspector]
	public Renderer cachedRenderer;

	/// <summary>
	/// Shared by all rats; -1 means the walkable area mask has not been computed yet, so the
	/// NavMesh lookup in Start runs only once.
	/// </summary>
	private static int mWalkableAreaMask = -1;

	public override void Start()
	{
		base.Start();
		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		if (!cachedRenderer)
		{
			cachedRenderer = base.GetComponentInChildren<Renderer>();
		}
		if (mWalkableAreaMask == -1)
		{
			// Turns the area index into a bit mask for NavMesh.SamplePosition, e.g. area index 0
			// gives mask 1.
			mWalkableAreaMask = 1 << NavMesh.GetAreaFromName("Walkable");
		}
		Respawn();
	}

	private void Update()
	{
		if (WakeFromSleep())
		{
			if (turnTimer < Time.time)
			{
				UpdateTurn();
			}
			UpdateTurnAngle();
			UpdateWalk();
		}
	}

	private void UpdateTurn()
	{
		float y = cachedTransform.rotation.eulerAngles.y;
		// The random sign picks left or right, so a heading of 90 becomes a target of 45 or 135.
		float num = 45f * Mathf.Sign(Random.Range(-1f, 1f));
		turnAngle = y + num;
		turnTimer = Time.time + Random.Range(TurnIntervalMin, TurnIntervalMax);
	}

	private void UpdateTurnAngle()
	{
		float y = cachedTransform.rotation.eulerAngles.y;
		// Within one degree of the target the rotation is left alone, which stops endless tiny
		// corrections.
		if (!(System.Math.Abs(turnAngle - y) < 1f))
		{
			// The lerp factor is deltaTime times TurnSpeed, so at 60 fps and a TurnSpeed of 30 it
			// is 0.5 per frame; factors above 1 land straight on the target.
			float y2 = Mathf.LerpAngle(y, turnAngle, Time.deltaTime * TurnSpeed);
			cachedTransform.rotation = Quaternion.Euler(0f, y2, 0f);
		}
	}

	private void UpdateWalk()
	{
		Vector3 result = default(Vector3);
		Vector3 position = cachedTransform.position + cachedTransform.forward * Speed * Time.deltaTime;
		// The next position must lie within 0.25 of the walkable area. Only its height is taken
		// from the hit, and the horizontal step stays as computed.
		if (NavMesh.SamplePosition(position, out NavMeshHit hit, 0.25f, mWalkableAreaMask))
		{
			Vector3 position2 = hit.position;
			result = position2;
			float y = result.y;
			position.y = y;
			cachedTransform.position = position;
		}
		else
		{
			Respawn();
		}
	}

	protected override bool WakeFromSleep()
	{
		if (Sleeping)
		{
			return false;
		}
		if (TutorialsManager.Instance != null && TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			return false;
		}
		// While there are fewer than five buildings, the wake time keeps being pushed forward, so
		// the rat stays asleep.
		if (Building.AllInstances.Count < 5)
		{
			wakeupTime = Time.time + SleepTime;
			return false;
		}
		bool flag = false;
		// Respawn disables the renderer and the collider, so finding either one disabled means the
		// rat has just come back, and Appear runs once for each reappearance.
		if ((bool)cachedRenderer && !cachedRenderer.enabled)
		{
			cachedRenderer.enabled = true;
			flag = true;
		}
		if ((bool)cachedCollider && !cachedCollider.enabled)
		{
			cachedCollider.enabled = true;
			flag = true;
		}
		if (flag)
		{
			Appear();
		}
		return true;
	}

	public override void Respawn()
	{
		wakeupTime = Time.time + SleepTime;
		if ((bool)cachedRenderer)
		{
			cachedRenderer.enabled = false;
		}
		if ((bool)cachedCollider)
		{
			cachedCollider.enabled = false;
		}
		if (Building.AllInstances.Count != 0)
		{
			int index = Random.Range(0, Building.AllInstances.Count);
			Building building = Building.AllInstances[index];
			if ((bool)building)
			{
				Vector3 position = building.cachedTransform.position;
				// Snaps to the nearest walkable point within 100 units of the building; if there
				// is none, the rat is placed at the building's own position.
				if (NavMesh.SamplePosition(position, out NavMeshHit hit, 100f, mWalkableAreaMask))
				{
					position = hit.position;
				}
				cachedTransform.position = position;
				turnAngle = Random.Range(0f, 360f);
				cachedTransform.rotation = Quaternion.Euler(new Vector3(0f, turnAngle, 0f));
			}
		}
	}

	public override void OnPress()
	{
		// Presses are ignored while the wake time is still in the future or while the renderer is
		// hidden.
		if (!(wakeupTime > Time.time) && (!cachedRenderer || cachedRenderer.enabled))
		{
			if (StatType == MissionManager.StatsTypes.RATS_POPPED)
			{
				GameManager.Instance.AddReward(RewardEventTypes.RAT, 0);
			}
			GUIManager.Instance.ShowCollectMessage3D(GameManager.Instance.pearlPerRat, "PearlShop_Pearl_Currency", cachedTransform.position, Color.white, string.Empty, true);
			base.OnPress();
		}
	}
}
