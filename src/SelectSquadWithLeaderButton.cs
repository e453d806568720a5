/*
 * On click, asks the existing SquadManager singleton to select the squad with leader.
 */
using UnityEngine;

public class SelectSquadWithLeaderButton : MonoBehaviour {

	public void OnClick() {
		if( SquadManager.Instance != null ) {
			SquadManager.Instance.SelectSquadWithLeader();
		}
	}
}
