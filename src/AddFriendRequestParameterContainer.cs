using System;
using System.Collections;

/// <summary>
/// POST /friends/request/&lt;own id&gt;: a friend request to another player, {"to": playerId} in "data".
/// </summary>
internal sealed class AddFriendRequestParameterContainer : NetworkRequest {
    internal AddFriendRequestParameterContainer(string playerId, bool silent = false, System.Action<string> callback = null) {
        Endpoint = "/friends/request/" + GameManager.Instance.GetPlayerId();
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
        data.AddField("to", playerId);
        Hashtable parameters = new Hashtable();
        parameters.Add("data", data.Print(false));
        Parameters = parameters;
        Silent = silent;
        ProtectParameter("data");
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 0, false);
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        if ((object)Callback != null) {
            Callback.Invoke(response);
        }
    }
}
