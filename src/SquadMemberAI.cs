/*
 * Drives a squad soldier through a finite state machine that a coroutine ticks every 0.05 seconds,
 * and keeps its squad informed of membership and hit point changes. StartAI builds the machine
 * once, with either the standard or the defensive state set, and creates a dynamic squad when none
 * was assigned. It then starts the update loop, which ends when the unit dies and is restarted by
 * Revive. Attacks run as a coroutine that repeats while the squad's target stays in range, and
 * deal damage through damage events, projectile events or direct hits. Taking damage can turn the
 * squad toward the attacker when it has no useful target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SquadMemberAI : BaseSoldierAI
{
	/// <summary>
	/// Keys the state machine; GetCurrentState and GetPreviousState report Idle while no machine
	/// exists yet.
	/// </summary>
	public enum States
	{
		Idle,
		FindPath,
		Move,
		Attack,
		Retreat,
		SpecialAttack,
		WaitForOrders
	}

	protected Squad m_Squad;

	/// <summary>
	/// Game time before which StartAttack waits, so restarting the attack coroutine cannot hit
	/// faster than the attack interval.
	/// </summary>
	protected float NextAttackTime;

	public GameObject m_SpecialRangeIndicator;

	protected FiniteStateMachine<SquadMemberAI, States> FSM;

	protected bool m_bRetreat;

	/// <summary>
	/// Blend weight for walkSpeed: 0 keeps the unit's own speed, 1 moves it fully to the squad's
	/// slowest speed.
	/// </summary>
	public float squadSpeedFactor = 1f;

	public GameObject extractionPoint;

	public Vector3 extractionPos;

	public string ResponseSounds;

	public string ActivationSounds;

	/// <summary>
	/// Each history list belongs to one sound category and is handed to PlaySound by reference.
	/// </summary>
	private List<string> m_ResponseSoundHistory;

	private List<string> m_AttackOrderSoundHistory;

	private List<string> m_ActivationSoundHistory;

	/// <summary>
	/// Set by Idle once a retreating unit has stopped.
	/// </summary>
	private bool m_ReadyForExtraction;

	public bool m_AutoStartAI = true;

	/// <summary>
	/// Speed from the previous replay animation update; UpdateReplayAnimation switches clips only
	/// when two readings in a row agree.
	/// </summary>
	private float m_LastSpeed = 1f;

	private Coroutine m_AttackCoroutine;

	public string AttackOrderSound = string.Empty;

	public void SetSquad(Squad squad)
	{
		m_Squad = squad;
	}

	public Squad GetSquad()
	{
		return m_Squad;
	}

	public override float walkSpeed
	{
		get
		{
			if ((bool)m_Squad)
			{
				// Example: own speed 4, squad slowest 2, factor 0.5 gives Lerp 3, so 3; a squad
				// slowest of 6 gives Lerp 6 but Min keeps 4, so a squad never speeds a member up.
				return Mathf.Min(OriginalWalkSpeed, Mathf.Lerp(OriginalWalkSpeed, m_Squad.SlowestSpeed, squadSpeedFactor));
			}
			return base.walkSpeed;
		}
		set
		{
			// The setter only stores the base value; while a squad is assigned, the getter works
			// from OriginalWalkSpeed instead.
			_walkspeed = value;
		}
	}

	/// <summary>
	/// Unregisters from the global enemy or player list and from the squad before the base removal;
	/// Revive undoes these steps in the same order.
	/// </summary>
	public override void Remove()
	{
		if (m_Enemy)
		{
			BaseSoldierAI.RemoveEnemyInstance(this);
		}
		else
		{
			BaseSoldierAI.RemovePlayerInstance(this);
		}
		if ((bool)m_Squad)
		{
			m_Squad.RemoveMember(this);
		}
		base.Remove();
	}

	public override void Revive()
	{
		if (m_Enemy)
		{
			BaseSoldierAI.AddEnemyInstance(this);
		}
		else
		{
			BaseSoldierAI.AddPlayerInstance(this);
		}
		if ((bool)m_Squad)
		{
			m_Squad.AddMember(this);
		}
		base.Revive();
		m_bAttacking = false;
		// The update loop exits once isAlive is false, so a revived unit needs a new loop; this
		// only happens if StartAI already built the machine.
		if (FSM != null)
		{
			StartCoroutine(UpdateAILoop());
		}
	}

	public void ChangeState(States state)
	{
		// Requests are dropped before StartAI has run and while the unit is cheering.
		if (FSM != null && !IsCheering())
		{
			FSM.ChangeState(state);
		}
	}

	public States GetPreviousState()
	{
		if (FSM == null)
		{
			return States.Idle;
		}
		return FSM.GetPreviousState();
	}

	public States GetCurrentState()
	{
		if (FSM == null)
		{
			return States.Idle;
		}
		return FSM.GetCurrentState();
	}

	public virtual void StartAI()
	{
		// The null check makes repeated calls do nothing; InitFSM must come before ChangeState,
		// which ignores requests while no machine exists.
		if (FSM == null)
		{
			InitFSM();
			ChangeState(States.Idle);
			StartCoroutine(UpdateAILoop());
		}
	}

	public bool ReadyForExtraction
	{
		get
		{
			return m_ReadyForExtraction;
		}
		set
		{
			m_ReadyForExtraction = value;
		}
	}

	public bool IsRetreating()
	{
		return m_bRetreat;
	}

	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		if ((bool)anims)
		{
			anims.PlayIdle();
		}
		// With auto start off, something else must call StartAI or the unit never runs its states.
		if (m_AutoStartAI)
		{
			StartAI();
		}
		if (m_Squad != null)
		{
			m_Squad.UpdateHP();
		}
	}

	public void EnableNavAgent(bool enable)
	{
		if ((bool)(UnityEngine.Object)navAgent && navAgent.enabled != enable)
		{
			navAgent.enabled = enable;
		}
	}

	/// <summary>
	/// Sets no avoidance and, by default, also turns the agent off; the three methods below each
	/// restore low quality avoidance and turn the agent back on.
	/// </summary>
	public void DisableObstacleAvoidance(bool disableAgent = true)
	{
		if ((bool)(UnityEngine.Object)navAgent)
		{
			navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
			if (disableAgent)
			{
				EnableNavAgent(false);
			}
		}
	}

	public void UseBetterObstacleAvoidance()
	{
		if ((bool)(UnityEngine.Object)navAgent)
		{
			navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
			EnableNavAgent(true);
		}
	}

	public void UseLowObstacleAvoidance()
	{
		if ((bool)(UnityEngine.Object)navAgent)
		{
			navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
			EnableNavAgent(true);
		}
	}

	public void ResetObstacleAvoidance()
	{
		if ((bool)(UnityEngine.Object)navAgent)
		{
			navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
			EnableNavAgent(true);
		}
	}

	protected virtual void InitFSM()
	{
		FSM = new FiniteStateMachine<SquadMemberAI, States>(this);
		// Defensive units get their own four state classes instead of the seven standard ones.
		if (!isDefensiveUnit)
		{
			FSM.RegisterState(new StateIdle());
			FSM.RegisterState(new StateAttack());
			FSM.RegisterState(new StateFindPath());
			FSM.RegisterState(new StateMove());
			FSM.RegisterState(new StateRetreat());
			FSM.RegisterState(new StateSpecialAttack());
			FSM.RegisterState(new StateWaitForOrders());
		}
		else
		{
			FSM.RegisterState(new DefensiveStateWaitForTarget());
			FSM.RegisterState(new DefensiveStateFindPath());
			FSM.RegisterState(new DefensiveStateAttack());
			FSM.RegisterState(new DefensiveStateMove());
		}
		if (m_Squad == null)
		{
			// A unit placed without a squad gets a new one-member squad, marked as enemy when the
			// unit is, and registered with the squad manager.
			GameObject gameObject = new GameObject("Dynamic Squad");
			Squad squad = gameObject.AddComponent<Squad>();
			if (m_Enemy)
			{
				squad.SetEnemy();
			}
			squad.AddMember(this, true);
			SquadManager.Instance.AddDynamicSquad(squad);
		}
	}

	/// <summary>
	/// Same unregistering as Remove, so a destroyed unit is not left in the global lists or its
	/// squad.
	/// </summary>
	protected override void OnDestroy()
	{
		if (m_Enemy)
		{
			BaseSoldierAI.RemoveEnemyInstance(this);
		}
		else
		{
			BaseSoldierAI.RemovePlayerInstance(this);
		}
		if (GetSquad() != null)
		{
			GetSquad().RemoveMember(this);
		}
		base.OnDestroy();
	}

	private IEnumerator UpdateAILoop()
	{
		// The fixed interval is passed as the tick length whatever time really elapsed, and the
		// loop stops once the unit is dead.
		float interval = 0.05f;
		while (isAlive)
		{
			UpdateAI(interval);
			yield return Yielders.Get(interval);
		}
	}

	protected virtual void UpdateAI(float deltaTime)
	{
		// Stunned or cheering units skip the tick entirely; during replay the animation is
		// refreshed from agent velocity before the machine runs.
		if (FSM == null || !isAlive || stunned || IsCheering())
		{
			return;
		}
		if (ReplayManager.Instance.IsReplaying())
		{
			UpdateReplayAnimation();
		}
		FSM.Update(deltaTime);
	}

	/// <summary>
	/// Ends a running stun at once.
	/// </summary>
	internal void UnStun()
	{
		stunned = false;
	}

	public void ReplayStateChange()
	{
		UpdateReplayAnimation();
	}

	private void UpdateReplayAnimation()
	{
		if (!anims || !navAgent || IsCheering())
		{
			return;
		}
		float magnitude = navAgent.velocity.magnitude;
		// Attacking sets the last speed to 2, so the first walk reading after an attack cannot
		// switch straight to idle.
		if (IsAttack() || IsSpecialAttack())
		{
			m_LastSpeed = 2f;
		}
		else if (IsWalk())
		{
			// Example: readings of 0.05 and then 0.05 while walking play idle on the second one;
			// idle needs two readings above 1 to play walk.
			if (magnitude < 0.1f && m_LastSpeed < 0.1f)
			{
				anims.PlayIdle();
			}
			m_LastSpeed = magnitude;
		}
		else if (IsIdle())
		{
			if (magnitude > 1f && m_LastSpeed > 1f)
			{
				anims.PlayWalk();
			}
			m_LastSpeed = magnitude;
		}
	}

	public virtual bool IsInAttackRange()
	{
		if (m_Squad == null)
		{
			return false;
		}
		return IsTargetInAttackRange(m_Squad.GetTarget());
	}

	internal bool IsTargetInAttackRange(Squad.TargetObjective target)
	{
		if (target == null)
		{
			return false;
		}
		// A retreat order puts every target out of range.
		if ((bool)SquadManager.Instance && SquadManager.Instance.RetreatOrderGiven)
		{
			return false;
		}
		GameObject targetGameObject = target.TargetGameObject;
		if (targetGameObject == null)
		{
			return false;
		}
		float range = AttackRange;
		// Example: AttackRange 1 against a wall becomes 2, squared to 4; a squared distance of 3.5
		// is then in range, compared without a square root.
		if (range <= 1f && (bool)target.building && (target.building.buildingType == eBuildingType.WALL || target.building.buildingType == eBuildingType.WALL_CORNER))
		{
			range = 2f;
		}
		float num = range * range;
		float sqrDistanceToTarget = target.GetSqrDistanceToTarget(base.cachedTransform.position);
		return sqrDistanceToTarget < num;
	}

	public override void Takehit(int damage, eWeaponTypes weaponType, GameObject attacker = null, bool showEffects = true, bool forceHit = false)
	{
		// Hits are ignored while the raid condition is active or the unit is already dead.
		if (RaidManager.Instance.IsActiveCondition() || m_bDead)
		{
			return;
		}
		base.Takehit(damage, weaponType, attacker, showEffects, forceHit);
		if (m_bDead)
		{
			HideSpecialRange();
			// Leader respawn timing is only set when the level's player id differs from the local
			// player's, and never in replays.
			if (GameManager.Instance.CurrentLevel.PlayerId != GameManager.Instance.GetPlayerId())
			{
				if (IsLeader() && GameManager.Instance.CurrentLevel.LevelType != LevelType.REPLAY)
				{
					LeaderManager.Instance.SetLeaderRespawnTime();
				}
			}
			// A squad without a card name has no player card to credit with the loss.
			if (m_Squad != null && m_Squad.m_CardName != eCardName.NONE)
			{
				PlayerCard playerCardById = CardManager.GetPlayerCardWithName(m_Squad.m_CardName);
				if (playerCardById != null)
				{
					playerCardById.AddDamage(unitType, 1);
				}
			}
		}
		// The rest runs for living and dead units alike, refreshing squad HP and possibly
		// retargeting.
		if (!(m_Squad != null))
		{
			return;
		}
		m_Squad.UpdateHP();
		// The squad should turn on the attacker when it is waiting for orders, or has no user
		// target and its current target is missing, invalid, or neither a tower nor a soldier.
		bool flag = false;
		if (GetCurrentState() == States.WaitForOrders)
		{
			flag = true;
		}
		else if (m_Squad.userTarget == null)
		{
			Squad.TargetObjective target = m_Squad.GetTarget();
			GameObject gameObject = ((target == null || !target.IsValid) ? null : target.TargetGameObject);
			if (gameObject == null || (gameObject.GetComponentInChildren<BaseTower>() == null && target.soldier == null))
			{
				flag = true;
			}
		}
		if (attacker != null && flag)
		{
			// Player squads take the attacker as user target; enemy squads set it as override only
			// when no valid override exists.
			if (!m_Enemy)
			{
				m_Squad.SetUserTarget(attacker, flag);
				return;
			}
			if (m_Squad.overrideTarget == null || !m_Squad.overrideTarget.IsValid)
			{
				m_Squad.SetOverrideTarget(attacker);
			}
		}
	}

	public override void Heal(int amount, GameObject healer = null, bool silent = false)
	{
		base.Heal(amount, healer, silent);
		if (m_Squad != null)
		{
			m_Squad.UpdateHP();
		}
	}

	public override void AddHitpoints(int amount, bool increaseMax = false)
	{
		base.AddHitpoints(amount, increaseMax);
		if (m_Squad != null)
		{
			m_Squad.UpdateHP();
		}
	}

	public GameObject GetPotentialTarget()
	{
		return GetClosestTarget();
	}

	public GameObject GetClosestTarget(bool buildingFilter = true)
	{
		Building closestBuilding = GetClosestBuilding(false, buildingFilter, m_Enemy, !m_Enemy, false);
		BaseSoldierAI closestUnit = GetClosestUnit(m_Enemy, false, false);
		if (closestBuilding == null && closestUnit == null)
		{
			return null;
		}
		GameObject result = null;
		if (closestUnit != null && closestBuilding != null)
		{
			// Squared 2D distances are compared; on a tie the unit wins because the building must
			// be strictly closer.
			float unitDistance = ToolKit.SqrDistance2D(base.cachedTransform.position, closestUnit.cachedTransform.position);
			float buildingDistance = ToolKit.SqrDistance2D(base.cachedTransform.position, closestBuilding.cachedTransform.position);
			result = ((buildingDistance < unitDistance) ? closestBuilding.cachedGameObject : closestUnit.cachedGameObject);
		}
		else if (closestUnit != null)
		{
			result = closestUnit.cachedGameObject;
		}
		else if (closestBuilding != null)
		{
			result = closestBuilding.cachedGameObject;
		}
		return result;
	}

	public void Idle()
	{
		if ((bool)anims)
		{
			anims.PlayIdle();
		}
		m_bAttacking = false;
		if ((bool)(UnityEngine.Object)navAgent && navAgent.enabled)
		{
			navAgent.ResetPath();
			navAgent.Stop();
		}
		// A retreating unit that reaches idle is marked ready for extraction.
		if (m_bRetreat && !ReadyForExtraction)
		{
			ReadyForExtraction = true;
		}
	}

	public void StartSpecialAttack(bool primary)
	{
		if ((bool)(UnityEngine.Object)navAgent && navAgent.enabled)
		{
			navAgent.ResetPath();
			navAgent.Stop();
		}
		// The flags are set even when ChangeState ignores the request because the unit is
		// cheering.
		m_bSpecialAttacking = true;
		m_bPrimarySpecialAttack = primary;
		ChangeState(States.SpecialAttack);
		HideSpecialRange();
	}

	public void StopSpecialAttack()
	{
		m_bSpecialAttacking = false;
		if (!IsRetreating() && !IsCheering())
		{
			if (FSM != null)
			{
				// Returns to the earlier state unless it was Idle or SpecialAttack, in which case
				// the unit looks for a new path.
				if (FSM.GetPreviousState() != States.Idle && FSM.GetPreviousState() != States.SpecialAttack)
				{
					FSM.RevertToPreviousState();
				}
				else
				{
					FSM.ChangeState(States.FindPath);
				}
			}
			else
			{
				Debug.LogError("FSM is null");
			}
		}
	}

	public void ShowSpecialRange()
	{
		if (m_SpecialRangeIndicator == null)
		{
			// Built once and reused; the quad is raised 1 unit, turned 90 degrees to lie flat, and
			// scaled to a diameter of twice AttackRange, e.g. range 5 gives 10 units.
			m_SpecialRangeIndicator = GameObject.CreatePrimitive(PrimitiveType.Quad);
			m_SpecialRangeIndicator.name = "Base Range";
			m_SpecialRangeIndicator.GetComponent<Renderer>().material = Resources.Load("Materials/Tower_Range", typeof(Material)) as Material;
			m_SpecialRangeIndicator.transform.parent = base.cachedTransform;
			m_SpecialRangeIndicator.transform.localPosition = new Vector3(0f, 1f, 0f);
			m_SpecialRangeIndicator.transform.localScale = Vector3.one * AttackRange * 2f;
			m_SpecialRangeIndicator.transform.Rotate(new Vector3(90f, 0f, 0f));
		}
		m_SpecialRangeIndicator.SetActive(value: true);
	}

	public void HideSpecialRange()
	{
		if ((bool)m_SpecialRangeIndicator)
		{
			m_SpecialRangeIndicator.SetActive(value: false);
		}
	}

	public void Retreat()
	{
		// The retreat flag stays set even if ChangeState ignores the request.
		m_bRetreat = true;
		ChangeState(States.Retreat);
	}

	public bool IsPathPartial()
	{
		if (!navAgent)
		{
			return false;
		}
		if (!navAgent.enabled)
		{
			return false;
		}
		if (!navAgent.hasPath)
		{
			return false;
		}
		return navAgent.pathStatus == NavMeshPathStatus.PathPartial;
	}

	public virtual bool NearTarget(float distance = 1f)
	{
		Squad.TargetObjective target = m_Squad.GetTarget();
		if (target == null || !target.IsValid)
		{
			// Having no valid target counts as being near it.
			return true;
		}
		return NearTarget(target.GetClosestTargetPositionOnBounds(base.cachedTransform.position), distance);
	}

	public virtual bool NearTarget(Vector3 position, float distance = 1f)
	{
		float num = ToolKit.Distance2D(base.cachedTransform.position, position);
		// Example: distance 1 with AttackRange 0.8 allows at most 0.72; the distance ignores
		// height.
		float maxDistance = Mathf.Min(distance, AttackRange * 0.9f);
		return num <= maxDistance;
	}

	public override void StartCheering()
	{
		if (FSM != null)
		{
			// Uses the machine directly before base.StartCheering, since ChangeState refuses
			// requests once the unit is cheering.
			FSM.ChangeState(States.WaitForOrders);
		}
		base.StartCheering();
		if ((bool)(UnityEngine.Object)navAgent && navAgent.enabled)
		{
			navAgent.Stop();
			navAgent.enabled = false;
		}
		m_Squad.enabled = false;
	}

	public void StopAttack()
	{
		m_bAttacking = false;
		if (m_AttackCoroutine != null)
		{
			StopCoroutine(m_AttackCoroutine);
			m_AttackCoroutine = null;
		}
		// Clears values already queued on damage or projectile events so an interrupted swing
		// deals nothing.
		if (bUseDamageEvents)
		{
			for (int i = 0; i < DamageEvent.Length; i++)
			{
				if ((bool)DamageEvent[i])
				{
					DamageEvent[i].ResetValue();
				}
			}
		}
		else if (bUseProjectileEvents)
		{
			for (int j = 0; j < ProjectileEvent.Length; j++)
			{
				if (ProjectileEvent[j] != null)
				{
					ProjectileEvent[j].ResetValue();
				}
			}
		}
	}

	public void InitAttack()
	{
		// A new attack coroutine starts only when none is attacking, but a replay event is
		// recorded on every call while recording.
		if (!m_bAttacking)
		{
			if (m_AttackCoroutine != null)
			{
				StopCoroutine(m_AttackCoroutine);
			}
			m_AttackCoroutine = StartCoroutine(StartAttack());
		}
		if (ReplayManager.Instance.IsRecording() && m_Squad.GetTarget() != null)
		{
			ReplayManager.Instance.RecordEvent(new AttackUnitEvent(base.cachedGameObject, m_Squad.GetTarget().TargetGameObject));
		}
	}

	public void PlayIdle()
	{
		if ((bool)anims)
		{
			anims.PlayIdle();
		}
	}

	public bool IsIdle()
	{
		if ((bool)anims)
		{
			return anims.IsIdle();
		}
		return false;
	}

	protected void PlayAttack()
	{
		if ((bool)anims)
		{
			anims.PlayAttack();
		}
	}

	public bool IsAttack()
	{
		if ((bool)anims)
		{
			return anims.IsAttack();
		}
		return false;
	}

	public virtual void PlayWalk()
	{
		if ((bool)anims)
		{
			anims.PlayWalk();
		}
	}

	public bool IsWalk()
	{
		if ((bool)anims)
		{
			return anims.IsWalk();
		}
		return false;
	}

	public void PlaySpecialAttack()
	{
		if ((bool)anims)
		{
			anims.PlaySpecialAttack();
		}
	}

	public void PlaySpecialAttack2()
	{
		if ((bool)anims)
		{
			anims.PlaySpecialAttack2();
		}
	}

	public bool IsSpecialAttack()
	{
		if ((bool)anims)
		{
			return anims.IsSpecialAttack();
		}
		return false;
	}

	public virtual bool IsTargetValid()
	{
		if (!m_Squad)
		{
			return false;
		}
		m_Squad.ResetInvalidTargets();
		Squad.TargetObjective target = m_Squad.GetTarget();
		if (target != null && target.IsValid)
		{
			if ((bool)GameManager.Instance && !GameManager.Instance.IsInPlayerStronghold() && m_Enemy && (bool)target.building)
			{
				m_Squad.RecalculateAiTarget(true);
				return false;
			}
			if (unitType == UnitTypes.DEFENSIVE_CRAZY_CANNONEER && (bool)target.soldier && target.soldier.stunned)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	public virtual IEnumerator StartAttack()
	{
		if (m_bAttacking)
		{
			yield break;
		}
		if (NextAttackTime > Time.time)
		{
			yield return Yielders.Get(NextAttackTime - Time.time);
		}
		if (base.cachedTransform != null && IsInAttackRange() && !cheering && !m_bSpecialAttacking)
		{
			// Interval is 1 / attackSpeed / attacksPerCycle: speed 2 with 1 attack gives 0.5
			// seconds and animation speed 2; zero values fall back to 1 second.
			float a = ((!(attackSpeed > 0f) || attacksPerCycle <= 0) ? 1f : (1f / attackSpeed / (float)attacksPerCycle));
			if ((bool)anims)
			{
				anims.AttackSpeed = 1f / a;
			}
			PlayAttack();
			m_bAttacking = true;
			while (this != null && IsInAttackRange() && !m_bSpecialAttacking && !cheering)
			{
				Squad.TargetObjective target = ((m_Squad != null) ? m_Squad.GetTarget() : null);
				if (target != null)
				{
					Vector3 targetPosition = target.TargetPosition;
					targetPosition.y = base.cachedTransform.position.y;
					base.cachedTransform.LookAt(targetPosition);
					// The next allowed time is stored before each hit so a restarted coroutine
					// waits out the rest of the interval.
					NextAttackTime = Time.time + a;
					Attack();
					yield return Yielders.Get(a);
				}
			}
			m_bAttacking = false;
		}
	}

	public virtual void Attack()
	{
		Squad.TargetObjective target = ((m_Squad != null) ? m_Squad.GetTarget() : null);
		if (stunned || disableAttacking || target == null || ((bool)target.building && target.building.Destroyed) || ((bool)target.soldier && !target.soldier.isAlive))
		{
			return;
		}
		int damage = GetDamage(target);
		// This unit type always deals area damage at its own position with the cannon weapon type,
		// then returns.
		if (unitType == UnitTypes.CALICO_KONG)
		{
			if (bUseDamageEvents)
			{
				for (int i = 0; i < DamageEvent.Length; i++)
				{
					if ((bool)DamageEvent[i])
					{
						DamageEvent[i].SetValues(base.cachedTransform.position, damage, area, eWeaponTypes.CANNON);
					}
				}
			}
			else
			{
				new KongSmash(base.cachedGameObject, base.cachedTransform.position, area, damage, "SFX/explosion_0");
			}
			return;
		}
		eWeaponTypes weapon = eWeaponTypes.NONE;
		// Only these unit types hit with a sword; all others use no weapon type.
		if (unitType == UnitTypes.COLONIAL_MELEE || unitType == UnitTypes.SCALLYWAG || unitType == UnitTypes.DEFENSIVE_SCALLYWAG)
		{
			weapon = eWeaponTypes.SWORD;
		}
		if (bUseDamageEvents)
		{
			for (int i = 0; i < DamageEvent.Length; i++)
			{
				if ((bool)DamageEvent[i])
				{
					DamageEvent[i].SetValues(target, damage, weapon);
				}
			}
		}
		else if (bUseProjectileEvents)
		{
			for (int j = 0; j < ProjectileEvent.Length; j++)
			{
				if (ProjectileEvent[j] != null)
				{
					ProjectileEvent[j].SetValues(target, this, damage, area, duration);
				}
			}
		}
		else if ((bool)target.soldier)
		{
			target.soldier.Takehit(damage, weapon, base.cachedGameObject);
		}
		else if ((bool)target.building)
		{
			target.building.Takehit(damage, base.cachedGameObject, weapon);
		}
	}

	public int GetDamage(Squad.TargetObjective target)
	{
		if (target == null)
		{
			return 0;
		}
		if (!target.IsValid)
		{
			return 0;
		}
		if (!target.soldier && !target.building)
		{
			return 0;
		}
		float num = 1f;
		if ((bool)target.building)
		{
			// Example: baseDamage 10 against a wall with wallMul 2 and a type multiplier 1.5 gives
			// 3, plus a sharpen bonus of 0.25 gives 3.25, so 33 after rounding up.
			switch (target.building.buildingClass)
			{
			case eBuildingClass.GENERIC:
				num = militaryMul;
				break;
			case eBuildingClass.RESOURCE:
				num = economyMul;
				break;
			case eBuildingClass.DEFENCE:
				num = defensiveMul;
				break;
			case eBuildingClass.WALL:
				num = wallMul;
				break;
			case eBuildingClass.CONSTRUCTION:
				num = constructionMul;
				break;
			case eBuildingClass.IMPORTANT:
				num = importantMul;
				break;
			}
			num *= UnitManager.Instance.GetDamageAgainstBuildingMultiplier(unitType, target.building.buildingType);
		}
		else if ((bool)target.soldier && target.soldier.IsLeader())
		{
			num = leaderMul;
		}
		// Potion and sword bonuses are added to the multiplier, not multiplied into it.
		num += EnragePotionDamageInc + ZombiePowderDamageInc;
		num += SharpenSwordsDamageInc;
		if (!m_Enemy && (bool)CardBuffControl.instance)
		{
			CardBuffControl.instance.ApplyBuff(ref num, CardBuffControl.CardBuffType.RAGE);
		}
		// Any multiplier above 1 marks the attack critical, and this is pushed to the particle
		// events as a side effect of computing damage.
		bool critical = num > 1f;
		for (int i = 0; i < AttackParticleEvents.Length; i++)
		{
			if ((bool)AttackParticleEvents[i])
			{
				AttackParticleEvents[i].SetCritical(critical);
			}
		}
		int damage = Mathf.CeilToInt(baseDamage * num);
		return damage;
	}

	public bool IsEnraged()
	{
		// True when either potion bonus is positive.
		if (EnragePotionDamageInc > 0f || ZombiePowderDamageInc > 0f)
		{
			return true;
		}
		return false;
	}

	public void PlayResponseSound()
	{
		// Each category passes its own history list to PlaySound.
		PlaySound(ResponseSounds, ref m_ResponseSoundHistory);
	}

	public void PlayAttackOrderSound()
	{
		PlaySound(AttackOrderSound, ref m_AttackOrderSoundHistory);
	}

	public void PlayActivationSound()
	{
		PlaySound(ActivationSounds, ref m_ActivationSoundHistory);
	}
}
