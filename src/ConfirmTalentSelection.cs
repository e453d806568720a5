/*
 * Passes a click on this object to the scene's LeaderTalents screen, which Awake finds once, and
 * hands this GameObject to ApplyPoints.
 */
using UnityEngine;

public class ConfirmTalentSelection : MonoBehaviour {

	private LeaderTalents _leaderTalentsScreen;

	private void Awake()
	{
		_leaderTalentsScreen = (LeaderTalents)FindObjectOfType(typeof(LeaderTalents));
	}

	private void OnClick()
	{
		if (_leaderTalentsScreen)
		{
			_leaderTalentsScreen.ApplyPoints(gameObject);
		}
	}
}
