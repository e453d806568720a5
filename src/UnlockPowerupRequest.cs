using System;
using System.Collections;

/// <summary>
/// POST /powerups/&lt;playerId&gt;: a consumable unlocked {type, level, count}.
/// </summary>
internal sealed class UnlockPowerupRequest : NetworkRequest {
    internal UnlockPowerupRequest(string playerId, Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/powerups/" + playerId;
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
