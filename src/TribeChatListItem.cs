using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Class to handle the chat list items which is in the tribe chat GUI.
/// </summary>
public class TribeChatListItem : BaseTribePanel
{
    public GameObject PlayerOptions;
    public GameObject TribeOptions;
    public GameObject InfoButton;
    public GameObject KickButton;
    public GameObject PromoteButton;
    public GameObject DemoteButton;
    public GameObject TribeObject;
    public GameObject GiftButton;
    public GameObject ReportButton;
    public UISprite ReportButtonBackGround;
    public GameObject ShowMoreArrow;
    public GangLogo Logo;
    public UILabel RankLabel;
    public UISprite greyBg;
    

    private bool isTribeRequest; // Could be an alchemy request.
    private string targetPlayerId;
    private string targetTribeId;
    private bool ownerIsMe;
    private SocialHubChat.ChatType chatType;
    private bool buttonExpanded = false;
    private PromoteMember promote;
    private DemoteMember demote;
    private KickMember kick;
    private TribeChatHandler currentHandler;

    /// <summary>
    /// ChatItem reference is kept here for reuse when a person clicks this item, it gets checked
    /// to see if this item is a request or a message.
    /// </summary>
    private ChatItem chatItem;

    /// <summary>
    /// Was the player reported recently, if so prevent double report.
    /// </summary>
    private bool waitForReport;

    /// <summary>
    /// Parent chat panel which this chat item resides in.
    /// </summary>
    private SocialHubChat _parentPanel;
    public SocialHubChat parentPanel 
    { 
        get{ return _parentPanel;}
        set{ _parentPanel = value;}
    }

    void OnDestroy()
    {
        if (InfoButton)
            UIEventListener.Get(InfoButton).onClick -= OnPlayerInfoButton;
        if (GiftButton)
            UIEventListener.Get(GiftButton).onClick -= OnGiftButton;
        if (ReportButton)
            UIEventListener.Get(ReportButton).onClick -= OnReportButton;
    }


    /// <summary>
    /// Wakes up the chatBox item and sets up the default values for: info button, report button and gift button
    /// sets default labels, etc
    /// </summary>
    // Use this for initialization
    void Awake()
    {
        if (InfoButton)
            UIEventListener.Get(InfoButton).onClick += OnPlayerInfoButton;
        if (GiftButton)
            UIEventListener.Get(GiftButton).onClick += OnGiftButton;
        if (ReportButton)
            UIEventListener.Get(ReportButton).onClick += OnReportButton;

        Collapse();
    }

    /// <summary>
    /// Called when report button pressed, grey out the report button background to
    /// signal its already reported
    /// </summary>
    /// <param name="go">Go.</param>
    private void OnReportButton(GameObject go)
    {
        // Players cannot report their own messages.
        if (ownerIsMe) return;
        // waitForReport blocks repeat reports until Collapse clears it, which happens on every
        // expand/collapse cycle or reassignment.
        if (waitForReport) return;
        
        waitForReport = true;
        
        string message = null;
        // The message text is read from a sibling "Message" label on the parent row; if none is
        // found the report is sent with a null message.
        Transform messageObj = this.transform.parent.FindChild("Message");
        UILabel messageLabel = messageObj != null ? messageObj.GetComponent<UILabel>() : null;
        if (messageLabel)
        {
            message = messageLabel.text;
        }
        
        // Report request.
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
        data.AddField("senderid", targetPlayerId);
        data.AddField("message", message);
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/report/" + GameManager.Instance.GetPlayerId(), new System.Collections.Hashtable { { "data", data.Print(false) } }, null));
        
        if (ReportButton && ReportButtonBackGround)
            ReportButtonBackGround.color = Color.grey;
        
        string baseStr = Language.Get("CHAT_USER_REPORTED", "Text");
        GUIManager.Instance.ShowImportantMessage(baseStr);
    }

