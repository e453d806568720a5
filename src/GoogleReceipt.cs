using System;
using System.Collections;

/// <summary>
/// POST /receipt/&lt;platformHash&gt;: the store receipt of a purchase (receipt, productid, iapid,
/// purchaseid, store) for the server to check. The reply {"valid": bool} decides whether the
/// purchase is rewarded.
/// </summary>
internal sealed class GoogleReceipt : NetworkRequest {
    internal GoogleReceipt(string platformHash, Hashtable parameters, System.Action<string> callback = null) {
        Endpoint = "/receipt/" + platformHash;
        Parameters = parameters;
        Silent = true;
        ProtectParameter("receipt");
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 100000, true);
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        if ((object)Callback != null) {
            Callback.Invoke(response);
        }
    }
}
