using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Handles the data for the chat panel.
/// </summary>
public class TribeChatHandler : ChatHandler
{
    
    /// <summary>
    /// Dictionary of tribemember and respective role, when roles are loaded they stay here.
    /// </summary>
    private Dictionary<string, BaseTribePanel.TribeRole> tribeRoles = new Dictionary<string, BaseTribePanel.TribeRole>();
    
    /// <summary>
    /// is tribe member roles in tribeRoles are loaded or are loading.
    /// </summary>
    private bool roleLoadingCompleted = false;

    /// <summary>
    /// is the power up request loaded into the chat window
    /// </summary>
    private bool powerUpRequestLoadingCompleted = false;
    
    /// <summary>
    /// Power up request data, saved with their ids as keys
    /// </summary>
    private Dictionary<string, DonationRequest> donationDataStorage = new Dictionary<string,DonationRequest>();
    
    /// <summary>
    /// should the filter be on so that this users sees only his tribe messages
    /// ignoring all the other chats
    /// </summary>
    private bool tribeOnlyFilter=false;

    public bool AreRolesLoaded()
    {
        return roleLoadingCompleted;
    }

    public bool AreDonationsLoaded()
    {
        return powerUpRequestLoadingCompleted;
    }
    
    /// <summary>
    /// Wakes up this the tribe chat handler by calling reload
    /// </summary>
    private void Awake()
    {
        Reload();
    }

    public void LoadRoles()
    {
        // Only the role flag is reset here; donation state is left as it is so a role refresh does
        // not hide loaded donations.
        if (GameManager.Instance.getTribeId() != string.Empty)
        {
            roleLoadingCompleted = false;
            // Load all roles.
            TribeRequest request = new TribeRequest(GameManager.Instance.getTribeId(), false, (m) => ProcessRoles(m));
            NetworkManager.Instance.BeginNetworkRequest(request);
        }
        else
        {
            roleLoadingCompleted = true;
        }
    }
    