    private void OnGiftButton(GameObject go)
    {
        GUIManager.Instance.ShowSendGiftDialog(targetPlayerId);// React to gift request.
    }

    private void OnPlayerInfoButton(GameObject go)
    {
        GUIManager.Instance.ShowPlayerProfile(targetPlayerId);// React to player info request.
        
    }

    /// <summary>
    /// When a chat item is expanded or collapsed this happens first and event is send to 
    /// the parentPanel to refresh all chat items.
    /// </summary>
    private void OnClick()
    {
        // Chats cant be clicked yet.
        if (chatType == SocialHubChat.ChatType.PlayerChat)
            return;

        // React to user requests.
        if (isTribeRequest)
        {
            // Consumable requests open the alchemist building on tab 2 with the tribe category;
            // any other tribe request opens the tribe profile.
            if (chatItem.messageType == "consumable")
            {
                Building b = Building.GetBuilding(eBuildingType.MAD_ALCHEMIST);
                if (!b) return;
                
                BuildingPanel p = b.OpenBuildingPanel();
                if (!p) return; // Problem with server request.
                
                p.SelectTab(2);
                UITab tab = p.GetSelectedTab();
                BuildingMadAlchemist alchemist = tab.GetComponentInChildren<BuildingMadAlchemist>();
                if (alchemist)
                {
                    alchemist.ParentBuilding = b;
                    alchemist.SelectCategory(PowerupCategory.Gang);
                }

            }
            else
            {
                GUIManager.Instance.ShowProfile(GameManager.Instance.getTribeId(), PanelContainer.ContainerID.GANGPROFILE);
            }
        }
        else
        {
           // Toggling happens before the panel is told, so ItemClicked sees the new expanded
           // state, for instance to collapse the other rows.
           if (buttonExpanded) 
                Collapse();
            else
                Expand();
            
            if (parentPanel)
                parentPanel.ItemClicked(this);
        }
    }

    /// <summary>
    /// Expand the panel and show all chat action meny items,
    /// if its a tribe chat also show tribe options.
    /// </summary>
    private void Expand()
    {
        buttonExpanded = true;

        NGUITools.SetActive(InfoButton, true);
        if (ShowMoreArrow)
            ShowMoreArrow.transform.localEulerAngles = new Vector3(0, 0, 90);
        
        // Don't interact with itself.
        if (!ownerIsMe)
        {
           
            NGUITools.SetActive(GiftButton, true);
            switch (chatType)
            {
                    case SocialHubChat.ChatType.TribeChat:
                        NGUITools.SetActive(TribeOptions, true);
                        break;
                    default:
                        NGUITools.SetActive(PlayerOptions, true);
                        break;
            }
        }

        if (greyBg)
        {
            // The background grows to 175 units below its anchor when expanded and shrinks back to
            // 50 in Collapse; the two values must stay paired with the button layout.
            greyBg.bottomAnchor.absolute = -175;
            greyBg.UpdateAnchors();
        }
    }

    /// <summary>
    /// Collapse the panel so that only animated arrow shows as a to close hint,
    /// all actions buttons are hidden,
    /// </summary>
    internal void Collapse()
    {
        // Collapsing re-enables reporting, so a row reused for another message can be reported
        // again.
        waitForReport = false;
        buttonExpanded = false;

        NGUITools.SetActive(TribeOptions, false);
        NGUITools.SetActive(PlayerOptions, false);
        NGUITools.SetActive(GiftButton, false);
        NGUITools.SetActive(InfoButton, false);

        if (ShowMoreArrow)
            ShowMoreArrow.transform.localEulerAngles = new Vector3(0, 0, 270);
        if (greyBg)
        {
            greyBg.bottomAnchor.absolute = -50;
            greyBg.UpdateAnchors();
        }
    }

