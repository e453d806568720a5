using UnityEngine;

/// <summary>
/// The tribe and friends side of the social hub window. It switches between the tribe's profile,
/// the tribe editor and the search for tribes or players, and shows how many tribe matters wait
/// for the player.
/// </summary>
public class SocialHubMenu : MonoBehaviour
{
	public static SocialHubMenu Instance { get; private set; }

	public GangProfile _gangProfile;
	public CreateGang _createGang;
	public SearchPanel _searchPanel;
	public FriendsPanel _friendsPanel;
	/// <summary>
	/// The badge on the tribe tab and its count.
	/// </summary>
	public GameObject _gangIndicator;
	public UILabel _gangIndicatorLabel;

	private void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// The hub opened on the tribe tab shows the player's tribe.
	/// </summary>
	private void Start()
	{
		if (_gangProfile && _gangProfile.gameObject.activeInHierarchy)
		{
			ShowProfile();
			return;
		}
		UpdateGangIndicator();
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Shows the player's tribe, or the tribe invitations when the player has none.
	/// </summary>
	public void ShowProfile()
	{
		ShowOnly(_gangProfile ? _gangProfile.gameObject : null);
		if (_gangProfile && GameManager.Instance)
		{
			_gangProfile.LoadTribeIntoMe(GameManager.Instance.getTribeId());
		}
		UpdateGangIndicator();
	}

	/// <summary>
	/// Opens the editor on the player's tribe (the leader's modify button).
	/// </summary>
	public void ModifyGang(GameObject go)
	{
		ShowOnly(_createGang ? _createGang.gameObject : null);
		if (_createGang)
		{
			_createGang.InitTribeCreation(true);
		}
	}

	/// <summary>
	/// Opens the editor for a new tribe.
	/// </summary>
	public void OpenCreateGang()
	{
		ShowOnly(_createGang ? _createGang.gameObject : null);
		if (_createGang)
		{
			_createGang.InitTribeCreation(false);
		}
	}

	/// <summary>
	/// Opens the search on tribes.
	/// </summary>
	public void SearchGang(GameObject go)
	{
		ShowOnly(_searchPanel ? _searchPanel.gameObject : null);
		if (_searchPanel)
		{
			_searchPanel.SetSearchType(SearchPanel.eSearchType.GANG);
		}
	}

	/// <summary>
	/// Opens the search on players.
	/// </summary>
	public void SearchPlayer()
	{
		ShowOnly(_searchPanel ? _searchPanel.gameObject : null);
		if (_searchPanel)
		{
			_searchPanel.SetSearchType(SearchPanel.eSearchType.PLAYER);
		}
	}

	/// <summary>
	/// Takes an answered friend request's row out of the friends list.
	/// </summary>
	public void RemoveFriendInvite(GameObject item)
	{
		if (_friendsPanel)
		{
			_friendsPanel.RemoveFriend(item);
		}
		else if (item)
		{
			Object.Destroy(item);
		}
	}

	/// <summary>
	/// The badge counts the tribe invitations of a player without a tribe, or, for a leader or an
	/// officer, the applications to the tribe; it hides at zero.
	/// </summary>
	public void UpdateGangIndicator()
	{
		if (!GameManager.Instance)
		{
			return;
		}
		int count = 0;
		if (string.IsNullOrEmpty(GameManager.Instance.getTribeId()))
		{
			count = GameManager.Instance.LocalPlayerData.GetFriendInvites().Count;
		}
		else
		{
			BaseTribePanel.TribeRole role = GameManager.Instance.getTribeBasicInfo().role;
			if (role == BaseTribePanel.TribeRole.LEADER || role == BaseTribePanel.TribeRole.OFFICER)
			{
				count = GameManager.Instance.WaitingNewMembers;
			}
		}
		if (_gangIndicator)
		{
			NGUITools.SetActive(_gangIndicator, count > 0);
		}
		if (_gangIndicatorLabel)
		{
			_gangIndicatorLabel.text = count.ToString();
		}
		if (GameManager.onTribeRequestsChanged != null)
		{
			GameManager.onTribeRequestsChanged();
		}
	}

	private void ShowOnly(GameObject shown)
	{
		if (_gangProfile)
		{
			NGUITools.SetActive(_gangProfile.gameObject, _gangProfile.gameObject == shown);
		}
		if (_createGang)
		{
			NGUITools.SetActive(_createGang.gameObject, _createGang.gameObject == shown);
		}
		if (_searchPanel)
		{
			NGUITools.SetActive(_searchPanel.gameObject, _searchPanel.gameObject == shown);
		}
	}
}
