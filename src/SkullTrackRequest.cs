using System;
using System.Collections;
using UnityEngine;

internal sealed class SkullTrackRequest : NetworkRequest
{
    internal SkullTrackRequest(string _type, int _change)
    {
        // The change and type travel as one JSON string under the "data" key, not as separate form
        // fields.
        JSONObject eventData = new JSONObject(JSONObject.Type.OBJECT);
        eventData.AddField("change", _change);
        eventData.AddField("type", _type);

        pathURL = "/skull_track/" + GameManager.Instance.flm();
        postData = new Hashtable();
        postData.Add("data", eventData.Print());
        doOverrideRequest = false;
        prxRqs("data");
        // Start runs last so that the path, body and flags above are already set when it runs.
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
