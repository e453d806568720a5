/*
 * Collects a short message for a gift building that is waiting to be placed. OnInputChange strips
 * emoji and keeps currentCharCount and the remaining-characters label in sync. OkClicked cleans
 * the text and rejects bad words, then stores the message, saves and places the building, updates
 * the event counters, sends the gift records and closes. CloseClicked discards the building
 * instead, and both paths end in FinishLeaveMessageState.
 */
using UnityEngine;
using System;
using System.Collections;

public class LeaveMessageDialog : MonoBehaviour
{
	public UILabel titleTextLabel;
	public UILabel charCountLabel;
	public UIInput messageInput;
	/// <summary>
	/// Updated only by OnInputChange; OkClicked treats 0 as "no message" and sends an empty string.
	/// </summary>
	private int currentCharCount;
	public int characterLimit = 160;
	public GameObject m_CollectParticleResource;
	public Building parentBuilding;


	void Start ()
	{
		// The counter shows characterLimit minus the label length, so with a limit of 160 and 25
		// typed characters it reads 135.
		messageInput.characterLimit = characterLimit;
		messageInput.label.text = Language.Get("VALENTINE_GIFT_A_HEART_MESSAGE","Events");
		EventDelegate.Add(messageInput.onChange, this.OnInputChange);
	}

	public void OnInputChange()
	{
		if (UIInput.current)
		{
			// Emoji are stripped from both the input value and the shown label before counting, so
			// the count matches the text that will be sent.
			UIInput.current.value = NetworkManager.RemoveEmoji(UIInput.current.value, "");
		}
		messageInput.label.text = NetworkManager.RemoveEmoji(messageInput.label.text,"");
		currentCharCount = messageInput.label.text.Length;
		charCountLabel.text = (characterLimit - currentCharCount).ToString();
	}

	public void OkClicked()
	{
		string message = string.Empty;
		if (currentCharCount > 0)
		{
			message = messageInput.label.text;
			// since we are placing this in a screen font, repair any invalid glyphs it may produce
			message = NetworkManager.RemoveMixedWhitespaces(message);
			message = NetworkManager.RemoveEmoji(message, "");
			// ignore certain language extended characters, replace with normal ones
			NetworkManager.Instance.AlterXlatingCharacters_CK_TO_English(ref message);
		}
		else
		{
			message = string.Empty;
		}

		// Newlines become spaces only for the bad-word check; the stored message keeps them.
		string cleanMessage = message.Replace('\n', ' ');
		// On a bad word the text is cleared and the counter reset to the full limit, and the
		// dialog stays open with the building unplaced.
		if (NetworkManager.Instance.HasBadWords(cleanMessage))
		{
			string errMsg = Language.Get("ERROR_MESSAGE_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage(errMsg);
			messageInput.label.text = string.Empty;
			currentCharCount = 0;
			charCountLabel.text = (characterLimit - currentCharCount).ToString();
			return;
		}


		// The message is set on the data before the backend save so that the saved record includes
		// it.
		parentBuilding.Data.messageText = message;
		BuildingManager.Instance.AddBuildingDataToBackEnd(parentBuilding.Data);
		parentBuilding.PlaceBuilding(true, true);
		GameManager.Instance.SpecialEvent_NumHeartsGiven = GameManager.Instance.SpecialEvent_NumHeartsGiven + 1;
		GameManager.Instance.SpecialEvent_NumHeartsReceived = GameManager.Instance.SpecialEvent_NumHeartsReceived + 1;
		Vector2 sendLocation = GUIManager.Instance.CalcLastTouchPosition();
		GUIManager.Instance.ShowCollectMessage2D(1, "Valentine_Heart_Currency_Icon", sendLocation, Color.white, string.Empty, false);

		if(m_CollectParticleResource)
		{
			GameObject go = Instantiate(m_CollectParticleResource, Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.parent = GUIManager.Instance.uiRoot.transform;
			go.transform.localScale = Vector3.zero;
			go.transform.localPosition = sendLocation;
			
			Destroy(go, 2.0f);
		}

		// The event reports whether a message was written and the limited-gift flag, which is then
		// cleared for the next gift.
		PirateEventCreator.SendSentSpecialGiftEvent(currentCharCount > 0,GameManager.Instance.HasGivenLimitedGift);
		GameManager.Instance.HasGivenLimitedGift = false;
		
			
		// disable moving this building, since it is placed
		parentBuilding.canMove = false;

		JSONObject jDataGift = new JSONObject(JSONObject.Type.OBJECT);
		jDataGift.AddField("giver", GameManager.Instance.GetPlayerId());
		jDataGift.AddField("receiver", GameManager.Instance.CurrentLevel.PlayerId);
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/gift_given_special_event/" + GameManager.Instance.GetPlayerId() , new Hashtable() { { "data", jDataGift.Print() } }, null, false, 0));


		//close
		FinishLeaveMessageState();
	}

	/// <summary>
	/// Clears the text but leaves currentCharCount and the counter label as they were until the
	/// next input change.
	/// </summary>
	public void ResetClicked()
	{
		messageInput.label.text = string.Empty;
		messageInput.value = string.Empty;
	}

	/// <summary>
	/// Leaving without a message ends the move and place states and destroys the building that was
	/// never placed.
	/// </summary>
	public void CloseClicked()
	{
		BuildingManager.Instance.IsInMoveState = false;
		BuildingManager.Instance.IsInPlaceState = false;

		BuildingManager.Instance.DestroyBuilding(parentBuilding);
		
		FinishLeaveMessageState();
	}

	/// <summary>
	/// Shared by OK and Close: hides the panel and drops the active building reference.
	/// </summary>
	void FinishLeaveMessageState()
	{
		GUIManager.Instance.HideCurrentInGamePanel();
		BuildingManager.Instance.activeBuilding = null;
	}
}
