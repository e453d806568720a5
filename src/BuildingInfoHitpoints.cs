/*
 * Shows one stat row in a building info panel: a name label, an icon, the current value and the
 * upgrade increase. Awake finds the optional child widgets by name and sets the per-hour suffix,
 * and Start calls Refresh once. Refresh writes the labels, scaling the production, damage and
 * hitpoint values by active multipliers and tinting them green when a multiplier exceeds one. It
 * ends by calling ShowUpgradeInfo, which toggles visibility according to the info panel's upgrade
 * state.
 */
using UnityEngine;

public class BuildingInfoHitpoints : MonoBehaviour
{
	private UILabel m_ValueLabelInfo;
	private UILabel m_ValueLabelUpgrade;
    private UILabel m_ValueLabelCurrent;
    private UISprite m_Image;

	public string Name;
	public string ImageName;
	public float CurrentValue;
	public float NextValue;
	public string Suffix;

    private GameObject m_CachedGameObject;
    public bool HideAll;

    /// <summary>
    /// Looks up gameObject on first access and reuses it afterwards.
    /// </summary>
    public GameObject cachedGameObject {
        get {
            if (m_CachedGameObject == null)
            {
                m_CachedGameObject = gameObject;
            }

            return m_CachedGameObject;
        }
    }
		
	/// <summary>
	/// Selects which buff, if any, Refresh applies to DAMAGE and HITPOINTS_TEXT rows.
	/// </summary>
	internal eBuildingType m_BuildingType;

	void Awake ()
	{
			// Each child is optional. A missing one leaves its field null, and Refresh and
			// ShowUpgradeInfo then skip that widget.
			Transform tempChild = transform.FindChild ( "Label" );
			if ( tempChild )
					m_ValueLabelInfo = tempChild.gameObject.GetComponentInChildren<UILabel> ();

			tempChild = transform.FindChild ( "LabelAmount" );
			if ( tempChild )
					m_ValueLabelUpgrade = tempChild.gameObject.GetComponentInChildren<UILabel> ();

			tempChild = transform.FindChild ( "LabelCurrent" );
			if ( tempChild )
					m_ValueLabelCurrent = tempChild.gameObject.GetComponent<UILabel> ();

			tempChild = transform.FindChild ( "Image" );
			if ( tempChild )
					m_Image = tempChild.gameObject.GetComponent<UISprite> ();

			// Applies ImageName while keeping the sprite's current size.
			if ( m_Image )
					SetImage ( ImageName, m_Image.width, m_Image.height );

	
				// Strips the {X} placeholder from the per-hour text so it can follow a number,
				// replacing any suffix set in the inspector.
				Suffix = Language.Get("PER_HOUR", "Buildings").Replace("{X}","");
	
	}

	void Start ()
	{
			Refresh ();
	}
	
	public void SetImage ( string texName, int width, int height )
	{
		if ( !m_Image )
			return;

			m_Image.spriteName = texName;
			m_Image.width = width;
			m_Image.height = height;
	}

    public void DestroyLabelCurrent()
    {
        if (m_ValueLabelCurrent)
        {
            GameObject.Destroy(m_ValueLabelCurrent.gameObject);
        }

        // Cleared right away so later Refresh calls skip the label even before Unity's deferred
        // Destroy runs.
        m_ValueLabelCurrent = null;
    }

