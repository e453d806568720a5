/*
 * A click opens the configured URL; an empty or null url does nothing.
 */
using UnityEngine;

public class OpenLink : MonoBehaviour
{
    public string url;

	void OnClick()
    {
        if (!string.IsNullOrEmpty(url))
            Application.OpenURL(url);
	}
}
