/*
 * Fills the event building tab each time it is enabled. It finds the decorative event building
 * definition and any placed building for the current event type. It then shows level-1 build info
 * or the placed building's level, and the next level's stat gain and upgrade time.
 * pathsForPrefabs, indexed by level, picks the prefabs rendered into the current and next
 * previews. Two image generators are loaded from Resources on first use, reused on later enables
 * and destroyed with the tab.
 */
using UnityEngine;
using System.Collections.Generic;


public class SpecialShopTab : MonoBehaviour 
{
	public UILabel nameLabel;
	public UILabel[] statLabels;
	public UILabel descLabel;
	
	public UILabel currentPriceLabel;
	public UILabel currentTimeLabel;
	
	public UILabel nextLevelLabel;
	public UILabel[] nextStatLabels;
	
	public UILabel nextPriceLabel;
	public UILabel nextTimeLabel;
	
	public UILabel maxReachedLabel;
	
	public BuildSpecialButton buildButton;
	public UpgradeSpecialButton upgradeButton;

	public UITexture currentImage;
	public UITexture nextImage;
	
	public GameObject upgradeContainer;
	
	public GameObject currentPanel;
	public GameObject upgradePanel;
	
	/// <summary>
	/// One prefab path per level: entry level-1 feeds the current preview and entry level feeds the
	/// next one, so the array length also caps the upgrade path.
	/// </summary>
	public string[] pathsForPrefabs;
	
	GameObjectImageGenerator m_currentImageGenerator;
	GameObjectImageGenerator m_nextImageGenerator;
	
	Building m_building;
	
	BuildingBaseData baseBuilding;

	/// <summary>
	/// 0 when no event building is placed; raised to 1 before the previews are chosen.
	/// </summary>
	int m_level;

