using System;
using Prime31;
using UnityEngine;

/// <summary>
/// Follows the player's sign-in to the social networks: a Facebook session, then the player's
/// Facebook friends. GameManager listens to onAuthenticated and onFriendsLoaded, and asks
/// IsAuthenticated and IsFriendsLoaded when the profile arrives after them.
/// </summary>
public class SocialManager : MonoBehaviour
{
	private static SocialManager instance;

	/// <summary>
	/// Raised when a Facebook session opens.
	/// </summary>
	public static event Action onAuthenticated;

	/// <summary>
	/// Raised when the friends of the session have been asked for; true when they arrived.
	/// </summary>
	public static event Action<bool> onFriendsLoaded;

	private bool authenticated;
	private bool friendsLoaded;
	private bool formOpen;
	private Texture2D gameCenterImage;

	/// <summary>
	/// The manager in the scene; when there is none, one is made on a new object. Nothing is made
	/// while the application quits.
	/// </summary>
	public static SocialManager Instance
	{
		get
		{
			if (instance == null && !GameManager.ApplicationIsQuitting)
			{
				SocialManager found = UnityEngine.Object.FindObjectOfType<SocialManager>();
				if (found == null)
				{
					found = new GameObject("SocialManager").AddComponent<SocialManager>();
				}
				instance = found;
			}
			return instance;
		}
	}

	/// <summary>
	/// Whether a sign-in form of a social network is open over the game; the game does not restart
	/// when it comes back from one.
	/// </summary>
	public bool IsFormOpen
	{
		get { return formOpen; }
	}

	private void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(this);
			return;
		}
		instance = this;
		FacebookManager.sessionOpenedEvent += OnSessionOpened;
		FacebookManager.loginFailedEvent += OnLoginFailed;
	}

	private void Start()
	{
		if (FacebookCombo.isSessionValid())
		{
			OnSessionOpened();
		}
	}

	private void OnDestroy()
	{
		if (instance != this)
		{
			return;
		}
		FacebookManager.sessionOpenedEvent -= OnSessionOpened;
		FacebookManager.loginFailedEvent -= OnLoginFailed;
		instance = null;
	}

	internal bool IsAuthenticated()
	{
		return authenticated;
	}

	internal bool IsFriendsLoaded()
	{
		return friendsLoaded;
	}

	/// <summary>
	/// Game Center exists on iOS only; this build has no sign-in to it.
	/// </summary>
	internal bool IsLoggedToGameCenter()
	{
		return gameCenterImage != null;
	}

	/// <summary>
	/// The Game Center picture of the player, or null.
	/// </summary>
	internal Texture2D GetUserImage()
	{
		return gameCenterImage;
	}

	private void OnSessionOpened()
	{
		formOpen = false;
		authenticated = true;
		if (onAuthenticated != null)
		{
			onAuthenticated();
		}
		Facebook.instance.getFriends(OnFriends);
	}

	private void OnLoginFailed(P31Error error)
	{
		formOpen = false;
		authenticated = false;
	}

	private void OnFriends(string error, FacebookFriendsResult friends)
	{
		if (this == null)
		{
			return;
		}
		friendsLoaded = error == null && friends != null;
		if (onFriendsLoaded != null)
		{
			onFriendsLoaded(friendsLoaded);
		}
	}
}
