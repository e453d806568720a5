/*
 * Drives the send-gift item shown while visiting a friend's stronghold. On enable the item starts
 * disabled and asks the server whether a gift to the level owner is allowed. An "available" answer
 * of "1" sets the amount to 1 and enables it. Activating it opens SendGiftDialog and subscribes
 * OnGiftSent once the dialog exists. A sent gift zeroes the amount and locks the item. OnDisable
 * unsubscribes and cancels any pending request.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class GiftBarrelItem : Item
{
    /// <summary>
    /// Holds the pending availability request so OnDisable can cancel it. -1 means no request is
    /// pending.
    /// </summary>
    private int dailyGiftRequestID = -1;

    protected override void Awake()
    {
        m_Amount = 0;
        base.Awake();
    }

    protected override void OnEnable()
    {
        IsActive = false;
        SetEnabled(false, false);

        if (GameManager.Instance.CurrentLevel != null)
        {
            if (GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
            {
                // Asks about sending from the local player to the owner of the visited level.
                string url = string.Format("/cangift/{0}?recipient={1}", GameManager.Instance.GetPlayerId(), GameManager.Instance.CurrentLevel.PlayerId);

                dailyGiftRequestID = NetworkManager.Instance.BeginNetworkRequest(
                    new NetworkRequest(url, null, ProcessDailyGiftAvailabilityResponse));
            }
        }
    }

    public override void OnPress(bool isDown)
    {
        base.OnPress(isDown);

        if (m_Amount <= 0)
        {
            SetSelected(false);
        }
    }

    private void OnGiftSent(string data)
    {
        //gift sent
        m_Amount = 0;
        IsActive = true;
        SetEnabled(false, false);

        SendGiftDialog dialog = GUIManager.Instance.GetComponentInChildren<SendGiftDialog>();
        if (dialog)
        {
            dialog.OnGiftSent -= OnGiftSent;
        }
    }

    public void ResetAmount()
    {
        m_Amount = 1;
        SetEnabled(true);
    }

    private void ProcessDailyGiftAvailabilityResponse(string data)
    {
        // Unity's overloaded == makes this true once the item is destroyed, so a late reply is
        // ignored.
        if (this == null) { return; }

        dailyGiftRequestID = -1;
        JSONObject json = new JSONObject(data);
        if (json)
        {
            if (json.HasField("available"))
            {
                // Any other value, a missing field or unparsable data leaves the amount at 0 and
                // the item disabled.
                if (json["available"].str == "1")
                {
                    m_Amount = 1;
                    SetEnabled(true);
                }
            }
        }
    }

    override public void OnActivate()
    {
        // A zero amount means no gift is available today, whether the server refused or one was
        // already sent.
        if (m_Amount <= 0)
        {
            string message = Language.Get("TREASURE_CHEST_ONE_PER_DAY", "Text");
            GUIManager.Instance.ShowImportantMessage(message);
            return;
        }

        // IsActive is set only by OnGiftSent, so after a send the dialog no longer opens until
        // OnEnable or OnDisable clear it.
        if (TouchManager.Instance != null && !IsActive)
        {
            GUIManager.Instance.ShowSendGiftDialog(GameManager.Instance.CurrentLevel.PlayerId);
            StartCoroutine(UpdateDialog());

            SetSelected(false);
        }

        base.OnActivate();
        PirateEventCreator.HowPlayerEndedHere = PirateEventCreator.VisitSource.Unknown;
    }

    IEnumerator UpdateDialog()
    {
        // The dialog may not exist yet in the frame it was requested, so this polls each frame
        // until it appears.
        SendGiftDialog dialog = GUIManager.Instance.GetComponentInChildren<SendGiftDialog>();

        while (!dialog)
        {
            yield return null;
            dialog = GUIManager.Instance.GetComponentInChildren<SendGiftDialog>();
        }
        if (dialog)
        {
            dialog.OnGiftSent += OnGiftSent;
        }
    }


    public void OnDisable()
    {
        SendGiftDialog dialog = GUIManager.Instance.GetComponentInChildren<SendGiftDialog>();
        if (dialog)
        {
            dialog.OnGiftSent -= OnGiftSent;
        }

        IsActive = false;

        if (dailyGiftRequestID != -1)
        {
            if (NetworkManager.Instance)
            {
                NetworkManager.Instance.CancelNetworkRequest(dailyGiftRequestID);
            }
        }

        dailyGiftRequestID = -1;
    }
}
