/*
 * Queues a request for the current player's league data and hands the raw response straight to the
 * optional callback.
 */
using System.Collections;

internal sealed class MyLeagueRequest : NetworkRequest
{
    internal MyLeagueRequest(System.Action<string> _onReceived = null, Hashtable _data = null, bool _override = false)
    {
        Endpoint = "/my_league/" + GameManager.Instance.GetPlayerId();
        Parameters = _data;
        Silent = _override;
        Callback += _onReceived;
        Enqueue();
    }

    internal override int SendRequest()
    {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, OnResponse, Silent, false, -50, false);
    }

    /// <summary>
    /// Unlike the requests that call base.OnResponse first, this override only forwards the text to
    /// Callback.
    /// </summary>
    protected override void OnResponse(string _rspns)
    {
        if (Callback != null)
            Callback(_rspns);
    }
}
