/*
 * Move state for air units: FixedUpdate does the flying, while Execute only decides when to leave.
 * An invalid target sends the unit to FindPath, an object target in attack range sends it to
 * Attack, and CheckArrival judges arrival.
 */
using System;
using UnityEngine;

[Serializable]
public class AirUnitStateMove : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	// Properties
	public override SquadMemberAI.States StateID {
		get { return SquadMemberAI.States.Move; }
	}

	// Methods
	public override void Enter ()
	{
		if (!this.entity) {
			return;
		}
		this.entity.PlayWalk ();
		// Logs moves toward object targets while a replay is being recorded, as FindPath does.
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
		if (!this.entity.IsTargetValid ()) {
			this.entity.ChangeState (SquadMemberAI.States.FindPath);
			return;
		}
		if (this.TryAttack ()) {
			return;
		}
		if (this.CheckArrival ()) {
			return;
		}
		return;
	}

	private bool TryAttack ()
	{
		if (!this.entity.IsInAttackRange ()) {
			return false;
		}
		Squad squad = this.entity.GetSquad ();
		Squad.TargetObjective target = squad.GetTarget ();
		if (target != null) {
			if (target.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform) {
				this.entity.ChangeState (SquadMemberAI.States.Attack);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A user-chosen position counts as reached within 4 units and leads to WaitForOrders.
	/// Otherwise the unit attacks when in range, or goes back to FindPath once within 1 unit of the
	/// target bounds. Returns true only when it changed state.
	/// </summary>
	private bool CheckArrival ()
	{
		Squad squad = this.entity.GetSquad ();
		if (squad.userTarget != null) {
			if (squad.userTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position) {
				if (!this.entity.NearTarget (4f)) {
					return false;
				}
				this.entity.ChangeState (SquadMemberAI.States.WaitForOrders);
				return true;
			}
		}
		if (this.entity.IsInAttackRange ()) {
			this.entity.ChangeState (SquadMemberAI.States.Attack);
		} else {
			if (!this.entity.NearTarget (1f)) {
				return false;
			}
			this.entity.ChangeState (SquadMemberAI.States.FindPath);
		}
		return true;
	}

	public override void Exit ()
	{
		return;
	}
}
