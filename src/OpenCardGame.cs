/*
 * A click shows the daily card game and hides its indicator.
 */
using UnityEngine;

public class OpenCardGame : MonoBehaviour 
{
	void OnClick()
    {
		GameManager.Instance.ShowDailyCardGame();
		GUIManager.Instance.HideCardIndicator();
	}
}
