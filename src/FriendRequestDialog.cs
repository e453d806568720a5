using UnityEngine;
using System;

/// <summary>
/// Runs a dialog for writing a friend request message to another player. Init shows a rudder
/// placeholder, hides the contents and requests the player's data. OnWebViewCompleted fills the
/// labels and, when the player has a tribe, requests it for the emblem and gang name.
/// OnWebViewLoaded reveals the contents once the needed data is in: player data alone for a
/// stranger, player and gang data otherwise. OkClicked filters the message, blocks bad words and
/// passes the rest to ok; every closing path clears GUIManager.dialogOpen and destroys the dialog.
/// </summary>
public class FriendRequestDialog : MonoBehaviour 
{
    public UILabel              titleTextLabel;
    public UILabel              charCountLabel;
    public UILabel              NotorityLabel;
    public UILabel              levelLabel;
    public UILabel              playerNameLabel;
    public UILabel              gangNameLabel;
    public UIInput              messageInput;
    public UILabel              messageLabel;
    /// <summary>
    /// Copied into messageInput in Init; the counter label shows this limit minus messageLength.
    /// </summary>
    public int                  characterLimit = 160;

    public GameObject           contentsObject;


    /// <summary>
    /// Receives the filtered message from OkClicked, or an empty string when there is no input
    /// label.
    /// </summary>
    internal Action<string>     ok;
    /// <summary>
    /// Invoked only by CancelClicked; CloseClicked on its own closes without calling it.
    /// </summary>
    internal Action             cancel;

	public UISprite				playerClanEdge;
	public UISprite				playerClanSymbol;
	public UISprite				playerClanBGCenter;
    public UILabel              playerNameHeader;

    public DisplayRudder        mainRudderScript;           // メインルーダー（帰り先）
    public GameObject           mainRudderPosition;         // メインルーダー表示位置

    /// <summary>
    /// Stops the rudder from being initialized twice when Init runs again on the same dialog.
    /// </summary>
    private bool                _rudderInitialized = false; // ルーダー初期化済み
    private bool                _playerInfoFetched = false; // プレイヤー情報取得済み
    private bool                _gangInfoFetched = false;   // ギャング情報取得済み

    private string              userID = string.Empty;
    private string              tribeId = string.Empty;
    private bool                strangerRequest = true;     // 申請者種別(true=非フレンド、false=フレンド)

    /// <summary>
    /// Length of the emoji-stripped label text, recomputed on each input change. OkClicked reads
    /// the text only when this is above zero.
    /// </summary>
    private int                 messageLength;

    /// <summary>
    /// Shows the contents only when every required flag is set. Example: a non-stranger with player
    /// data but a pending tribe request keeps waiting until the tribe callback sets
    /// _gangInfoFetched and calls this again.
    /// </summary>
    private void OnWebViewLoaded()
    {
        if (( strangerRequest && _playerInfoFetched ) || ( !strangerRequest && _playerInfoFetched && _gangInfoFetched ))
        {
            ToggleMainRudderDisplay(false);
            NGUITools.SetActive(contentsObject, true);
        }
    }

    // ルーダー表示非表示
    internal void ToggleMainRudderDisplay(bool sw)
    {
        // 描画元が存在する場合
        if (null != mainRudderScript)
        {
            mainRudderScript.SetActive(sw);
        }
    }

