using System.Collections;

internal sealed class RemoveBuildingRequest : NetworkRequest
{
    internal RemoveBuildingRequest(string _id, Hashtable _data, System.Action<string> _onReceived = null, bool _override = false)
    {
        pathURL = "/removebuilding/" + _id;
       
        // The caller's table is changed in place. It must not be null or already hold "plrId",
        // because Hashtable.Add throws on a duplicate key.
        postData = _data;
        postData.Add("plrId", _id);
        doOverrideRequest = _override;

        prxRqs("id");
        onReceived += _onReceived;
        Start();
    }

    internal override int Send()
    {
        return NetworkManager.Instance.igq(pathURL, postData, OnResponse, doOverrideRequest, false, 1000, false);
    }

    protected override void OnResponse(string _rspns)
    {
        base.OnResponse(_rspns);
        if (onReceived != null)
            onReceived(_rspns);
    }
}
