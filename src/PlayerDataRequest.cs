using System;

/// <summary>
/// GET /player/&lt;id&gt;: a player's profile. The own profile at start and the public data of other
/// players (name, tribe, level …) come the same way.
/// </summary>
internal sealed class PlayerDataRequest : NetworkRequest {
    internal PlayerDataRequest(string playerId, bool silent = false, System.Action<string> callback = null) {
        Endpoint = "/player/" + playerId;
        Parameters = null;
        Silent = silent;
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
