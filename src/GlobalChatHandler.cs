/*
 * Supplies ChatHandler with the global chat URLs: it polls from lastId, posts under the local
 * player's id and sends no extra post data.
 */
using System.Collections;
using UnityEngine;

public class GlobalChatHandler : ChatHandler
{
    protected override string GetRequestUrl()
    {
        return "/chat?from=" + this.lastId;
    }

	protected override string GetSendUrl()
	{
		return "/chat/" + GameManager.Instance.GetPlayerId();
	}

	protected override Hashtable GetPostData()
	{
		return null;
	}

	public override SocialHubChat.ChatType GetChatType()
	{
		return SocialHubChat.ChatType.GlobalChat;
	}
}
