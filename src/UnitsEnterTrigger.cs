using UnityEngine;

public class UnitsEnterTrigger : MonoBehaviour {

	public TutorialElement element;
	
	private bool fired = false;
	
	/// <summary>
	/// Fires at most once per trigger, and only for a squad member whose squad is currently
	/// selected; any other collider is ignored.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		if(fired) return; // Don't care if it's already happened
		if(other == null) return; // This trigger wasn't properly setup
		if(element == null) return; // This trigger wasn't attached to an element
		if(TutorialsManager.Instance == null) return;
		
		SquadMemberAI member = other.GetComponent<SquadMemberAI>();
		if(!member) return;
		
		bool isSelected = SquadManager.Instance.IsSelected(member.GetSquad());
		if(!isSelected){ return; }
		
		TutorialsManager.Instance.TutorialElementClicked(element.descriptor);
		fired = true;
	}
}
