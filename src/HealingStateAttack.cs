using System;
using UnityEngine;

[Serializable]
public class HealingStateAttack : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.Attack; } }
	private HealingUnit entity;

	/// <summary>
	/// Called every time the state is entered
	/// </summary>
	public override void Enter ()
    {
        // Every call below depends on the entity being a HealingUnit; any other unit leaves the
        // state inert.
        entity = base.entity as HealingUnit;

        if(!entity) {
            return;
        }

        entity.DisableObstacleAvoidance(true);

		// The state change here does not return, so the path stop and attack setup below still run
		// after it.
		if(RaidManager.Instance.ConditionToSimulateDestroy(false))
		{
			entity.ChangeState(SquadMemberAI.States.FindPath);
		}
		entity.StopCurrentPath();
		entity.InitAttack();
	}

	/// <summary>
	/// Called every frame while this state is active
	/// </summary>
	/// <param name="deltaTime">time since last frame</param>
	public override void Execute (float deltaTime)
    {

        if(!entity) {
            return;
        }

        // Any of wave over, lost target or target out of range sends the healer back to path
        // finding.
        if(RaidManager.Instance.ConditionToSimulateDestroy(false)) {
			
			entity.ChangeState(SquadMemberAI.States.FindPath);
			return;
		}
		else if(!entity.IsTargetValid())
		{
			entity.ChangeState(SquadMemberAI.States.FindPath);
			return;
		}
		else if(entity.IsInAttackRange() == false)
		{
			entity.ChangeState(SquadMemberAI.States.FindPath);
		    return;
		}
	}

	/// <summary>
	/// Called every time this state is exited
	/// </summary>
	public override void Exit ()
    {
        // Undoes the attack setup and the obstacle-avoidance change made in Enter.
        if(entity) {
		    entity.StopAttack();
            entity.ResetObstacleAvoidance();
		}
	}
}
