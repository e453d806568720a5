/*
 * Switches a player's profile to online, with the player id both in the path and as "plrId".
 * OnResponse treats a null reply, a missing "result" field or a result of "false" as failure. Any
 * other reply clears "offline_id", saves the lighthouse flag and restarts the game, all before the
 * callback runs.
 */
using System;
using System.Collections;

internal sealed class ActivateOnlineRequest : NetworkRequest
{
	internal ActivateOnlineRequest(string playerId, Action<string> callback = null)
	{
		this.Endpoint = "/activate_online/" + playerId;
		this.Parameters = new Hashtable();
		this.Parameters.Add("plrId", playerId);
		this.Silent = true;
		this.Callback += callback;
		this.Enqueue();
	}

	internal override int SendRequest()
	{
		// No network call is made. Sending logs an error and passes a reply whose result is false
		// straight to OnResponse, which shows the online error. It then returns -1, as the cache
		// hits in the other requests do.
		string text = " Can't sync ONLINE PROFILE: ";
		Type type = base.GetType();
		UnityEngine.Debug.LogError(type + text + this.Endpoint);
		this.OnResponse("{result: \"false\"}");
		return -1;
	}

	protected override void OnResponse(string response)
	{
		base.OnResponse(response);
		JSONObject jsonobject = new JSONObject(response, -2, false, false);
		if (jsonobject.type == JSONObject.Type.NULL || (!jsonobject.HasField("result") || jsonobject["result"].str == "false"))
		{
			GUIManager.Instance.ShowOnlineError(false);
			return;
		}
		LocalDB.DeleteKey("offline_id");
		LocalDB.SaveString("lighthouse_just_built", "built");
		GameManager.Instance.Restart();
		if (this.Callback != null)
		{
			this.Callback(response);
		}
	}
}
