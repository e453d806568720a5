using System;
using System.Collections;

/// <summary>
/// POST /upgrades_v2/&lt;playerId&gt;: one finished unit upgrade {unit, type, level}.
/// </summary>
internal sealed class AddUpgradeRequest : NetworkRequest {
    internal AddUpgradeRequest(string playerId, Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/upgrades_v2/" + playerId;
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
