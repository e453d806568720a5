using UnityEngine;

/// <summary>
/// Shown only when NetworkManager.NoResetAtRestart is set.
/// </summary>
public class RestartButton : MonoBehaviour {

    void Awake()
    {
        NGUITools.SetActive(this.gameObject, NetworkManager.NoResetAtRestart);
    }

	void OnClick()
	{
        GameManager.Instance.Restart();
	}

}