	void OnEnable()
	{
		List<BuildingBaseData> events = new List<BuildingBaseData>();
		BuildingManager.Instance.GetBuildingsByShopCategory(ref events, eBuildingShopCategory.DECORATIVE);
		foreach(BuildingBaseData event_B in events)
		{
			// The first definition matching both the event class and the current event type wins.
			if(event_B.BuildingClass == eBuildingClass.EVENT && event_B.EventType == GameManager.Instance.specialEventType)
			{
				baseBuilding = event_B;
				break;
			}
		}
		foreach(Building building in Building.AllInstances)
		{	
			
			// Likewise the first placed building of this event is taken as the one to upgrade.
			if(building.buildingClass == eBuildingClass.EVENT && building.buildingEvent == GameManager.Instance.specialEventType)
			{
				m_building = building;
				break;
			}	
		}
		if(maxReachedLabel)
		{
			// Both placeholders receive the player's name.
			maxReachedLabel.text = Language.Get ("MAX_LEVEL_REACHED_EASTER","Events").Replace("{X}", GameManager.Instance.GetPlayerName()).Replace("{Y}", GameManager.Instance.GetPlayerName());

			NGUITools.SetActive(maxReachedLabel.gameObject, false);
		}
		
		nameLabel.text = GetName(baseBuilding).ToUpperInvariant();
		descLabel.text = Language.Get ((baseBuilding.BuildingType+"_DESC"), "Buildings");
		
		BuildingLevel buildingLevel = null;
		// With nothing placed, the tab shows the build button and the level-1 construction time,
		// and the upgrade button appears with its disabled sprite.
		if(m_building == null)
		{
			m_level = 0;
			buildButton.buildingType = baseBuilding.BuildingType;
			NGUITools.SetActive(buildButton.gameObject, true);
			NGUITools.SetActive(currentTimeLabel.gameObject, true);
			
			NGUITools.SetActive(upgradeButton.gameObject, true);
			NGUITools.SetActive(upgradeButton.disabledSprite, true);
			
			upgradeButton.building = null;
			
			buildingLevel = BuildingManager.Instance.GetBuildingLevelDataFor(baseBuilding.BuildingType, 1);

			if(buildingLevel != null)
			{
				// buildingtime is read as seconds: 45 gives 0.75, below 1, so "45" seconds is
				// shown; 150 gives 2.5, shown as "2.5" minutes.
				float buildTime = (int)buildingLevel.buildingtime / 60.0f;
				if (buildTime < 1) 
				{
                    currentTimeLabel.text = Language.Get ("CONSTRUCTION_TIME", "Buildings") + ": " + (int)(buildTime * 60) + " " + Language.Get ("DURATION_SECOND", "Buildings");
                }
                else 
				{
                    currentTimeLabel.text = Language.Get ("CONSTRUCTION_TIME", "Buildings") + ": " + buildTime + " " + Language.Get ("DURATION_MINUTE", "Buildings");
                }
            }
		}
		else 
		{
			m_level = m_building.Level;
			
			buildingLevel = BuildingManager.Instance.GetBuildingLevelDataFor(baseBuilding.BuildingType, m_level);			
						
			NGUITools.SetActive(buildButton.gameObject, false);
		}

		if(buildingLevel != null)
		{	
			statLabels[0].text = buildingLevel.hitpoints.ToString();
		}
		// Upgrade info appears while m_level is at most Length-1; with 3 paths, levels 0 to 2 show
		// it and level 3 shows the max-level state.
		if(m_level <= pathsForPrefabs.Length - 1)
		{
			upgradeContainer.SetActive(true);
			
			BuildingLevel nextBuildingLevel;
			// Level 0 is treated as level 1 from here on, so an unbuilt building shows level 2 as
			// next and uses prefab entries 0 and 1.
			if(m_level == 0) 
				m_level++;
			else
			{
				NGUITools.SetActive(buildButton.gameObject, false);
				NGUITools.SetActive(currentTimeLabel.gameObject, false);
				
				upgradeButton.building = m_building;
				upgradeButton.Init();

				NGUITools.SetActive(upgradeButton.gameObject, true);
				NGUITools.SetActive(upgradeButton.disabledSprite, false);
			}			
				
			nextLevelLabel.text = Language.Get ("VALENTINE_NEXT_LEVEL", "Events").Replace("{X}", (string.Empty+(m_level+1)));
			
			nextBuildingLevel = BuildingManager.Instance.GetBuildingLevelDataFor(baseBuilding.BuildingType, m_level + 1);
			if(nextBuildingLevel != null)
			{
				// Shows the hitpoint gain over the current level, e.g. 500 to 800 gives "+300".
				nextStatLabels[0].text = "+" + (nextBuildingLevel.hitpoints-buildingLevel.hitpoints);
				
				// The upgrade time goes into {X} as whole seconds, e.g. a buildingtime of 150
				// shows 150 with the seconds word.
				float buildTime = (int)nextBuildingLevel.buildingtime / 60.0f;
				if (buildTime < 1) 
				{
					nextTimeLabel.text = Language.Get ("UI_UPGRADETIME", "Text").Replace("{X}", (((int)(buildTime * 60) )+ " " + Language.Get ("DURATION_SECOND", "Buildings")));
                }
                else 
				{
					nextTimeLabel.text = Language.Get ("UI_UPGRADETIME", "Text").Replace("{X}", (((int)(buildTime * 60) )+ " " + Language.Get ("DURATION_SECOND", "Buildings")));
			    }
			}
		} else {
			
			upgradeContainer.SetActive(false);
			NGUITools.SetActive(currentTimeLabel.gameObject, false);
			nextLevelLabel.text = Language.Get ("LEADER_MAX_LEVEL", "Units");
			NGUITools.SetActive(maxReachedLabel.gameObject, true);
		}
		
		
		// Built once and placed far off at (10000,10000,10000); later enables only swap the
		// rendered building.
		if(m_currentImageGenerator == null)
		{
			Object preGameObjectTexture = Resources.Load("GUI/GameObjectImage");
			if(preGameObjectTexture)
			{
				GameObject GameObjectTexture = (GameObject)Object.Instantiate(preGameObjectTexture, new Vector3(10000,10000,10000), Quaternion.identity);
				m_currentImageGenerator = GameObjectTexture.GetComponent<GameObjectImageGenerator>();
				if(m_currentImageGenerator)
				{
					m_currentImageGenerator.BackgroundColor = new Color(0.27058825f,0.39607844f,0.48235294f,0f);
					// m_level is at least 1 here, because 0 was raised earlier and placed
					// buildings use their own level.
					m_currentImageGenerator.SetBuilding(pathsForPrefabs[m_level - 1]);
				}
			}
			else
			{
				Debug.LogError("Missing GameObjectImage generator texture!");
			}
		}
		else
		{
			m_currentImageGenerator.BackgroundColor = new Color(0.27058825f,0.39607844f,0.48235294f,0f);
			m_currentImageGenerator.SetBuilding(pathsForPrefabs[m_level - 1]);
		}
		
		if(m_currentImageGenerator)
		{
			// Points the preview texture's EnableBuildingCamera at the generator's camera, so the
			// texture shows its render.
			EnableBuildingCamera generator = (currentImage != null)?currentImage.GetComponent<EnableBuildingCamera>():null;
			if(generator)
				generator.buildingCamera = m_currentImageGenerator.rtsCamera;
		}
		
		// The next-level preview exists only below the cap and sits at the opposite far corner
		// from the current one.
		if(m_level <= pathsForPrefabs.Length - 1)
		{
			if(m_nextImageGenerator == null)
			{
				Object preGameObjectTexture = Resources.Load("GUI/GameObjectImage2");
				if(preGameObjectTexture)
				{
					GameObject GameObjectTexture = (GameObject)Object.Instantiate(preGameObjectTexture, new Vector3(-10000,-10000,-10000), Quaternion.identity);
					m_nextImageGenerator = GameObjectTexture.GetComponent<GameObjectImageGenerator>();
					if(m_nextImageGenerator)
					{
						m_nextImageGenerator.BackgroundColor = new Color(0.27058825f,0.39607844f,0.48235294f,0f);
						m_nextImageGenerator.SetBuilding(pathsForPrefabs[m_level]);
					}
				}
				else
				{
					Debug.LogError("Missing GameObjectImage generator texture!");
				}
			}
			else
			{
				m_nextImageGenerator.BackgroundColor = new Color(0.27058825f,0.39607844f,0.48235294f,0f);
				m_nextImageGenerator.SetBuilding(pathsForPrefabs[m_level]);
			}	
		}
		
		if(m_nextImageGenerator)
		{
			EnableBuildingCamera generator = (nextImage != null)?nextImage.GetComponent<EnableBuildingCamera>():null;
			if(generator)
				generator.buildingCamera = m_nextImageGenerator.rtsCamera;
		}
	}
	
	/// <summary>
	/// The generators were instantiated without a parent, so they are destroyed explicitly along
	/// with the tab.
	/// </summary>
	void OnDestroy()
	{		
		if(m_currentImageGenerator)
		{
			Destroy(m_currentImageGenerator.gameObject);
		}
		
		if(m_nextImageGenerator)
		{
			Destroy(m_nextImageGenerator.gameObject);
		}
	}
	
	/// <summary>
	/// Localized name from the "Buildings" table, keyed by the building type's name.
	/// </summary>
	public string GetName(BuildingBaseData a)
	{
		string returnedName = Language.Get (a.BuildingType.ToString(), "Buildings");
		return returnedName;
	}
}