    /// <summary>
    /// Reload is called to when this tribe chat user decides to reload the messages.
    /// or when the Awake method gets called, the reload gets called from there also
    /// </summary>
    public void Reload()
    {
        if (GameManager.Instance.getTribeId() != string.Empty)
        {
            roleLoadingCompleted = false;
            powerUpRequestLoadingCompleted = false;
            // Load all roles.
            TribeRequest request = new TribeRequest(GameManager.Instance.getTribeId(), false, (m) => ProcessRoles(m));
            NetworkManager.Instance.BeginNetworkRequest(request);
            
            // load all request for alchemy from your tribe.
            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/gang_consumable/all/" + GameManager.Instance.getTribeId(), null,
                                        delegate(string result)
                {
                    // Server callbacks can arrive after this object is destroyed; Unity's
                    // overloaded null check catches that, so no state is touched on a dead
                    // handler.
                    if (this == null) return; // protection against destroyed scene objects getting restarted

                    // An empty or null body leaves powerUpRequestLoadingCompleted false, so
                    // AreDonationsLoaded stays false until a later Reload succeeds.
                    if (result == null || result.Equals("")) 
                        return;
                    
                    JSONObject data = new JSONObject(result);
                    foreach (JSONObject ob in data.list)
                    {
                        // Entries with no "_id" all share the empty-string key, so each one
                        // overwrites the one before it.
                        string id = ob.HasField("_id") ? ob["_id"].str : "";
                        DonationRequest newPowerUpRequest = new DonationRequest(ob);

                        // Stored entries are replaced, not appended, so repeated reloads keep one
                        // request per id and never throw on duplicate keys.
                        if (donationDataStorage.ContainsKey(id))
                            donationDataStorage[id] = newPowerUpRequest;
                        else
                            donationDataStorage.Add(id, newPowerUpRequest);
                    }

                    powerUpRequestLoadingCompleted = true;
                }));
        }
        else
        {
            // With no tribe there is nothing to fetch, so both flags are set straight away and
            // waiters such as the Roles coroutine stop polling.
            powerUpRequestLoadingCompleted = true;
            roleLoadingCompleted = true;
        }

    }
    
    /// <summary>
    /// Gets the request (url) for when the chat data is loaded into the chat panel
    /// There are 2 different URL's that return the correct data
    /// 1. for tribe chat with current tribe you are in
    /// 2. for tribe chat filtered to the power up donation requests
    /// </summary>
    /// <returns>The request URL.</returns>
	protected override string GetRequestUrl()
    {
        if (tribeOnlyFilter)
        {        
            // lastId works as a paging cursor; ToggleFilter clears it so the new feed starts from
            // the beginning rather than from the old feed's position.
            return string.Format("/tribechat/{0}/{1}/donations?from={2}", GameManager.Instance.GetPlayerId(), GameManager.Instance.getTribeId(), lastId);
        }
        else
        {
            return string.Format("/tribechat/{0}/{1}?from={2}", GameManager.Instance.GetPlayerId(), GameManager.Instance.getTribeId(), lastId);
        }
    }
    
    /// <summary>
    /// Get the send URL. Used for sending messages in tribe chat to specific tribe id.
    /// </summary>
    /// <returns>The send URL.</returns>
    protected override string GetSendUrl()
    {
        return "/tribechat/" + GameManager.Instance.getTribeId() + "/" + GameManager.Instance.GetPlayerId();
    }

    /// <summary>
    /// Gets the post data for when chatmessages get sent or loaded in tribe chat.
    /// </summary>
    /// <returns>The post data.</returns>
	protected override Hashtable GetPostData()
    {
        return null;    // Overriding is de-activated.
    }
    
    /// <summary>
    /// Should the chat panel show tribe emblem, in this special case it should not
    /// as the base tribe panel class has built in this feature if they are needed.
    /// </summary>
    /// <returns><c>true</c>, if should show tribe emblem was shoulded, <c>false</c> otherwise.</returns>
    public override bool ShouldShowTribeEmblem()
    {
        return false;
    }

    /// <summary>
    /// toggles the tribe only filter so that this player sees only messages
    /// from his tribe, all others are hidden.
    /// </summary>
    public override void ToggleFilter()
    {
        tribeOnlyFilter = !tribeOnlyFilter;
        // The cursor must be cleared before the request, or the switched feed would resume from an
        // id in the other feed.
        lastId = string.Empty;
        RequestMessages();
    }
    
    /// <summary>
    /// Get what chat type this game has.
    /// </summary>
    /// <returns>The chat enum</returns>
    public override SocialHubChat.ChatType GetChatType()
    {
        return SocialHubChat.ChatType.TribeChat;
    }
    
    /// <summary>
    /// Get the tribal role associated with a playerID.
    /// </summary>
    /// <returns>The role.</returns>
    /// <param name="id">The playerID</param>
    public BaseTribePanel.TribeRole GetRole(string id)
    {
        if (tribeRoles.ContainsKey(id))
            return tribeRoles[id];
        return BaseTribePanel.TribeRole.UNKNOWN;
    }

    /// <summary>
    /// Gets the donation data, asynchroniously; when it is not stored yet
    /// it is requested from the server.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="onResult">On result callback.</param>
    public void GetDonation(string id, System.Action<DonationRequest> onResult)
    {
        if (donationDataStorage.ContainsKey(id))
        {
            onResult(donationDataStorage[id]);
            return;
        }
            
        // On a miss, onResult runs later from the network callback rather than straight away, and
        // the answer is cached under the requested id.
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/gang_consumable/id/" + id, null, delegate(string result)
        {
            DonationRequest data = new DonationRequest(new JSONObject(result));
            if (!string.IsNullOrEmpty(result) && result != "offline")
                donationDataStorage[id] = data;
            onResult(data);
        }));
    }

    /// <summary>
    /// Processes tribe member roles one at the time, sets the state to completed if there are no members
    /// in the tribe that matches the status request.
    /// </summary>
    /// <param name="result">JSONObject received with all member data.</param>
    private void ProcessRoles(string result)
    {
        // Guards against the callback firing after the handler's scene object has been destroyed.
        if (this == null) return; // protection against destroyed scene objects getting restarted

        // On "offline" the flag stays false, so callers polling AreRolesLoaded keep waiting rather
        // than reading an empty role table.
        if (result == "offline") return;  // protection against normal request failed for intermittent connection

        if (result == null || result.Equals("")) return;

        string response = result;
        JSONObject jsonTribe = new JSONObject(response);
    
        if (jsonTribe["members"] != null)
        {
            if (jsonTribe["members"].isContainer)
            {
                JSONObject member;
                string tribeMemberId;
                for (int i = 0; i < jsonTribe["members"].list.Count; ++i)
                {
                    member = jsonTribe["members"].list[i];
                    tribeMemberId = member.GetString("id");
                    // Enum.Parse ignores case here but throws on a role name the enum lacks, which
                    // aborts the loop before roleLoadingCompleted is set.
                    BaseTribePanel.TribeRole role = (BaseTribePanel.TribeRole)System.Enum.Parse(typeof(BaseTribePanel.TribeRole), member.GetString("role"), true);
                    
                    // Roles already known are overwritten in place, so members who left stay in
                    // the table with their last role.
                    if (tribeRoles.ContainsKey(tribeMemberId))
                    {
                        tribeRoles[tribeMemberId] = role;
                        continue;
                    }
                
                    tribeRoles.Add(tribeMemberId, role);   
                }  
            }
        }
        
        // Reached even when "members" is missing or not a container, so an empty tribe still
        // counts as loaded.
        roleLoadingCompleted = true;
    }

    /// <summary>
    /// A power up donation request made in the tribe, with the donations received so far.
    /// </summary>
    public struct DonationRequest
    {
        public Dictionary<string, PowerupType> donations;
        public string requesterId;
        public System.DateTime sent;
        public string tribeId;

        public DonationRequest(JSONObject data)
        {
            requesterId = data.HasField("requester") ? data["requester"].str : string.Empty;
            tribeId = data.HasField("tribe") ? data["tribe"].str : string.Empty;

            string sentDate = data.HasField("sent") ? data["sent"].str : string.Empty;
            // A request with no "sent" field is stamped with the current server time, so its age
            // shows as zero.
            if (string.IsNullOrEmpty(sentDate))
                sent = NetworkManager.GetCurrentUTCTime();
            else
                sent = NetworkManager.UnixTimeStampToDateTime(sentDate);

            donations = new Dictionary<string, PowerupType>();
            if (data["donations"] != null)
            {
                foreach (JSONObject donation in data["donations"].list)
                {
                    string sender = donation.HasField("sender") ? donation["sender"].str : string.Empty;
                    string type = donation.HasField("type") ? donation["type"].str : string.Empty;
                    PowerupType powerup = PowerupType.LAST_ITEM;
                    // Donations lacking a sender or a type are skipped; a type that fails to parse
                    // stays LAST_ITEM yet is still counted.
                    if (!string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(sender))
                    {
                        ToolKit.TryParseEnum<PowerupType>(ref powerup, type);
                        // Only a sender's first donation counts, so one player cannot fill a
                        // request alone.
                        if (!donations.ContainsKey(sender))
                            donations.Add(sender, powerup);
                    }
                }
            }
        }

        public bool HasPlayerDonated(string playerId)
        {
            return donations.ContainsKey(playerId);
        }

        public bool IsSentBy(string playerId)
        {
            return requesterId == playerId;
        }

        public bool IsFull()
        {
            // A request is full once three different senders have donated.
            return donations.Count >= 3;
        }
    }
}
