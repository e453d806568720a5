/*
 * Queues a login for one player. The id goes in the path and also, as compact JSON, in the "data"
 * parameter, which is marked protected.
 */
using System.Collections;

using System;

using UnityEngine;

internal sealed class LoginRequest : NetworkRequest {
    internal LoginRequest(string playerId, System.Action<string> callback = null) {
        Endpoint = "/login/" + playerId;
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
        data.AddField("playerid", playerId);
        System.Collections.Hashtable parameters = new System.Collections.Hashtable();
        // Print(false) gives the compact form, for example {"playerid":"p1"} for the id p1.
        parameters.Add("data", data.Print(false));
        Parameters = parameters;
        // Fixed to false; unlike the other requests here, the constructor takes no silent
        // argument.
        Silent = false;
        ProtectParameter("data");
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 0, false);
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        if ((object)Callback != null) {
            Callback.Invoke(response);
        }
    }
}
