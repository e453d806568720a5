using System.Collections;

internal sealed class MyLeagueRequest : NetworkRequest
{
    /// <summary>
    /// Every parameter is optional. A null listener adds nothing and is never called.
    /// </summary>
    internal MyLeagueRequest(System.Action<string> _onReceived = null, Hashtable _data = null, bool _override = false)
    {
        pathURL = "/my_league/" + GameManager.Instance.flm();
        postData = _data;
        doOverrideRequest = _override;
        onReceived += _onReceived;
        Start();
    }

    internal override int Send()
    {
        return NetworkManager.Instance.igq(pathURL, postData, OnResponse, doOverrideRequest, false, -50, false);
    }

    /// <summary>
    /// Unlike the requests that call base.OnResponse, this passes the response only to the
    /// listeners.
    /// </summary>
    protected override void OnResponse(string _rspns)
    {
        if (onReceived != null)
            onReceived(_rspns);
    }
}
