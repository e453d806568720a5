using UnityEngine;

/// <summary>
/// Button that asks for confirmation and then promotes a tribe member one rank through the parent
/// panel; the caller fills in the player fields before it is clicked.
/// </summary>
public class PromoteMember : MonoBehaviour {

    public BaseTribePanel ParentPanel;

    internal string Player;
    internal string TribeId;
    /// <summary>
    /// The rank the player is raised to.
    /// </summary>
    internal BaseTribePanel.TribeRole Role;
    /// <summary>
    /// Runs once the server has answered the promotion.
    /// </summary>
    internal System.Action PromoteResponse;

    private void OnClick()
    {
        string title = Language.Get("GANG_MEMBER_RANK_TITLE", "Text");
        string text = Language.Get("GANG_MEMBER_PROMOTE_TEXT", "Text") + " " + Language.Get(Role.ToString(), "Text");
        string buttonText = Language.Get("GANG_MEMBER_PROMOTE_BUTTON", "Text");

        // Without a parent panel no dialog opens, since the confirm step calls into it.
        if (ParentPanel)
            GUIManager.Instance.ShowOkDialog(title, text, buttonText, OKClicked, null);
    }

    public void OKClicked(OkDialog dialog)
    {
        ParentPanel.promoteMember(Player, "/tribes/" + TribeId, OKPromoteCallback);
        // Hidden right away so it cannot be clicked again while the request is pending.
        NGUITools.SetActive(this.gameObject, false);
    }

    private void OKPromoteCallback(string response)
    {
        if (this == null)
            return;

        if (PromoteResponse != null)
            PromoteResponse();
    }
}
