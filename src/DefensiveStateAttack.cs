/*
 * Attack state for a squad member. On entry it uses low obstacle avoidance, faces the squad's
 * target and starts attacking. Each tick it drops to Idle on a retreat order or when the raid says
 * to simulate destruction, and it goes to FindPath when the target is invalid or out of range.
 * Exit stops the attack and restores normal obstacle avoidance.
 */
using UnityEngine;

[System.Serializable]
public class DefensiveStateAttack : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.Attack; } }

    public override void Enter()
    {
        if (!entity)
            return;
        
        entity.UseLowObstacleAvoidance();
        
        if(SquadManager.Instance.RetreatOrderGiven || RaidManager.Instance.ConditionToSimulateDestroy(false))
		{
			entity.ChangeState(SquadMemberAI.States.Idle);
		}

        entity.StopCurrentPath();

		Squad squad = entity.GetSquad();
		if(squad != null)
		{
			Squad.TargetObjective target = squad.GetTarget();
			if(target != null)
			{
				Vector3 targetPosition = target.TargetPosition;
				// The target's height is replaced with the unit's own, so LookAt only turns the
				// unit around the vertical axis.
				targetPosition.y = entity.cachedTransform.position.y;
				entity.cachedTransform.LookAt(targetPosition);
			}
		}

		entity.InitAttack();
    }

    public override void Execute(float deltaTime)
    {
        if (!entity)
            return;

		if(!SquadManager.Instance || !RaidManager.Instance || SquadManager.Instance.RetreatOrderGiven || RaidManager.Instance.ConditionToSimulateDestroy(false))
		{
			entity.ChangeState(SquadMemberAI.States.Idle);
			return;
		}

        if (!entity.IsTargetValid() || !entity.IsInAttackRange())
        {
            entity.ChangeState(SquadMemberAI.States.FindPath);
        }
    }

    public override void Exit()
    {
        if (entity)
        {
            entity.StopAttack();
            entity.ResetObstacleAvoidance();
        }
    }
}
