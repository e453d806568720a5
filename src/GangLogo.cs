/*
 * Draws a gang emblem from NGUI sprites and a label: a background, an edge, a symbol, three
 * banners and a name. On Start it sizes the edge and symbol to match the background. If the logo
 * belongs to the player's own gang, it then fills from GangProfile and subscribes to the
 * profile-update event, and OnDestroy unsubscribes. For another gang, SetID stores the id, and
 * UpdateIcon requests that gang's data over the network, parses colors, symbol and name from JSON,
 * and passes them to SetLogo. With autoDisplay set, visibility follows whether there is a gang to
 * show.
 */
using UnityEngine;

public class GangLogo : MonoBehaviour
{
	public bool autoDisplay;
	public bool isOwnGang;
    public UISprite iconBackground;
    public UISprite iconEdge;
    public UISprite iconSymbol;
    public UISprite bannerLeft;
    public UISprite bannerRight;
    public UISprite bannerCenter;
    public UILabel nameLabel;
    string gangId = string.Empty;

	Vector3 LogoPos()
	{
		return (iconBackground == null) ? Vector3.zero : new Vector3(0, iconBackground.height * 10 / 218, 0);
    }

    /// <summary>
    /// Integer math on the background height. A height of 218 gives 218*120/180 = 145, with the
    /// fraction dropped.
    /// </summary>
    int LogoWidth()
    {
        return (iconBackground == null) ? 0 : iconBackground.height * 120 / 180;
    }

    /// <summary>
    /// A height of 218 gives exactly 130.
    /// </summary>
    int LogoHeight()
    {
        return (iconBackground == null) ? 0 : iconBackground.height * 130 / 218;
    }

    /// <summary>
    /// The isOwnGang flag wins outright. Otherwise a gang counts as the player's own only when the
    /// player has a non-empty tribe id equal to gangId.
    /// </summary>
    bool IsOwnGang()
    {
        if (isOwnGang)
        {
            return true;
        }
        else if (GameManager.Instance && !string.IsNullOrEmpty(GameManager.Instance.getTribeId()))
        {
            return GameManager.Instance.getTribeId() == gangId;
        }
        else
        {
            return false;
        }
    }

	void Start()
    {
		// Layout runs before UpdateIcon. Only a logo that is the player's own at Start subscribes;
		// an id set later through SetID never subscribes.
		AdjustSickers();

        if (IsOwnGang())
        {
            UpdateIcon();
            GameManager.OnGangProfileUpdateEvt += UpdateIcon;
        }
	}

    void AdjustSickers()
    {
        if (iconBackground)
        {
            var iconData = iconBackground.GetAtlasSprite();
            // Guards the division. For an atlas sprite of 100x200 and a height of 218, the scale
            // is 1.09 and the width becomes 109, which keeps the sprite's aspect ratio.
            if (iconData.height != 0)
            {
                var scale = (float)iconBackground.height / (float)iconData.height;
                iconBackground.width = (int)(iconData.width * scale);
            }

            if (iconEdge)
            {
                // The edge copies the background's final position, rotation and size, so it sits
                // exactly over it.
                iconEdge.transform.position = iconBackground.transform.position;
                iconEdge.transform.eulerAngles = iconBackground.transform.eulerAngles;
                iconEdge.width = iconBackground.width;
                iconEdge.height = iconBackground.height;
            }

            if (iconSymbol)
            {
                iconSymbol.transform.position = iconBackground.transform.position;
                iconSymbol.transform.eulerAngles = iconBackground.transform.eulerAngles;
                iconSymbol.width = LogoWidth();
                iconSymbol.height = LogoHeight();
            }
        }
    }

    void OnDestroy()
    {
        GameManager.OnGangProfileUpdateEvt -= UpdateIcon;
    }

    /// <summary>
    /// Activating turns on the root object first so the children can appear. Deactivating hides
    /// only the child parts and leaves the root active.
    /// </summary>
    public void SetActive(bool active)
    {
        if (active)
        {
            NGUITools.SetActive(gameObject, true);
        }

		if (bannerLeft) NGUITools.SetActive(bannerLeft.gameObject, active);
		if (bannerRight) NGUITools.SetActive(bannerRight.gameObject, active);
        if (bannerCenter) NGUITools.SetActive(bannerCenter.gameObject, active);
        if (nameLabel) NGUITools.SetActive(nameLabel.gameObject, active);
        if (iconBackground) NGUITools.SetActive(iconBackground.gameObject, active);
        if (iconEdge) NGUITools.SetActive(iconEdge.gameObject, active);
        if (iconSymbol) NGUITools.SetActive(iconSymbol.gameObject, active);
    }

