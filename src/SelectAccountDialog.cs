/*
 * Dialog asking whether to attach a social account to the player: Awake sets social ownership to
 * 0, accepting adds a non-empty SocialId, and declining sets ownership to 1, closes the dialog and
 * declines SocialId.
 */
using UnityEngine;

public class SelectAccountDialog : MonoBehaviour {
    public static SelectAccountDialog instance;

    public UILabel m_Title;
    public UILabel m_Message;
    public UILabel m_AcceptLabel;
    public UILabel m_DeclineLabel;
    public string SocialId;

	void Awake () {
        instance = this;

        GameManager.Instance.SetSocialOwnership(0);
	}

    void OnDisable()
    {
        instance = null;
    }

    public void AcceptAccount()
    {
        if (!string.IsNullOrEmpty(SocialId))
        {
            GameManager.Instance.AddSocialIdToPlayer(SocialId);
        }
    }

    public void DeclineAccount()
    {
        GameManager.Instance.SetSocialOwnership(1);
        Destroy(gameObject);
        GameManager.Instance.DeclineSocialAccount(SocialId);
    }
}
