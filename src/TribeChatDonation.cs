/*
 * Shows one donation request in the tribe chat and lets the local player donate to it. Init
 * records the requester and item id, then starts a coroutine that waits for the TribeChatHandler's
 * donations and reveals the donate button only when this player may donate. Refresh fills the
 * row's labels and starts SetRole, which needs the handler stored by Init, so Init must run first.
 * A click sends one network request, and ModifyRequest reports the result.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System;

public class TribeChatDonation : MonoBehaviour
{
    public GameObject DonateButton;
    public UISprite greyBg;
    public UILabel DonatedLabel;
    public UILabel RankLabel;
    TribeChatHandler chatHolder;
    string donationPlayer;
    string itemID;
    SocialHubChat chatPanel;
    public SocialHubChat parentPanel
    {
        get { return this.chatPanel; }
        set
        {
            this.chatPanel = value;
        }
    }

    void Awake()
    {
        // The button stays hidden until init finds the request open, so it cannot be clicked
        // before the donation data has loaded.
        NGUITools.SetActive(DonateButton, false);
    }

    void OnDestroy()
    {
        if (DonateButton)
        {
            UIEventListener.Get(DonateButton).onClick -= OnItem;
        }
    }


    void OnItem(GameObject _go)
    {
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/gang_consumable/id/" + itemID, null, ModifyRequest, false));
        // Hidden at once so a second click cannot send another request while the first is still
        // pending.
        NGUITools.SetActive(DonateButton, false);
    }

    public void Init(string team, string message, string id, TribeChatHandler handler)
    {
        donationPlayer = team;
        itemID = id;
        StartCoroutine(init(handler));
    }

    public void Refresh(GameObject holder, ChatItem chatItem)
    {
        Transform holderTrans = holder.transform;
        SetLabel(holderTrans, "Message", Language.Get("DONATE_MESSAGE", "Text"));
        SetLabel(holderTrans, "Name", chatItem.sender);
        StartCoroutine(SetRole(false));

        DateTime sent = NetworkManager.UnixTimeStampToDateTime(chatItem.date);
        // Time elapsed since sending. For example, a message sent 90 seconds ago gives a 90-second
        // TimeSpan for the Timestamp label.
        TimeSpan timeLeft = NetworkManager.GetCurrentUTCTime() - sent;
        StringBuilder timeLeftSB = new StringBuilder();
        ToolKit.TimeLeftToString(timeLeft, ref timeLeftSB);

        SetLabel(holderTrans, "Timestamp", timeLeftSB.ToString());
    }

    IEnumerator init(TribeChatHandler handler)
    {
        // Assigned before the first yield, so it is already set by the time Init returns.
        chatHolder = handler;
        while (!handler.AreDonationsLoaded()) yield return new WaitForSeconds(.5f);

        handler.GetDonation(itemID, delegate(TribeChatHandler.DonationRequest currentDonation)
        {
            if (DonateButton)
            {
                bool donated = currentDonation.HasPlayerDonated(GameManager.Instance.GetPlayerId());

                // The player may donate only when the request is not full, was not sent by them,
                // and has no donation from them yet. DonatedLabel is shown exactly when they have
                // already donated.
                bool active = (!currentDonation.IsFull() && !currentDonation.IsSentBy(GameManager.Instance.GetPlayerId()) && !donated);
                NGUITools.SetActive(DonateButton, active);
                NGUITools.SetActive(DonatedLabel.gameObject, donated);
                if (active)
                {
                    UIEventListener.Get(DonateButton).onClick += OnItem;
                }
            }
        });
    }

    public IEnumerator SetRole(bool _reload)
    {
        if (_reload)
        {
            chatHolder.LoadRoles();
        }
        RankLabel.text = string.Empty;
        // Without a handler or label the coroutine ends and the rank stays empty. Otherwise it
        // checks every frame until the roles are loaded.
        if (!chatHolder || !RankLabel) yield break;
        while (!chatHolder.AreRolesLoaded()) yield return null;
        string tRole = chatHolder.GetRole(donationPlayer).ToString();
        string playerRole = tRole != string.Empty ? Language.Get(tRole, "Text") : string.Empty;

        // An UNKNOWN requester role also hides the donate button, even if init had shown it.
        if (tRole != "UNKNOWN")
        {
            RankLabel.text = playerRole;
        }
        else
        {
            NGUITools.SetActive(DonateButton, false);
        }
        // Members get a light blue rank, about (0.56, 0.89, 1); every other role gets yellow.
        if (tRole == "MEMBER")
        {
            RankLabel.color = new Color(142f / 255f, 227f / 255f, 1f);
        }
        else
        {
            RankLabel.color = new Color(255f / 255f, 230f / 255f, 83f / 255f);
        }
    }

    private void SetLabel(Transform _parent, string _child, string _label)
    {
        Transform child = _parent.FindChild(_child);
        UILabel lbl = (child == null) ? null : child.GetComponent<UILabel>();
        if (lbl)
        {
            lbl.text = _label;
        }
    }

    void ModifyRequest(string _result)
    {
        // The response is parsed as the updated request. A full request shows an error message;
        // otherwise the donation screen opens for this item and requester.
        TribeChatHandler.DonationRequest updatedDonation = new TribeChatHandler.DonationRequest(new JSONObject(_result));
        if (updatedDonation.IsFull())
        {
            string errorMessage = Language.Get("REQUEST_ERROR_4", "Text");
            GUIManager.Instance.ShowImportantMessage(errorMessage);

        }
        else
        {
            GUIManager.Instance.ShowConsumableDonation(itemID, donationPlayer);
        }
    }
}
