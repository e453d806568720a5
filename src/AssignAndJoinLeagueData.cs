using System;
using System.Collections;

/// <summary>
/// POST /join_league/&lt;playerId&gt;: puts a player who has no brawl league yet into one; the reply
/// names it {brawl_lvl, brawl_nr}. The device id goes in the form field "d".
/// </summary>
internal sealed class AssignAndJoinLeagueData : NetworkRequest {
    internal AssignAndJoinLeagueData(string deviceId, System.Action<string> callback = null) {
        Endpoint = "/join_league/" + GameManager.Instance.GetPlayerId();
        Hashtable parameters = new Hashtable();
        parameters.Add("d", deviceId);
        Parameters = parameters;
        Silent = false;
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
