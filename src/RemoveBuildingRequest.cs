/*
 * Queues a remove-building request for the given id, adding that id to the caller's parameters as
 * "plrId". After the base response handling, the raw response goes to the optional callback.
 */
using System.Collections;

internal sealed class RemoveBuildingRequest : NetworkRequest
{
    internal RemoveBuildingRequest(string _id, Hashtable _data, System.Action<string> _onReceived = null, bool _override = false)
    {
        Endpoint = "/removebuilding/" + _id;
       
        // The caller's table is changed in place; null throws, and an existing "plrId" key makes
        // Hashtable.Add throw.
        Parameters = _data;
        Parameters.Add("plrId", _id);
        Silent = _override;

        ProtectParameter("id");
        Callback += _onReceived;
        Enqueue();
    }

    internal override int SendRequest()
    {
        // The sixth argument here is 1000, where the consumable-upgrades request passes 0.
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, OnResponse, Silent, false, 1000, false);
    }

    protected override void OnResponse(string _rspns)
    {
        base.OnResponse(_rspns);
        if (Callback != null)
            Callback(_rspns);
    }
}
