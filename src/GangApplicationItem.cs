/*
 * Drives one row in a gang list that is either an invitation the player received or an application
 * the player sent. Init fills the name and emblem from a gang JSON object and stores the gang id
 * and the owning panel; ShowInvitation or ShowPendingApproval then picks which button set shows.
 * Button clicks, wired in Awake and removed in OnDestroy, pass the player id, the gang id and this
 * row's object to the panel.
 */
using System;
using UnityEngine;

public class GangApplicationItem : MonoBehaviour 
{
	public GameObject _invitationButtons;
	public GameObject _pendingButtons;
	public GameObject _rejectButton;
	public GameObject _acceptButton;
	public GameObject _cancelButton;
	public GameObject _infoButton;
	public UILabel _gangName;
	public UILabel _description;
	public UISprite _iconEdge;
    public UISprite _iconSymbol;
    public UISprite _iconBack;

    private BaseTribePanel _tribePanelBase;
	private string _tribeIdValue;
	
	/// <summary>
	/// Only Init sets it; it stays null when the gang JSON has no _id field.
	/// </summary>
	public string _tribeId
	{
		get
		{
			return _tribeIdValue;
		}
		private set
		{
			_tribeIdValue = value;
		}
	}
	
	private void Awake() 
	{
		if (_infoButton)
		{
			UIEventListener.Get (_infoButton).onClick += OnInfoClick;
		}
		if (_cancelButton)
		{
			UIEventListener.Get (_cancelButton).onClick += OnCancelClick;
		}
		if (_rejectButton)
		{
			UIEventListener.Get (_rejectButton).onClick += OnRejectClick;
		}
		if (_acceptButton)
		{
			UIEventListener.Get (_acceptButton).onClick += OnAcceptClick;
		}
	}  

	/// <summary>
	/// Destroying the row also turns off the game manager's overlay, when a manager exists.
	/// </summary>
	private void OnDestroy()
	{
		if (_infoButton)
		{
			UIEventListener.Get (_infoButton).onClick -= OnInfoClick;
		}
		if (_cancelButton)
		{
			UIEventListener.Get (_cancelButton).onClick -= OnCancelClick;
		}
		if (_rejectButton)
		{
			UIEventListener.Get (_rejectButton).onClick -= OnRejectClick;
		}
		if (_acceptButton)
		{
			UIEventListener.Get (_acceptButton).onClick -= OnAcceptClick;
		}

		if (GameManager.Instance != null)
		{
			GameManager.Instance.DeactivateOverlay();
		}
	}
	
	public void Init (JSONObject gang, BaseTribePanel tribePanel)
	{
		if (gang.HasField("_id"))
		{
			_tribeId = gang["_id"].str;
		}		
	
		_tribePanelBase = tribePanel;
		
		if (gang.HasField("name")) 
		{
			_gangName.text = gang["name"].str;
		}
		
        // Missing fields fall back to symbol 0, a dark blue back, and a light green edge and
        // symbol.
        int symbol = 0;
        BaseTribePanel.EmblemColor primaryColor = BaseTribePanel.EmblemColor.DarkBlue;
        BaseTribePanel.EmblemColor secondaryColor = BaseTribePanel.EmblemColor.LightGreen;

        if (gang.HasField("primary_color"))
        {
            // Color names are matched ignoring case; a name that is not an EmblemColor makes
            // Enum.Parse throw.
            primaryColor = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), gang["primary_color"].str, true);
        }
        if(gang.HasField("secondary_color"))
        {
            secondaryColor = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), gang["secondary_color"].str, true);
        }
		if (gang.HasField ("symbol")) 
		{
			// The numeric symbol is truncated to an int and becomes the sprite suffix, so 3 gives
			// Emblem_symbol_3.
			symbol = (int) gang ["symbol"].n;
		}

        _iconBack.color = BaseTribePanel.EnumToColor(primaryColor);
        _iconEdge.color = _iconSymbol.color = BaseTribePanel.EnumToColor(secondaryColor);
        _iconSymbol.spriteName = "Emblem_symbol_" + symbol;
	}

    public void ShowInvitation()
    {
        NGUITools.SetActive(_pendingButtons, false);
        NGUITools.SetActive(_invitationButtons, true);
        // The info button moves to x 350 beside the invitation buttons, and to 525 in the pending
        // layout.
        _infoButton.transform.localPosition = new Vector3(350, 0, 0);
        _description.text = Language.Get("UI_LABEL_INVITATION_WAITING");
    }

    public void ShowPendingApproval()
    {
        NGUITools.SetActive(_invitationButtons, false);
        NGUITools.SetActive(_pendingButtons, true);
        _infoButton.transform.localPosition = new Vector3(525, 0, 0);
        _description.text = Language.Get("UI_LABEL_PENDING_APPROVAL");
    }
	
	private void OnInfoClick (GameObject btn)
	{
		UIPanel panel = GUIManager.Instance.ShowProfile(_tribeId, PanelContainer.ContainerID.GANGPROFILE);
	}
	
	/// <summary>
	/// Click handlers do nothing until Init has supplied a panel; the panel receives this row's
	/// GameObject with each request.
	/// </summary>
	private void OnCancelClick (GameObject btn)
	{
		if (_tribePanelBase)
		{
			_tribePanelBase.RejectApplication(GameManager.Instance.GetPlayerId(), _tribeId, this.gameObject);
		}
	}
	
	private void OnRejectClick (GameObject btn)
	{
		if (_tribePanelBase)
		{
			_tribePanelBase.DeclineInvitation(GameManager.Instance.GetPlayerId(), _tribeId, this.gameObject);
		}
	}
	
	private void OnAcceptClick (GameObject btn)
	{
		if (_tribePanelBase)
		{
			_tribePanelBase.AcceptInvitation(GameManager.Instance.GetPlayerId(), _tribeId, this.gameObject);
		}
	}
}
