using System;
using System.Collections;

/// <summary>
/// POST /ongoing_upgrades/&lt;playerId&gt;: the whole list of running unit upgrades, as GET /ongoing_upgrades gives it back.
/// </summary>
internal sealed class SaveOngoingUpgradesRequest : NetworkRequest {
    internal SaveOngoingUpgradesRequest(string playerId, Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/ongoing_upgrades/" + playerId;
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
