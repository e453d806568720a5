using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is used to manage a single tribe memeber panel .
/// Each instance of this class will correspond to a panel in the tribe members list in tribe profile panel.
/// </summary>
public class TribeMemberPanel : MonoBehaviour
{
	// References to all the sub panels
	public GameObject _moreButton;//button for show the profile panel for each member item.
	public GameObject _moreButtonDummy; //Dummy button to get the desired position of more button
	public GameObject _giftButton; // button for send gift to each member item.
	public GameObject _ownTribeInfo; // GameObject for display the tribe member item information
	public GameObject _otherTribeInfo; // GameObject for display the information of the member of other tribes
	public UISprite _onlineStatus; //Status sprite indicating if player is active or not
	// Reference to the parent tribe panel
	public BaseTribePanel ParentPanel;
	// This Panel sub-components
	public UILabel NameLabel; // label to tag the member's name
	public UILabel PositionLabel; // label to tag the member's position in tribe
	public UILabel RankLabel; // label to show the rank value
	public UILabel NotorietyLabel; // label to show the notoriety value
	public UILabel LevelLabel; //Level as displayed in Player Profile panel.
	public string PlayerId = string.Empty;
	private int _playerActiveHttpRequestId = -1;
	private bool _isOwnTribe = false;
	private bool _isStartedForActive = false;
	private bool _isActive = false;

	#region Monobehaviour

	private void OnDestroy()
	{
		// During restart or quit the network manager may already be gone, so no cancel is
		// attempted.
		if (GameManager.ApplicationIsRestarting || GameManager.ApplicationIsQuitting) return;
		if(_isOwnTribe)
		{
			// Only own-tribe members poll, so only they can have a pending request to cancel.
			if(_playerActiveHttpRequestId !=-1)
			{
				if(NetworkManager.Instance)
				{
					NetworkManager.Instance.CancelNetworkRequest(_playerActiveHttpRequestId);
				}
			}

		}
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		if (_moreButton)
		{
			// Add listener to one of the sub-buttons to show the profile panel
			UIEventListener.Get(_moreButton).onClick += OnMoreButton;
		}
		if (_giftButton)
		{
			// Add listener to _giftButton to open a send gift dialog
			UIEventListener.Get(_giftButton).onClick += OnGiftButton;
		}
		if (NotorietyLabel)
		{
			// Center the notoriety value
			NotorietyLabel.alignment = NGUIText.Alignment.Center;
		}
		if (RankLabel)
		{
			// Center the rank value
			RankLabel.alignment = NGUIText.Alignment.Center;
		}
		if (LevelLabel)
		{
			LevelLabel.alignment = NGUIText.Alignment.Center;
		}
	}

	private void OnEnable()
	{
		// Disabling stopped any running timer, so allow it to start again.
		_isStartedForActive = false;
		if(_isOwnTribe)
		{
			StartCoroutine(PlayerActiveUpdateTimer());
		}
	}

	#endregion

	public bool _isOnline
	{
		get{return _isActive;}
	}

	void setOnline(bool active)
	{
		_isActive = active;
	}

	#region More actions

	/// <summary>
	/// Raises the more button event.
	/// </summary>
	/// <param name="go">Go.</param>
	private void OnMoreButton(GameObject go)
	{
		if (GUIManager.Instance)
		{
			// Show the player profile panel
			GUIManager.Instance.ShowProfile(PlayerId, PanelContainer.ContainerID.PLAYERPROFILE);
		}
	}

	/// <summary>
	/// Raises the gift button event.
	/// </summary>
	/// <param name="go">Go.</param>
	private void OnGiftButton(GameObject go)
	{
		GUIManager.Instance.ShowSendGiftDialog(PlayerId);
	}
	
	#endregion

	/// <summary>
	/// Sets whether this member belongs to the player's own tribe.
	/// </summary>
	/// <param name="isOwnTribe">If set to <c>true</c> is own tribe.</param>
	public void IsOwnTribe(bool isOwnTribe)
	{
		_isOwnTribe = isOwnTribe;
		NGUITools.SetActive(_otherTribeInfo.gameObject, !isOwnTribe);
		NGUITools.SetActive(_ownTribeInfo.gameObject,isOwnTribe);
		if (isOwnTribe == true)
		{
			//Set more button position to the place of dummy more button
			_moreButton.transform.localPosition = _moreButtonDummy.transform.localPosition;
			// StartCoroutine needs an active, enabled object; otherwise OnEnable starts the timer
			// later.
			if(gameObject.activeInHierarchy && enabled)StartCoroutine(PlayerActiveUpdateTimer());
		}
	}

	/// <summary>
	/// Hides the gift button for the player's own entry.
	/// </summary>
	public void IsSelf()
	{
		NGUITools.SetActive(_giftButton.gameObject, false);
	}

	/// <summary>
	/// Player active update timer kicked off when this script is enabled
	/// </summary>
	/// <returns>The active update timer.</returns>
	IEnumerator PlayerActiveUpdateTimer()
	{
		// The flag makes a second start from OnEnable or IsOwnTribe exit at once; OnEnable resets
		// it, since the coroutine stops when the object is disabled, so later enables restart
		// polling.
		if (!_isStartedForActive)
		{
			_isStartedForActive = true;
			while (true)
			{
				// A new request starts only after the callback resets the id to -1, so at most one
				// request is in flight and a slow reply delays the next check.
				if(_playerActiveHttpRequestId == -1)
				{
					if(NetworkManager.Instance != null)
					{
						_playerActiveHttpRequestId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/playeractive/" + PlayerId, null, OnPlayerActiveCallback, false, 0));
					}
					// The 30 second wait follows each request; while one is pending the loop
					// yields every frame until the reply arrives.
					yield return new WaitForSeconds(30.0f);
				}
				else
				{
					yield return null;
				}
			}
		}
	}
    
	/// <summary>
	/// Raises the player active callback event.
	/// </summary>
	/// <param name="response">Response text.</param>
	void OnPlayerActiveCallback(string response)
	{
		// Check to see if the class has been unloaded, but the callback got called by accident
		if (this == null) return;
        JSONObject o = new JSONObject(response);
		if (o.HasField("active"))
		{
			if (_onlineStatus)
			{
				setOnline(o.GetField("active").b);
				// The status colour changes only when the sprite exists; without it the online
				// flag is not updated either.
				_onlineStatus.color = (_isOnline == false) ? Color.red : Color.green;
			}
		}
		// Reset even when the field is missing, so polling resumes on a bad or empty reply.
		_playerActiveHttpRequestId = -1;
	}
}
