/*
 * Flies an air unit toward its squad's target and makes it attack. InitFSM registers the air-unit
 * states and, if the unit has no squad, creates one for it. Each FixedUpdate then steers the unit,
 * by physics or by moving the transform, using the current state, the squad target and any
 * obstacles the collision callbacks have recorded. The states call IsInAttackRange and NearTarget
 * to switch between moving and attacking. StartAttack runs Attack on a cooldown, and Attack either
 * schedules a delayed bomb through DropBomb, fires projectile events, or throws a molotov,
 * depending on the unit type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AirUnitAI : SquadMemberAI
{
	// Fields
	public float rotationSpeed = 1f;
	public float accelerationRate = 1f;
	public float avoidForce = 5f;
	/// <summary>
	/// Set by Attack and read by DropBomb, which copies it before waiting so a later Attack cannot
	/// move an earlier bomb.
	/// </summary>
	private Vector3 bombPosition;
	private Object explosionPrefab;
	private Rigidbody cachedRigidbody;
	[System.NonSerialized]
	private int airUnitLayerMask = -1;
	[System.NonSerialized]
	private float currentSpeed;
	[System.NonSerialized]
	private float nextHeightChangeTime = -1f;
	[System.NonSerialized]
	private float distanceToTarget;
	[System.NonSerialized]
	private float heightAboveTarget = 4f;
	[System.NonSerialized]
	private float avoidAngle;
	private float minFlightHeight = 20f;
	/// <summary>
	/// Blend from 0 to 1 for how strongly avoidAngle bends the heading; it rises or falls by 0.5
	/// per second, so it takes 2 seconds to go fully on or off.
	/// </summary>
	private float avoidWeight;
	/// <summary>
	/// Transforms this unit is touching, without duplicates; filled by the collision callbacks and
	/// pruned each FixedUpdate.
	/// </summary>
	private List<Transform> collidingTransforms = new List<Transform>();
	private bool isAvoiding;
	private Vector3 avoidDirection = Vector3.zero;
	private float avoidDot;
	/// <summary>
	/// Either -1 or 1: the sign of the per-step change to avoidAngle while avoiding.
	/// </summary>
	private float avoidSide = -1f;

	public AirUnitAI ()
	{
		return;
	}

	public override void  Start ()
	{
		if (this.explosionPrefab == null) {
			this.explosionPrefab = Resources.Load ("Particles/Explosions/GrenadeBomb");
		}
		this.cachedRigidbody = (Rigidbody)base.GetComponent (typeof(Rigidbody));
		base.Start ();
		// Whatever the level type and difficulty, the minimum flight height ends up as 5.
		if (GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP) {
			bool a = false;
			if (RaidManager.Instance != null && RaidManager.Instance.currentColonyData != null) {
				a = RaidManager.Instance.currentColonyData.Difficulty == eColonyDifficulty.HARD;
			}
			if (a) {
				this.minFlightHeight = 5f;
			} else {
				this.minFlightHeight = 5f;
			}
		} else {
			this.minFlightHeight = 5f;
		}
		this.currentSpeed = this.walkSpeed;
		return;
	}

	protected override void  InitFSM ()
	{
		this.FSM = new FiniteStateMachine <SquadMemberAI, SquadMemberAI.States> (this);
		this.FSM.RegisterState (new AirUnitStateIdle ());
		this.FSM.RegisterState (new AirUnitStateWaitForOrders ());
		this.FSM.RegisterState (new AirUnitStateFindPath ());
		this.FSM.RegisterState (new AirUnitStateAttack ());
		this.FSM.RegisterState (new AirUnitStateMove ());
		this.FSM.RegisterState (new StateRetreat ());
		// A unit without a squad gets a new single-member squad at its own position, flagged as
		// enemy when this unit is, and registered with SquadManager as a dynamic squad.
		if (this.m_Squad == null) {
			GameObject a = new GameObject ("Dynamic Squad");
			a.transform.position = this.cachedTransform.position;
			Squad b = (Squad)a.AddComponent <Squad>();
			if (this.m_Enemy) {
				b.SetEnemy ();
			}
			b.AddMember (this, true);
			SquadManager.Instance.AddDynamicSquad (b);
		}
		return;
	}

	protected void  FixedUpdate ()
	{
		if (!this.isAlive) {
			return;
		}
		if (this.IsCheering ()) {
			return;
		}
		if (this.airUnitLayerMask == -1) {
			this.airUnitLayerMask = 1 << LayerMask.NameToLayer ("AirUnit");
		}
		// Drops entries that were destroyed or deactivated while still listed, since they would
		// otherwise keep steering the unit away.
		this.collidingTransforms.RemoveAll (t => t == null || !t.gameObject.activeInHierarchy);
		if (this.collidingTransforms.Count > 0) {
			// Avoid the average position of all touching transforms, measured flat on the ground
			// plane.
			Vector3 collisionCenter = Vector3.zero;
			for (int i = 0; i < this.collidingTransforms.Count; i++) {
				collisionCenter += this.collidingTransforms[i].position;
			}
			collisionCenter /= (float)this.collidingTransforms.Count;
			this.avoidDirection = collisionCenter - this.cachedTransform.position;
			this.avoidDirection.y = 0f;
			this.avoidDirection.Normalize ();
			bool obstacleOnRight = ToolKit.IsPointOnRightSide (this.cachedTransform.position, this.cachedTransform.position + this.cachedTransform.forward, collisionCenter);
			this.avoidDot = Vector3.Dot (this.cachedTransform.forward, this.avoidDirection);
			// When IsPointOnRightSide reports the centroid on the right, avoidSide is -1 and
			// avoidAngle is pushed negative; otherwise it is pushed positive.
			this.avoidSide = (!obstacleOnRight) ? 1f : -1f;
			// Only obstacles roughly ahead trigger avoidance: a dot product above 0.25 means the
			// centroid lies within about 75 degrees of forward. A centroid straight ahead (dot 1)
			// counts, and one beside the unit (dot near 0) does not.
			this.isAvoiding = (this.avoidDot > 0.25f);
		} else {
			this.isAvoiding = false;
		}
		float deltaTime = Time.fixedDeltaTime;
		float now = Time.fixedTime;
		Squad squad = this.GetSquad ();
		Squad.TargetObjective targetObjective = (!squad) ? null : squad.GetTarget ();
		bool shouldMove = true;
		SquadMemberAI.States currentState = this.GetCurrentState ();
		// Idle and WaitForOrders hold position. A replay forces movement on, but the goal checks
		// below can still turn it off.
		if (currentState == SquadMemberAI.States.Idle) {
			shouldMove = false;
		} else if (currentState == SquadMemberAI.States.WaitForOrders) {
			shouldMove = false;
		}
		if (ReplayManager.Instance.IsReplaying ()) {
			shouldMove = true;
		}
		// Fallback goal far off the map; it is only used if a branch below sets shouldMove back to
		// true.
		Vector3 goalPosition = new Vector3 (-2000f, 0f, -2000f);
		// Retreating units head for the spawn zone's retreat point. Their height follows the squad
		// target if there is one; otherwise they fly at the minimum height.
		if (currentState == SquadMemberAI.States.Retreat) {
			goalPosition = (Vector3)SpawnZone.instance.GetRetreatTargetPoint (this.cachedTransform.position);
			goalPosition.y = Mathf.Max (this.minFlightHeight, (targetObjective != null) ? (targetObjective.TargetPosition.y + this.heightAboveTarget) : this.minFlightHeight);
		} else if (targetObjective != null && targetObjective.IsValid) {
			// Otherwise the unit flies to the nearest point on the target's bounds,
			// heightAboveTarget above the target but never below minFlightHeight. With no valid
			// target it stops.
			goalPosition = targetObjective.GetClosestTargetPositionOnBounds (this.cachedTransform.position);
			goalPosition.y = Mathf.Max (this.minFlightHeight, targetObjective.TargetPosition.y + this.heightAboveTarget);
		} else {
			shouldMove = false;
		}
		if (!shouldMove) {
			// Because speed is zeroed here, any resumed movement accelerates from rest.
			this.currentSpeed = 0f;
		}
		if (shouldMove) {
			// Every 1 to 4 seconds a new hover height of 3 to 4 above the target is picked, so the
			// altitude keeps shifting slightly.
			if (this.nextHeightChangeTime < now) {
				this.nextHeightChangeTime = now + UnityEngine.Random.Range (1f, 4f);
				this.heightAboveTarget = UnityEngine.Random.Range (3f, 4f);
			}
			this.distanceToTarget = ToolKit.Distance2D (this.cachedTransform.position, goalPosition);
			// The speed cap scales with horizontal distance and reaches walkSpeed at 5 units. With
			// walkSpeed 4, a distance of 10 gives 4 and 2.5 gives 2, while 0.1 gives 0.08, which
			// is raised to the 0.2 floor.
			float maxSpeed = Mathf.Max (0.2f, this.walkSpeed * Mathf.Min (1f, this.distanceToTarget * 0.2f));
			// The horizontal part follows the current facing, not the goal. Scaling it by the
			// distance, at least 5, keeps the climb share small far away and large nearby: facing
			// (0,0,1), distance 3 and a goal 4 units higher give (0,4,5), about (0,0.62,0.78) once
			// normalized.
			Vector3 flyDirection = this.cachedTransform.forward * Mathf.Max (5f, this.distanceToTarget);
			flyDirection.y = goalPosition.y - this.cachedTransform.position.y;
			flyDirection.Normalize ();
			if (this.cachedRigidbody) {
				Vector3 targetVelocity = flyDirection * this.currentSpeed;
				// Instant velocity change toward the target velocity, with each axis limited to
				// accelerationRate per physics step.
				Vector3 velocityChange = targetVelocity - this.cachedRigidbody.velocity;
				velocityChange.x = Mathf.Clamp (velocityChange.x, -this.accelerationRate, this.accelerationRate);
				velocityChange.y = Mathf.Clamp (velocityChange.y, -this.accelerationRate, this.accelerationRate);
				velocityChange.z = Mathf.Clamp (velocityChange.z, -this.accelerationRate, this.accelerationRate);
				this.cachedRigidbody.AddForce (velocityChange, ForceMode.VelocityChange);
			} else {
				this.cachedTransform.position += flyDirection * this.currentSpeed * deltaTime;
			}
			// The speed changes below take effect from the next step, because this step's movement
			// already used currentSpeed.
			if (this.isAvoiding) {
				// While avoiding, the unit slows by accelerationRate per second down to 0.1, fades
				// in the avoid weight and swings avoidAngle by avoidForce degrees per second
				// toward avoidSide.
				this.currentSpeed -= deltaTime * this.accelerationRate;
				if (this.currentSpeed < 0.1f) {
					this.currentSpeed = 0.1f;
				}
				this.avoidWeight += deltaTime * 0.5f;
				if (this.avoidWeight > 1f) {
					this.avoidWeight = 1f;
				}
				this.avoidAngle += deltaTime * this.avoidForce * this.avoidSide;
				if (this.avoidAngle > 75f) {
					this.avoidAngle = 75f;
				} else if (this.avoidAngle < -75f) {
					this.avoidAngle = -75f;
				}
			} else {
				// The unit accelerates only while there is distance left; the clamp also pulls
				// currentSpeed down to maxSpeed when it is above it.
				if (this.distanceToTarget > 0f) {
					this.currentSpeed += deltaTime * this.accelerationRate;
					if (this.currentSpeed > maxSpeed) {
						this.currentSpeed = maxSpeed;
					}
				}
				this.avoidWeight -= deltaTime * 0.5f;
				if (this.avoidWeight < 0f) {
					this.avoidWeight = 0f;
				}
				// avoidAngle moves back toward zero at a quarter of the avoid turning rate and is
				// set to exactly zero once it is within 0.01.
				if (Mathf.Abs (this.avoidAngle) > 0f) {
					if (Mathf.Abs (this.avoidAngle) > 0.01f) {
						this.avoidAngle -= Mathf.Min (Mathf.Abs (this.avoidAngle), deltaTime * this.avoidForce * 0.25f * Mathf.Sign (this.avoidAngle));
					} else {
						this.avoidAngle = 0f;
					}
				}
			}
			// Face the goal on the horizontal plane. If the goal is directly above or below, the
			// current forward is kept so LookRotation gets a non-zero vector.
			Vector3 from = goalPosition - this.cachedTransform.position;
			from.y = 0f;
			if (Mathf.Approximately (from.magnitude, 0f)) {
				from = this.cachedTransform.forward;
			}
			Quaternion quaternion = Quaternion.LookRotation (from, Vector3.up);
			float y = this.cachedTransform.rotation.eulerAngles.y;
			float y2 = quaternion.eulerAngles.y;
			// Each step turns a fraction deltaTime * rotationSpeed of the way to the goal yaw,
			// e.g. 2 percent with a 0.02 step and rotationSpeed 1.
			float turnedYaw = Mathf.LerpAngle (y, y2, Mathf.Min (1f, deltaTime * this.rotationSpeed));
			// The result is then blended toward the starting yaw plus avoidAngle, by a fraction
			// scaled by avoidWeight; with zero weight only the goal turn applies. Pitch and roll
			// are always reset to 0.
			float y3 = Mathf.LerpAngle (turnedYaw, y + this.avoidAngle, Mathf.Min (1f, deltaTime * this.avoidWeight * this.rotationSpeed));
			this.cachedTransform.rotation = Quaternion.Euler (0f, y3, 0f);
		}
		return;
	}

	private void  OnCollisionEnter (Collision c)
	{
		this.AddCollision (c);
		return;
	}

	private void  OnCollisionExit (Collision c)
	{
		this.collidingTransforms.Remove (c.transform);
		return;
	}

	private void  AddCollision (Collision c)
	{
		// Repeated contacts with the same transform are ignored, so one obstacle counts once
		// toward the average.
		if (this.collidingTransforms.Contains (c.transform)) {
			return;
		}
		this.collidingTransforms.Add (c.transform);
		return;
	}

	/// <summary>
	/// Returns true when the squad has no valid target, so callers treat that as arrived. Otherwise
	/// it compares the horizontal distance to the nearest point on the target's bounds against d.
	/// It expects m_Squad to be set.
	/// </summary>
	public override bool NearTarget (float d = 2f)
	{
		Squad.TargetObjective targetObjective = this.m_Squad.GetTarget ();
		if (targetObjective == null || !targetObjective.IsValid) {
			return true;
		}
		float num = ToolKit.Distance2D (this.cachedTransform.position, targetObjective.GetClosestTargetPositionOnBounds (this.cachedTransform.position));
		return num <= d;
	}

	/// <summary>
	/// Only a valid object target counts: position targets, a missing target object and a retreat
	/// order all give false. Squared distances avoid a square root, and a target exactly at
	/// AttackRange is out of range.
	/// </summary>
	public override bool IsInAttackRange ()
	{
		if (this.IsCheering ()) {
			return false;
		}
		if (!this.m_Squad) {
			return false;
		}
		Squad.TargetObjective target = this.m_Squad.GetTarget ();
		if (target == null) {
			return false;
		}
		if (target.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position) {
			return false;
		}
		if (!target.IsValid) {
			return false;
		}
		if (SquadManager.Instance && SquadManager.Instance.RetreatOrderGiven) {
			return false;
		}
		GameObject targetGameObject = target.TargetGameObject;
		if (targetGameObject == null) {
			return false;
		}
		float sqrDistance = target.GetSqrDistanceToTarget (this.cachedTransform.position);
		float sqrAttackRange = this.AttackRange * this.AttackRange;
		return sqrDistance < sqrAttackRange;
	}

	/// <summary>
	/// Coroutine: it exits if an attack loop is already running, waits out any remaining cooldown
	/// and rechecks range. It then plays the attack animation once and attacks every attackDelay
	/// seconds while the target stays valid and in range.
	/// </summary>
	public override IEnumerator StartAttack ()
	{
		if (this.m_bAttacking) {
			yield break;
		}
		if (Time.time < this.NextAttackTime) {
			yield return Yielders.Get (this.NextAttackTime - Time.time);
		}
		if (!this.IsInAttackRange () || this.m_bSpecialAttacking || this.IsCheering ()) {
			yield break;
		}
		this.PlayAttack ();
		this.m_bAttacking = true;
		// One attack per 1/attackSpeed seconds, e.g. 0.5 s at attackSpeed 2; a zero or negative
		// attackSpeed falls back to one second.
		float attackDelay = (!(this.attackSpeed > 0f)) ? 1f : (1f / this.attackSpeed);
		while (this != null && this.IsInAttackRange () && !this.m_bSpecialAttacking && !this.IsCheering ()) {
			if (!this.m_Squad) {
				break;
			}
			Squad.TargetObjective target = this.m_Squad.GetTarget ();
			if (target == null || target.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position) {
				break;
			}
			if (!target.IsValid) {
				break;
			}
			// Set before attacking, so a new StartAttack after this loop ends still waits out the
			// delay.
			this.NextAttackTime = Time.time + attackDelay;
			this.Attack ();
			yield return Yielders.Get (attackDelay);
		}
		this.m_bAttacking = false;
	}

	public override void  Attack ()
	{
		if (this.IsCheering ()) {
			return;
		}
		if (!this.m_Squad) {
			return;
		}
		Squad.TargetObjective target = this.m_Squad.GetTarget ();
		if (target == null || target.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position || !target.IsValid) {
			return;
		}
		if (this.unitType == UnitTypes.ZEPPELIN) {
			// The bomb lands halfway between the unit and the target, at the target's height: unit
			// (0,10,0) and target (4,0,8) give (2,0,4).
			this.bombPosition = this.cachedTransform.position + ((target.TargetPosition - this.cachedTransform.position) / 2f);
			this.bombPosition.y = target.TargetPosition.y;
			if (this.explosionPrefab) {
				Quaternion identity = Quaternion.identity;
				identity.x = 1f;
				identity.y = 0f;
				identity.z = 0f;
				GameObject a = Instantiate (this.explosionPrefab, this.bombPosition, identity) as GameObject;

				if (a) {
					UnityEngine.Object.Destroy (a, 1.5f);
				}
			}
			// The explosion effect appears now, while the damage follows 1.5 seconds later in
			// DropBomb.
			base.StartCoroutine (this.DropBomb (target));
		} else if (this.unitType == UnitTypes.SAPPER) {
			if (this.bUseProjectileEvents) {
				// Damage is computed once and passed to every non-null projectile event.
				int damage = base.GetDamage (target);
				for (int i = 0; i < this.ProjectileEvent.Length; i++) {
					if (this.ProjectileEvent [i] != null) {
						this.ProjectileEvent [i].SetValues (target, this, damage, this.area, this.duration);
					}
				}
			} else {
				this.ThrowMolotov (target);
			}
		}
		return;
	}

	private IEnumerator DropBomb (Squad.TargetObjective a)
	{
		// Copied before waiting, since another Attack during the wait overwrites bombPosition.
		Vector3 explosionPosition = this.bombPosition;
		yield return Yielders.Get (1.5f);
		// No damage is dealt if the target was lost during the 1.5 second wait.
		if (a == null || !a.IsValid) {
			yield break;
		}
		int damage = this.GetDamage (a);
		new ExplosiveDamage (this.cachedGameObject, explosionPosition, this.area, damage, null, 3f, "SFX/explosion_0", true, true, -1f, true);
	}

	private void  ThrowMolotov (Squad.TargetObjective a)
	{
		// Loaded on each throw; if the resource is missing, nothing is thrown.
		Object original = Resources.Load ("Projectiles/Molotov");
		if (original) {
			GameObject x = UnityEngine.Object.Instantiate (original, this.cachedTransform.position, this.cachedTransform.rotation) as GameObject;
			if (x) {
				Molotov molotov = (Molotov)x.GetComponent (typeof(Molotov));
				if (molotov != null) {
					molotov.Instigator = this.cachedGameObject;
					molotov.Target = a.TargetGameObject;
					// Molotovs from enemy units hurt player units, while molotovs from player
					// units hurt buildings.
					molotov.DamagePlayerUnits = this.IsEnemy ();
					molotov.DamageBuildings = !this.IsEnemy ();
					molotov.Damage = base.GetDamage (a);
					molotov.SplashRadius = this.area;
					molotov.timerToExplode = this.duration;
				}
				// The projectile object is destroyed 5 seconds after it spawns.
				UnityEngine.Object.Destroy (x, 5f);
			}
		}
		return;
	}
}
