using UnityEngine;

/// <summary>
/// Button that asks for confirmation and then kicks a member out of the tribe through the parent
/// panel; the caller fills in the player fields before it is clicked.
/// </summary>
public class KickMember : MonoBehaviour {

    public BaseTribePanel ParentPanel;

    internal string Player;
    internal string TribeId;
    /// <summary>
    /// Runs once the server has answered the kick.
    /// </summary>
    internal System.Action KickResponse;

    private void OnClick()
    {
        string title = Language.Get("GANG_MEMBER_RANK_TITLE", "Text");
        string text = Language.Get("GANG_MEMBER_KICK_TEXT", "Text");
        string buttonText = Language.Get("GANG_MEMBER_KICK_BUTTON", "Text");

        // Without a parent panel no dialog opens, since the confirm step calls into it.
        if (ParentPanel)
            GUIManager.Instance.ShowOkDialog(title, text, buttonText, OKClicked, null);
    }

    public void OKClicked(OkDialog dialog)
    {
        ParentPanel.kickMember(Player, "/tribes/" + TribeId, OKKickCallback);
        // Hidden right away so it cannot be clicked again while the request is pending.
        NGUITools.SetActive(this.gameObject, false);
    }

    private void OKKickCallback(string response)
    {
        if (this == null)
            return;

        if (KickResponse != null)
            KickResponse();
    }
}
