using System;
using System.Collections;

/// <summary>
/// POST /tribes/&lt;tribeId&gt;: an action on a tribe. The "data" field carries the action and its
/// arguments, e.g. {"action":"requestjoin","playerid":…}; acceptjoin, rejectjoin, fastjoin, leave,
/// kick and updateinfo go the same way.
/// </summary>
internal sealed class OutboundTribeRequest : NetworkRequest {
    internal OutboundTribeRequest(string tribeId, Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/tribes/" + tribeId;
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
