/*
 * Runs a healing unit's search for a destination: each frame it moves to Attack when a valid
 * target is in range, otherwise asks for a path to the weakest damaged ally in range or to its
 * squad, and moves to Move once the agent holds a complete path. The static GetPath overloads,
 * also called by the Move state, resolve a target to a point and set the agent's destination, and
 * the unit and squad overloads record the target on success.
 */
using System;
using UnityEngine;


[Serializable]
public class HealingStateFindPath : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.FindPath; } }
	private HealingUnit entity;
    public SquadMemberAI currentTarget = null;

    /// <summary>
    /// Called every time the state is entered
    /// </summary>
    public override void Enter()
    {
        entity = base.entity as HealingUnit;
        if(!entity) {
            return;
        }
        entity.DisableObstacleAvoidance();

        entity.StopCurrentPath();
        entity.PlayIdle();
        entity.IgnoreWalls(false);
        entity.resetTarget();
    }

    public static bool GetPath(HealingUnit entity, SquadMemberAI target)
    {
        if(entity == null)
        {
            return false;
        }
        if(target == null)
        {
            return false;
        }
        
        NavMeshAgent agent = entity.GetNavAgent();
        if(!agent || !agent.isOnNavMesh) {
            return false;
        }

        // The unit is stored as target only if a destination was accepted.
        bool found = GetPath(entity, target.cachedTransform.position);
        if(found) {
            entity.setTargetUnit(target);
        }
        return found;
    }

    public static bool GetPath(HealingUnit entity, Squad squad)
    {
        if (entity == null)
        {
            return false;
        }
        if (squad == null)
        {
            return false;
        }

        NavMeshAgent agent = entity.GetNavAgent();
        if (!agent || !agent.isOnNavMesh)
        {
            return false;
        }

        Squad.TargetObjective target = squad.GetTarget();
        Vector3 position;
        if(target != null)
        {
            // Only a position objective sends the healer to its point; any other objective, or
            // none, follows the squad's position.
            if(target.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position)
            {
                position = target.TargetPosition;
            }
            else
            {
                position = squad.SquadPosition;
            }
        }
        else
        {
            position = squad.SquadPosition;
        }
        ToolKit.DropToGround(ref position);
        bool found = GetPath(entity, position);

        if (found)
        {
            entity.setTargetPosition(position);
        }

        return found;
    }

    public static bool GetPath(HealingUnit entity, Vector3 targetPos)
    {
        if (entity == null)
        {
            return false;
        }
        NavMeshAgent agent = entity.GetNavAgent();
        if (!agent || !agent.isOnNavMesh)
        {
            return false;
        }
        NavMeshHit hit;

        // Add a small random offset for units to not all go to one (potential) unreachable point.
        Vector3 pos = targetPos;

        // Each axis moves by up to half a unit, so a target at (10, 0, 10) may become (10.3, 0,
        // 9.6).
        pos.x += UnityEngine.Random.Range(-0.5f, 0.5f);
        pos.z += UnityEngine.Random.Range(-0.5f, 0.5f);

        // Already being within 90% of attack range counts as success without setting a
        // destination.
        if(entity.NearTarget(pos, entity.AttackRange * 0.9f)) {
            return true;
        }

        // The point must lie on the navmesh within half the attack range of the jittered spot,
        // else no path is attempted.
        if(false == NavMesh.SamplePosition(pos, out hit, entity.AttackRange * 0.5f, BaseSoldierAI.m_NavMeshLayer)) {
            return false;
        }

        pos = hit.position;

        bool found = false;

        bool previousstateMove = (entity.GetCurrentState() == SquadMemberAI.States.Move 
                                 || entity.GetPreviousState() == SquadMemberAI.States.Move);

        found = entity.SetDestination(pos, previousstateMove);

        return found;
    }
    
    /// <summary>
    /// Called every frame while this state is active
    /// </summary>
    /// <param name="deltaTime">time since last frame</param>
    public override void Execute(float deltaTime)
    {
        if (!entity)
        {
            Debug.LogError("Entity is invalid");
            return;
        }
        // While cheering the state does nothing and keeps its target.
        if (entity.IsCheering())
        {
            return;
        }
        NavMeshAgent navAgent = entity.GetNavAgent();
        if (!navAgent)
        {
            return;
        }

        if (entity.IsTargetValid() && entity.IsInAttackRange()) {
            entity.ChangeState(SquadMemberAI.States.Attack);
			return;
        }
		// Within one unit of the target, the target is dropped so a new one is picked on a later
		// frame.
		if (entity.NearTarget(1.0f))
		{
			entity.resetTarget();
			return;
		}

        // A new path is requested only when none exists or is being computed; the weakest damaged
        // ally in range takes priority over the squad.
        if(!navAgent.hasPath && !navAgent.pathPending) {
            SquadMemberAI obj = entity.FindWeakestDamagedUnitInRange();
            if(obj) {
                GetPath(entity, obj);
            } else {
                GetPath(entity, entity.GetSquad());
            }
        }

        if(!navAgent.hasPath)
        {
            return;
        }
        if(navAgent.pathPending)
        {
            return;
        }
        // A partial or invalid path is discarded along with the target so the search restarts next
        // frame.
        if(navAgent.pathStatus != NavMeshPathStatus.PathComplete)
        {
            navAgent.ResetPath();
            entity.resetTarget();
            return;
        }
		entity.ChangeState(SquadMemberAI.States.Move);
    }

    /// <summary>
    /// Called every time this state is left.
    /// </summary>
    public override void Exit()
    {
        if (entity)
        {
            entity.ResetObstacleAvoidance();
        }

    }
}
