using System;
using System.Collections;

/// <summary>
/// POST /units/&lt;playerId&gt;: units trained, {type, count} in "data"; the player is the "id" field.
/// </summary>
internal sealed class PostTokenRequest : NetworkRequest {
    internal PostTokenRequest(Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/units/" + parameters["id"];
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
