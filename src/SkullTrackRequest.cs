/*
 * Queues a skull-track event for the current player, serialized as a JSON object with "change" and
 * "type" fields and sent as the "data" parameter.
 */
using System;
using System.Collections;
using UnityEngine;

internal sealed class SkullTrackRequest : NetworkRequest
{
    internal SkullTrackRequest(string _type, int _change)
    {
        // Example: _type "raid" and _change -3 build an object with change -3 and type "raid", and
        // Print turns it into the text sent as "data".
        JSONObject eventData = new JSONObject(JSONObject.Type.OBJECT);
        eventData.AddField("change", _change);
        eventData.AddField("type", _type);

        Endpoint = "/skull_track/" + GameManager.Instance.GetPlayerId();
        Parameters = new Hashtable();
        Parameters.Add("data", eventData.Print());
        // Silent is fixed to false and the constructor attaches no callback.
        Silent = false;
        ProtectParameter("data");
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
