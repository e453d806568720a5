/*
 * On click, opens the profile for playerId, or logs an error and stops when the id fails the
 * network id check.
 */
using UnityEngine;

public class ShowPlayerProfile : MonoBehaviour
{
	public string playerId;
	
	void OnClick()
	{
		if (!NetworkManager.IsAValidPlayerId(playerId))
		{
			Debug.LogError(name + ": playerId '" + playerId + "' is not valid object id!");
			return;
		}
		
		GUIManager.Instance.ShowPlayerProfile(playerId);
	}
}
