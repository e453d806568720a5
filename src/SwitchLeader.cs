/*
 * On click, toggles the leader between the two leader types and shows a message naming the new
 * leader.
 */
using UnityEngine;

public class SwitchLeader : MonoBehaviour 
{
	void OnClick()
	{
		string message = string.Empty;
		// Any leader other than LEADER_WALKER_LE_PLANC, not only Jack Barrel, switches to Walker.
		if (LeaderManager.Instance.Leader == UnitTypes.LEADER_WALKER_LE_PLANC)
		{
			LeaderManager.Instance.Leader = UnitTypes.LEADER_CAPTAIN_JACK_BARREL;
			message = "Leader switched to Jack Barrel";
		} 
		else 
		{
			LeaderManager.Instance.Leader = UnitTypes.LEADER_WALKER_LE_PLANC;
			message = "Leader switched to Walker De Planc";
		}
		GUIManager.Instance.ShowImportantMessage(message);
	}
}
