/*
 * A click sets a flag, or shows an error when email friend requests are disabled, and the next
 * Update opens an OK dialog. Confirming exits the parent subpanel and clears ParentPanel, so later
 * clicks open nothing.
 */
using System;
using UnityEngine;

public class InviteMessage : MonoBehaviour
{
	public BaseTribePanel ParentPanel;

	public string PlayerId;

	public string TribeId;

	public string title;

	public string btnText;

	public string text;

	private bool ready;

	public InviteMessage()
	{
	}

	private void OnClick()
	{
		if (!NetworkManager.EmailFriendRequestsEnabled)
		{
			string str = Language.Get("ERROR_DISABLED", "Errors");
			GUIManager.Instance.ShowImportantMessage(str);
		}
		else
		{
			this.ready = true;
		}
	}

	public void OKClicked(OkDialog dialog)
	{
		if (this.ParentPanel)
		{
			this.ParentPanel.ExitSubpanel(null);
		}
		this.ParentPanel = null;
	}

	private void Update()
	{
		if (this.ParentPanel && this.ready)
		{
			GUIManager.Instance.ShowOkDialog(this.title, this.text, this.btnText, new Action<OkDialog>(this.OKClicked), null, 4);
			this.ready = false;
		}
	}
}
