using System;
using UnityEngine;

internal sealed partial class DatasetLoader
{
    /// <summary>
    /// Takes the dataset archive: one JSON object with a field per table (the table itself, or the
    /// table as JSON text), LZF-compressed and base64-encoded or as plain text. The tables are kept
    /// for RequestDataset. An archive that cannot be read switches to server mode. Either way the
    /// callers waiting on OnFallback are then told to read their tables.
    /// </summary>
    private void OnDatasetReceived(string response)
    {
        IsLoading = false;

        JSONObject archive = new JSONObject(NetworkManager.DecodeAndDecompress(response));
        if (archive && archive.type == JSONObject.Type.OBJECT)
        {
            unlockPrice = TableText(archive, "unlock_price");
            buildings = TableText(archive, "buildings");
            pveData = TableText(archive, "pve_data");
            xplevels = TableText(archive, "xplevels");
            store = TableText(archive, "store");
            leaderskills = TableText(archive, "leader_skills");
            leaderxplevels = TableText(archive, "leaderxplevels");
            missions = TableText(archive, "missions");
            raidcampmissions = TableText(archive, "raidcampmissions");
            unitstats = TableText(archive, "unitstats");
            upgrades = TableText(archive, "upgrades");
            powerups = TableText(archive, "powerups");
            gangPowerups = TableText(archive, "gang_powerups");
            cards = TableText(archive, "cards");
            colonybuildings = TableText(archive, "colonybuildings");
            dailyMissions = TableText(archive, "daily_missions");
            IsLoaded = true;
        }
        else
        {
            UnityEngine.Debug.LogError("DatasetLoader: the dataset archive could not be read, the tables come from the server");
            IsLocalMode = false;
        }

        if (OnFallback != null)
            OnFallback();
    }

    private static string TableText(JSONObject archive, string name)
    {
        JSONObject table = archive.GetField(name);
        if (table == null)
            return null;
        return table.IsString ? table.str : table.Print(false);
    }
}
