/*
 * Runs a private chat with the player named by OtherPlayer, filling in the request and send paths,
 * the post data and the message parsing for the ChatHandler base. Outgoing text is checked for
 * emptiness and bad words, then censored and sanitized before being posted. Incoming JSON arrays
 * become ChatItems, and the first element's id is kept as lastId, the offset sent with the next
 * fetch.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PlayerChatHandler : ChatHandler
{
	private string otherPlayer;        
    public string OtherPlayer
    {
        get { return otherPlayer; }
        set { otherPlayer = value; }
    }

	protected override string GetRequestUrl()
	{
		return "/get_message/" + GameManager.Instance.GetPlayerId();
	}

	protected override string GetSendUrl()
	{
		return "/send_message/" + GameManager.Instance.GetPlayerId();
	}

	/// <summary>
	/// Asks for 20 messages with the other player, adding an offset only once a lastId is known.
	/// </summary>
	protected override Hashtable GetPostData()
	{
		Hashtable postData = new Hashtable();
		postData.Add("amount", 20);
		postData.Add("other_player", OtherPlayer);

		if (lastId != String.Empty)
			postData.Add("offset", lastId);

		return postData;
	}

    public override void SubmitMessage(string msg)
    {            
        // Empty or whitespace-only messages and messages with bad words show a localized error and
        // are never sent.
        if (string.IsNullOrEmpty(msg) || ToolKit.ConsistsOfWhiteSpace(msg))
        {
            string noMessage = Language.Get("ERROR_MESSAGE_EMPTY", "Errors");
            GUIManager.Instance.ShowImportantMessage(noMessage);
            return;
        }
        
        if (NetworkManager.Instance.HasBadWords(msg))
        {                                
            string dirtyMessage = Language.Get("ERROR_MESSAGE_CONTAINS_BAD_WORDS", "Errors");
            GUIManager.Instance.ShowImportantMessage(dirtyMessage);
            return;
        }
        
        Hashtable postData = new Hashtable(){
            { "message", NetworkManager.SanitizeText(NetworkManager.Instance.CensorText(ref msg)) },
            { "name", GameManager.Instance.GetPlayerName() },
            { "receiver", OtherPlayer }
        };
        
        // The request id is tracked in reqIds.
        this.reqIds.Add( NetworkManager.Instance.BeginNetworkRequest( new NetworkRequest( GetSendUrl(), postData, OnMessageSent )));
    }

	protected override void OnMessagesReceived( string jsonMsgs )
	{
        // Drops the id of the request that just answered from the pending set.
        reqIds.Remove(NetworkManager.Instance.lastRequestId);        
		List< ChatItem > receivedMessages = new List< ChatItem >();
        
		// An empty response returns without calling OnMessagesParsed.
		if ( string.IsNullOrEmpty( jsonMsgs ) ) {
			return;			
		}        
        
		JSONObject jSON = new JSONObject( jsonMsgs );
		if ( jSON == null ) {			
			return;
		}
        
		if ( jSON.isContainer ) {

			List< JSONObject > messagesJSON = jSON.list;
			
			// An empty array still calls OnMessagesParsed with an empty list.
			if ( messagesJSON.Count == 0 ) {
				if ( OnMessagesParsed != null ) {
					OnMessagesParsed( receivedMessages );
				}
				return;
			}
			
			// Element 0's id becomes the fetch offset and is also stored on GameManager.
			lastId = messagesJSON[ 0 ].GetString( "_id" );
            GameManager.Instance.SetLastId(lastId);
            
			// Walks the array from the end, so the callback gets the messages in the reverse of
			// server order.
			for (int i = messagesJSON.Count - 1; i >= 0; i--) {
				JSONObject msg = messagesJSON[ i ];
				ChatItem chatItem = new ChatItem();
				chatItem.date = msg.GetString( "created" );
				chatItem.sender = msg.GetString( "sender_name" );
                chatItem.senderId = msg.GetString( "sender_id" );
				chatItem.message = msg.GetString( "message" );
				chatItem.id = msg.GetString( "_id" );
                chatItem.tribe = msg.GetString( "tribe" );
                
				receivedMessages.Add( chatItem );	
			}
		}

        
		// Non-container JSON reaches this with an empty list.
		if ( OnMessagesParsed != null ) {
			OnMessagesParsed( receivedMessages );
		}
	}

	public override SocialHubChat.ChatType GetChatType ()
	{
		return SocialHubChat.ChatType.PlayerChat;
	}



}
