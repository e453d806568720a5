/*
 * Queues a request to /buildings with the caller's parameters. When the response arrives, it is
 * handed back together with the BuildingData the request was created for.
 */
using System;
using System.Collections;

internal sealed class BuildingsRequest : NetworkRequest {
    private BuildingData building;
    /// <summary>
    /// Kept apart from the base Callback because it also carries the building; it stays null when
    /// no callback was given.
    /// </summary>
    private System.Action<string, BuildingData> buildingCallback;
    internal BuildingsRequest(BuildingData buildingData, System.Collections.Hashtable parameters, System.Action<string, BuildingData> callback = null, bool silent = false) {
        building = buildingData;
        Endpoint = "/buildings";
        Parameters = parameters;
        Silent = silent;
        ProtectParameter("data");
        buildingCallback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 15000, false);
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        if ((object)buildingCallback != null) {
            buildingCallback.Invoke(response, building);
        }
    }
}
