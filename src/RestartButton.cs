using UnityEngine;

/// <summary>
/// Shown only when Config.IsDevelopmentBuild() is set.
/// </summary>
public class RestartButton : MonoBehaviour {

    void Awake()
    {
        NGUITools.SetActive(this.gameObject, Config.IsDevelopmentBuild());
    }

	void OnClick()
	{
        GameManager.Instance.Restart();
	}

}
