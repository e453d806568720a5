/*
 * Holds a squad member in idle: entering plays the idle animation unless the member is cheering.
 * Each update, a living member whose agent is still computing a path is moved to FindPath, except
 * during replay.
 */
using UnityEngine;

[System.Serializable]
public class StateIdle : FSMState<SquadMemberAI, SquadMemberAI.States> {
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.Idle; } }
	
	public override void Enter()
	{
		if (!entity)
		{
			Debug.LogError("Entity is invalid");
			return;
		}
		
		// A cheering member keeps its current animation rather than being switched to idle.
		if (!entity.IsCheering())
		{
			entity.PlayIdle();
		}
	}

	public override void Execute(float dt)
	{
		if (!entity)
		{
			Debug.LogError("Entity is invalid");
			return;
		}

		if (!entity.isAlive)
			return;

		NavMeshAgent nav = entity.GetNavAgent();
		if (nav != null && nav.pathPending)
		{
			// We'd better wait for path calculation first
			if (!ReplayManager.Instance.IsReplaying())
			{
				entity.ChangeState(SquadMemberAI.States.FindPath);
			}
			return;
		}
	}

	public override void Exit()
	{

	}
}
