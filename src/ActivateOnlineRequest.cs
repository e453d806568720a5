using Communication;
using System;
using System.Collections;

internal sealed class ActivateOnlineRequest : NetworkRequest
{
	internal ActivateOnlineRequest(string playerId, Action<string> callback = null)
	{
		this.za = "/activate_online/" + playerId;
		this.zb = new Hashtable();
		this.zb.Add("plrId", playerId);
		this.zc = true;
		this.zf += callback;
		this.zh();
	}

	internal override int Fetch()
	{
		// Answers locally with a false result and returns -1; no network call is made here.
		string text = " Can't sync ONLINE PROFILE: ";
		Type type = base.GetType();
		Debug.LogError(type + text + this.za, 0);
		this.OnResponse("{result: \"false\"}");
		return -1;
	}

	protected override void OnResponse(string response)
	{
		base.OnResponse(response);
		JSONObject jsonobject = new JSONObject(response, -2, false, false);
		// A reply that fails to parse, has no result, or has result "false" shows the failure UI,
		// and the callback is not invoked.
		if (jsonobject.type == JSONObject.Type.NUL || (!jsonobject.HasField("result") || jsonobject["result"].str == "false"))
		{
			GUIManager.Instance.fdz(false);
			return;
		}
		// Local keys are changed before Restart is called; the callback runs only after Restart.
		LocalDB.DeleteKey("offline_id");
		LocalDB.SaveString("lighthouse_just_built", "built");
		GameManager.Instance.Restart();
		if (this.zf != null)
		{
			this.zf(response);
		}
	}
}
