/*
 * Button that revives a dead leader for skulls. Update recomputes the price every frame from the
 * leader's remaining respawn time and shows it on the PriceLbl child, or a bouncing free label
 * when the price is under one skull. A click charges the price, respawns the leader selected in
 * the leader shop tab and hides the button.
 */
using System;
using System.Linq;
using UnityEngine;

public class ReviveLeaderButton : MonoBehaviour {
    public GameObject backgroundImage;

    private UILabel _label;
    void Awake()
    {
        UIPlaySound uiSound = base.GetComponent<UIPlaySound>();
        if (uiSound != null)
            uiSound.audioClip = Instantiate(Resources.Load("SFX/instant_finish")) as AudioClip;

        var priceLblTransform = transform.FindChild("PriceLbl");
        _label = priceLblTransform != null ? priceLblTransform.GetComponent<UILabel>() : null;
    }

    void Update () 
    {
        if (_label)
        {
            // Prices the leader selected in the shop tab when that tab exists, otherwise the
            // current leader.
            TimeSpan timeLeft = LeaderManager.Instance.LeaderTimespanToRespawn(LeaderShopLeaderTab.instance == null ? LeaderManager.Instance.Leader : LeaderShopLeaderTab.instance.selectedLeader);

            double timeLeftInMinutes = timeLeft.TotalMinutes;
            bool useTimeToObtainSkulls = false;

            // Converted back to seconds for ResourceToSkulls; RequestRevive passes TotalSeconds
            // directly for the same duration.
            double timeLeftInSeconds = timeLeftInMinutes * 60.0;

            // useTimeToObtainSkulls is always false, so the TIME conversion is always used.
            NetworkManager.ResourceToSkullsType resourceTypeToSkulls = useTimeToObtainSkulls ? NetworkManager.ResourceToSkullsType.COUNTRY_COINS : NetworkManager.ResourceToSkullsType.TIME;
            int price = NetworkManager.Instance.ResourceToSkulls(resourceTypeToSkulls, timeLeftInSeconds);
            if (price < 1)
            {
                _label.text = Language.Get("LEADER_SELECT_FREE", "Text");
                // Checked so the tween is added only once, not every frame while the price stays
                // free.
                if (_label.gameObject.GetComponent<TweenScale>() == null)
                {
                    TweenScale tween = _label.gameObject.AddComponent<TweenScale>();
                    tween.from = new Vector3(1, 1, 1);
                    tween.to = new Vector3(1.25f, 1.25f, 1.25f);
                    tween.duration = 1.0f;
                    tween.style = UITweener.Style.PingPong;
                    tween.method = UITweener.Method.BounceOut;
                    tween.ResetToBeginning();
                    tween.enabled = true;
                    tween.PlayForward();
                }
            }
            else
            {
                _label.text = price.ToString();
            }
        }
    }

    void OnClick()
    {
        RequestRevive();
    }

    /// <summary>
    /// Revives the leader shown in the leader shop tab at once, for the skull price the button
    /// shows (free under one skull); when the player is short of skulls the not-enough-skulls
    /// dialog shows what is missing and nothing changes. Only while the leader shop tab exists.
    /// </summary>
    void RequestRevive()
    {
        if (LeaderShopLeaderTab.instance == null)
            return;

        UnitTypes leader = LeaderShopLeaderTab.instance.selectedLeader;
        int price = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME, LeaderManager.Instance.LeaderTimespanToRespawn(leader).TotalSeconds);
        // For example, with 3 skulls and a price of 10, the dialog is shown with 7 and nothing is
        // spent.
        if (GameManager.Instance.GetSkullAmount() < price)
        {
            GUIManager.Instance.ShowNotEnoughSkullsDialog(price - GameManager.Instance.GetSkullAmount());
            return;
        }
        // A zero price spends nothing, but the leader is still respawned.
        if (price > 0)
            GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - price);
        LeaderManager.Instance.RespawnLeader(leader, 0);

        // Deactivating the object also stops its per-frame Update.
        NGUITools.SetActive(this.gameObject, false);
    }
}
