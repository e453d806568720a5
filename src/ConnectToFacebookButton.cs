/*
 * Shows whether a Facebook session exists by picking the button sprite and a localized label. Any
 * click opens the Facebook login.
 */
using UnityEngine;

public class ConnectToFacebookButton : MonoBehaviour
{
	public UISprite _background;
	public UILabel _label;

	public bool HideWhenConnected;

	private void Awake()
	{
		// Checked only in Awake, so the look stays as it was if the session changes while the
		// object lives.
		if (GameManager.checkforFacebookSession())
		{
			if (HideWhenConnected)
			{
				NGUITools.SetActive(gameObject, false);
			}
			if (_background)
			{
				_background.spriteName = "upgrade_button";
			}
			if (_label)
			{
				_label.text = Language.Get("UI_CONNECTED", "Text").ToUpper();
			}
		}
		else
		{
			if (_background)
			{
				_background.spriteName = "upgrade_button_red";
			}
			if (_label)
			{
				_label.text = Language.Get("UI_DISCONNECTED", "Text").ToUpper();
			}
		}
	}

	private void OnClick()
	{
		GUIManager.Instance.OpenFacebookLogin();
	}
}
