/*
 * Runs a dialog where the local player picks amounts of gold, rum and skulls to send to another
 * player, along with a message. Init stores the recipient, wires the button handlers and starts
 * three network requests; their callbacks fill in the per-gift caps and the recipient's name and
 * tribe. Holding a resource button sets a long-press flag, and Update turns that flag into
 * repeated increments at a shrinking interval. Each increment is bounded by the cap and by the
 * player's own stock. Sending takes two clicks: the first arms a confirmation and the second posts
 * the gift. The server callback then deducts the amounts locally and closes the panel.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class SendGiftDialog : MonoBehaviour {
	/// <summary>
	/// Init subscribes OnGiftSentResult to this, and SendGift passes it as the callback of the
	/// give_gift request, so it fires with the server's response.
	/// </summary>
	public System.Action<string> OnGiftSent;

	public UILabel titleLabel;
	public UIButton goldButton;
	public UIButton rumButton;
	public UIButton skullButton;
	public UIInput messageInput;
	public UIButton resetButton;
	public UILabel goldLabel;
	public UILabel rumLabel;
	public UILabel skullLabel;
	public UIButton sendButton;

	/// <summary>
	/// Per-gift caps filled by the network callbacks. While a cap stays 0, its CanAdd check fails
	/// and nothing of that resource can be added.
	/// </summary>
	private int maxGold = 0; private int maxRum = 0; private int maxSkulls = 0;

	private bool longPressGold = false; private bool longPressRum = false; private bool longPressSkulls = false;
	/// <summary>
	/// Shared by all three resources. pressUpdateTime is the current gap between repeated
	/// increments, and nextUpdate is the time the next increment is due.
	/// </summary>
	private float pressUpdateTime = 0f; private float nextUpdate = 0f;

	/// <summary>
	/// Amounts chosen so far. They are cast to int before every comparison or arithmetic step.
	/// </summary>
	private ObscuredInt currGold = 0; private ObscuredInt currRum = 0; private ObscuredInt currSkulls = 0;
	private string recipientId = string.Empty;

	/// <summary>
	/// Stays true until the first click on the input clears the localized default text.
	/// </summary>
	private bool defaultMessage = true;

	private string receiverTribeId = string.Empty;

	/// <summary>
	/// Set by the first valid click on Send so that the next click actually sends. The reset button
	/// clears it.
	/// </summary>
	private bool confirmSend = false;

	public void Init(string friendId) {
		recipientId = friendId;

		ConfigureButtons();

		// The reply sets maxGold and maxRum through OnReceiveGiftResult.
		NetworkManager.Instance.BeginNetworkRequest("/gift_amounts/" + GameManager.Instance.GetPlayerId() + "/" + friendId, null,
		                                          OnReceiveGiftResult);

		// The reply fills the recipient's tribe and display name.
		NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(friendId, true, OnReceiveGameData));

		// The reply fills maxSkulls.
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("GIFT_MAX_SKULLS", OnReceiveMaxSkulls, true));

		this.OnGiftSent += OnGiftSentResult;

		// Pre-fills the localized default message. The click listener removes that text the first
		// time the player clicks the field.
		if( messageInput ) { messageInput.value = Language.Get("GIFT_DEFAULT_MESSAGE", "Text"); messageInput.Submit(); UIEventListener.Get(messageInput.gameObject).onClick += ClearInitialMessage; }
	}

	void OnDestroy() {
		if( messageInput ) { UIEventListener.Get(messageInput.gameObject).onClick -= ClearInitialMessage; }

		// If the dialog closes inside a friend's stronghold while a building is being moved,
		// destroys the moved building objects and clears the move state.
		if( GameManager.Instance != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD &&
		   BuildingManager.Instance != null && BuildingManager.Instance.IsBuildingBeingMoved()
		) {
			for( int i = 0; i < BuildingManager.Instance.MovedBuildings.Count; i++ ) { 
				Destroy( BuildingManager.Instance.MovedBuildings[i] ); 
			}

			BuildingManager.Instance.MoveBuilding( null );
		}
		
		if (OnGiftSent != null) { OnGiftSent -= OnGiftSentResult; }
	}

	private void ClearInitialMessage( GameObject go ) {
		if( defaultMessage && messageInput ) {
			messageInput.value = string.Empty;
			messageInput.Submit();

			// Unsubscribes itself so that later clicks keep whatever the player has typed.
			UIEventListener.Get(messageInput.gameObject).onClick -= ClearInitialMessage;

			defaultMessage = false;
		}
	}

	private void OnReceiveFriendData( string dispName ) {
		if( titleLabel ) { titleLabel.text = Language.Get("UI_LABEL_TO_X", "Text").Replace("{X}", dispName); }
	}

	private void ConfigureButtons() {
		if( rumButton && rumButton.gameObject ) {
			// On press with room to add, arms the long press and sets nextUpdate to now, so Update
			// adds the first 100 in its next frame. On release, or when adding is blocked, the
			// flag clears and Update stops adding.
			UIEventListener.Get(rumButton.gameObject).onPress += delegate(GameObject go, bool isPressed) {
				var canAdd = CanAddRum();
				
				if( !canAdd ) { 
					string msg;
					// Tells apart hitting the gift cap from running out of the player's own rum.
					if ((int)currRum >= maxRum) {
						msg = Language.Get("GIFT_ERROR_NO_MORE_RUM", "Text");
					} else {
						msg = Language.Get("ERROR_OUT_OF_RUM", "Errors");			
					}
					
					GUIManager.Instance.ShowImportantMessage(msg); 
				}
				this.longPressRum = isPressed != false && canAdd;

				if (this.longPressRum != false) {
					this.pressUpdateTime = 0.5f;
					this.nextUpdate = UnityEngine.Time.time;
				}
			};
		}

		if( goldButton && goldButton.gameObject ) {
			UIEventListener.Get(goldButton.gameObject).onPress += delegate(GameObject go, bool isPressed) {
				bool canAdd = CanAddGold();
				
				if( !canAdd ) { 
					string msg;
					if ((int)currGold >= maxGold) {
						msg = Language.Get("GIFT_ERROR_NO_MORE_GOLD", "Text");
					} else {
						msg = Language.Get("ERROR_OUT_OF_GOLD", "Errors");			
					}
					
					GUIManager.Instance.ShowImportantMessage(msg); 
				}
				this.longPressGold = isPressed != false && canAdd;

				if (this.longPressGold != false) {
					this.pressUpdateTime = 0.5f;
					this.nextUpdate = UnityEngine.Time.time;
				}
			};
		}

		if( skullButton && skullButton.gameObject ) {
			UIEventListener.Get(skullButton.gameObject).onPress += OnSkullButtonPressed;
		}

		if( resetButton && resetButton.gameObject ) {
			UIEventListener.Get(resetButton.gameObject).onClick += delegate(GameObject go) {
				AudioManager.sharedInstance.PlaySound("general_cancel");
				currGold = 0; currRum = 0; currSkulls = 0;
				confirmSend = false;
				UpdateLabels();
				UpdateSendButtonLabel();
			};
		}

		if( sendButton && sendButton.gameObject ) {
			UIEventListener.Get(sendButton.gameObject).onClick += delegate(GameObject go) {
                // The first branch sends when confirmation is already armed. An all-zero selection
                // shows an OK dialog and leaves confirmSend false. Any other selection arms
                // confirmation and relabels the button.
                if ( confirmSend ) {
                    SendGift();
                } else if ((int)currGold == 0 && (int)currRum == 0 && (int)currSkulls == 0) {
                    var title = Language.Get("EMPTY_GIFT_TITLE", "Text");
                    var message = Language.Get("EMPTY_GIFT_TEXT", "Text");

                    var buttonLabel = Language.Get("PURCHASE_BUTTON", "Store");
                    
                    GUIManager.Instance.ShowOkDialog(title, message, buttonLabel);
                } else {
                    AudioManager.sharedInstance.PlaySound("general_confirm");
                    confirmSend = true;
                    UpdateSendButtonLabelConfirmation();
                }
			};

			// Starts the button with the normal send label.
			UpdateSendButtonLabel();
		}
	}

	private void OnSkullButtonPressed(GameObject go, bool isPressed) {
		// A player owning fewer than 10 skulls gets a message, and the long-press flag is left as
		// it was.
		if( GameManager.Instance.GetSkullAmount() < 10 ) {
			var msg = Language.Get("GIFT_ERROR_SKULL", "Text");
			GUIManager.Instance.ShowImportantMessage(msg);
			return;
		}
		
		var canAdd = CanAddSkull();
		
		if( !canAdd ) {
			string msg;
			if ((int)currSkulls >= maxSkulls) {
				msg = Language.Get("GIFT_ERROR_NO_MORE_SKULLS", "Text");
			} else {
				msg = Language.Get("ERROR_OUT_OF_SKULLS", "Errors");			
			}
			
			GUIManager.Instance.ShowImportantMessage(msg); 
		}
		this.longPressSkulls = isPressed != false && canAdd;

			if (this.longPressSkulls != false) {
				this.pressUpdateTime = 0.5f;
				this.nextUpdate = UnityEngine.Time.time;
			}
	}

	/// <summary>
	/// Each resource that is held, still has room and is due gets one increment. Because all three
	/// share one timer, the first increment also pushes back the due time for the others.
	/// </summary>
	void Update() {
		if( this.longPressGold && CanAddGold() && UnityEngine.Time.time >= this.nextUpdate ) {
			IncreaseGold();
			this.UpdateNextUpdateTime();
		}

		if( this.longPressRum && CanAddRum() && UnityEngine.Time.time >= this.nextUpdate ) {
			IncreaseRum();
			this.UpdateNextUpdateTime();
		}

		if( this.longPressSkulls && CanAddSkull() && UnityEngine.Time.time >= this.nextUpdate ) {
			IncreaseSkull();
			this.UpdateNextUpdateTime();
		}
	}

	/// <summary>
	/// Cuts the interval by a quarter on each step. After the immediate first add, the waits are
	/// 0.375 s, then about 0.281 s, then 0.211 s, so holding the button speeds up.
	/// </summary>
	void UpdateNextUpdateTime()
	{
		this.pressUpdateTime *= 0.75f;
		this.nextUpdate = UnityEngine.Time.time + this.pressUpdateTime;
	}

	/// <summary>
	/// There is room to add only while the amount is below both the gift cap and the player's own
	/// stock.
	/// </summary>
	private bool CanAddGold() { return (int)currGold < maxGold && (int)currGold < GameManager.Instance.LocalPlayerGoldAmount(); }
	private bool CanAddRum() { return (int)currRum < maxRum && (int)currRum < GameManager.Instance.LocalPlayerRumAmount(); }
	private bool CanAddSkull() { return (int)currSkulls < maxSkulls && (int)currSkulls < GameManager.Instance.GetSkullAmount(); }

	private void IncreaseGold() {
		AudioManager.sharedInstance.PlaySound("general_confirm");
		// Adds 100, clamped first to maxGold and then to the player's gold. For example, maxGold
		// 250 with 1000 gold goes 100, 200, 250, after which CanAddGold returns false.
		currGold = Mathf.Min(maxGold, (int)currGold + 100);
		if( (int)currGold > GameManager.Instance.LocalPlayerGoldAmount() ) { currGold = GameManager.Instance.LocalPlayerGoldAmount(); }

		UpdateLabelGold();
	}

	private void IncreaseRum() {
		AudioManager.sharedInstance.PlaySound("general_confirm");
		currRum = Mathf.Min(maxRum, (int)currRum + 100);
		if( (int)currRum > GameManager.Instance.LocalPlayerRumAmount() ) { currRum = GameManager.Instance.LocalPlayerRumAmount(); }

		UpdateLabelRum();
	}

	private void IncreaseSkull() {
		AudioManager.sharedInstance.PlaySound("general_confirm");
		// Skulls go up one at a time, with the same two clamps.
		currSkulls = Mathf.Min( maxSkulls, (int)(currSkulls) + 1 );
		if( (int)currSkulls > GameManager.Instance.GetSkullAmount() ) { currSkulls = GameManager.Instance.GetSkullAmount(); }

		UpdateLabelSkull();
	}

	private void SendGift() {
		AudioManager.sharedInstance.PlaySound("general_close");
		// The close sound plays even when no recipient is set and nothing is sent.
		if( string.IsNullOrEmpty( recipientId ) ) { return; }

		JSONObject obj = new JSONObject();
		obj.AddField("sender_name", GameManager.Instance.GetPlayerName());
		obj.AddField("receiver", recipientId);
		obj.AddField("gold", (int)currGold);
		obj.AddField("rum", (int)currRum);
		obj.AddField("skulls", (int)currSkulls);
		obj.AddField("message", messageInput != null ? messageInput.value : string.Empty );

		Hashtable data = new Hashtable();
		// The JSON is sent as a string under the single key "data".
		data.Add ("data", obj.Print ());
		
		NetworkManager.Instance.BeginNetworkRequest("/give_gift/" + GameManager.Instance.GetPlayerId(), data, this.OnGiftSent);

		// Disabled right after the request so that a second click cannot send again.
		this.sendButton.isEnabled = false;

		MissionManager.Instance.IncStat( MissionManager.StatsTypes.GIFTS_GIVEN, 1 );

		// giftType is 10 when has_player_info is true for the recipient and both tribe ids are
		// non-empty and match. It is 1 for has_player_info alone, 2 for matching tribes alone, and
		// 0 otherwise.
		bool isPlayerAdmin = GameManager.Instance.has_player_info(this.recipientId);
		bool isBothInSameTribe = !string.IsNullOrEmpty( GameManager.Instance.getTribeId() ) && 
			GameManager.Instance.getTribeId() == this.receiverTribeId;
		
		int giftType = 0;
		if (isPlayerAdmin && isBothInSameTribe) {
			giftType = 10;
		} else if (isPlayerAdmin) {
			giftType = 1;
		} else if (isBothInSameTribe) {
			giftType = 2;
		} else {
			// Normal user.
			giftType = 0;
		}
		
		EventManager.Instance.AddEvent( PirateEventCreator.TreasureBuried(this.recipientId, giftType, 
			(int)this.currGold, (int)this.currRum, (int)this.currSkulls) );
	}

	private void UpdateSendButtonLabelConfirmation() {
		var label = sendButton.GetComponentInChildren<UILabel>();
		if ( !label ) 
			return;

		label.text = Language.Get("UI_CONFIRM", "Text");
	}

	private void UpdateSendButtonLabel() {
		var label = sendButton.GetComponentInChildren<UILabel>();
		if( !label ) { return; }

		label.text = Language.Get("SEND", "Sheet1");
	}

	/// <summary>
	/// Deducts the selected amounts from the local player's totals, then closes the panel and
	/// restores the HUD.
	/// </summary>
	private void OnGiftSentResult(string response) {
		GameManager.Instance.RemoveGold((int)currGold);
		GameManager.Instance.RemoveRum((int)currRum);
		GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - (int)currSkulls);

		GUIManager.Instance.HideCurrentInGamePanel();
		GUIManager.Instance.SetHUDActive(true);

		string msg = Language.Get( "GIFT_SUCCESS", "Text" );
		GUIManager.Instance.ShowImportantMessage(msg);
	}

	private void OnReceiveGiftResult(string response) {
		JSONObject obj = new JSONObject(response);

		// A falsy parse or a missing field leaves that cap at 0, which blocks adding that
		// resource.
		if( (bool)obj ) {
			maxGold = obj.HasField("gold") ? Mathf.FloorToInt(obj["gold"].n) : 0;
			maxRum = obj.HasField("rum") ? Mathf.FloorToInt(obj["rum"].n) : 0;
		} else {
			maxGold = 0; maxRum = 0;
		}

		UpdateLabels();
	}

	private void UpdateLabels() {
		UpdateLabelSkull();
		UpdateLabelRum();
		UpdateLabelGold();
	}

	private void UpdateLabelSkull() {
		if( !skullLabel ) { return; }

		// Only skulls show their cap, in the form current/max.
		skullLabel.text = currSkulls + "/" + maxSkulls;
	}

	private void UpdateLabelGold() {
		if( !goldLabel ) { return; }

		goldLabel.text = currGold.ToString();
	}

	private void UpdateLabelRum() {
		if( !rumLabel ) { return; }

		rumLabel.text = currRum.ToString();
	}

	private void OnReceiveGameData( string value ) {
		// Unity's overloaded equality reports a destroyed component as null, so a reply that
		// arrives after the dialog has closed is ignored.
		if( this == null ) { return; }

		var obj = new JSONObject(value);
		string recipientDisplayName = string.Empty;
		if (obj != null) {
			// SendGift uses receiverTribeId in its same-tribe check.
			receiverTribeId = (obj.HasField("tribe")) ? obj["tribe"].str : string.Empty;
			recipientDisplayName = (obj.HasField("name")) ? obj["name"].str : string.Empty;
		}
		
		OnReceiveFriendData( recipientDisplayName );
	}

	private void OnReceiveMaxSkulls(string response) {
		if (this == null) { return; }

		var obj = new JSONObject(response);
		if (obj != null) {
			if (obj["value"] != null) {
				// Truncates the numeric value to an int.
				this.maxSkulls = (int)obj["value"].n;
			}
		}
	}
}
