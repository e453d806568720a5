using System;
using System.Collections;

/// <summary>
/// POST /brewing_consumables/&lt;playerId&gt;: the whole brew queue of the alchemist, as GET /brewing_consumables gives it back.
/// </summary>
internal sealed class SaveBrewQueueRequest : NetworkRequest {
    internal SaveBrewQueueRequest(string playerId, Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/brewing_consumables/" + playerId;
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
