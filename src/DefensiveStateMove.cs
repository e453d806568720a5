using UnityEngine;

/// <summary>
/// Move state of a defending unit: it walks the planned path towards its squad target, follows the
/// target as it moves and attacks once it is in range.
/// </summary>
[System.Serializable]
public class DefensiveStateMove : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.Move; } }

	/// <summary>
	/// Seconds between destination updates while the target moves.
	/// </summary>
	[System.NonSerialized]
	public float RepathInterval = 0.5f;

	[System.NonSerialized]
	private float _nextPathUpdate = -1.0f;

	public override void Enter()
	{
		if (!entity)
		{
			return;
		}

		entity.UseBetterObstacleAvoidance();

		NavMeshAgent nav = entity.GetNavAgent();
		if (nav && nav.hasPath)
		{
			nav.Resume();
		}

		entity.PlayWalk();
		// The random part staggers the updates of the squad members.
		_nextPathUpdate = Time.time + RepathInterval + Random.Range(0f, 0.5f);
	}

	public override void Execute(float deltaTime)
	{
		if (!entity || !entity.isAlive)
		{
			return;
		}

		if ((SquadManager.Instance && SquadManager.Instance.RetreatOrderGiven) || (RaidManager.Instance && RaidManager.Instance.ConditionToSimulateDestroy(false)))
		{
			entity.ChangeState(SquadMemberAI.States.Idle);
			return;
		}

		// A lost target sends the unit back to waiting for the next one.
		if (!entity.IsTargetValid())
		{
			entity.ChangeState(SquadMemberAI.States.Idle);
			return;
		}

		if (entity.IsInAttackRange())
		{
			entity.ChangeState(SquadMemberAI.States.Attack);
			return;
		}

		NavMeshAgent nav = entity.GetNavAgent();
		if (nav == null || !nav.enabled)
		{
			return;
		}

		if (nav.pathPending)
		{
			return;
		}

		if (!nav.hasPath)
		{
			entity.ChangeState(SquadMemberAI.States.FindPath);
			return;
		}

		if (_nextPathUpdate < Time.time)
		{
			_nextPathUpdate = Time.time + RepathInterval;
			Squad squad = entity.GetSquad();
			Squad.TargetObjective target = (squad != null) ? squad.GetTarget() : null;
			if (target != null)
			{
				Vector3 destination = target.GetClosestTargetPositionOnBounds(entity.cachedTransform.position);
				ToolKit.DropToGround(ref destination, 50f, 0.025f);
				if (!entity.SetDestination(destination, true))
				{
					entity.ChangeState(SquadMemberAI.States.FindPath);
				}
			}
		}
	}

	public override void Exit()
	{
		if (entity)
		{
			entity.ResetObstacleAvoidance();
		}
	}
}
