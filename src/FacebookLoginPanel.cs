using UnityEngine;
using Prime31;

public class FacebookLoginPanel :  MonoBehaviour
{
    public UILabel _text1;
    public UILabel _text2;
    public UILabel _text3;
    public UILabel _connect;
    public UILabel _decline;
    public GameObject facebookSkullReward;
    
	/// <summary>
	/// Awake gets called before Start, update, etc.
	/// </summary>
	private void Awake()
	{
		// Show lang text
		if(_text1 != null)
		{
			_text1.text = Language.Get("FB_TEXT_1");
		}
		
		if(_text2 != null)
		{
			_text2.text = Language.Get("FB_TEXT_2");
		}

		if(_text3 != null)
		{
			_text3.text = Language.Get("FB_TEXT_3");
		}

		if(_connect != null)
		{
			_connect.text = Language.Get("FB_CONNECT");
		}
		
		if(_decline != null)
		{
			_decline.text = Language.Get("FB_DECLINE");
		}
		
		// The reward art is shown only when full accounts are enabled and no Facebook account is
		// linked yet.
		if ( facebookSkullReward != null )
		{
            NGUITools.SetActive(facebookSkullReward, (GameManager.IsFullAccountDisabled() == false && GameManager.Instance.LocalPlayerData.GetLinkedAccountId() == string.Empty));
		}
	}

	/// <summary>
	/// Connect asks Facebook for the login; an opened session reaches GameManager.OnFacebookLogin
	/// through SocialManager.onAuthenticated.
	/// </summary>
	public void OnConnectClicked()
	{
		FacebookCombo.login();
	}

	/// <summary>
	/// Decline hides the login.
	/// </summary>
	public void OnDeclineClicked()
	{
		NGUITools.SetActive(gameObject, false);
	}
}
