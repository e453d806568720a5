/*
 * A Unity button that opens either a Facebook share dialog or an app invite dialog, chosen by
 * ClickFunctionality, and logs analytics when the dialog reports success. OnEnable builds the
 * localized share arguments, shows or hides the button depending on whether main tutorials remain,
 * and subscribes to the FacebookManager share-dialog events; OnDisable removes these. A click
 * disables buttonBoxCollider until a success or failure event turns it back on, so further clicks
 * are ignored in between. Both button types listen to the same share-dialog events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;

public class FacebookButton : MonoBehaviour
{	
	public enum ButtonTypes
	{
		ShareDialog = 1,
		AppInviteDialog = 2
	}
	
	public ButtonTypes ClickFunctionality = ButtonTypes.ShareDialog;

	//If this button needs to end tutorials
	//We will use this variable to disable collider until we get a response
	public BoxCollider buttonBoxCollider;
	public System.Action<string,Object> MessageSent;

	//List of game objects that need to be hidden during the tutorials
	[Tooltip("The game objects which need to be deactivated when button is not available")]
	public List<GameObject> HidableObjects = new List<GameObject>();

	//Language changed support

	LanguageCode cachedLanguage = LanguageCode.EN;

	/// <summary>
	/// Holds description, title, contentURL and imageURL for the share dialog, filled by
	/// PrepareArgumentsToPost.
	/// </summary>
	Dictionary<string, object> argumentsToPost = new Dictionary<string, object>();

	#region Unity Functions

	void OnEnable()
	{
		if(ClickFunctionality == ButtonTypes.ShareDialog)
		{
			// Rebuilds the share text when the arguments were never filled or the language has
			// changed since the last enable; cachedLanguage is updated afterwards.
			if(argumentsToPost.Values.Count == 0 || Language.CurrentLanguage() != cachedLanguage)
			{
				//Fill the arguments before enabling the object that contains clickaction
			    PrepareArgumentsToPost();
			}
			
			HideIfNeedBe();
			AddEvents();
		}
		else if(ClickFunctionality == ButtonTypes.AppInviteDialog)
		{
			HideIfNeedBe();
			AddEvents();
		}

		cachedLanguage = Language.CurrentLanguage();
	}
		
	void OnDisable()
	{
		if(ClickFunctionality == ButtonTypes.ShareDialog)
		{
			RemoveEvents();
		}
		else if(ClickFunctionality == ButtonTypes.AppInviteDialog)
		{
			RemoveEvents();
		}
	}

	#endregion

	#region Button Related

	void OnClick()
	{
		if(buttonBoxCollider != null)
		{
			// A disabled collider blocks the click, which covers both a dialog already in progress
			// and the hidden state set by HideIfNeedBe.
			if(!buttonBoxCollider.enabled) return;

			buttonBoxCollider.enabled = false;
		}

		DoTheJob();
	}

	#endregion

	#region Doers

	void DoTheJob()
	{
		GameManager.skipRestartWhenReturning = true;

		if(ClickFunctionality == ButtonTypes.ShareDialog)
		{
			PirateEventCreator.FacebookShare("SHARE_OPENED");
			FacebookCombo.showFacebookShareDialog(argumentsToPost);
		}
		else if(ClickFunctionality == ButtonTypes.AppInviteDialog)
		{
			// The invite uses the same URL and image that the share arguments carry as contentURL
			// and imageURL.
			string url = GameManager.Instance.FacebookFriendInviteUrl;
			string img = GameManager.Instance.FacebookFriendInviteImage;
			
			FacebookCombo.showAppInviteDialog(url,img);
		}		
	}

	#endregion

	#region Framework Delegates

	/// <summary>
	/// Failure only re-enables the collider; no analytics event is logged.
	/// </summary>
	void OnFacebookShareDialogFailed(P31Error error)
	{
		if(buttonBoxCollider != null)
		{
			buttonBoxCollider.enabled = true;
		}
	}

	void OnFacebookShareDialogSucceeded(string returnedValue)
	{
		if(buttonBoxCollider != null)
		{
			buttonBoxCollider.enabled = true;
		}

		// Success is routed by button type, so on an invite button the share-dialog success event
		// is logged as an invite.
		if(ClickFunctionality == ButtonTypes.ShareDialog)
		{
			HandleSharePerEvent();
		}
		else if(ClickFunctionality == ButtonTypes.AppInviteDialog)
		{
			HandleInvitePerEvent();
		}
	}

	#endregion

	#region Helpers

	void PrepareArgumentsToPost()
	{
		if(ClickFunctionality != ButtonTypes.ShareDialog) return;

		argumentsToPost.Clear();

		argumentsToPost["description"] = Language.Get("FB_RECOMMEND_DESCRIPTION");	
		argumentsToPost["title"] = Language.Get("FB_RECOMMEND_CAPTION");
		argumentsToPost["contentURL"] = GameManager.Instance.FacebookFriendInviteUrl;
		argumentsToPost["imageURL"] = GameManager.Instance.FacebookFriendInviteImage;
	}

	void HideIfNeedBe()
	{
		// While any main tutorial is left, the listed objects are deactivated and the collider
		// disabled; otherwise both are restored.
		if(TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			if(HidableObjects.Count > 0)
			{
				for(int i = 0; i < HidableObjects.Count; i++)
				{
					NGUITools.SetActive(HidableObjects[i],false);
				}
			}

			if(buttonBoxCollider != null)
			{
				buttonBoxCollider.enabled = false;;
			}
		}
		else
		{
			if(HidableObjects.Count > 0)
			{
				for(int i = 0; i < HidableObjects.Count; i++)
				{
					NGUITools.SetActive(HidableObjects[i],true);
				}
			}

			if(buttonBoxCollider != null)
			{
				buttonBoxCollider.enabled = true;
			}
		}
	}

	void AddEvents()
	{
		FacebookManager.shareDialogFailedEvent += OnFacebookShareDialogFailed;
		FacebookManager.shareDialogSucceededEvent += OnFacebookShareDialogSucceeded;
	}

	void RemoveEvents()
	{
		FacebookManager.shareDialogFailedEvent -= OnFacebookShareDialogFailed;
		FacebookManager.shareDialogSucceededEvent -= OnFacebookShareDialogSucceeded;
	}

	/// <summary>
	/// The analytics payload holds the mansion and player levels, whether a tribe id is set, and
	/// whether a linked account exists together with a valid Facebook session.
	/// </summary>
	void HandleInvitePerEvent()
	{
		Hashtable data = new Hashtable();
		data.Add("Mansion Level", GameManager.Instance.GetMansionLevel());
		data.Add("Player Level", GameManager.Instance.GetPlayerLevel());
	
		if(GameManager.Instance.getTribeId() != string.Empty)
		{
			data.Add("Gang Joined", true);
		}
		else
		{
			data.Add("Gang Joined", false);
		}
	
		if(GameManager.Instance.LocalPlayerData.GetLinkedAccountId() != string.Empty && FacebookCombo.isSessionValid())
		{
			data.Add("Facebook", true);
		}
		else
		{
			data.Add("Facebook", false);
		}
	
		PirateEventCreator.FacebookInvite();
		EventManager.Instance.AddEvent(new EMEvent("Facebook invite",
													 "Source",
													 "App",
													 data));
	}

	/// <summary>
	/// Same payload as HandleInvitePerEvent, sent as a share event together with SHARE_DONE.
	/// </summary>
	void HandleSharePerEvent()
	{
		Hashtable data = new Hashtable();
		data.Add("Mansion Level", GameManager.Instance.GetMansionLevel());
		data.Add("Player Level", GameManager.Instance.GetPlayerLevel());
	
		if(GameManager.Instance.getTribeId() != string.Empty)
		{
			data.Add("Gang Joined", true);
		}
		else
		{
			data.Add("Gang Joined", false);
		}
	
		if(GameManager.Instance.LocalPlayerData.GetLinkedAccountId() != string.Empty && FacebookCombo.isSessionValid())
		{
			data.Add("Facebook", true);
		}
		else
		{
			data.Add("Facebook", false);
		}
	
		PirateEventCreator.FacebookShare("SHARE_DONE");
		EventManager.Instance.AddEvent(new EMEvent("Facebook share",
													 "Source",
													 "App",
													 data));
	}

	#endregion
}
