/*
 * Queues a delete for one daily mission named in the path. The response is reported together with
 * the id that BeginNetworkRequest returned for this send.
 */
using System;
using System.Collections;

internal sealed class DeleteDailyMissionRequest : NetworkRequest {
    private System.Action<string, int> deleteCallback;
    /// <summary>
    /// Holds -1 until SendRequest records the id returned for the send.
    /// </summary>
    private int requestId = -1;
    internal DeleteDailyMissionRequest(string missionId, System.Collections.Hashtable parameters, System.Action<string, int> callback = null, bool silent = false) {
        Endpoint = "/deleteDailyMission/" + missionId;
        Parameters = parameters;
        Silent = silent;
        if ((object)callback != null) {
            deleteCallback += callback;
        }
        Enqueue();
    }
    internal override int SendRequest() {
        // Stored so that OnResponse can tell the caller which send this response belongs to.
        requestId = NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 0, false);
        return requestId;
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        if ((object)deleteCallback != null) {
            deleteCallback.Invoke(response, requestId);
        }
    }
}
