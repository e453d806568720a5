/*
 * Quits the application when this object receives OnClick.
 */
using UnityEngine;

public class TSDecline : MonoBehaviour
{
	private void OnClick()
	{
		Application.Quit();
	}
}
