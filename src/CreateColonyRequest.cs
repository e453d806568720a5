using System;
using System.Collections;

/// <summary>
/// POST /colonies: a new colony of the player named by the "id" field; the colony is in "data".
/// </summary>
internal sealed class CreateColonyRequest : NetworkRequest {
    internal CreateColonyRequest(Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/colonies";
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
