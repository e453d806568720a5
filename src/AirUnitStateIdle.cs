/*
 * Idle state for air units: it does nothing each tick and never changes state itself, and
 * FixedUpdate keeps the unit stopped in it unless a replay is playing.
 */
using System;

[Serializable]
public class AirUnitStateIdle : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	// Properties
	public override SquadMemberAI.States StateID {
		get { return SquadMemberAI.States.Idle; }
	}

	// Methods
	public override void Enter ()
	{
		if (!this.entity) {
			return;
		}
		return;
	}

	public override void Execute (float a)
	{
		if (!this.entity) {
			UnityEngine.Debug.LogError ("Entity is invalid");
			return;
		}
		if (!this.entity.isAlive) {
			return;
		}
		return;
	}

	public override void Exit ()
	{
		return;
	}
}
