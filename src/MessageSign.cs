/*
 * Drives the panel for a gift sign building that lets its owner write a message or lets a visitor
 * read one. Start finds the building through the open BuildingPanel, decides whether the local
 * player is the sender (no stored author, or the player is the author), and InitUI shows the
 * matching buttons and text. A sign still flagged as just created when the panel is cancelled or
 * destroyed is removed and its gift sign count refunded. Placing clears that flag first, so
 * OnDestroy then leaves the building alone.
 */
using UnityEngine;

public class MessageSign : MonoBehaviour
{
	public UIInput m_MessageInput;
	public UILabel m_MessageLabel;
	public UILabel m_AuthorLabel;
	public GameObject m_VisitButton;

	public GameObject m_DeleteButton;

	private string _author;

	public GameObject m_ReceiverButtons;

	public GameObject m_SenderButtons;
	
	private bool _isSender;
	/// <summary>
	/// True only for a sender whose building has no stored author yet, meaning the sign was placed
	/// but its message never confirmed.
	/// </summary>
	private bool _justCreated;

	private Building _parentBuilding;

	public Building ParentBuilding
	{
		get { return _parentBuilding; }
		set
		{
			if(_parentBuilding != value)
			{
				_parentBuilding = value;
			}
		}
	}

	private void Start()
	{
		if(!GUIManager.Instance)
		{
			return;
		}
		
		var curPanel = GUIManager.Instance.GetCurrentInGameWindow();
		if(curPanel == null)
		{
			return;
		}
		
		var panelData = curPanel.GetComponent<BuildingPanel>();
		if(panelData)
		{
			ParentBuilding = panelData.ParentBuilding;
		}
		
		if(ParentBuilding)
		{
			// An empty author means a freshly placed sign, so whoever opens it becomes the sender.
			_isSender = string.IsNullOrEmpty(ParentBuilding.Data.messageAuthor) || ParentBuilding.Data.messageAuthor == GameManager.Instance.GetPlayerId();
			InitUI();
		}
	}


	/// <summary>
	/// Closing the panel any other way than Place still undoes an unconfirmed sign.
	/// </summary>
	private void OnDestroy()
	{
		if (_justCreated)
		{
			DestroyMessage();
		}
	}

	private void InitUI()
    {
        if (ParentBuilding == null)
        {
			return;
		}

        NGUITools.SetActive(m_ReceiverButtons, !_isSender);
	    NGUITools.SetActive(m_SenderButtons, _isSender);
		// Only the sender can click into the input to edit it.
		if (m_MessageInput != null)
		    m_MessageInput.GetComponent<Collider>().enabled = _isSender;

		if (!_isSender)
		{
			if (m_MessageLabel != null) 
				m_MessageLabel.text = ParentBuilding.Data.messageText;

			if (m_AuthorLabel != null)
				m_AuthorLabel.text = ParentBuilding.Data.messageAuthorName;
			
			_author = ParentBuilding.Data.messageAuthor;
			SetVisitButton(_author, ParentBuilding.Data.messageAuthorName);
			
			if (m_DeleteButton != null)
			{
				// Visitors can remove someone else's sign only in a player stronghold level.
				NGUITools.SetActive(m_DeleteButton, GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD);
			}
		}
        else
        {
	        if (m_MessageInput != null)
	        {
		        if (ParentBuilding.Data.messageText == string.Empty)
		        {
			        // Prefills with the level's player name minus the localized friend suffix,
			        // e.g. "Ann (Friend)" becomes "Ann!".
			        m_MessageInput.value = GameManager.Instance.CurrentLevel.PlayerName.Replace(" (" + Language.Get("FRIEND_TEXT", "Text") + ")", string.Empty) + "!";
		        }
		        else
		        {
			        m_MessageInput.value = ParentBuilding.Data.messageText;
		        }
	        }

	        if (m_AuthorLabel != null)
		        m_AuthorLabel.text = GameManager.Instance.GetPlayerName();

	        _author = GameManager.Instance.GetPlayerId();
			_justCreated = string.IsNullOrEmpty(ParentBuilding.Data.messageAuthor);
        }
    }

    internal void SetVisitButton(string author, string name)
    {
		if (m_VisitButton)
		{
			var visitBtn = m_VisitButton.GetComponent<LoadFriendStronghold>();
			if (visitBtn)
			{
				visitBtn.SetData(author, name, false, "Stronghold_Var_01");
			}
		}
    }

    public void OnPlaceClicked()
    {
	    if (_isSender && ParentBuilding != null)
		{
			// Stores the label's text, not the input's value, together with the local player as
			// author name and id.
			ParentBuilding.Data.messageText = m_MessageLabel.text;
			ParentBuilding.Data.messageAuthorName = GameManager.Instance.GetPlayerName();
			ParentBuilding.Data.messageAuthor = GameManager.Instance.GetPlayerId();

			ParentBuilding.UpdateData(true, false);
		}

		// Cleared before ClosePanel so OnDestroy does not delete the just placed sign.
		_justCreated = false;
		ClosePanel();
    }

    public void OnCancelClicked()
    {
        if (_isSender && _justCreated)
        {
	        DestroyMessage();
        }

        ClosePanel();
    }

    public void OnEditClicked()
    {
	    if (_isSender)
	    {
		    if (m_MessageInput != null)
		    {
			    m_MessageInput.isSelected = true;
		    }
	    }
    }

	public void OnOKClicked()
	{
		ClosePanel();
	}

	public void OnDeleteClicked()
	{
		// Outside a player stronghold this does nothing, not even close the panel.
		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
		{
			return;
		}

		// A sender's delete only closes the panel.
		if (!_isSender)
		{
			DestroyMessage();         
		}

		ClosePanel();
	}

	private void ClosePanel()
    {
		GUIManager.Instance.HideCurrentInGamePanel();
		BuildingManager.Instance.activeBuilding = null;
	}

	private void DestroyMessage()
	{
		// Refunds one sign, e.g. a count of 1 after placing returns to 2, and pushes it to the
		// item that placed it. Clearing the flag stops OnDestroy from refunding a second time.
		if (_isSender && _justCreated)
		{
			GameManager.Instance.SetGiftSignAmount(GameManager.Instance.GetGiftSignAmount() + 1);

			if (ParentBuilding != null && ((BuildingGiftSign)ParentBuilding).m_Item != null)
			{
				((BuildingGiftSign) ParentBuilding).m_Item.SetAmount(GameManager.Instance.GetGiftSignAmount());
			}

			_justCreated = false;
		}

		// The building is destroyed whether or not a refund happened.
		if (ParentBuilding != null)
		{
			BuildingManager.Instance.DestroyBuilding(ParentBuilding);
		}
	}
}
