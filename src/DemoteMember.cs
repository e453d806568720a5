/*
 * Asks for confirmation before demoting a tribe member, then sends the demotion through the parent
 * panel. OnClick opens an OK dialog that names the player. OKClicked posts the request for
 * PlayerID on the tribe path and hides this control. The reply callback then runs DemoteAction.
 */
using UnityEngine;

public class DemoteMember : MonoBehaviour {

    public BaseTribePanel ParentPanel;

    internal string PlayerID;
    internal string MjPlayerID;
    internal string PlayerName;
    internal System.Action DemoteAction;
    internal string TribeId;
    /// <summary>
    /// The role the player is put down to.
    /// </summary>
    internal string LowerRole;

    private void OnClick()
    {
        string title = Language.Get("GANG_MEMBER_RANK_TITLE", "Text");
        string text = Language.Get("GANG_MEMBER_DEMOTE_TEXT", "Text") + " " + PlayerName;
        string buttonText = Language.Get("GANG_MEMBER_DEMOTE_BUTTON", "Text");

        // Without a parent panel no dialog opens, because OKClicked needs the panel to send the
        // request.
        if (ParentPanel)
            GUIManager.Instance.ShowOkDialog(title, text, buttonText, OKClicked, null);

    }

    public void OKClicked(OkDialog dialog)
    {
        ParentPanel.demoteMember(PlayerID, "/tribes/" + TribeId, OKDemoteCallback);
        NGUITools.SetActive(this.gameObject, false);
    }

    private void OKDemoteCallback(string response)
    {
        // Unity's overloaded equality makes this true once the component has been destroyed, so a
        // reply that arrives after the control is gone does nothing.
        if (this == null)
            return;

        if (DemoteAction != null)
            DemoteAction();
    }
}
