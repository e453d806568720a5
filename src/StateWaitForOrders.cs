using UnityEngine;

/// <summary>
/// Holding state of a ground unit that reached a move order: it stops and idles until a new order
/// or an attacker sends it back to FindPath. It has no exit of its own.
/// </summary>
[System.Serializable]
public class StateWaitForOrders : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.WaitForOrders; } }

	public override void Enter()
	{
		if (!entity)
		{
			Debug.LogError("Entity is invalid");
			return;
		}

		entity.StopCurrentPath();
		// A cheering unit is sent here too and keeps its cheer animation.
		if (!entity.IsCheering())
		{
			entity.PlayIdle();
		}
	}

	public override void Execute(float dt)
	{
	}

	public override void Exit()
	{
	}
}