    public void UpdateIcon()
    {
        if (IsOwnGang())
        {
            if (GameManager.Instance && !string.IsNullOrEmpty(GameManager.Instance.getTribeId()))
            {
                if (autoDisplay) SetActive(true);
                SetLogo(GangProfile.PrimaryColor, GangProfile.SecondaryColor, GangProfile.Emblem, GangProfile.GangName);
            }
            else
            {
                if (autoDisplay) SetActive(false);
                // A player without a tribe gets a silver emblem with symbol 1 and the localized
                // NO_GANG text.
                SetLogo(BaseTribePanel.EmblemColor.Silver, BaseTribePanel.EmblemColor.Silver, 1, Language.Get("NO_GANG", "Text"));
            }
        }
        else if (NetworkManager.Instance && !string.IsNullOrEmpty(gangId))
        {
            // The callback runs later, so the logo may have been destroyed by the time the
            // response arrives.
            NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(gangId, false, (string result) => {

                // Unity makes a destroyed component compare equal to null, so late responses stop
                // here.
                if (this == null) return;

                JSONObject infoData = new JSONObject(result);

                // These defaults stand for any field the response lacks.
                BaseTribePanel.EmblemColor primaryColor = BaseTribePanel.EmblemColor.Silver;
                BaseTribePanel.EmblemColor secondaryColor = BaseTribePanel.EmblemColor.Silver;
                int emblemSymbol = 1;
                string gangName = string.Empty;

                if (infoData.HasField("primary_color"))
                {
                    ToolKit.TryParseEnum<BaseTribePanel.EmblemColor>(ref primaryColor, infoData["primary_color"].str);
                }

                if (infoData.HasField("secondary_color"))
                {
                    ToolKit.TryParseEnum<BaseTribePanel.EmblemColor>(ref secondaryColor, infoData["secondary_color"].str);
                }

                if (infoData.HasField("symbol"))
                {
                    // The numeric value is truncated to an int.
                    emblemSymbol = (int)infoData["symbol"].n;
                }

                if (infoData.HasField("name"))
                {
                    gangName = NetworkManager.UnEscapeUrl(infoData["name"].str);                    
                }

                SetLogo(primaryColor, secondaryColor, emblemSymbol, gangName);
            }));
        }
        else if (nameLabel)
        {
            nameLabel.text = Language.Get("NO_GANG", "Text");
        }
    }

    public void SetLogo(BaseTribePanel.EmblemColor primaryColor, BaseTribePanel.EmblemColor secondaryColor, int emblemSymbol, string gangName)
    {
        var primaryColorCode = BaseTribePanel.EnumToColor(primaryColor);
        var secondaryColorCode = BaseTribePanel.EnumToColor(secondaryColor);
        // Symbol 3, for example, selects the sprite "Emblem_symbol_3".
        var emblemName = "Emblem_symbol_" + emblemSymbol;

        // The primary color tints the banners and background; the secondary color tints the edge
        // and symbol.
        if (bannerLeft) bannerLeft.color = primaryColorCode;
        if (bannerRight) bannerRight.color = primaryColorCode;
        if (bannerCenter) bannerCenter.color = primaryColorCode;
        if (iconBackground) iconBackground.color = primaryColorCode;
        if (iconEdge) iconEdge.color = secondaryColorCode;
        if (iconSymbol)
        {
            iconSymbol.color = secondaryColorCode;
            iconSymbol.spriteName = emblemName;
        }

        if (nameLabel)
        {
            nameLabel.text = gangName;
        }
    }

    public void SetID(string id, bool updateIcon = false)
    {
        gangId = id;
        if (updateIcon)
        {
            // An empty id skips the refresh even when one is requested. With autoDisplay set, the
            // logo is then hidden below.
            if (!string.IsNullOrEmpty(gangId))
            {
                UpdateIcon();
            }
        }

        if (autoDisplay) SetActive(!string.IsNullOrEmpty(gangId));
    }
}
