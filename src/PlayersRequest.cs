using System.Collections;

internal sealed class PlayersRequest : NetworkRequest
{
    internal PlayersRequest(System.Action<string> _onReceived = null, Hashtable _data = null, bool _override = false)
    {
        pathURL = "/players/" + GameManager.Instance.flm();
        postData = _data;
        doOverrideRequest = _override;
        onReceived += _onReceived;
        Start();
    }

    internal override int Send()
    {
        return NetworkManager.Instance.igq(pathURL, postData, OnResponse, doOverrideRequest, false, 0, false);
    }

    /// <summary>
    /// There is no base.OnResponse call here. The raw response reaches only the listeners, if any.
    /// </summary>
    protected override void OnResponse(string _rspns)
    {
        if (onReceived != null)
            onReceived(_rspns);
    }
}
