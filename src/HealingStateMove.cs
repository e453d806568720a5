/*
 * Moves a healing unit along its current path and decides when to leave: it falls back to FindPath
 * when the target or path is lost or reached, switches to Attack beside a soldier target, and
 * every RepathInterval seconds re-picks the weakest damaged ally or the squad point through
 * HealingStateFindPath.GetPath.
 */
using System;
using UnityEngine;


[Serializable]
public class HealingStateMove : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.Move; } }
	private HealingUnit entity;

	/// <summary>
	/// Next time Execute re-chooses a target; -1 until Enter sets it.
	/// </summary>
	[NonSerialized] private float			nextRepathTime = -1f;
	[NonSerialized] public float			RepathInterval = 0.5f;

	/// <summary>
	/// Called every time the state is entered
	/// </summary>
	public override void Enter ()
    {
        entity = base.entity as HealingUnit;

        if(!entity) {
            return;
        }

        entity.UseBetterObstacleAvoidance();
        entity.IgnoreWalls(false);
        NavMeshAgent navAgent = entity.GetNavAgent();
        if (navAgent)
        {
            if(navAgent.hasPath)
            { 
                // A path kept from FindPath is resumed; without one, Execute sends the unit back
                // to FindPath.
                navAgent.Resume();
            }
        }
        entity.PlayWalk();
        // The extra random delay spreads repaths across units: entering at time 10 with interval
        // 0.5 gives a first repath between 10.5 and 11.0.
        nextRepathTime = Time.time + RepathInterval + UnityEngine.Random.Range(0.0f, 0.5f);
	}

	/// <summary>
	/// Called every frame while this state is active
	/// </summary>
	/// <param name="deltaTime">time since last frame</param>
	public override void Execute (float deltaTime)
    {
		if(entity.isAlive == false)
		{
			return;
		}
		if(entity.IsTargetValid() == false)
		{
			entity.ChangeState(SquadMemberAI.States.FindPath);
			return;
		}
		NavMeshAgent navAgent = entity.GetNavAgent();

		if(navAgent==null || navAgent.enabled == false)
			return;
		if(!navAgent.hasPath)
		{
			entity.ChangeState(SquadMemberAI.States.FindPath);
			return;
		}

        {
            Squad.TargetObjective target = entity.currentTarget;
            if (target.soldier != null)
            {
                if (entity.IsTargetValid())
                {
                    if (entity.NearTarget(1f))
                    {
                        entity.ChangeState(SquadMemberAI.States.Attack);
                        return;
                    }
                }
            }
        }

        // Reaching the target point, or having no target, ends the move so FindPath can pick
        // again.
        if(NearTarget())
		{
			entity.ChangeState(SquadMemberAI.States.FindPath);
			return;
		}

		if(nextRepathTime < Time.time)
		{
            // Later repaths use the plain interval without jitter.
            nextRepathTime = Time.time + RepathInterval;

            SquadMemberAI obj = entity.FindWeakestDamagedUnitInRange();
            if(obj) 
            {
                if(HealingStateFindPath.GetPath(entity, obj) == false)
                {
                    entity.ChangeState(SquadMemberAI.States.FindPath);
                }
            }
            else if(entity.currentTarget != null && entity.currentTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position)
            {
                // Without a damaged ally, only a position objective keeps the unit heading to the
                // squad point; any other case returns to FindPath.
                if (HealingStateFindPath.GetPath(entity, entity.GetSquad()) == false)
                {
                    entity.ChangeState(SquadMemberAI.States.FindPath);
                }
            }
            else
            {
                entity.ChangeState(SquadMemberAI.States.FindPath);
            }
		}
	}

	private bool NearTarget()
	{
		Squad.TargetObjective target = entity.currentTarget;
		// No target counts as arrived.
		if(target == null)
		{
			return true;
		}
		// Arrival means within half the attack range of the target position.
		if(entity.NearTarget(target.TargetPosition, entity.AttackRange * 0.5f) == false)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Called every time this state is exited
	/// </summary>
	public override void Exit ()
    {
        if (entity)
        {
            entity.ResetObstacleAvoidance();
        }
	}
}
