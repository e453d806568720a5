/*
 * Queues a league-info request for one player with optional parameters, and hands the raw response
 * to the caller's callback.
 */
using System;
using System.Collections;

internal sealed class PlayerLeagueInfoRequest : NetworkRequest {
    internal PlayerLeagueInfoRequest(string playerId, System.Action<string> callback = null, System.Collections.Hashtable parameters = null, bool silent = false) {
        Endpoint = "/player_league_info/" + playerId;
        Parameters = parameters;
        Silent = silent;
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 0, false);
    }
    protected override void OnResponse(string response) {
        // The base handler is not called here, so only the callback receives the response.
        if (Callback != null) {
            Callback.Invoke(response);
        }
    }
}
