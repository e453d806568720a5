/*
 * Drives one row in a tribe panel that can show a player entry, a join application, an invitation
 * or an accepted state, and forwards its button clicks to a BaseTribePanel. The owner sets
 * PlayerId, ParentPanel and, for invitations, TribeId, then calls OnPlayer, OnApplication,
 * OnInvite or OnAccept to pick which info group is visible. Click handlers are attached in Awake
 * and detached in OnDestroy, which also raises GameManager.onTribeRequestsChanged so listeners can
 * react when the row goes away.
 */
using UnityEngine;

public class TribeApplicationPanel : MonoBehaviour
{
    public GameObject allowButton;
    public GameObject moreButton;
    public GameObject rejectButton;
    public GameObject cancelButton;
    public GameObject joinButton;
    public GameObject rejectJoinButton;
    public GameObject okButton;
    public GameObject playerInfo;
    public GameObject otherInfo;
    public GameObject inviteInfo;
    public GameObject acceptInfo;
    public UISprite joinSprite;
    public UISprite allowSprite;
    public UILabel NameLabel;
    public UILabel LevelLabel;
    public UILabel GloryLabel;
    /// <summary>
    /// Sent with every click forwarded to ParentPanel; it stays null until the owner assigns
    /// PlayerId, and no handler checks it first.
    /// </summary>
    string playerId;
    internal string applicationId = string.Empty;
    /// <summary>
    /// The tribe whose invitation the row shows.
    /// </summary>
    internal string TribeId;
    public string PlayerId
    {
        get { return playerId; }
        set
        {
            playerId = value;
        }
    }

    /// <summary>
    /// Receiver of all forwarded clicks; while it is unset, every handler returns without acting.
    /// </summary>
    BaseTribePanel parentPanel;
    public BaseTribePanel ParentPanel
    {
        get { return parentPanel; }
        set
        {
            parentPanel = value;
        }
    }

    /// <summary>
    /// Removes exactly the handlers Awake added, skipping buttons that were never assigned. It then
    /// raises onTribeRequestsChanged, but only when GameManager has an instance and the event has
    /// at least one subscriber.
    /// </summary>
    void OnDestroy()
    {
        if (allowButton)
        {
            UIEventListener.Get(allowButton).onClick -= OnAllow;
        }
        if (moreButton)
        {
            UIEventListener.Get(moreButton).onClick -= OnMore;
        }
        if (rejectButton)
        {
            UIEventListener.Get(rejectButton).onClick -= OnReject;
        }
        if (cancelButton)
        {
            UIEventListener.Get(cancelButton).onClick -= OnCancel;
        }
        if (okButton)
        {
            UIEventListener.Get(okButton).onClick -= OnOK;
        }
        if (joinButton)
        {
            UIEventListener.Get(joinButton).onClick -= OnJoin;
        }
        if (rejectJoinButton)
        {
            UIEventListener.Get(rejectJoinButton).onClick -= OnRejectJoin;
        }

        if (GameManager.Instance != null)
        {
            if (GameManager.onTribeRequestsChanged != null) GameManager.onTribeRequestsChanged();
        }
    }

    /// <summary>
    /// Each button field is optional, so only the buttons assigned in the inspector get a click
    /// handler.
    /// </summary>
    void Awake()
    {
        if (allowButton)
        {
            UIEventListener.Get(allowButton).onClick += OnAllow;
        }
        if (moreButton)
        {
            UIEventListener.Get(moreButton).onClick += OnMore;
        }
        if (rejectButton)
        {
            UIEventListener.Get(rejectButton).onClick += OnReject;
        }
        if (cancelButton)
        {
            UIEventListener.Get(cancelButton).onClick += OnCancel;
        }
        if (okButton)
        {
            UIEventListener.Get(okButton).onClick += OnOK;
        }
        if (joinButton)
        {
            UIEventListener.Get(joinButton).onClick += OnJoin;
        }
        if (rejectJoinButton)
        {
            UIEventListener.Get(rejectJoinButton).onClick += OnRejectJoin;
        }
    }
    void Start()
    {
    }

