/*
 * Queues a parameterless request to the daily missions swap path for the given player, then passes
 * the raw response to the caller after the base class has handled it.
 */
using System;

internal sealed class DailyMissionsSwapRequest : NetworkRequest {
    internal DailyMissionsSwapRequest(string playerId, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/dailyMissionsSwap_v2/" + playerId;
        Parameters = null;
        Silent = silent;
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        // Same call shape as the after-swap request; only the path differs.
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 0, false);
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        if ((object)Callback != null) {
            Callback.Invoke(response);
        }
    }
}
