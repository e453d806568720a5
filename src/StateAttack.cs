using UnityEngine;

[System.Serializable]
public class StateAttack : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.Attack; } }

	public override void Enter()
	{
		if (!entity) return;

		entity.DisableObstacleAvoidance(true);
		
		// if raid is completed from some game logic outside of unit brain, we do not hear the broadcast message
		// so we need to check once here
		if(RaidManager.Instance.ConditionToSimulateDestroy(false)) 
		{
			entity.ChangeState(SquadMemberAI.States.FindPath);
		}
		
		entity.StopCurrentPath();
		entity.InitAttack();
	}

	public override void Execute (float deltaTime)
	{
		if (!entity) return;
		
		// if raid is completed from some game logic outside of unit brain, we do not hear the broadcast message
		// so we need to check once here to make sure we can proceed
		if(RaidManager.Instance.ConditionToSimulateDestroy(false))
		{
			entity.ChangeState(SquadMemberAI.States.FindPath);
			return;
		}
		
		// When the target is lost or out of range, go back to path finding, which returns here
		// once the unit is in range again.
		if(!entity.IsTargetValid() || !entity.IsInAttackRange()) {			
			entity.ChangeState(SquadMemberAI.States.FindPath);
		}
	}

	public override void Exit ()
	{
		if (!entity) return;

		// The attack is stopped before obstacle avoidance is reset.
		entity.StopAttack();
		entity.ResetObstacleAvoidance();
	}
}
