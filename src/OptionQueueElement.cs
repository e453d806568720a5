using System;
using System.Collections;

/// <summary>
/// GET /lore_stage/&lt;playerId&gt;: how far a player's stronghold has come in the lore, read when a
/// friend's or an enemy's buildings are shown.
/// </summary>
internal sealed class OptionQueueElement : NetworkRequest {
    internal OptionQueueElement(string playerId, System.Action<string> callback = null, Hashtable parameters = null, bool silent = false) {
        Endpoint = "/lore_stage/" + playerId;
        Parameters = parameters;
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
