/*
 * Attack state for air units: entering starts the unit's attack and leaving stops it. Each Execute
 * sends the unit back to FindPath when RaidManager's condition holds or when the target is invalid
 * or out of range.
 */
using System;

[Serializable]
public class AirUnitStateAttack : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	// Properties
	public override SquadMemberAI.States StateID {
		get { return SquadMemberAI.States.Attack; }
	}

	// Methods
	public override void Enter ()
	{
		if (this.entity) {
			this.entity.InitAttack ();
		}
		return;
	}

	public override void Execute (float a)
	{
		if (!this.entity) {
			return;
		}
		if (RaidManager.Instance.ConditionToSimulateDestroy(true)) {
			this.entity.ChangeState (SquadMemberAI.States.FindPath);
		}
		if (!this.entity.IsTargetValid () || !this.entity.IsInAttackRange ()) {
			this.entity.ChangeState (SquadMemberAI.States.FindPath);
		}
		return;
	}

	public override void Exit ()
	{
		if (this.entity) {
			this.entity.StopAttack ();
		}
		return;
	}
}