    /// <summary>
    /// The rudder is anchored at mainRudderPosition when it is set, and at this dialog's own object
    /// otherwise.
    /// </summary>
    internal void Init(bool isStranger, string titleText, string messageText, string requestorId)
    {
        if (null != mainRudderScript && false == _rudderInitialized)
        {
            if (null != mainRudderPosition)
            {
                mainRudderScript.Init(mainRudderPosition);
            }
            else
            {
                mainRudderScript.Init(this.gameObject);
            }
            _rudderInitialized = true;
        }

        // The rudder stays visible and the contents stay hidden until OnWebViewLoaded swaps them.
        ToggleMainRudderDisplay(true);

        NGUITools.SetActive(contentsObject, false);

        strangerRequest = isStranger;

        // The remaining-character counter is hidden for requests from friends.
        if (!strangerRequest)
        {
            if (charCountLabel != null && charCountLabel.gameObject != null)
            {
                NGUITools.SetActive(charCountLabel.gameObject, false);
            }
        }

        if (titleTextLabel)
        {
            titleTextLabel.text = titleText;
        }

        if (messageLabel != null)
        {
            messageLabel.text = messageText;
        }

        // Strangers start with the localized no-gang text, which a tribe response can overwrite
        // later.
        if (gangNameLabel != null && strangerRequest)
        {
            gangNameLabel.text = Language.Get("NO_GANG", "Text");
        }

        userID = requestorId;

        // Disables any collider and UIInput on the dialog's own object, leaving messageInput as
        // the input field.
        BoxCollider collider = GetComponent<BoxCollider>();

        if (collider)
        {
            collider.enabled = false;
        }

        UIInput input = GetComponent<UIInput>();

        if (input)
        {
            input.enabled = false;
        }

        if (messageInput != null)
        {
            messageInput.characterLimit = characterLimit;
            EventDelegate.Add(messageInput.onChange, OnInputChange);
        }

        //get requesting player info
        NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(userID, true, OnWebViewCompleted));
    }

    /// <summary>
    /// These helpers return 0 or an empty string when the key is missing.
    /// </summary>
    protected int GetInt(JSONObject json, string key)
    {
        return json[key] == null ? 0 : (int)json[key].n;
    }

    protected string GetString(JSONObject json, string key)
    {
        return json[key] == null ? string.Empty : json[key].str;
    }

    private void OnWebViewCompleted(string json)
    {
        // Stops if the dialog was destroyed while the request was pending.
        if (this == null)
        {
            return;
        }

        JSONObject jsonPlayer = new JSONObject(json);
        if (jsonPlayer == null)
        {
            return;
        }

        PlayerInfo playerInfo = new PlayerInfo(userID, jsonPlayer);
        
        if (NotorityLabel != null)
        {
            NotorityLabel.text = playerInfo.notoriety.ToString();
        }
        
        if (playerNameLabel != null)
        {
            string nameText;
            // For strangers the name is prefixed with the localized UI_LABEL_TO text and a colon.
            if (strangerRequest)
            {
                nameText = Language.Get("UI_LABEL_TO", "Text") + ": " + playerInfo.name;
            }
            else
            {
                nameText = playerInfo.name;
            }
            playerNameLabel.text = nameText;
        }
        
        if (levelLabel != null)
        {
            // The {X} in the localized level text becomes the xplevel field, or 0 when it is
            // absent.
            string levelText = Language.Get("UI_LVL", "Text").Replace("{X}", GetInt(jsonPlayer, "xplevel").ToString());
            levelLabel.text = levelText;
        }
        
        tribeId = playerInfo.tribe;

		// With no tribe, or no NetworkManager to ask, there is no gang data to wait for, so the
		// flag is set at once.
		if (tribeId != string.Empty)
		{
			if (NetworkManager.Instance != null)
			{
                NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(tribeId, true, (string result) =>
                {
                    if (this == null)
                    {
                        return;
                    }
                    JSONObject jsonTribe = new JSONObject(result);
                    if (jsonTribe == null)
                    {
                        return;
                    }
                    BaseTribePanel.EmblemColor ePrimaryColor = BaseTribePanel.EmblemColor.DarkBlue;
                    BaseTribePanel.EmblemColor eSecondaryColor = BaseTribePanel.EmblemColor.LightGreen;
                    int nSymbol = 1;
                    if (jsonTribe.HasField("primary_color"))
                    {
                        ePrimaryColor = (BaseTribePanel.EmblemColor)System.Enum.Parse(typeof(BaseTribePanel.EmblemColor), jsonTribe["primary_color"].str, true);
                    }
                    if (jsonTribe.HasField("secondary_color"))
                    {
                        eSecondaryColor = (BaseTribePanel.EmblemColor)System.Enum.Parse(typeof(BaseTribePanel.EmblemColor), jsonTribe["secondary_color"].str, true);
                    }
                    if (jsonTribe.HasField("symbol"))
                    {
                        nSymbol = (int)jsonTribe["symbol"].n;
                    }
                    if (playerClanBGCenter != null)
                    {
                        playerClanBGCenter.color = BaseTribePanel.EnumToColor(ePrimaryColor);
                    }
                    if (playerClanEdge != null && playerClanSymbol != null)
                    {
                        playerClanSymbol.color = playerClanEdge.color = BaseTribePanel.EnumToColor(eSecondaryColor);
                    }
                    if (playerClanSymbol != null)
                    {
                        playerClanSymbol.spriteName = "Emblem_symbol_" + nSymbol;
                    }
                    if (gangNameLabel != null)
                    {
                        gangNameLabel.text = GetString(jsonTribe, "name");
                    }
                    // After the gang label and emblem are filled, the reveal check runs again from
                    // the callback.
                    _gangInfoFetched = true;
                    OnWebViewLoaded();
                }));
            }
			else
			{
				_gangInfoFetched = true;
			}
		}
		else
		{
			_gangInfoFetched = true;
		}
        // Set after all player labels are filled, so the check below can reveal complete contents.
        _playerInfoFetched = true;
        OnWebViewLoaded();
    }

    /// <summary>
    /// Strips emoji from the current input value and from the label, then recounts. Example: with a
    /// limit of 160, a 40-character label shows 120.
    /// </summary>
    public void OnInputChange()
    {
        //remove emoji; prolly not necessary but cant hurt man
        if(UIInput.current)
            UIInput.current.value = NetworkManager.RemoveEmoji(UIInput.current.value, string.Empty);
        if (messageInput!=null && messageInput.label!=null)
        {
            messageInput.label.text = NetworkManager.RemoveEmoji(messageInput.label.text, string.Empty);
            messageLength = messageInput.label.text.Length;
        }

        if (charCountLabel != null)
        {
			charCountLabel.text = (characterLimit - messageLength).ToString();
        }
    }

    public void OkClicked()
    {
        string message_content = string.Empty;

        // Typed text is sanitized and stripped of emoji with both RemoveEmoji overloads; with
        // nothing typed, an empty message is used.
        if (messageLength > 0)
        {
            if (NetworkManager.Instance != null && messageInput != null && messageInput.label != null)
            {
                message_content = messageInput.label.text;
                message_content = NetworkManager.SanitizeText(message_content);
                //remove emoji
                message_content = NetworkManager.RemoveEmoji(message_content, string.Empty);
                message_content = NetworkManager.RemoveEmoji(message_content);
            }
        }
        else
        {
            message_content = string.Empty;
        }

        // Newlines become spaces only for the bad-word check; the text passed to ok keeps them.
        string with_no_newlines = message_content.Replace('\n', ' ');

        if (NetworkManager.Instance != null && GUIManager.Instance != null)
        {
            // On bad words the dialog shows an error, clears the input and resets the counter to
            // the full limit. It stays open and does not call ok.
            if (NetworkManager.Instance.HasBadWords(with_no_newlines) == true)
            {
                string bad_input_message = Language.Get("ERROR_MESSAGE_CONTAINS_BAD_WORDS", "Errors");
				GUIManager.Instance.ShowImportantMessage(bad_input_message);
                if (messageInput != null && messageInput.label != null)
                {
                    messageInput.label.text = string.Empty;
                }
                messageLength = 0;
                if (charCountLabel != null)
                {
                    charCountLabel.text = (characterLimit - messageLength).ToString();
                }
                return;
            }
        }

        if (ok != null)
        {
            if (messageInput != null && messageInput.label != null)
            {
                // The filtered message_content is passed to ok.
                ok(message_content);
            }
            else
            {
                ok(string.Empty);
            }
        }

        // The dialog clears the manager's open-dialog flag before destroying itself, as
        // CloseClicked does.
        if (GUIManager.Instance)
        {
			GUIManager.Instance.dialogOpen = false;
		}
        
        Destroy(this.gameObject);
    }

    public void CancelClicked()
    {
        if (cancel != null)
        {
            cancel();
        }
        
        this.CloseClicked();
    }

    public void CloseClicked()
    {
        if (GUIManager.Instance)
        {
            GUIManager.Instance.dialogOpen = false;
        }

        Destroy(this.gameObject);
    }
}
