/*
 * Queues a request to the players endpoint for the current player id and passes the raw response
 * to the optional callback.
 */
using System.Collections;

internal sealed class PlayersRequest : NetworkRequest
{
    internal PlayersRequest(System.Action<string> _onReceived = null, Hashtable _data = null, bool _override = false)
    {
        Endpoint = "/players/" + GameManager.Instance.GetPlayerId();
        Parameters = _data;
        Silent = _override;
        Callback += _onReceived;
        Enqueue();
    }

    internal override int SendRequest()
    {
        // The call matches MyLeagueRequest's except that the sixth argument is 0 instead of -50.
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, OnResponse, Silent, false, 0, false);
    }

    protected override void OnResponse(string _rspns)
    {
        // base.OnResponse is not called here; only Callback sees the response.
        if (Callback != null)
            Callback(_rspns);
    }
}
