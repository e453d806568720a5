/*
 * Fills a scrolling friend table with rows made from one prefab, using three lists held by
 * GameManager: invite candidates, received friend requests and cached friends. Init runs on Awake,
 * on OnEnable and on GameManager's friend list event, and loads rows only when one of the lists is
 * non-empty. LoadFriends adds rows only for ids it has not shown yet, so repeated calls append new
 * rows rather than rebuild the table. It then sorts and numbers the rows and sets their online
 * status. RemoveFriend drops one row and reruns Init.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendsPanel : MonoBehaviour
{
	public GameObject	_searchPlayersButton;

	public GameObject	_noFriendsLayer;
	public UITable		_friendTable;
	public UIScrollView _friendGrid;
	public DisplayRudder _rudder;
	
	/// <summary>
	/// Rows currently in the table; SortListItems keeps this list in display order.
	/// </summary>
	private List<GameObject> _items = new List<GameObject>();
	/// <summary>
	/// One id set shared by all three sources, so an id already shown as an invite candidate gets
	/// no second row as a request or as a cached friend.
	/// </summary>
	private List<string>	_friendsAdded = new List<string>();
	/// <summary>
	/// Lets the scroll view reset only once per enabling, because OnEnable clears it.
	/// </summary>
	bool					_startMovement = false;
	
	public void RemoveFriend(GameObject go)
	{
		FriendItem item = go.GetComponent<FriendItem>();
		if(item)
		{
			// With the id dropped, the Init call below rebuilds this row if GameManager still
			// lists the id.
			if(_friendsAdded.Contains(item.friendID))
			{
				_friendsAdded.Remove(item.friendID);
			}
		}
		_items.Remove(go);
		Object.DestroyImmediate(go);
		
		Init();
	}
	
	void Awake()
	{
		if(_searchPlayersButton)
		{
			UIEventListener.Get(_searchPlayersButton).onClick += OnSearchPlayersClick;
		}
		
		if(GameManager.Instance)
		{
			GameManager.onFriendListChange += Init;
			GameManager.onFriendListChange += Init;
		}
		
		if(_rudder)
			_rudder.Init(_rudder.gameObject);
		
		Init();
	}
	
	void OnEnable()
	{
		_startMovement = false;
		Init();
	}
	
	void OnDestroy()
	{
		if(_searchPlayersButton)
		{
			UIEventListener.Get(_searchPlayersButton).onClick -= OnSearchPlayersClick;
		}
		GameManager.onFriendListChange -= Init;
		GameManager.onFriendListChange -= Init;
	}
	
	public void Init()
	{
		// Unity makes a destroyed component compare equal to null, so a friend list event that
		// arrives after destruction does nothing.
		if(this == null)
			return;
		
		bool hasFriends = GameManager.Instance.GetCachedFriends().Count > 0 || GameManager.Instance._inviteFriends.Count > 0 || GameManager.Instance.receivedFriendRequests.Count > 0;
		if(hasFriends)
			LoadFriends(); 
		// When nothing is found, rows built earlier are left in place and only the empty layer is
		// shown.
		NGUITools.SetActive(_noFriendsLayer, !hasFriends);
	}
	
	public void LoadFriends()
	{
		if(!_friendTable)
			return;
		
		GameObject prefab = Resources.Load("GUI/Friend_Item") as GameObject;
		if(!prefab)
			return;
		
		GameObject go = null;
		
		// Caps invite candidates at three new rows per call; since _friendsAdded persists, with
		// five candidates the first call adds the first three and the next call adds the other
		// two.
		int maxCount = 3;
		int curCount = 0;
		
		foreach(FriendInfo info in GameManager.Instance._inviteFriends)
		{
			if(!_friendsAdded.Contains(info.NGUser))
			{
				_friendsAdded.Add(info.NGUser);
				
				go = Object.Instantiate(prefab) as GameObject;
				if(go)
				{
					go.transform.parent = _friendTable.transform;
					go.transform.localScale = Vector3.one;
					
					_items.Add(go);
					
					FriendItem item = go.GetComponent<FriendItem>();
					if(item)
					{
						item.InitFacebookFriend(info);
					}
					//set only first friends
					curCount++;
					if(curCount >= maxCount)
						break;
				}
			}
		}
		
		// The friend requests the player received are invitations too: a tap opens the request,
		// which answers it by its id.
		foreach(FriendInvite request in GameManager.Instance.receivedFriendRequests)
		{
			if(!_friendsAdded.Contains(request.invite_from))
			{
				_friendsAdded.Add(request.invite_from);
				
				go = Object.Instantiate(prefab) as GameObject;
				if(go)
				{
					go.transform.parent = _friendTable.transform;
					go.transform.localScale = Vector3.one;
					
					_items.Add(go);
					
					FriendItem item = go.GetComponent<FriendItem>();
					if(item)
					{
						Friend friend = new Friend();
						friend.id = request.invite_from;
						friend.name = friend.displayName = request.friend_name;
						item.setInvite(friend);
						item.showInviteScript.SetName(request.invite_id, request.invite_from, request.friend_name);
					}
				}
			}
		}
		
		List<PlayerInfo> players = GameManager.Instance.GetCachedFriends();
		foreach(PlayerInfo info in players)
		{
			if(!_friendsAdded.Contains(info.id))
			{
				_friendsAdded.Add(info.id);
				
				go = Object.Instantiate(prefab) as GameObject;
				if(go)
				{
					go.transform.parent = _friendTable.transform;
					go.transform.localScale = Vector3.one;
					
					_items.Add(go);
					
					FriendItem item = go.GetComponent<FriendItem>();
					if(item)
					{
						item.setInfo(info);
					}
				}
			}
		}
		
		//sorting...
		SortListItems();
		SetStatus();
				
		if(_friendGrid && !_startMovement)
		{
			_startMovement = true;
			SpringPanel spring = _friendGrid.GetComponent<SpringPanel>();
			if(spring)
				spring.target = Vector3.zero;
			
			_friendGrid.ResetPosition();
		}
		if (_rudder)
		{
			_rudder.SetActive(false);
		}
	}
	
	#region Sorting
	/// <summary>
	/// Rows take their sorted sibling index, and only non-invite rows are numbered, counting from
	/// 1; with two invites followed by three friends, the friends get 1, 2 and 3.
	/// </summary>
	void SortListItems()
	{
		_items.Sort(SortItems);
		
		int order = 1;
		for(int i = 0; i < _items.Count; i++)
		{
			if(_items[i])
			{	
				FriendItem item = _items[i].GetComponent<FriendItem>();
				if(item)
				{
					item.transform.SetSiblingIndex(i);
					if(item.isInvite == false)
					{
						item.SetPosition(order++);
					}
				}
			}
		}
		
		_friendTable.Reposition();
		_friendTable.repositionNow = true;
	}
	
	/// <summary>
	/// Invites come first, then higher notoriety, then names in ascending order; for notoriety 50
	/// against 20, 20.CompareTo(50) gives -1, so the row with 50 goes first. A missing object or
	/// FriendItem on either side compares as equal.
	/// </summary>
	int SortItems(GameObject A, GameObject B)
	{
		int compare = 0;
		if(A)
		{
			if(B)
			{
				FriendItem itemA = A.GetComponent<FriendItem>();
				FriendItem itemB = B.GetComponent<FriendItem>();
				if(itemA)
				{
					if(itemB)
					{
						if(itemA.isInvite && !itemB.isInvite)
							compare = -1;
						else if (!itemA.isInvite && itemB.isInvite)
							compare = 1;
						
						if(compare == 0)
							compare = itemB.notoriety.CompareTo(itemA.notoriety);
						
						if(compare == 0)
							compare = itemA.PlayerName.CompareTo(itemB.PlayerName);
					}
				}
			}
		}
		return compare;
	}
	
	/// <summary>
	/// Empties _items but keeps _friendsAdded, so a later LoadFriends does not rebuild those ids.
	/// </summary>
	void ClearList()
	{
		for(int i = 0; i < _items.Count; i++)
		{
			Object.DestroyImmediate(_items[i]);
		}
		_items.Clear();
	}
	
	void SetStatus()
	{
		foreach(GameObject item in _items)
		{
			FriendItem fItem = item.GetComponent<FriendItem>();
			if(fItem)
			{
				if(!fItem.isInvite)
				{
					// Invite rows are skipped; other rows take the online flag of GameManager's
					// cached player with the same id.
					PlayerInfo info = GameManager.Instance.GetCachedPlayer(fItem.friendID);
					fItem.IsOnline(info.isOnline);
				}
			}
		}
	}
	#endregion
	
	//Panel events
	void OnSearchPlayersClick(GameObject go)
	{
		if(SocialHubMenu.Instance)
			SocialHubMenu.Instance.SearchPlayer();
	}
}
