/*
 * Queues a request for a random league target based on the local player's brawl number and level,
 * and passes the raw response straight to the callback.
 */
using System;
using System.Collections;

internal sealed class RandomLeagueTargetRequest : NetworkRequest {
    internal RandomLeagueTargetRequest(System.Action<string> callback = null, System.Collections.Hashtable parameters = null, bool silent = false) {
        // The path is read once, at construction: number 3 and level 7 give
        // /random_league_target/3/7, and later changes to the player data do not alter it.
        Endpoint = string.Concat(new object[]{"/random_league_target/", GameManager.Instance.LocalPlayerData.GetBrawlNr(), "/", GameManager.Instance.LocalPlayerData.GetBrawlLvl()});
        Parameters = parameters;
        Silent = silent;
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 0, false);
    }
    protected override void OnResponse(string response) {
        if (Callback != null) {
            Callback.Invoke(response);
        }
    }
}
