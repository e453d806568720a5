/*
 * Decision state for air units. It plays the idle animation on entry, and Execute then sends the
 * unit to Attack when the target is in range or to Move otherwise. It stays put while the unit is
 * dead or its target is invalid.
 */
using System;

[Serializable]
public class AirUnitStateFindPath : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	// Properties
	public override SquadMemberAI.States StateID {
		get { return SquadMemberAI.States.FindPath; }
	}

	// Methods
	public override void Enter ()
	{
		if (!this.entity) {
			UnityEngine.Debug.LogError ("Entity is invalid");
			return;
		}
		this.entity.PlayIdle ();
		// While a replay is being recorded, moves toward object targets are logged as events;
		// position targets are not recorded here.
		if (ReplayManager.Instance.IsRecording ()) {
			Squad squad = this.entity.GetSquad ();
			Squad.TargetObjective target = squad.GetTarget ();
			if (target != null) {
				if (target.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform) {
					ReplayManager.Instance.RecordEvent (new MoveToUnitEvent (this.entity.gameObject, target.TargetPosition, true));
				}
			}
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
		if (!this.entity.IsTargetValid ()) {
			return;
		}
		if (this.entity.IsInAttackRange ()) {
			this.entity.ChangeState (SquadMemberAI.States.Attack);
		} else {
			this.entity.ChangeState (SquadMemberAI.States.Move);
		}
		return;
	}

	public override void Exit ()
	{
		return;
	}
}
