/*
 * Drives a defensive turret that sits under a Building in the hierarchy. Update searches for the
 * nearest hostile unit or building inside the building's range once every FireRate seconds, and
 * starts the StartAttack coroutine when that target is in range. LateUpdate moves an aim point
 * toward the target at a speed scaled by fire rate, then turns the gun parts toward that point.
 * The Target setter also resolves the target's BaseSoldierAI and Building components, and the
 * range and targeting checks read those. Subclasses provide the actual shot and effects through
 * Attack, AttackStarted and AttackEnded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseTower : MonoBehaviour
{
	public Transform GunBone;
	public Transform GunBase;
	public Transform ShootBase;

	public bool m_ShootsAirUnits = false;
	public bool m_ShootsLandUnits = true;

	public bool TargetUnits = true;
	public bool canShoot = true;
	
	public bool IsControlled;

	protected float AIUpdateTime;

	protected bool m_bAttacking;
	protected bool DataReloadRequested;

	protected GameObject shootTarget;
	private Vector3 targettedDirection = Vector3.zero;
	private Vector3 normalDirection = Vector3.zero;

	private List<string> selectSound;

    private Transform cachedTransformVal;
    /// <summary>
    /// Unity's bool test on the cached Transform fetches transform again if the cached reference is
    /// missing or destroyed.
    /// </summary>
    public Transform cachedTransform { get { if (!cachedTransformVal) cachedTransformVal = transform; return cachedTransformVal; } }

	private Building m_BaseBuilding;
	public Building BaseBuilding
	{
		get { return m_BaseBuilding; }
		private set { m_BaseBuilding = value; }
	}

	public GameObject Target
	{
		get
		{
			return shootTarget;
		}
		// UnitTarget and BuildingTarget are resolved here, so a target with neither component
		// stays the Target but leaves both of them null.
		set
		{
			shootTarget = value;
			UnitTarget = shootTarget != null ? shootTarget.GetComponent<BaseSoldierAI>() : null;
			BuildingTarget = shootTarget != null ? shootTarget.GetComponent<Building>() : null;
		}
	}

	private BaseSoldierAI m_UnitTarget;
	public BaseSoldierAI UnitTarget
	{
		get { return m_UnitTarget; }
		private set { m_UnitTarget = value; }
	}

	private Building m_BuildingTarget;
	public Building BuildingTarget
	{
		get { return m_BuildingTarget; }
		private set { m_BuildingTarget = value; }
	}
	
	public virtual void Start ()
	{
		// Without a parent Building that has data, Update, LateUpdate, StartAttack and
		// IsInAttackRange all return early, so the tower stays idle.
		BaseBuilding = NGUITools.FindInParents <Building>(gameObject);
		if (BaseBuilding && BaseBuilding.HasData)
		{
			// The first target search waits one full fire interval after Start.
			AIUpdateTime = Time.time + BaseBuilding.Data.FireRate;
		}
		
		if (GunBone)
		{
			// The rest aim point is one unit in front of GunBone, else GunBase, else the tower
			// itself; targettedDirection starts there, so the gun holds still until a target
			// exists.
			normalDirection = GunBone.position + GunBone.forward;
		} 
		else if (GunBase)
		{
			normalDirection = GunBase.position + GunBase.forward;
		}
		else 
		{
			normalDirection = transform.position + transform.forward;
		}
		
		targettedDirection = normalDirection;
	}

	private void OnDestroy()
	{
		if (m_bAttacking)
		{
			// Lets a subclass undo its attack effects if the tower is destroyed while the attack
			// coroutine is running.
			AttackEnded();
		}
	}

	public virtual void Update ()
	{
		if (!BaseBuilding || !BaseBuilding.HasData)
		{
			return;
		}

		#region AI Update
		// Clearing the target makes the running attack loop stop at its next IsInAttackRange
		// check.
		if (SquadManager.Instance.RetreatOrderGiven)
		{
			Target = null;
			return;
		}

		if (RaidManager.Instance.ConditionToSimulateDestroy(true))
		{
			Target = null;
			return;
		}

		bool isC = BaseBuilding.IsControlled;
		// When the building switches sides, the old target may now be on the same side, so it is
		// dropped.
		if (IsControlled != isC)
		{
			IsControlled = isC;
			Target = null;
		}

		// Check for target, if target is building already controlled
		if (BuildingTarget && BuildingTarget.IsControlled == IsControlled)
		{
			Target = null;
		}

		// The search is throttled and only runs when there is no target or it left range, so a
		// tower keeps an in-range target even if a closer one appears.
		if (Time.time >= AIUpdateTime)
		{
			if (Target == null || !IsInAttackRange())
			{
				Target = FindTarget(BaseBuilding.enemyBuilding, m_ShootsLandUnits, m_ShootsAirUnits);
			}

			AIUpdateTime = Time.time + BaseBuilding.Data.FireRate;
		}
		#endregion


		// Check if we're already attacking
		if (IsInAttackRange() && !m_bAttacking)
		{
			// StartAttack sets m_bAttacking before its first yield, so the next frame cannot start
			// a second attack loop.
			StartCoroutine(StartAttack());
		}
	}
	
	public void LateUpdate()
	{
		// Aiming is skipped when there is no current level, and in player stronghold levels unless
		// the narrative FTUE tutorial is running.
		if(GameManager.Instance == null || GameManager.Instance.CurrentLevel == null ||
			(TutorialsManager.Instance.GetCurrentRunningTutorial() !=  TutorialsManager.Tutorial.FTUE_Narrative &&
				GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD))
		{
			return;
		}

		if (!BaseBuilding || !BaseBuilding.HasData)
		{
			return;
		}

		#region Targeting
		// A stunned building keeps its last aim point. A dead or destroyed target also leaves the
		// aim at its last position.
		if (!BaseBuilding.IsStunned())
		{
			if (UnitTarget && UnitTarget.isAlive)
			{
				targettedDirection = Target.transform.position;
			}
			
			if (BuildingTarget && !BuildingTarget.Destroyed)
			{
				targettedDirection = Target.transform.position;
			}
		}
		#endregion

		// Aim towards target
		const int INTERPOLATION_SPEED = 4;
		// Example: FireRate 0.5 gives (1 / 0.5) * 4 = 8 world units per second, so slower-firing
		// towers turn more slowly.
		float speed = (1f / BaseBuilding.Data.FireRate) * (float) INTERPOLATION_SPEED;
		normalDirection = Vector3.MoveTowards(normalDirection, targettedDirection, Time.deltaTime * speed);
		ForceTarget(normalDirection);
	}

	private void ForceTarget(Vector3 position)
	{
		if (GunBase)
		{
			Vector3 origin = GunBase.position;
			// Atan2(dx, dz) gives the yaw measured from +Z, which matches Unity's Y rotation; a
			// target straight along +X gives 90 degrees. GunBase only turns around Y, while
			// GunBone looks fully at the point.
			float rad = Mathf.Atan2(position.x - origin.x, position.z - origin.z);
			float deg = rad * 180f / Mathf.PI;
			GunBase.eulerAngles = new Vector3(0, deg, 0);
		}
		
		if (GunBone)
		{
			GunBone.LookAt(position, Vector3.up);
		}
	}

	protected bool IsInAttackRange()
	{
		if (!SquadManager.Instance || SquadManager.Instance.RetreatOrderGiven)
		{
			return false;
		}

		if (!Target || !Target.activeInHierarchy)
		{
			return false;
		}

		if (!BaseBuilding || !BaseBuilding.HasData)
		{
			return false;
		}

		// A dead or destroyed target is cleared here, so callers see Target as null after a false
		// result.
		if (UnitTarget && !UnitTarget.isAlive)
		{
			Target = null;
			return false;
		}

		if (BuildingTarget && BuildingTarget.Destroyed)
		{
			Target = null;
			return(false);
		}

		if (BaseBuilding.IsStunned())
		{
			return(false);
		}

		// Range is squared so it can be compared with the squared distance. Example: Range 5 gives
		// 25, so a target at distance 4 (16) is in range, but one at exactly 5 is not, because the
		// test is strict. A Range of 0 never hits.
		float range = BaseBuilding.Data.Range*BaseBuilding.Data.Range; 
		if(range <= 0)
		{
			return(false);
		}

		return SquareDistance(Target.transform.position, cachedTransform.position, range);
	}

	private bool SquareDistance(Vector3 target, Vector3 source, float range)
	{
		float distance = ToolKit.SqrDistance2D(target, source);
		return ( distance < range );
	}

	protected IEnumerator StartAttack()
	{
		if (!BaseBuilding || !BaseBuilding.HasData)
		{
			yield break;
		}

		m_bAttacking = true;
		AttackStarted();

		// Intial fire delay
		yield return Yielders.Get(BaseBuilding.Data.FireRate);

		// A do-while always fires once after the first delay, even if the target left range during
		// that delay. The loop ends when canShoot is false or the target is no longer in range.
		do
		{
			BaseBuilding.PlayAnimation("Shoot", false);
			Attack();

			// Delay until next shot
			yield return Yielders.Get(BaseBuilding.Data.FireRate);
		}
		while (canShoot && IsInAttackRange());

		AttackEnded();

		BaseBuilding.PlayAnimation("Idle", false);

		m_bAttacking		= false;
	}

	// Could be overwritten to add some vfx
	protected virtual void AttackStarted() { }

	// Actual shooting behavior
	protected virtual void Attack() { }

	// Could be overwritten to trigger an animation
	protected virtual void AttackEnded() { }

	/// <summary>
	/// The nearer of the best unit and the best building wins; on equal distance the building is
	/// chosen because the test is strict.
	/// </summary>
	private GameObject FindTarget(bool isEnemy, bool landUnits, bool airUnits)
	{
		if (!BaseBuilding)
		{
			return null;
		}

		if (SquadManager.Instance.RetreatOrderGiven)
		{
			return null;
		}

		BaseSoldierAI unit = FindTarget_Units(isEnemy, landUnits, airUnits);
		Building structure = FindTarget_Building();

		GameObject target = null;

		if (unit && structure)
		{
			float bC = ToolKit.SqrDistance2D(cachedTransform.position, structure.cachedTransform.position);
			float uC = ToolKit.SqrDistance2D(cachedTransform.position, unit.cachedTransform.position);
			target = (uC < bC) ? unit.cachedGameObject : structure.cachedGameObject;
		}
		else if (structure)
		{
			target = structure.cachedGameObject;
		}
		else if (unit)
		{
			target = unit.cachedGameObject;
		}

		return target;
	}

	private Building FindTarget_Building()
	{
		if (!BaseBuilding)
		{
			return null;
		}

		// Anti-air towers never target buildings.
		if (BaseBuilding.buildingType == eBuildingType.ANTI_AIR_TOWER)
		{
			return null;
		}

		Building target = null;
		// Starting from range squared means only buildings strictly inside range can be picked; if
		// none qualify, the result is null.
		float closestDistance = BaseBuilding.Data.Range * BaseBuilding.Data.Range;

		for (int i = 0; i < Building.AllInstances.Count; i++)
		{
			Building inst = Building.AllInstances[i];
			if (inst == null)
			{
				continue;
			}

			if (inst.Destroyed)
			{
				continue;
			}

			if (!inst.Attackable(false))
			{
				continue;
			}

			if (inst == BaseBuilding)
			{
				continue;
			}

			if (!inst.HasData)
			{
				continue;
			}

			if (inst.IsControlled == BaseBuilding.IsControlled)
			{
				continue;
			}

			// Defensive unit buildings, mines, traps and the bomb type are never targeted.
			if ((inst.Data.Type == eBuildingType.DEFENSIVE_UNIT_SCALLYWAG) ||
				(inst.Data.Type == eBuildingType.DEFENSIVE_UNIT_CLUBBER) ||
				(inst.Data.Type == eBuildingType.DEFENSIVE_UNIT_SCOUNDREL) ||
				(inst.Data.Type == eBuildingType.DEFENSIVE_UNIT_SEADOG) ||
				(inst.Data.Type == eBuildingType.MINE) ||
                (inst.Data.Type == eBuildingType.PIRATE_TRAP) ||
                (inst.Data.Type == eBuildingType.BOMB_O_CLOCK))
			{
				continue;
			}

			float currentDistance = ToolKit.SqrDistance2D(cachedTransform.position, inst.cachedTransform.position);
			if (currentDistance < closestDistance)
			{
				closestDistance = currentDistance;
				target = inst;
			}
		}

		return target;
	}

	private BaseSoldierAI FindTarget_Units(bool isEnemy, bool landUnits, bool airUnits)
	{
		if (!BaseBuilding)
		{
			return null;
		}

		// A controlled building swaps sides, so isEnemy true searches PlayerInstances only when
		// the building is not controlled.
		if (BaseBuilding.IsControlled)
		{
			isEnemy = !isEnemy;
		}

		List<BaseSoldierAI> candidates;

		if (isEnemy)
		{
			candidates = BaseSoldierAI.PlayerInstances;
		}
		else
		{
			candidates = BaseSoldierAI.EnemyInstances;
		}

		if (candidates.Count <= 0)
		{
			return null;
		}

		SquadMemberAI s;
		Squad squad;

		Vector3 aP = cachedTransform.position;
		float distance = BaseBuilding.Data.Range * BaseBuilding.Data.Range;
		BaseSoldierAI target = null;

		for (int i = 0; i < candidates.Count; i++)
		{
			s = candidates[i] as SquadMemberAI;
			if (s == null)
			{
                continue;
            }

            if (s.isAlive == false)
            {
                continue;
            }

            if (s.IsRetreating())
            {
                continue;
            }

            // These checks compare exact types, so a subclass of AirUnitAI counts as a land unit.
            if (!landUnits && s.GetType() != typeof(AirUnitAI))
            {
                continue;
            }

            if (!airUnits && s.GetType() == typeof(AirUnitAI))
            {
                continue;
            }

			squad = s.GetSquad();
			// Units in non-enemy squads that have not moved yet are skipped.
			if ((squad != null) && (squad.HasMoved == false) && !squad.IsEnemy)
			{
				continue;
			}

			float currentDist = ToolKit.SqrDistance2D(aP, s.cachedTransform.position);
			if (currentDist < distance)
			{
				distance = currentDist;
				target = s;
			}
		}

		return target;
	}

	protected virtual void PlaySound(string sfx)
	{
		// The list is filled only on the first call, from that call's sfx; later calls pick from
		// the same list whatever sfx they pass.
		if (selectSound == null)
		{
			selectSound = new List<string>();
			AudioManager.sharedInstance.GetAudioClipNames(sfx, ref selectSound);
		}

		if (selectSound != null && selectSound.Count > 0)
		{
			// The integer Range excludes its upper bound, so the index always falls inside the
			// list.
			int rndIdx = UnityEngine.Random.Range(0, selectSound.Count);
			AudioManager.sharedInstance.playSfx(selectSound[rndIdx]);
		}
	}
}
