using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chat window: the global chat, the tribe chat and private conversations. It polls the shown
/// chat for new lines and lists them oldest first; a typed line is handed to the chat's handler,
/// which checks and sends it.
/// </summary>
public class SocialHubChat : MonoBehaviour
{
	public enum ChatType
	{
		PlayerChat,
		TribeChat,
		GlobalChat
	}

	public GlobalChatHandler globalChat;
	public TribeChatHandler tribeChat;
	public PlayerChatHandler playerChat;

	public UIInput messageInput;
	public GameObject sendButton;
	public GameObject globalTab;
	public GameObject tribeTab;
	public GameObject filterButton;
	public UITable messageTable;
	public UIScrollView scrollView;

	/// <summary>
	/// A line: labels "Message", "Name", "Clan/Name" and "Timestamp", with a TribeChatListItem below
	/// it.
	/// </summary>
	public GameObject messagePrefab;
	/// <summary>
	/// A request for consumables in the tribe chat, with a TribeChatDonation.
	/// </summary>
	public GameObject donationPrefab;

	/// <summary>
	/// Seconds between two polls of the shown chat.
	/// </summary>
	public float pollInterval = 5f;
	/// <summary>
	/// Seconds the window takes to close.
	/// </summary>
	public float closeDelay = 0.2f;
	/// <summary>
	/// Whether the camera stays still while the window is open.
	/// </summary>
	public bool FreezeCamera = true;

	// The chat shown when the window was last closed, for OpenPrevious.
	private static ChatType previousType = ChatType.GlobalChat;
	private static string previousOtherPlayer = string.Empty;

	private ChatHandler currentHandler;
	private ChatType currentType;
	private string otherPlayer = string.Empty;
	private List<GameObject> rows = new List<GameObject>();
	private int rowCount;

	private void Awake()
	{
		if (!globalChat)
		{
			globalChat = GetComponent<GlobalChatHandler>() ?? gameObject.AddComponent<GlobalChatHandler>();
		}
		if (!tribeChat)
		{
			tribeChat = GetComponent<TribeChatHandler>() ?? gameObject.AddComponent<TribeChatHandler>();
		}
		if (!playerChat)
		{
			playerChat = GetComponent<PlayerChatHandler>() ?? gameObject.AddComponent<PlayerChatHandler>();
		}
		globalChat.OnMessagesParsed += OnGlobalMessages;
		tribeChat.OnMessagesParsed += OnTribeMessages;
		playerChat.OnMessagesParsed += OnPlayerMessages;

		if (sendButton)
		{
			UIEventListener.Get(sendButton).onClick += OnSendClicked;
		}
		if (globalTab)
		{
			UIEventListener.Get(globalTab).onClick += OnGlobalTab;
		}
		if (tribeTab)
		{
			UIEventListener.Get(tribeTab).onClick += OnTribeTab;
		}
		if (filterButton)
		{
			UIEventListener.Get(filterButton).onClick += OnFilterClicked;
		}
		if (messageInput)
		{
			EventDelegate.Add(messageInput.onSubmit, OnSubmit);
		}
	}

	private void Start()
	{
		// Opened without a chat named: the tribe chat for a tribe member, else the global chat.
		if (currentHandler == null)
		{
			bool inTribe = GameManager.Instance != null && !string.IsNullOrEmpty(GameManager.Instance.getTribeId());
			SetChat(inTribe ? ChatType.TribeChat : ChatType.GlobalChat, string.Empty);
		}
	}

	private void OnEnable()
	{
		StartCoroutine(Poll());
	}

	private void OnDestroy()
	{
		if (globalChat)
		{
			globalChat.OnMessagesParsed -= OnGlobalMessages;
		}
		if (tribeChat)
		{
			tribeChat.OnMessagesParsed -= OnTribeMessages;
		}
		if (playerChat)
		{
			playerChat.OnMessagesParsed -= OnPlayerMessages;
		}
		if (sendButton)
		{
			UIEventListener.Get(sendButton).onClick -= OnSendClicked;
		}
		if (globalTab)
		{
			UIEventListener.Get(globalTab).onClick -= OnGlobalTab;
		}
		if (tribeTab)
		{
			UIEventListener.Get(tribeTab).onClick -= OnTribeTab;
		}
		if (filterButton)
		{
			UIEventListener.Get(filterButton).onClick -= OnFilterClicked;
		}
	}

	/// <summary>
	/// Shows a chat; for a private conversation, otherPlayerId is the player talked to.
	/// </summary>
	public void SetChat(ChatType type, string otherPlayerId)
	{
		currentType = type;
		otherPlayer = otherPlayerId ?? string.Empty;
		switch (type)
		{
			case ChatType.PlayerChat:
				playerChat.OtherPlayer = otherPlayer;
				currentHandler = playerChat;
				break;
			case ChatType.TribeChat:
				currentHandler = tribeChat;
				break;
			default:
				currentHandler = globalChat;
				break;
		}
		NGUITools.SetActive(filterButton, type == ChatType.TribeChat);
		ClearRows();
		currentHandler.RequestFromNewest();
	}

