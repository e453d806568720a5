using UnityEngine;

/// <summary>
/// Animation action that plays the squad member's attack sound, varied by whether the squad target
/// is a building.
/// </summary>
public class ActionSpawnSound : AnimAction
{
	SquadMemberAI squadMember;

	public ActionSpawnSound(GameObject _parent):
	base(_parent, true)
	{
		squadMember = _parent == null ? null : _parent.GetComponent<SquadMemberAI>();
	}
	
	public override void Do()
	{
		if(squadMember == null)
		{
            if (Parent == null)
            {
                return;
            }

			// Looked up lazily when the parent was null or lacked the component at construction.
			squadMember = Parent.GetComponent<SquadMemberAI>();
		}
		
		if(squadMember != null)
		{
			// We need to know what the target is. If the target is a building, play sound different
			// than if we're attacking a soldier
			bool isAttackingBuilding = false;
			
			Squad squad = squadMember.GetSquad();
			Squad.TargetObjective to = squad == null ? null : squad.GetTarget();
			if((to != null) && (to.building != null))
			{
				isAttackingBuilding = true;
			}
			
			squadMember.PlayAttackSound( isAttackingBuilding );
		}
	}
}
