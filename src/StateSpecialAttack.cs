/*
 * Plays one of two special-attack animations on entering, chosen by UsePrimarySpecialAnimation;
 * the state never leaves by itself.
 */
using UnityEngine;

[System.Serializable]
public class StateSpecialAttack : FSMState<SquadMemberAI, SquadMemberAI.States> {
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.SpecialAttack; } }

	public override void Enter()
	{
		if (!entity)
		{
			return;
		}

		if (entity.UsePrimarySpecialAnimation())
		{
			entity.PlaySpecialAttack();
		}
		else
		{
			entity.PlaySpecialAttack2();
		}
	}

	public override void Execute(float dt)
	{
	}

	public override void Exit()
	{
	}
}