    /// <summary>
    /// Fills in the correct values for this chat item so that it has correct gift and info actions,
    /// also sets this chat item to be a message, no tribe info or any actions
    /// </summary>
    /// <param name="playerId">Player identifier.</param>
    /// <param name="type">Type.</param>
    internal void Set(string playerId, SocialHubChat.ChatType type)
    {
        chatType = type;
        if (type == SocialHubChat.ChatType.PlayerChat)
        {
            NGUITools.SetActive(ShowMoreArrow, false);
        }

        targetPlayerId = playerId;
        isTribeRequest = false;
        // The compare uses targetPlayerId, so it has to be set before ownerIsMe is computed.
        ownerIsMe = GameManager.Instance.IsMe(targetPlayerId);
        Collapse();
    }

    /// <summary>
    /// Fills in the correct values for this type of chat item to have correct tribe options,
    /// also handles all the player stuff.
    /// </summary>
    /// <param name="playerId">Player identifier.</param>
    /// <param name="tribeId">Tribe identifier.</param>
    /// <param name="tribeChat">Tribe chat.</param>
    internal void Set(string playerId, string tribeId, TribeChatHandler tribeChat)
    {
        // Fill in header and entry with correct response for line.
        chatType = SocialHubChat.ChatType.TribeChat;
        targetTribeId = tribeId;
        targetPlayerId = playerId;
        isTribeRequest = false;
        currentHandler = tribeChat;
        NGUITools.SetActive(ShowMoreArrow, true);
        ownerIsMe = GameManager.Instance.IsMe(targetPlayerId);
        Collapse();
        
        // Role buttons are filled in only after the handler reports roles as loaded, which may
        // take several one-second polls.
        StartCoroutine(Roles(tribeChat));
    }

