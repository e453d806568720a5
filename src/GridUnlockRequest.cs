using System;
using System.Collections;

/// <summary>
/// POST /grids/&lt;playerId&gt; unlocks the land area named in "data" ({version, grid});
/// POST /grids/remove/&lt;playerId&gt; locks it again.
/// </summary>
internal sealed class GridUnlockRequest : NetworkRequest {
    internal GridUnlockRequest(bool unlock, string playerId, Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = (unlock ? "/grids/" : "/grids/remove/") + playerId;
        Parameters = parameters;
        Silent = silent;
        ProtectParameter("data");
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 2000, false);
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        if ((object)Callback != null) {
            Callback.Invoke(response);
        }
    }
}
