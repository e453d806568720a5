using System.Collections;

internal sealed class ConsumableUpgradesRequest : NetworkRequest
{
    internal ConsumableUpgradesRequest(string _id, Hashtable _data, System.Action<string> _onReceived = null, bool _override = false)
    {
        pathURL = "/consumable_upgrades/" + _id;

        // This adds "plrId" to the caller's own table. A null table or an existing "plrId" key
        // makes it throw.
        postData = _data;
        postData.Add("plrId", _id);
        doOverrideRequest = _override;

        prxRqs("data");
        onReceived += _onReceived;
        Start();
    }

    internal override int Send()
    {
        return NetworkManager.Instance.igq(pathURL, postData, OnResponse, doOverrideRequest, false, 0, false);
    }

    protected override void OnResponse(string _rspns)
    {
        base.OnResponse(_rspns);
        if (onReceived != null)
            onReceived(_rspns);
    }
}
