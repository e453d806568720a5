/*
 * Loads game datasets from ".zic" files in local mode, packaged or hosted, or by a direct server
 * request otherwise. The constructor queues a request whose SendRequest builds the file URL, hands
 * it to NetworkManager and tracks it on the loading screen when one exists. Outside local mode,
 * SendRequest only raises OnFallback. RequestDataset serves a dataset by name: in local mode from
 * the static string fields, otherwise by forwarding the name to the server as a path.
 */
using System;
using UnityEngine;

internal sealed partial class DatasetLoader : NetworkRequest
{
    /// <summary>
    /// These flags are static, so every DatasetLoader shares one local-mode setting and one loading
    /// state.
    /// </summary>
    internal static bool IsLocalMode;
    internal static bool IsLoaded;
    internal static bool IsLoading;

    private static string unlockPrice;
    private static string buildings;
    private static string pveData;
    private static string xplevels;
    private static string store;
    private static string leaderskills;
    private static string leaderxplevels;
    private static string missions;
    private static string raidcampmissions;
    private static string unitstats;
    private static string upgrades;
    private static string powerups;
    private static string gangPowerups;
    private static string cards;
    private static string colonybuildings;
    private static string dailyMissions;

    internal static Action OnFallback;

    internal DatasetLoader(string _path, bool _rw = false, int _rwt = 0)
    {
        Endpoint = _path;
        Parameters = null;
        Silent = _rw;
        Priority = _rwt;
        Enqueue();
    }

    internal override int SendRequest()
    {
        if (IsLocalMode)
        {
            // Once IsLoading is true, every further call returns -1 without sending anything.
            if (IsLoading)
                return -1;

            IsLoading = true;

            // Packaged streaming assets are used unless a non-empty datasetHash differs from currentDatasetHash; in that
            // case generalURL is the root.
            bool DatasetURIsSame = true;
            if (!string.IsNullOrEmpty(NetworkManager.Instance.datasetHash))
            {
                DatasetURIsSame = NetworkManager.Instance.datasetHash == NetworkManager.Instance.currentDatasetHash;
            }
            
            string rootURL = (DatasetURIsSame) ? UnityEngine.Application.streamingAssetsPath : NetworkManager.generalURL;
            if (!rootURL.Contains("://"))
                rootURL = "file://" + rootURL;

            int request = NetworkManager.Instance.BeginNetworkRequest(rootURL + Endpoint + ".zic", Parameters, OnDatasetReceived, Silent, true, Priority, false);

            if ((bool)LoadingScreen.instance)
                LoadingScreen.instance.TrackNetworkRequest("DatasetLoading", request, 1f);

            return request;
        }
        else
        {
            // Outside local mode no request is sent: the fallback handler, if set, is invoked and
            // -1 is returned.
            if (OnFallback != null)
                OnFallback();
        }
        return -1;
    }

    internal static void RequestDataset(string _path, Action<string> _callback)
    {
        if (IsLocalMode)
        {
            // Request names map to fields spelled differently, e.g. "gang_powerups" to
            // gangPowerups and "unlock_price" to unlockPrice. An unknown name never calls the
            // callback, and a known one passes whatever its field holds, which may be null.
            switch (_path)
            {
                case "buildings":
                    _callback(buildings);
                    break;
                case "cards":
                    _callback(cards);
                    break;
                case "colonybuildings":
                    _callback(colonybuildings);
                    break;
                case "gang_powerups":
                    _callback(gangPowerups);
                    break;
                case "leader_skills":
                    _callback(leaderskills);
                    break;
                case "leaderxplevels":
                    _callback(leaderxplevels);
                    break;
                case "missions":
                    _callback(missions);
                    break;
                case "powerups":
                    _callback(powerups);
                    break;
                case "pve_data":
                    _callback(pveData);
                    break;
                case "raidcampmissions":
                    _callback(raidcampmissions);
                    break;
                case "store":
                    _callback(store);
                    break;
                case "unitstats":
                    _callback(unitstats);
                    break;
                case "unlock_price":
                    _callback(unlockPrice);
                    break;
                case "upgrades":
                    _callback(upgrades);
                    break;
                case "xplevels":
                    _callback(xplevels);
                    break;
                case "daily_missions":
                    _callback(dailyMissions);
                    break;
            }
        }
        else
        {
            // Remote mode prefixes the name with "/" and passes the callback straight through,
            // with 50000 and true where SendRequest passes Priority and false.
            NetworkManager.Instance.BeginNetworkRequest("/" + _path, null, _callback, false, false, 50000, true);
        }
    }
}
