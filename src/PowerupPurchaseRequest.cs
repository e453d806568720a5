/*
 * Queues a purchase report for one powerup named in the path, with the caller's parameters and
 * "data" marked protected, then forwards the raw response after base handling.
 */
using System.Collections;

using System;

using UnityEngine;

internal sealed class PowerupPurchaseRequest : NetworkRequest {
    internal PowerupPurchaseRequest(string powerupId, System.Collections.Hashtable parameters, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/powerups/purchased/" + powerupId;
        Parameters = parameters;
        Silent = silent;
        ProtectParameter("data");
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        // Passes 5000 as the sixth argument, where most of the other requests pass 0.
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 5000, false);
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        if ((object)Callback != null) {
            Callback.Invoke(response);
        }
    }
}
