/*
 * Queues a parameterless request to the after-swap daily missions path for the given player, and
 * forwards the raw response to the caller after base handling.
 */
using System;

internal sealed class DailyMissionsAfterSwapRequest : NetworkRequest {
    internal DailyMissionsAfterSwapRequest(string playerId, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/dailyMissionsAfterSwap_v2/" + playerId;
        Parameters = null;
        Silent = silent;
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 0, false);
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        // Combining a null callback leaves Callback null, so this guard covers requests made
        // without one.
        if ((object)Callback != null) {
            Callback.Invoke(response);
        }
    }
}
