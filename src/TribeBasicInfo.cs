/// <summary>
/// Builds a tribe summary from a server JSON object. It starts from defaults (DarkBlue primary,
/// LightGreen secondary, emblem 1, role UNKNOWN) and replaces each one with the matching field when
/// that field is present. The role comes from the members entry whose id equals the local player's
/// id, so it stays UNKNOWN when the player is not listed. The name field is Base64-decoded.
/// </summary>
public struct TribeBasicInfo
{
    public string name;
    public int emblem;
    public BaseTribePanel.EmblemColor primaryColor;
    public BaseTribePanel.EmblemColor secondaryColor;
    public BaseTribePanel.TribeRole role;
    public TribeBasicInfo(JSONObject _obj)
    {
        BaseTribePanel.EmblemColor pColor = global::BaseTribePanel.EmblemColor.DarkBlue;
        BaseTribePanel.EmblemColor sColor = global::BaseTribePanel.EmblemColor.LightGreen;
        int tEmblem = 1;
        BaseTribePanel.TribeRole role = global::BaseTribePanel.TribeRole.UNKNOWN;
        if (_obj.HasField("primary_color"))
        {
            ToolKit.TryParseEnum(ref pColor, _obj["primary_color"].str);
        }
        if (_obj.HasField("secondary_color"))
        {
            ToolKit.TryParseEnum(ref sColor, _obj["secondary_color"].str);
        }
        if (_obj.HasField("symbol"))
        {
            // The symbol value is read as a number and cast to int, so 3.7 becomes 3.
            tEmblem = (int)_obj["symbol"].n;
        }
        if (_obj["members"] != null && _obj["members"].isContainer)
        {
            foreach (JSONObject jso in _obj["members"].list)
            {
                if (jso.HasField("id"))
                {
                    string jsId = jso["id"].str;
                    // If several entries match, the last one that has a role decides it.
                    if (jsId == GameManager.Instance.GetPlayerId() && jso.HasField("role"))
                    {
                        ToolKit.TryParseEnum(ref role, jso["role"].str);
                    }
                }
            }
        }

        emblem = tEmblem;
        string nm = string.Empty;
        _obj.GetField(ref nm, "name");
        name = NetworkManager.DecodeFromBase64(nm);
        primaryColor = pColor;
        secondaryColor = sColor;
        this.role = role;
    }
}