	/// <summary>
	/// Shows the chat that was shown when the window was last closed.
	/// </summary>
	public void OpenPrevious()
	{
		SetChat(previousType, previousOtherPlayer);
	}

	/// <summary>
	/// Stops polling and keeps the shown chat for OpenPrevious. Returns the seconds the window
	/// takes to close.
	/// </summary>
	public float Close()
	{
		StopAllCoroutines();
		previousType = currentType;
		previousOtherPlayer = otherPlayer;
		ChatTimestampHandler.MarkRead();
		return closeDelay;
	}

	/// <summary>
	/// A line was opened or closed: the other lines close, and the list is laid out again.
	/// </summary>
	public void ItemClicked(TribeChatListItem item)
	{
		foreach (GameObject row in rows)
		{
			if (!row)
			{
				continue;
			}
			TribeChatListItem other = row.GetComponentInChildren<TribeChatListItem>();
			if (other && other != item)
			{
				other.Collapse();
			}
		}
		Reposition();
	}

	/// <summary>
	/// Loads the tribe roles again and shows them on every line.
	/// </summary>
	public void RefreshTribeRoles()
	{
		tribeChat.LoadRoles();
		foreach (GameObject row in rows)
		{
			if (!row)
			{
				continue;
			}
			TribeChatListItem item = row.GetComponentInChildren<TribeChatListItem>();
			if (item && item.gameObject.activeInHierarchy)
			{
				item.StartCoroutine(item.SetRole(false));
			}
		}
	}

	private IEnumerator Poll()
	{
		while (true)
		{
			yield return new WaitForSeconds(pollInterval);
			if (currentHandler != null)
			{
				currentHandler.RequestMessages();
			}
		}
	}

	private void OnSendClicked(GameObject go)
	{
		OnSubmit();
	}

	private void OnSubmit()
	{
		if (!messageInput || currentHandler == null)
		{
			return;
		}
		currentHandler.SubmitMessage(messageInput.value);
		messageInput.value = string.Empty;
	}

	private void OnGlobalTab(GameObject go)
	{
		SetChat(ChatType.GlobalChat, string.Empty);
	}

	private void OnTribeTab(GameObject go)
	{
		SetChat(ChatType.TribeChat, string.Empty);
	}

	private void OnFilterClicked(GameObject go)
	{
		if (currentHandler == null)
		{
			return;
		}
		ClearRows();
		currentHandler.ToggleFilter();
	}

	private void OnGlobalMessages(List<ChatItem> items)
	{
		if (currentHandler == globalChat)
		{
			AddRows(items);
		}
	}

	private void OnTribeMessages(List<ChatItem> items)
	{
		if (currentHandler == tribeChat)
		{
			AddRows(items);
		}
	}

	private void OnPlayerMessages(List<ChatItem> items)
	{
		if (currentHandler == playerChat)
		{
			AddRows(items);
		}
	}

	/// <summary>
	/// Adds the lines below the ones shown, in the order given.
	/// </summary>
	private void AddRows(List<ChatItem> items)
	{
		if (this == null || items == null || items.Count == 0 || !messageTable)
		{
			return;
		}
		foreach (ChatItem item in items)
		{
			bool request = !string.IsNullOrEmpty(item.messageType) && currentType == ChatType.TribeChat;
			GameObject prefab = (request && donationPrefab) ? donationPrefab : messagePrefab;
			if (!prefab)
			{
				continue;
			}
			GameObject row = (GameObject)Object.Instantiate(prefab);
			if (!row)
			{
				continue;
			}
			rowCount++;
			row.name = rowCount.ToString("D5");
			Transform t = row.transform;
			t.parent = messageTable.transform;
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;
			rows.Add(row);

			TribeChatListItem line = row.GetComponentInChildren<TribeChatListItem>();
			if (line)
			{
				line.parentPanel = this;
				if (request)
				{
					line.Init(item.senderId, currentType);
				}
				else if (currentType == ChatType.TribeChat)
				{
					line.Set(item.senderId, GameManager.Instance.getTribeId(), tribeChat);
				}
				else
				{
					line.Set(item.senderId, currentType);
				}
				line.Refresh(row, item);
				if (currentHandler.ShouldShowTribeEmblem() && !string.IsNullOrEmpty(item.tribe))
				{
					line.InitLogo(item);
				}
			}
			// A request for consumables offers the Donate button over the line.
			TribeChatDonation donation = row.GetComponentInChildren<TribeChatDonation>();
			if (request && donation)
			{
				donation.parentPanel = this;
				donation.Init(item.senderId, item.message, item.requestId, tribeChat);
				donation.Refresh(row, item);
			}
		}
		Reposition();
	}

	private void ClearRows()
	{
		foreach (GameObject row in rows)
		{
			if (row)
			{
				Object.DestroyImmediate(row);
			}
		}
		rows.Clear();
		rowCount = 0;
		Reposition();
	}

	private void Reposition()
	{
		if (messageTable)
		{
			messageTable.repositionNow = true;
		}
		if (scrollView)
		{
			scrollView.ResetPosition();
		}
	}
}
