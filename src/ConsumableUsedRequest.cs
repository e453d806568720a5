using System;
using System.Collections;

/// <summary>
/// POST /powerups/used/&lt;playerId&gt;: one consumable of {type} used up.
/// </summary>
internal sealed class ConsumableUsedRequest : NetworkRequest {
    internal ConsumableUsedRequest(string playerId, Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/powerups/used/" + playerId;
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
