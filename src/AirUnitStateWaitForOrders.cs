/*
 * Holding state for air units after they reach a chosen position: it plays idle on entry and does
 * nothing each tick, and FixedUpdate keeps the unit stopped in it.
 */
using System;

[Serializable]
public class AirUnitStateWaitForOrders : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	// Properties
	public override SquadMemberAI.States StateID {
		get { return SquadMemberAI.States.WaitForOrders; }
	}

	// Methods
	public override void Enter ()
	{
		if (!this.entity) {
			UnityEngine.Debug.LogError ("Entity is invalid");
			return;
		}
		this.entity.PlayIdle ();
		return;
	}

	public override void Execute (float a)
	{
		return;
	}

	public override void Exit ()
	{
		return;
	}
}
