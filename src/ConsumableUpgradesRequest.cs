/*
 * Queues a consumable-upgrades request for one player id, adding that id to the caller's
 * parameters as "plrId". After the base response handling, the raw response text goes to the
 * optional callback.
 */
using System.Collections;

internal sealed class ConsumableUpgradesRequest : NetworkRequest
{
    internal ConsumableUpgradesRequest(string _id, Hashtable _data, System.Action<string> _onReceived = null, bool _override = false)
    {
        Endpoint = "/consumable_upgrades/" + _id;

        // The caller's Hashtable is used and changed in place; a null table throws, and one that
        // already holds "plrId" makes Hashtable.Add throw.
        Parameters = _data;
        Parameters.Add("plrId", _id);
        Silent = _override;

        ProtectParameter("data");
        Callback += _onReceived;
        Enqueue();
    }

    internal override int SendRequest()
    {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, OnResponse, Silent, false, 0, false);
    }

    protected override void OnResponse(string _rspns)
    {
        base.OnResponse(_rspns);
        if (Callback != null)
            Callback(_rspns);
    }
}