    /// <summary>
    /// The handler names do not match the calls they make. For example, OK rejects the application
    /// and more opens the player's profile, so check the ParentPanel method, not the handler name,
    /// before rewiring.
    /// </summary>
    void OnOK(GameObject _go)
    {
        if (ParentPanel)
        {
            ParentPanel.RejectApplication(PlayerId, gameObject);
        }
    }
    void OnAllow(GameObject _go)
    {
        if (ParentPanel)
        {
            ParentPanel.AcceptApplication(PlayerId, gameObject);
        }
    }
    void OnJoin(GameObject _go)
    {
        if (ParentPanel)
        {
            ParentPanel.AcceptInvitation(PlayerId, gameObject);
        }
    }
    /// <summary>
    /// Invitation rows send TribeId along with PlayerId; the other handlers that change state send
    /// PlayerId and this row's GameObject.
    /// </summary>
    void OnRejectJoin(GameObject _go)
    {
        if (ParentPanel)
        {
            ParentPanel.DeclineInvitation(PlayerId, TribeId, gameObject);
        }
    }
    void OnReject(GameObject _go)
    {
        if (ParentPanel)
        {
            ParentPanel.RejectApplicant(PlayerId, gameObject);
        }
    }
    /// <summary>
    /// The only handler that does not pass the row's GameObject to the parent.
    /// </summary>
    void OnMore(GameObject _go)
    {
        if (ParentPanel)
        {
            ParentPanel.ShowPlayerProfile(PlayerId);
        }
    }
    void OnCancel(GameObject _go)
    {
        if (ParentPanel)
        {
            ParentPanel.RemoveApplication(PlayerId, gameObject);
        }
    }

    /// <summary>
    /// OnPlayer, OnApplication, OnInvite and OnAccept each activate one of the four info groups and
    /// deactivate the other three, so calling another of them switches the row's mode. Any group
    /// left unassigned is skipped.
    /// </summary>
    internal void OnPlayer()
    {
        if (playerInfo)
        {
            NGUITools.SetActive(playerInfo, true);
        }
        if (otherInfo)
        {
            NGUITools.SetActive(otherInfo, false);
        }
        if (inviteInfo)
        {
            NGUITools.SetActive(inviteInfo, false);
        }
        if (acceptInfo)
        {
            NGUITools.SetActive(acceptInfo, false);
        }
    }
    internal void OnApplication(bool _allow)
    {
        if (playerInfo)
        {
            NGUITools.SetActive(playerInfo, false);
        }
        if (otherInfo)
        {
            NGUITools.SetActive(otherInfo, true);
            // With _allow false, the allow button stays visible, but its UIButton component is
            // disabled and allowSprite is tinted grey. This only happens when otherInfo is
            // assigned, and a later call with true leaves them as they are.
            if (!_allow)
            {
                UIButton ut = allowButton.GetComponent<UIButton>();
                if (ut)
                {
                    ut.enabled = false;
                }
                allowSprite.color = Color.grey;
            }
        }
        if (inviteInfo)
        {
            NGUITools.SetActive(inviteInfo, false);
        }
        if (acceptInfo)
        {
            NGUITools.SetActive(acceptInfo, false);
        }
    }
    internal void OnInvite(bool _join)
    {
        if (playerInfo)
        {
            NGUITools.SetActive(playerInfo, false);
        }
        if (otherInfo)
        {
            NGUITools.SetActive(otherInfo, false);
        }
        if (inviteInfo)
        {
            NGUITools.SetActive(inviteInfo, true);
            // Same handling as the allow button in OnApplication: with _join false the join
            // button's UIButton is disabled and joinSprite turns grey. This only happens when
            // inviteInfo is assigned, and a later call with true does not undo it.
            if (!_join)
            {
                UIButton ut = joinButton.GetComponent<UIButton>();
                if (ut)
                {
                    ut.enabled = false;
                }
                joinSprite.color = Color.grey;
            }
        }
        if (acceptInfo)
        {
            NGUITools.SetActive(acceptInfo, false);
        }
    }
    /// <summary>
    /// The only mode that does not change any button state; it simply shows acceptInfo alone.
    /// </summary>
    internal void OnAccept()
    {
        if (playerInfo)
        {
            NGUITools.SetActive(playerInfo, false);
        }
        if (otherInfo)
        {
            NGUITools.SetActive(otherInfo, false);
        }
        if (inviteInfo)
        {
            NGUITools.SetActive(inviteInfo, false);
        }
        if (acceptInfo)
        {
            NGUITools.SetActive(acceptInfo, true);
        }
    }
}
