/*
 * Drives a placeable gift item. When enabled, it asks the server whether the event parameter is
 * on. It reveals the item only on a friend's stronghold during the valentine event, and then asks
 * whether a gift may go to that stronghold's owner. The reply sets m_Amount, which gates
 * activation. Activating hooks OnClick to touch presses, and a click places a gift building at the
 * hit point and spends the amount. OnDisable unhooks touch and cancels any pending availability
 * request.
 */
using UnityEngine;

public class SpecialGiftItem : Item
{
	public UILabel m_GiftHelpLabel;
    protected override void Awake()
	{
		if(m_GiftHelpLabel)
		{
			m_GiftHelpLabel.text = Language.Get ("TREASURE_CHEST_HELP","Text");
			m_GiftHelpLabel.enabled = false;
		}
		// Starting at zero keeps the item unusable until an availability reply arrives.
		m_Amount = 0;
		base.Awake ();
	}
	
	protected  override void OnEnable()
	{
		base.OnEnable();
        
		// The sprite stays hidden until OnEventHel confirms the event type and the level type.
		NGUITools.SetActive(m_Sprite.gameObject, false);
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_STPATRICK_RUNNING", OnEventHel, true));

    }

    /// <summary>
    /// Stores the event flag globally, then hides the whole item unless the reply has "value", it
    /// is true and the level is a friend stronghold in the valentine event; with no current level
    /// the item is left as it is.
    /// </summary>
    private void OnEventHel(string data)
    {
        JSONObject rsp = new JSONObject(data);
        if (!rsp.HasField("value"))
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }
        GameManager.Instance.eventActive = rsp["value"].b;
        if (rsp["value"].b)
		{
            if (GameManager.Instance.CurrentLevel != null)
            {
                if (GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD && GameManager.Instance.specialEventType == eEventType.VALENTINE)
                {
                    NGUITools.SetActive(m_Sprite.gameObject, true);
                    string requestLink = string.Format("/cangiftToFriendOrGang/{0}?recipient={1}", GameManager.Instance.GetPlayerId(), GameManager.Instance.CurrentLevel.PlayerId);
                    // The id is kept so OnDisable can cancel this request if the item is disabled
                    // before the reply.
                    m_requestId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(requestLink, null, OnCallBackHelp));
                }
                else
                {
                    NGUITools.SetActive(gameObject, false);
                }
            }
        }
        else
        {
            NGUITools.SetActive(gameObject, false);
        }
    }

    /// <summary>
    /// Gives back one gift and enables the item, the same state that an available value of 1
    /// produces.
    /// </summary>
    public void ResetAmount() {
        m_Amount = 1;
        SetEnabled (true, false);
    }

    /// <summary>
    /// -1 means no availability request is pending.
    /// </summary>
    int m_requestId = -1;
    private void OnCallBackHelp(string data)
    {
        // Cleared first so OnDisable won't cancel a request that has already answered.
        m_requestId = -1;
        
        JSONObject resultsObject = new JSONObject(data);
        if (resultsObject)
		{
			if(resultsObject.HasField("available"))
			{
				// Only exactly 1 enables the item; 0, 2 or a negative value disable it, but
				// m_Amount keeps the raw value for OnActivate.
				resultsObject.GetField(ref m_Amount, "available");
				if(m_Amount == 1) {
					SetEnabled (true, false);
				} else {
					SetEnabled (false, false);
				}
			}
		}
    }
    public override void OnActivate()
    {
        // Zero shows the already-sent message and a negative amount shows the disabled one; either
        // way activation stops here.
        if (m_Amount <= 0)
        {
           string errorMessage = string.Empty;          
            if (m_Amount == 0)
            {
                errorMessage = Language.Get("VALENTINE_ALREADY_SENT", "Events");
            }
            else
            {
                errorMessage = Language.Get("VALENTINE_DISABLE_MESSAGE", "Events");
            }
            GUIManager.Instance.ShowImportantMessage(errorMessage);
            return;
        }
        // Skipping this when already active keeps OnClick from being added twice to the static
        // onPress event.
        if (TouchManager.Instance != null && !IsActive)
        {
            ActivateSelf();
        }
        base.OnActivate();
    }
    public void OnDisable()
    {
        // Removes the static onPress subscription, which would otherwise keep calling this item
        // while it is disabled.
        if (IsActive)
        {
            DeactivateSelf();
        }
        if (m_requestId != -1)
        {
            NetworkManager.Instance.CancelNetworkRequest(m_requestId);
        }
        m_requestId = -1;
    }
    void ActivateSelf()
    {
        IsActive = true;
        TouchManager.onPress += OnClick;
        BuildingManager.Instance.CreateTransparentCircleShader (true);
		if(m_GiftHelpLabel)
			m_GiftHelpLabel.enabled = true;
    }

    void DeactivateSelf()
    {
        IsActive = false;
        TouchManager.onPress -= OnClick;
		
		BuildingManager.Instance.CreateTransparentCircleShader (false);
        if(m_GiftHelpLabel)
			m_GiftHelpLabel.enabled = false;
    }
    /// <summary>
    /// The handler unsubscribes first, so one press uses up the activation whether or not a gift
    /// gets placed.
    /// </summary>
    void OnClick(GameObject hitObject)
    {
        DeactivateSelf();
        if (m_Amount <= 0)
			return;
        GameObject obj;
        BuildingSpecialGift builging;
        Vector3 position = TouchManager.Instance.HitPoint;
        Vector3 groundpos = position;
        Quaternion rotation = Quaternion.identity;
        Vector3 scale = Vector3.one;
        obj = BuildingManager.Instance.RequestBuilding(eBuildingType.SPECIAL_GIFT, ref groundpos, ref rotation, ref scale);
        if (obj != null)
        {
            builging = obj.GetComponent<BuildingSpecialGift>();
            if (builging != null)
            {
                builging.gift = this;
                builging.Data.messageAuthorName = GameManager.Instance.GetPlayerName();
                builging.Data.messageAuthor = GameManager.Instance.GetPlayerId();
                builging.StartMove();
            }
        }
        // The gift is spent and the item disabled even when no building or BuildingSpecialGift
        // component came back.
        m_Amount = 0;
        SetSelected (false);
        SetEnabled (false, false);
    }

    /// <summary>
    /// Returns true only when the "results" container holds an entry whose "_id" equals the current
    /// level's player id; a null object, no current level or no match gives false.
    /// </summary>
    bool ValidateGift(JSONObject receiveGiftsObj)
    {
        if (receiveGiftsObj == null)
        {
            return false;
        }

        if (GameManager.Instance.CurrentLevel == null)
        {
            return false;
        }

        string strongholdId = GameManager.Instance.CurrentLevel.PlayerId;
        // validate if already exist a valentin gift for the stronghold
        if (receiveGiftsObj.HasField("results"))
        {
            if(receiveGiftsObj["results"].isContainer)
            {
                foreach(JSONObject gift in  receiveGiftsObj["results"].list)
                {
                    if(gift["_id"] != null && gift["_id"].str == strongholdId)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
