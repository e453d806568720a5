using UnityEngine;

/// <summary>
/// The camera that keeps drawing while scenes are torn down for a restart. Showing the loading
/// screen removes it through instance.
/// </summary>
public class BackgroundCamera : MonoBehaviour
{
	public static BackgroundCamera instance;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
