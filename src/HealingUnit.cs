/*
 * A squad member that restores hit points to allies instead of dealing damage. InitFSM swaps in
 * healer-specific attack, path and move states, and puts a unit with no squad into a newly made
 * dynamic squad. One TargetObjective field holds the current unit or position target;
 * IsTargetValid, IsInAttackRange, NearTarget and the heal routines all read it. StartAttack calls
 * Attack on a timer while the target stays in range. Attack heals the target and shows a beam that
 * DelayEffect stretches toward the target for 1.5 seconds. FindWeakestDamagedUnitInRange picks the
 * living, damaged, non-enemy player unit with the lowest hit points.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// HealingUnit can exclusively heal et. al
/// </summary>
public class HealingUnit : SquadMemberAI
{
	/// <summary>
	/// Prefab for the beam effect, instantiated on the first heal and reused after that.
	/// </summary>
	public GameObject healingRes;

	private GameObject healingEffectInstance;
	/// <summary>
	/// Taken from the effect's child at "Ring/Beam"; its lengthScale is stretched so the beam
	/// reaches the target.
	/// </summary>
	new private ParticleSystemRenderer healingEffectRenderer;
	/// <summary>
	/// Last known target transform, cached so the beam can keep aiming after the objective is
	/// cleared.
	/// </summary>
	private Transform targetTransform;
	private Squad.TargetObjective targetObjective;
	private Vector3 targetPos = Vector3.zero;

	protected override void InitFSM()
	{
		//HealingUnit cannot attack, switch to special attack
		FSM = new FiniteStateMachine<SquadMemberAI, States>(this);
		FSM.RegisterState(new StateIdle());
		FSM.RegisterState(new HealingStateAttack());
		FSM.RegisterState(new HealingStateFindPath());
		FSM.RegisterState(new HealingStateMove());
		FSM.RegisterState(new StateRetreat());
		FSM.RegisterState(new StateSpecialAttack());
		FSM.RegisterState(new StateWaitForOrders());

		// A unit with no squad gets a new GameObject with a Squad, marked as enemy if this unit is
		// one and registered with SquadManager, so squad lookups such as GetSquad have something
		// to return.
		if (m_Squad == null)
		{
			GameObject go = new GameObject("Dynamic Squad");
			Squad squad = go.AddComponent<Squad>();

			if (m_Enemy)
			{
				squad.SetEnemy();
			}

			squad.AddMember(this, true);
			SquadManager.Instance.AddDynamicSquad(squad);
		}
	}

	public Squad.TargetObjective currentTarget
	{
		get
		{
			return targetObjective;
		}
	}

	private void SetTargetObjective(Squad.TargetObjective target)
	{
		targetObjective = target;
	}

	/// <summary>
	/// A null or destroyed target tests false here and clears the objective instead of wrapping it.
	/// </summary>
	public void setTargetUnit(SquadMemberAI target)
	{
		if (target)
		{
			SetTargetObjective(new Squad.TargetObjective(target.cachedGameObject));
		}
		else
		{
			SetTargetObjective(null);
		}
	}

	public void setTargetPosition(Vector3 location)
	{
		SetTargetObjective(new Squad.TargetObjective(location));
	}

	public void resetTarget()
	{
		SetTargetObjective(null);
	}

	/// <summary>
	/// Position objectives are always valid. Unit objectives are valid only while the unit is alive
	/// and below max hit points, so a fully healed ally stops being a target.
	/// </summary>
	public override bool IsTargetValid()
	{
		if (currentTarget == null) return false;

		if (currentTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
		{
			SquadMemberAI target = currentTarget.soldier as SquadMemberAI;
			if (target == null) return false;
			if (!target.isAlive) return false;
			if (target.m_iHitpoints >= target.maxHitpoints) return false; //no reason to heal someone on full health
		}

		return true;
	}

	/// <summary>
	/// Only unit objectives can be in range; a position objective returns false, so StartAttack
	/// never heals a point on the ground.
	/// </summary>
	public override bool IsInAttackRange()
	{
		if (currentTarget == null) return false;

		if (currentTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
		{
			return IsTargetInAttackRange(currentTarget);
		}
		else
		{
			return false;
		}
	}

	public override bool NearTarget(float radius = 1.0f)
	{
		if (currentTarget == null)
		{
			return false;
		}

		// For a unit objective the caller's radius is replaced by 0.75 × AttackRange (AttackRange
		// 8 gives 6), so the healer stops well inside healing range. The same happens for a
		// position objective while the squad's own target is a unit. Having no squad returns
		// false.
		float adjustedRadius = radius;
		if (currentTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
		{
			adjustedRadius = AttackRange * 0.75f;
		}
		else
		{
			Squad squad = GetSquad();
			if (!squad) return false;

			Squad.TargetObjective squadTarget = squad.GetTarget();
			if (squadTarget != null && squadTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
			{
				adjustedRadius = AttackRange * 0.75f;
			}
		}

		return NearTarget(currentTarget.TargetPosition, adjustedRadius);
	}

	//for now HealingUnit only heals the friendly player allies
	public SquadMemberAI FindWeakestDamagedUnitInRange()
	{
		Squad squad = GetSquad();

		// Squared so it can be compared with squared 2D distances without a square root;
		// TargetingRange 10 gives 100.
		float range = TargetingRange * TargetingRange;
		SquadMemberAI newTarget = null;
		// Starting at Int32.MaxValue lets the first eligible unit win. The strict comparison below
		// keeps the earlier unit on ties.
		int mostHurtUnit = Int32.MaxValue;

		for (int loop = 0; loop < BaseSoldierAI.PlayerInstances.Count; loop++)
		{
			SquadMemberAI target = BaseSoldierAI.PlayerInstances[loop] as SquadMemberAI;
			if (target == null) continue;
			if (target == this) continue;
			// Exact type match, so subclasses of these types are not skipped by these checks.
			if (target.GetType() == typeof(HealingUnit)) continue;	//don't heal other healers
			if (target.GetType() == typeof(AirUnitAI)) continue;

			if (!target.isAlive)
			{
				continue;
			}

			if (target.IsEnemy())
			{
				continue;
			}

			if (target.m_iHitpoints >= target.maxHitpoints)
			{
				//no reason to heal someone on full health
				continue;
			}

			// Members of the healer's own squad are eligible at any distance; the range limit
			// applies only to units in other squads.
			if (squad != target.GetSquad())
			{
				float distDelta = ToolKit.SqrDistance2D(cachedTransform.position, target.cachedTransform.position);

				if (distDelta > range)
				{
					continue;
				}
			}
			//heal the most hurt unit
			if (mostHurtUnit > target.m_iHitpoints)
			{
				newTarget = target;
				mostHurtUnit = target.m_iHitpoints;
			}
		}

		// Null when no unit qualifies.
		return (newTarget);
	}

	public override IEnumerator StartAttack()
	{
		// Stops a second coroutine from starting while a heal loop is already running.
		if (m_bAttacking == true)
			yield break;

		if (Time.time < NextAttackTime)
		{
			yield return Yielders.Get(NextAttackTime - Time.time);
		}

		if (!IsInAttackRange() || m_bSpecialAttacking || cheering)
		{
			yield break;
		}

		PlayAttack();

		m_bAttacking = true;

		// Seconds between heals. For example, attackSpeed 2 and attacksPerCycle 2 give 0.25 s. If
		// either value is not positive, the interval is 1 s.
		float actualAttackInterval = (attackSpeed > 0.0f && attacksPerCycle > 0) ? (1.0f / attackSpeed / attacksPerCycle) : 1.0f;

		anims.AttackSpeed = 1.0f;

		// this != null ends the loop once the component is destroyed. The loop also ends when the
		// target leaves range or a special attack or cheer starts.
		while (this != null && IsInAttackRange() && !m_bSpecialAttacking && !cheering)
		{
			if (currentTarget != null && currentTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
			{
				Vector3 lookPos = currentTarget.TargetPosition;
				lookPos.y = cachedTransform.position.y;

				cachedTransform.LookAt(lookPos);

				Attack();

				// Recorded so a later StartAttack waits out the rest of the interval before
				// healing again.
				NextAttackTime = Time.time + actualAttackInterval;

				yield return Yielders.Get(actualAttackInterval);
			}
		}

		m_bAttacking = false;
	}

	public override void Attack()
	{
		if (stunned)
		{
			return;
		}

		if (currentTarget == null || currentTarget.TargetObjectiveType != Squad.TargetObjective.ObjectiveType.Transform)
		{
			return;
		}

		if (!IsInAttackRange())
		{
			return;
		}

		SquadMemberAI target = currentTarget.soldier as SquadMemberAI;

		if (target == null)
		{
			return;
		}

		if (!target.isAlive)
		{
			return;
		}

		// Abs makes the heal positive whatever sign GetDamage returns.
		int heal = Mathf.Abs(GetDamage(currentTarget));

		// With damage events on, each non-null event gets the target and amount in place of a
		// direct Heal call.
		if (bUseDamageEvents)
		{
			for (int loop = 0; loop < DamageEvent.Length; loop++)
			{
				if (DamageEvent[loop] != null)
				{
					DamageEvent[loop].SetValues(target, heal);
				}
			}
		}
		else
		{
			target.Heal(heal, cachedGameObject, false);
		}

		// Created once and parented to the healer with an identity local transform, so it moves
		// with the unit.
		if (healingEffectInstance == null)
		{
			if (healingRes)
			{
				healingEffectInstance = (GameObject)Instantiate(healingRes);
				if (healingEffectInstance)
				{
					healingEffectInstance.transform.parent = cachedTransform;
					healingEffectInstance.transform.localPosition = Vector3.zero;
					healingEffectInstance.transform.localScale = Vector3.one;
					healingEffectInstance.transform.localRotation = Quaternion.identity;

					Transform trans = healingEffectInstance.transform.FindChild("Ring/Beam");
					if (trans)
					{
						healingEffectRenderer = trans.GetComponent<ParticleSystemRenderer>();
					}
				}
			}
		}

		// Each heal starts its own DelayEffect, which hides the effect when it ends.
		if (healingEffectInstance && healingEffectRenderer)
		{
			healingEffectInstance.SetActive(true);
			StartCoroutine(DelayEffect());
		}
	}

	/// <summary>
	/// For 1.5 s of scaled time, sets the beam's lengthScale each frame to twice the distance to
	/// the target (4 units gives 8). It falls back to the cached transform and then to the last
	/// known position.
	/// </summary>
	private IEnumerator DelayEffect()
	{
		float currentTime = .0f;
		float sigLaserLength = .0f;
		targetTransform = currentTarget.TargetTransform;
		targetPos = currentTarget.TargetTransform.position;

		while (currentTime < 1.5f)
		{
			if (currentTarget != null && currentTarget.TargetTransform != null)
			{
				sigLaserLength = Vector3.Distance(cachedTransform.position, currentTarget.TargetTransform.position);
				healingEffectRenderer.lengthScale = sigLaserLength * 2.0f;

				targetPos = currentTarget.TargetTransform.position;
			}
			else if (targetTransform != null) //keep attacking, doesnt have the target anymore, but it doesnt have to.
			{
				sigLaserLength = Vector3.Distance(cachedTransform.position, targetTransform.position);
				healingEffectRenderer.lengthScale = sigLaserLength * 2.0f;

				targetPos = targetTransform.position;
			}
			else
			{
				sigLaserLength = Vector3.Distance(cachedTransform.position, targetPos);
				healingEffectRenderer.lengthScale = sigLaserLength * 2.0f;
			}
			currentTime += Time.deltaTime;

			yield return null;
		}
		healingEffectInstance.SetActive(false);
	}
}