	public void Refresh ()
	{
		if (m_ValueLabelInfo)
		{
            // SLOWDOWN rows get " %" placed before the suffix.
            if (Name == "SLOWDOWN")
            {
                m_ValueLabelInfo.text = Language.Get(Name, "Buildings") + " %" + Suffix;
            }
            else
            {
                m_ValueLabelInfo.text = Language.Get(Name, "Buildings") + Suffix;
            }
		}

        if (m_ValueLabelCurrent)
        {
            if (ImageName == "tavern_popcap_icon")
            {
                // The population-cap row shows the current value plus 5: a CurrentValue of 20
                // displays "25".
                m_ValueLabelCurrent.text = ((int)(CurrentValue + 5)).ToString();
            }
            else
            {
                float newCurrentValue = CurrentValue;

                if (Name == "RUMPRODUCTION")
                {
                    // A rum multiplier of 1.5 turns 100 into 150 and tints the label green.
                    float rumBoost = GameManager.Instance.GetRumMultiplier();
                    
                    newCurrentValue *= rumBoost;

                    if (rumBoost > 1.0f)
                    {
                        m_ValueLabelCurrent.color = Color.green;
                    }
                }
                else if (Name == "GOLDPRODUCTION")
                {
                    float goldBoost = GameManager.Instance.GetGoldMultiplier();

                    newCurrentValue *= goldBoost;

                    if (goldBoost > 1.0f)
                    {
                        m_ValueLabelCurrent.color = Color.green;
                    }
                }
                else if (Name == "DAMAGE" && (m_BuildingType == eBuildingType.ANTI_AIR_TOWER || m_BuildingType == eBuildingType.CANNON_TOWER || m_BuildingType == eBuildingType.ARCHER_TOWER))
                {
					float adjustedSights = 1.0f;

					if ( GameManager.Instance != null )
					{
						// The sights buff applies only when the loaded level is the local player's
						// own stronghold. Elsewhere the factor stays 1.
						if ( GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.GetPlayerId() )
							adjustedSights = BuffManager.Instance.GetBuffValue( true, BuffID.ADJUST_SIGHTS );
					}

					newCurrentValue *= adjustedSights;

					if ( adjustedSights > 1.0f )
						m_ValueLabelCurrent.color = Color.green;
                }
								else if ( Name == "HITPOINTS_TEXT" && (m_BuildingType == eBuildingType.WALL || m_BuildingType == eBuildingType.WALL_CORNER || 
																		m_BuildingType == eBuildingType.DISTILLERY || m_BuildingType == eBuildingType.RUM_STORAGE ||
																		m_BuildingType == eBuildingType.GOLD_STORAGE || m_BuildingType == eBuildingType.RAID_CAMP ) )
								{
										float fortifyWalls = 1.0f;

										// Under the same own-stronghold check, walls and wall
										// corners use FORTIFY_WALLS. Distillery, rum storage, gold
										// storage and raid camp use BOLSTER_LOCKS.
										if ( GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.GetPlayerId() )
										{
												if ( m_BuildingType == eBuildingType.WALL || m_BuildingType == eBuildingType.WALL_CORNER )
														fortifyWalls = BuffManager.Instance.GetBuffValue ( true, BuffID.FORTIFY_WALLS );
												else if ( m_BuildingType == eBuildingType.DISTILLERY || m_BuildingType == eBuildingType.RUM_STORAGE || m_BuildingType == eBuildingType.GOLD_STORAGE || m_BuildingType == eBuildingType.RAID_CAMP )
                                                        fortifyWalls = BuffManager.Instance.GetBuffValue(true, BuffID.BOLSTER_LOCKS);
										}

										newCurrentValue *= fortifyWalls;

										if ( fortifyWalls > 1.0f )
												m_ValueLabelCurrent.color = Color.green;
								}

                // Truncates, so 12.9 displays as 12.
                m_ValueLabelCurrent.text = ((int)newCurrentValue).ToString();
            }
        }

        if (m_ValueLabelUpgrade)
        {
            // Shows the gain from upgrading: a NextValue of 150 over 120 gives "+30" plus the
            // suffix.
            m_ValueLabelUpgrade.text = "+" + ((int)(NextValue - CurrentValue)).ToString() + Suffix;
        }

        // With no info panel instance this is false, so the upgrade widgets are hidden.
        bool infoPanelIsUpgrading = BuildingInfoPanel.instance && BuildingInfoPanel.instance.isInUpgradeConfirmation;

        ShowUpgradeInfo (infoPanelIsUpgrading);
    }

    public void ShowUpgradeInfo(bool isInUpgradeConfirmation)
    {
        // For HideAll rows, the name, icon and current value appear only during upgrade
        // confirmation. The upgrade label follows that state for every row.
        if ( HideAll )
        {
            if ( m_ValueLabelInfo )
                NGUITools.SetActive ( m_ValueLabelInfo.gameObject, isInUpgradeConfirmation );
            if ( m_Image )
                NGUITools.SetActive ( m_Image.gameObject, isInUpgradeConfirmation );
            if ( m_ValueLabelCurrent )
                NGUITools.SetActive ( m_ValueLabelCurrent.gameObject, isInUpgradeConfirmation );
        }

        if (m_ValueLabelUpgrade )
            NGUITools.SetActive ( m_ValueLabelUpgrade.gameObject, isInUpgradeConfirmation );
    }
}
