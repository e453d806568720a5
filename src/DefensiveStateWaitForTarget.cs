using UnityEngine;

/// <summary>
/// Idle state of a defending unit: it stands still until its squad has a valid target, then hands
/// over to FindPath.
/// </summary>
[System.Serializable]
public class DefensiveStateWaitForTarget : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.Idle; } }

	public override void Enter()
	{
		if (!entity)
		{
			Debug.LogError("Entity is invalid");
			return;
		}

		entity.StopCurrentPath();
		if (!entity.IsCheering())
		{
			entity.PlayIdle();
		}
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

		// Nothing is started once the player retreats or the raid is being wrapped up.
		if ((SquadManager.Instance && SquadManager.Instance.RetreatOrderGiven) || (RaidManager.Instance && RaidManager.Instance.ConditionToSimulateDestroy(false)))
		{
			return;
		}

		if (!entity.IsTargetValid())
		{
			return;
		}

		if (entity.IsInAttackRange())
		{
			entity.ChangeState(SquadMemberAI.States.Attack);
			return;
		}

		entity.ChangeState(SquadMemberAI.States.FindPath);
	}

	public override void Exit()
	{
	}
}
