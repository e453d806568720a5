using System;
using System.Collections;

/// <summary>
/// POST /brawl_result/&lt;playerId&gt;: the brawl points that a won league match earned
/// {league_id, brawl_nr, brawl_pts} in "data".
/// </summary>
internal sealed class BrawlResultRequest : NetworkRequest {
    internal BrawlResultRequest(Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/brawl_result/" + GameManager.Instance.GetPlayerId();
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
