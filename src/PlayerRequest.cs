/*
 * Queues a parameterless request to /player, and passes the raw response to the caller after base
 * handling.
 */
using System;


internal sealed class PlayerRequest : NetworkRequest {
    internal PlayerRequest(System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/player";
        Parameters = null;
        Silent = silent;
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        // Passes 100000 as the sixth argument, the largest value among the requests here; most of
        // the others pass 0.
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 100000, false);
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        if ((object)Callback != null) {
            Callback.Invoke(response);
        }
    }
}
