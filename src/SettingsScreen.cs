using UnityEngine;

/// <summary>
/// The settings tab: holds its popups and the Facebook login button. The last one awake is the
/// instance.
/// </summary>
public class SettingsScreen : MonoBehaviour
{
	public static SettingsScreen instance;

	/// <summary>
	/// True while the kick popup is open; coming back from the background then does not restart the
	/// game (see GameManager).
	/// </summary>
	public static bool kickPopupIsOpen;

	public LanguagePanel languagePanel;

	public GraphicsSettingsPanel graphicsPanel;

	public CreditsPanel creditsPanel;

	public LinkingPanel linkingPanel;

	public GameObject facebookLoginButton;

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

	public void ShowFacebookLogin(bool show)
	{
		if (facebookLoginButton)
		{
			NGUITools.SetActive(facebookLoginButton, show);
		}
	}
}
