using System;
using System.Collections;

/// <summary>
/// POST /tutorialprogress/&lt;playerId&gt;: one more tutorial done, named in the form field "tutorial".
/// </summary>
internal sealed class RestData : NetworkRequest {
    internal RestData(string playerId, Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/tutorialprogress/" + playerId;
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