    /// <summary>
    /// Sets the logo with the right tribe id, or with the players tribe id, 
    /// then requests the server for the correct play tribe.
    /// </summary>
    /// <param name="item">Chat item.</param>
    public void InitLogo(ChatItem item)
    {
        if (Logo)
        {
            //Do not want the logo to set itself, but wait until the tribe variable is set below.
            Logo.SetActive(false);
            Logo.autoDisplay = true;
            // Own messages use the local tribe id with no request; others need a public player
            // data lookup.
            if (item.senderId == GameManager.Instance.GetPlayerId())
                Logo.SetID(GameManager.Instance.getTribeId());
            else
            {
                if (NetworkManager.Instance)
                {
                    NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(item.senderId, false, delegate(string result)
                    {
                        if (this == null) return; // protection against destroyed scene objects getting restarted

                        JSONObject data = new JSONObject(result);

                        if (Logo)
                        {
                            if (data.HasField("tribe"))
                            {
                                Logo.SetID(data["tribe"].str);
                            }
                        }

                    }));
                }
            }
        }
    }

    /// <summary>
    /// Calls the update stuff if its needed to update the server.
    /// </summary>
    private void CallUpdate()
    {
        // Rebinding with the same ids reruns LoadRoles and the role-button coroutine, so the
        // buttons reflect the role that just changed.
        Set(targetPlayerId, targetTribeId, currentHandler);
        parentPanel.RefreshTribeRoles();
    }

    /// <summary>
    /// Extract tribe information for this player and modify roles if possible
    /// </summary>
    /// <returns>The roles.</returns>
    /// <param name="h">H.</param>
    private IEnumerator Roles(TribeChatHandler h)
    {
        // Calls through currentHandler, not h; both are the same object only when reached from
        // Set, which assigns currentHandler first.
        currentHandler.LoadRoles();

        // Polls once a second with no time limit; if roles never finish loading, the coroutine
        // runs until this object is disabled or destroyed.
        while (true)
        {
            if (h.AreRolesLoaded())
            {
                UpdateRoleButtons(h.GetRole(targetPlayerId), h.GetRole(GameManager.Instance.GetPlayerId()));
                yield break;
            }

            yield return new WaitForSeconds(1f);
        }
        
    }

    /// <summary>
    /// Inits the chat item.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="type">Type.</param>
    internal void Init(string id, SocialHubChat.ChatType type)
    {
        chatType = type;
        targetPlayerId = id;
        isTribeRequest = true;
        // Tribe requests are never treated as the player's own, and the arrow is hidden because
        // clicks open a panel instead of expanding.
        ownerIsMe = false;
        NGUITools.SetActive(ShowMoreArrow, false);
    }

    /// <summary>
    /// Updates the role buttons according to the popup rules
    /// </summary>
    /// <param name="childTribeLevel">Child tribe level.</param>
    /// <param name="myTribeLevel">My tribe level.</param>
    private void UpdateRoleButtons(BaseTribePanel.TribeRole childTribeLevel, BaseTribePanel.TribeRole myTribeLevel)
    {
        // A player cannot modify their own role.
        bool isMyId = targetPlayerId == GameManager.Instance.GetPlayerId();
        if (isMyId)
        {
            NGUITools.SetActive(PromoteButton, false);
            NGUITools.SetActive(DemoteButton, false);
            NGUITools.SetActive(KickButton, false);
        }
        else
        {
            ShowPromoteButton(childTribeLevel, myTribeLevel);
            ShowDemoteButton(childTribeLevel, myTribeLevel);
            ShowKickButton(childTribeLevel, myTribeLevel);
        }
    }

    private void ShowPromoteButton(BaseTribePanel.TribeRole childTribeLevel, BaseTribePanel.TribeRole myTribeLevel)
    {
        if (PromoteButton) 
        {
            // Get visibility.
            bool canDo = CanPromote(myTribeLevel, childTribeLevel);
            
            NGUITools.SetActive(PromoteButton, canDo);
            if (canDo)
            {
                promote = PromoteButton.GetComponent<PromoteMember>() ?? PromoteButton.AddComponent<PromoteMember>();
                if (promote) 
                {
                    promote.ParentPanel = this;
                    promote.Player = targetPlayerId;
                    promote.TribeId = targetTribeId;
                    // The next role is the enum's next integer, so TribeRole must be declared in
                    // rank order, with the lowest rank first.
                    promote.Role = (BaseTribePanel.TribeRole)((int)childTribeLevel + 1);
                    promote.PromoteResponse = new Action(CallUpdate);
                }
            }
        }
    }


    private void ShowDemoteButton(BaseTribePanel.TribeRole childTribeLevel, BaseTribePanel.TribeRole myTribeLevel)
    {
        if (DemoteButton) 
        {
            // Get visibility.
            bool canDo = CanDemote(myTribeLevel, childTribeLevel);
            
            NGUITools.SetActive(DemoteButton, canDo);
            if (canDo)
            {
                demote = DemoteButton.GetComponent<DemoteMember>() ?? DemoteButton.AddComponent<DemoteMember>();
                if (demote) 
                {
                    demote.ParentPanel = this;
                    demote.PlayerID = targetPlayerId;
                    demote.TribeId = targetTribeId;
                    // Demote passes the role name as a string, again one step down in enum order.
                    demote.LowerRole = ((BaseTribePanel.TribeRole)((int)childTribeLevel - 1)).ToString();
                    demote.DemoteAction = new Action(CallUpdate);
                }
            }
        }
    }


    private void ShowKickButton(BaseTribePanel.TribeRole childTribeLevel, BaseTribePanel.TribeRole myTribeLevel)
    {
        if (KickButton) 
        {
            // Get visibility.
            bool canDo = CanKick(myTribeLevel, childTribeLevel);
            
            NGUITools.SetActive(KickButton, canDo);
            if (canDo)
            {
                kick = KickButton.GetComponent<KickMember>() ?? KickButton.AddComponent<KickMember>();
                if (kick) 
                {
                    kick.ParentPanel = this;
                    kick.Player = targetPlayerId;
                    kick.TribeId = targetTribeId;
                    kick.KickResponse = new Action(CallUpdate);
                }
            }
        }
    }

	/// <summary>
    /// Refresh the item with new message data.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="item">Item.</param>
    public void Refresh(GameObject obj, ChatItem item)
    {
        if (isTribeRequest)
        {
            RefreshItem(obj, item, Color.green);
        }
        else
            RefreshItem(obj, item);
    }

    /// <summary>
    /// Refreshs the specified chat item with an color, typcially reserved for a green
    /// chat item which is a power up donation request top item in tribe chat
    /// </summary>
    /// <param name="obj">Object.</param>
    /// <param name="item">Item.</param>
    /// <param name="col">Col.</param>
    private void RefreshItem(GameObject obj, ChatItem item, Color col)
    {
        RefreshItem(obj, item);
        
        // Set message color.
        Transform messageObj = obj.transform.FindChild("Message");
        UILabel messageLabel = messageObj != null ? messageObj.GetComponent<UILabel>() : null;
        if (messageLabel)
            messageLabel.color = col;
    }

    /// <summary>
    /// Refresh the item with new message data.
    /// </summary>
    /// <param name="obj">Object.</param>
    /// <param name="item">Item.</param>
    private void RefreshItem(GameObject obj, ChatItem item)
    {
        chatItem = item;
        Transform chat = obj.transform;
        SetLabel(chat, "Message", item.message);
        SetLabel(chat, "Name", item.sender);
        SetLabel(chat, "Clan/Name", item.tribe);
        
        // Roles start at "not forced", so existing loaded data is reused without a new server
        // request.
        StartCoroutine(SetRole(false));
        
        // Create timestamp.
        DateTime dateCreated = NetworkManager.UnixTimeStampToDateTime(item.date);
        // The age shown is measured against server time rather than device time, so a wrong device
        // clock does not change it.
        TimeSpan timeSinceAlchemyRequestSent = NetworkManager.GetCurrentUTCTime() - dateCreated;
        System.Text.StringBuilder str = new System.Text.StringBuilder();
        ToolKit.TimeLeftToString(timeSinceAlchemyRequestSent, ref str);
        SetLabel(chat, "Timestamp", str.ToString());
    }

    /// <summary>
    /// When the role is set refresh this chat box so its the correct one, when the role is not loaded, when message was sent
    /// </summary>
    /// <param name="forceRoleRefresh">If set to <c>true</c> force role refresh if role is not yet ready.</param>
    public IEnumerator SetRole(bool forceRoleRefresh)
    {
        // Notice that this system message is always percived as 
        // a member for the game, not the leader that it actually is
        // an system should always have updated roles. SystemMessages
        // are sent with sys as userID from server.
        if (chatItem.systemMessage)
        {
            // System messages never show a rank, even if their sender id matches a tribe role.
            RankLabel.text = "";
            yield break;
        }

        if (forceRoleRefresh)
            currentHandler.LoadRoles();

        // The label is cleared first so a reused row does not show its previous sender's rank
        // while roles load.
        RankLabel.text = "";

        // A row set up through the plain Set or Init has no handler, so it shows no rank.
        if (currentHandler == null || RankLabel == null)
            yield break;

        while (true)
        {
            if (currentHandler.AreRolesLoaded())
            {
                chatItem.rank = currentHandler.GetRole (targetPlayerId).ToString ();
                chatItem.rankString = chatItem.rank != "" ? Language.Get (chatItem.rank, "Text") : "";
                // UNKNOWN, meaning the sender is not among loaded members, leaves the label blank
                // but still gets the non-member colour.
                if (chatItem.rank != "UNKNOWN")
                    RankLabel.text = chatItem.rankString;

                if (chatItem.rank == "MEMBER" && !chatItem.systemMessage)
                {
                    // Members get the blue tint; every other rank gets the gold tint below.
                    RankLabel.color = new Color (142f / 255f, 227f / 255f, 1f);
                }
                else
                {
                    RankLabel.color = new Color (1f, 230f / 255f, 83f / 255f);
                }
                
                yield break;
            }
            // Checks again each frame, unlike Roles which waits a second between checks.
            yield return null;
        }
    }
}
