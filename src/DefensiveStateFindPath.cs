/*
 * Path-finding state for a squad member. On entry it stops the current path and plays idle, or
 * switches to Move right away when the unit has no NavMeshAgent. Each tick it goes to Attack once
 * the unit is in range. Otherwise it aims at the nearest point on the target's bounds, checks that
 * point against the nav mesh and sets it as the destination. It switches to Move once the path is
 * no longer pending.
 */
using UnityEngine;

[System.Serializable]
public class DefensiveStateFindPath : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.FindPath; } }

    public override void Enter()
    {
        if (!entity)
        {
            Debug.LogError("Entity is invalid");
            return;
        }

        if (entity.GetNavAgent() == null)
        {
            entity.ChangeState(SquadMemberAI.States.Move);
            return;
        }

        entity.StopCurrentPath();
        entity.PlayIdle();
    }

    private bool ClaculateNewPath()
    {
        if (entity == null)
            return false;

        NavMeshAgent agent = entity.GetNavAgent();
        if (!agent)
            return false;

        Squad squad = entity.GetSquad();
        Squad.TargetObjective target = squad.GetTarget();
        if (target == null)
            return false;
        // Aims at the closest point on the target's bounds rather than its centre, so large
        // targets are reached at their nearest edge.
        Vector3 destination = target.GetClosestTargetPositionOnBounds(entity.cachedTransform.position);

        ToolKit.DropToGround(ref destination, 50f, 0.025f);

        NavMeshHit navMeshHit;
        // Tries a tight 0.25 radius first and widens to 4 only if that fails. With no hit, no
        // destination is set this tick. The destination itself is not moved to the sampled point.
        if (!NavMesh.SamplePosition(destination, out navMeshHit, 0.25f, BaseSoldierAI.m_NavMeshLayer)
        && !NavMesh.SamplePosition(destination, out navMeshHit, 4f, BaseSoldierAI.m_NavMeshLayer))
        {
            return false;
        }

		// The second argument is true only when the previous state was Move. The agent is stopped
		// right after the destination is set.
		bool newPathValid = entity.SetDestination(destination, entity.GetPreviousState() == SquadMemberAI.States.Move);
		agent.Stop();

        return newPathValid;
    }

    public override void Execute(float deltaTime)
    {
        if (!entity)
        {
            Debug.LogError("Entity is invalid");
            return;
        }

        if (!entity.isAlive)
        {
            return;
        }

        if (!entity.IsTargetValid())
            return;

        if (entity.IsInAttackRange())
        {
            entity.ChangeState(SquadMemberAI.States.Attack);
            return;
        }

        if ((SquadManager.Instance && SquadManager.Instance.RetreatOrderGiven) || (RaidManager.Instance && RaidManager.Instance.ConditionToSimulateDestroy(false)))
        {
            entity.ChangeState(SquadMemberAI.States.Idle);
        }

        NavMeshAgent agent = entity.GetNavAgent();
        if (!agent)
            return;

        // The path is recomputed on every tick in this state, and Move is entered only after a
        // valid path has finished computing.
        if (!ClaculateNewPath())
            return;

        if (agent.pathPending)
            return;

        entity.ChangeState(SquadMemberAI.States.Move);
    }

    public override void Exit()
    {
    }
}
