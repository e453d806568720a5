using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class BuildingManager : MonoBehaviour
{
    #region Methods
    /// <summary>
    /// Gets a building class for the given type 
    /// </summary>
    /// <param name="type">type of building</param>
    /// <returns>building class</returns>
    public eBuildingClass GetBuildingClassFor(eBuildingType type)
    {
        if (buildings != null) return buildings.GetBuildingClassFor(type);
        return eBuildingClass.NONE;
    }

    /// <summary>
    /// Checks if the given building type is a event building that's currently active
    /// </summary>
    /// <param name="type">type of building</param>
    /// <returns>building is active event building</returns>
    public bool IsBuildingCurrentEventBuilding(eBuildingType type)
    {
        if (buildings != null) return buildings.IsBuildingCurrentEventBuilding(type);
        return false;
    }

    /// <summary>
    /// Stuns all buildings close to a given position
    /// </summary>
    /// <param name="duration">duration of the stun</param>
    /// <param name="pos">position of the stun effect</param>
    /// <param name="stunArea">radius of the effect</param>
    /// <param name="ignoreY">check ignores Y position</param>
    public void Stun(float duration, Vector3 pos = default(Vector3), float stunArea = 15f, bool ignoreY = false)
    {
        Building building;

        // Friendly buildings are skipped before any distance work, so the radius never applies to
        // the player's own stronghold.
        foreach (Building instance in Building.AllInstances)
        {
            // Stun only enemy buildings
            building = instance;
            if (!building.enemyBuilding) continue;

            // Check distance if any
            if (ignoreY)
            {
                float y = 0f;
                // Assigning to the by-value parameter flattens the caller's point once, so every
                // later building is compared on the same horizontal plane; pos is later passed to
                // Stun flattened.
                pos.y = y;

                Vector3 position = building.transform.position;
                position.y = y;

                // Distance is only checked when ignoreY is set; with ignoreY false every enemy
                // building is stunned regardless of stunArea or position.
                if (Vector3.Distance(pos, position) > stunArea) continue;
            }

            // We have a valid target
            building.Stun(duration, pos);
        }
    }

    /// <summary>
    /// Gets the virtual currency id according to building category
    /// </summary>
    /// <param name="type">type of building</param>
    /// <returns>virtual currency id</returns>
    internal InGameCurrency GetActualCurrencyFor(eBuildingType type)
    {
        // Take care of the carpenter as a special cases
        if (type == eBuildingType.CARPENTER) return InGameCurrency.SKULLS;

        // Decorations, special currency with fallback to skulls if event time is over
        eBuildingCategory buildingCategory;
        // The category is fetched once and reused by the pearl shop check below, so the decoration
        // branch must stay ahead of it.
        if ((buildingCategory = GetBuildingCategoryFor(type)) == eBuildingCategory.DECORATION)
        {
            // Decorations cost special currency only while event time is on and this type is the
            // current event building; after the event they fall back to skulls.
            if (GameManager.Instance.eventActive && IsBuildingCurrentEventBuilding(type)) return InGameCurrency.SPECIAL;
            return InGameCurrency.SKULLS;
        }

        // Pearl shop, special currency
        if (buildingCategory == eBuildingCategory.PEARLSHOP) return InGameCurrency.PEARLS;

        // Everything else uses gold
        return InGameCurrency.GOLD;
    }

    /// <summary>
    /// Resets all building currently being moved by the player
    /// </summary>
    internal void ResetMovedBuildings()
    {
        // Iterate all local instances
        for (int i = movedBuildings.Count - 1; i >= 0; i--)
        {
            // Walks backwards so entries that MoveTo or PlaceBuilding take out of the moved list
            // do not shift the ones still to visit.
            Building building = movedBuildings[i];
            if (!building) continue;
            
            // Move them all to their ORIGINAL place rather than call PlacePressed
            building.MoveTo(building.originalPosition, true, false, false);
            // Placement follows the move so the building is re-placed at its original position,
            // not wherever the player dragged it.
            building.PlaceBuilding(true, false);
        }

        // Clears the current moved building once every building is back in place.
        MoveBuilding(null);
    }

    /// <summary>
    /// Gets the minimum level for a given building type and unit in order for the unit to be hired from that building
    /// </summary>
    /// <param name="type">building type</param>
    /// <param name="unitType">unit to check</param>
    /// <returns>minimum level</returns>
    internal int GetBuildingMinimumLevelFor(eBuildingType type, UnitTypes unitType)
    {
        if (buildings != null) return buildings.GetMinimumLevelFor(type, unitType);
        return 0;
    }

    /// <summary>
    /// Highlights all blocked areas
    /// </summary>
    /// <param name="show">highlight state</param>
    internal void ShowBlocked(bool show)
    {
        List<GridBlocker> blockers;

        // Not loaded?
        if (!playerStrongholdIsLoaded) return;

        // Steal the list
        blockers = GridBlocker.allInstances;
        // The count is read once up front; the list is the shared static one, so the loop relies
        // on it not growing or shrinking meanwhile.
        for (int i = 0, l = blockers.Count; i < l; i++)
        {
            // Stop!
            GridBlocker blocker = blockers[i];
            if (!blocker) continue;
            // Blockers that are already blocked are never highlighted, so only free areas react to
            // the show flag.
            if (blocker.blocked) continue;

            // Do it!
            blocker.Highlight(show);
        }
    }

    /// <summary>
    /// Highlight the pirate ship placement area
    /// </summary>
    /// <param name="show">highlight state</param>
    internal void ShowPortArea(bool show)
    {
        // Stop!
        if (SpawnZone.instance == null) return;

        // Do it!
        SpawnZone instance = SpawnZone.instance;
        bool flag = show;
        instance.SetVisible(flag);
    }

    /// <summary>
    /// Get all the unlocks associated to the given building type an its improvement level
    /// </summary>
    /// <param name="itemList">unlocked item list</param>
    /// <param name="type">building type</param>
    /// <param name="level">improvement level</param>
    public void GetUnlocks(ref List<UpgradeNoticeItem> itemList, eBuildingType type, int level)
    {
        eBuildingType type2;
        UpgradeNoticeItem upgradeNoticeItem;
        // A fresh list is filled by the data source so the caller's itemList only gets the notice
        // items built below.
        List<BuildingBaseData> list = new List<BuildingBaseData>();

        // Get all new buildings at this level
        buildings.GetNewBuildingsUnlocked(ref list, type, level);
        for (int i = 0; i < list.Count; i++)
        {
            BuildingBaseData buildingData = list[i];
            if (buildingData == null) continue;

            // Store it
            upgradeNoticeItem = new UpgradeNoticeItem();
            upgradeNoticeItem.imageSprite = (buildingData.BuildingType.ToString() + "_icon").ToLower();
            upgradeNoticeItem.isLevelUp = false;
            upgradeNoticeItem.imageAtlas = QualitySetter.Instance.BuildingsReferenceAtlas;
            upgradeNoticeItem.text = Language.Get(buildingData.BuildingType.ToString(), "Buildings");

            // Add it to the list
            itemList.Add(upgradeNoticeItem);
        }

        // Special upgrade case for the mansion (+X more content)
        if (type == eBuildingType.MANSION)
        {
            // List building and its maximum allowed count
            foreach (eBuildingType buildingType in Enum.GetValues(typeof(eBuildingType)))
            {
                // If it's more allowed than last time then add it
                int pre_count = buildings.GetBuildingMaxAmountByMansionLevel(buildingType, level - 1);
                // Compares the cap at the new mansion level with the one below; e.g. 3 allowed
                // before and 5 after gives "+2" with the building name.
                int post_count = buildings.GetBuildingMaxAmountByMansionLevel(buildingType, level);

                if (post_count > pre_count)
                {
                    // Store the item
                    upgradeNoticeItem = new UpgradeNoticeItem();
                    upgradeNoticeItem.imageSprite = (buildingType.ToString() + "_icon").ToLower();
                    upgradeNoticeItem.isLevelUp = false;
                    upgradeNoticeItem.imageAtlas = QualitySetter.Instance.BuildingsReferenceAtlas;
                    // The text shows only the increase, not the new total.
                    upgradeNoticeItem.text = "+" + (post_count - pre_count).ToString() + " " + Language.Get(buildingType.ToString(), "Buildings");

                    // The wall corner icon is part of the wall icon
                    if (upgradeNoticeItem.imageSprite == "wall_corner_icon")
                    {
                        // Any rename of the wall corner type must keep this mapping, since the
                        // sprite name is built from the enum name.
                        upgradeNoticeItem.imageSprite = "wall_icon";
                    }

                    // Add it to the list
                    itemList.Add(upgradeNoticeItem);
                }
            }
        }

        // Lighthouse unlocks nothing but it is semantically equal to the mansion building that unlocks all buildings
        else if (type == eBuildingType.LIGHTHOUSE)
        {
            // Just one item
            upgradeNoticeItem = new UpgradeNoticeItem();
            // Lighthouse gets one fixed notice item from the main GUI atlas, not the buildings
            // atlas.
            upgradeNoticeItem.imageSprite = "HUD_friends";
            upgradeNoticeItem.isLevelUp = false;
            upgradeNoticeItem.imageAtlas = QualitySetter.Instance.MainGUIReferenceAtlas;
            upgradeNoticeItem.text = Language.Get("LIGHTHOUSE_UPGRADE_01", "Buildings");

            // Add it to the list
            itemList.Add(upgradeNoticeItem);
        }

        // Get all unlocked units at this level
        List<UnitTypes> list2 = buildings.GetUnlockedUnitTypes(type, level);
        for (int j = 0; j < list2.Count; j++)
        {
            UnitTypes unitTypes = list2[j];
            UpgradeNoticeItem upgradeNoticeItem2;
            upgradeNoticeItem = (upgradeNoticeItem2 = new UpgradeNoticeItem());

            // Some unit sprites don't follow the naming standard
            switch (unitTypes)
            {
                case UnitTypes.CANNON_UNIT:
                    upgradeNoticeItem2.imageSprite = "tavern_unit_cannon";
                    break;

                case UnitTypes.ZEPPELIN:
                    upgradeNoticeItem2.imageSprite = "tavern_unit_zeppelin";
                    break;

                default:
                    upgradeNoticeItem2.imageSprite = unitTypes.ToString().ToLower();
                    break;
            }

            upgradeNoticeItem2.isLevelUp = false;
            upgradeNoticeItem2.imageAtlas = QualitySetter.Instance.UnitsReferenceAtlas;
            upgradeNoticeItem2.text = Language.Get(unitTypes.ToString(), "Units");

            // Add it to the list
            itemList.Add(upgradeNoticeItem2);
        }

        // Special cases upgrade (rewards that are not in the buildings database yet)
        string rewardCardForBuilding = ChestManager.GetRewardCardForBuilding(type, level);
        if (rewardCardForBuilding != null)
        {
            eCardName eCardName = eCardName.NONE;
            // Only reward names that parse as an eCardName produce an item; others are ignored.
            if (ToolKit.TryParseEnum(ref eCardName, rewardCardForBuilding))
            {
                CardData cardData = CardManager.GetCardDataWithName(eCardName);
                
                // Store the item
                upgradeNoticeItem = new UpgradeNoticeItem();
                upgradeNoticeItem.imageSprite = CardManager.GetCardSprite(eCardName);
                // A card without data still gets the common background.
                upgradeNoticeItem.backgroundSprite = CardManager.GetCardBackground(cardData == null ? eCardRarity.COMMON : cardData.Rarity);
                upgradeNoticeItem.isLevelUp = false;
                upgradeNoticeItem.isCard = true;
                upgradeNoticeItem.imageAtlas = QualitySetter.Instance.RenderAtlas;
                upgradeNoticeItem.backgroundAtlas = QualitySetter.Instance.UITexturesAtlas;
                upgradeNoticeItem.text = Language.Get("CARD_" + rewardCardForBuilding.ToString(), "Cards");

                // Add it to the list
                itemList.Add(upgradeNoticeItem);
            }
        }

        // Special cases upgrade (hardcoded extras)
        type2 = type;
        // Only the raid camp has extra unlocks wired here; the other listed types add nothing.
        switch (type2)
        {
            case eBuildingType.BASIC_BARRACKS:
            case eBuildingType.SHOOTING_RANGE:
            case eBuildingType.OUTPOST:
            {
                break;
            }

            case eBuildingType.RAID_CAMP:
                // Appends to the same list, so raid camp items come after card rewards.
                GetExtraRaidCampUnlocks(level, ref itemList);
                break;

            case eBuildingType.BLACKSMITH:
                break;

            case eBuildingType.MAD_ALCHEMIST:
                break;
        }
    }

    /// <summary>
    /// Gets the mad alchemist extra unlocks like new and upgraded potions
    /// </summary>
    /// <param name="level">upgrade level</param>
    /// <param name="itemList">list of unlocked items</param>
    private void GetExtraMadAlchemistUntls(int level, ref List<UpgradeNoticeItem> itemList)
    {
        // Gather the potions of this level and of the previous one
        List<PowerupType> thisLevelPowerups = UnitManager.Instance.GetUnlockedPowerups(level);
        // Previous-level potions are fetched by a different lookup than this level's, and are used
        // only to mark items as upgrades.
        List<PowerupType> lastLevelPowerups = UnitManager.Instance.GetPreviouslyUnlockedPowerups(level - 1);
        thisLevelPowerups = thisLevelPowerups.Distinct().ToList<PowerupType>();
        lastLevelPowerups = lastLevelPowerups.Distinct().ToList<PowerupType>();

        // Add all potions
        if (thisLevelPowerups.Count > 0)
        {
            foreach (PowerupType item in thisLevelPowerups)
            {
                UpgradeNoticeItem upgradeNoticeItem = new UpgradeNoticeItem();
                upgradeNoticeItem.imageSprite = UnitManager.Instance.GetConsumableSprite(item);
                upgradeNoticeItem.isLevelUp = false;
                upgradeNoticeItem.imageAtlas = QualitySetter.Instance.MainGUIReferenceAtlas;
                // Potions already present at the previous level get "+upgrade" text; new ones keep
                // no text.
                if (lastLevelPowerups.Contains(item)) upgradeNoticeItem.text = "+" + Language.Get("UI_UPGRADE", "Text");

                // Add it to the list
                itemList.Add(upgradeNoticeItem);
            }
        }
    }

    /// <summary>
    /// Gets the blacksmith extra unlocks like better locked units
    /// </summary>
    /// <param name="level">upgrade level</param>
    /// <param name="itemList">list of unlocked items</param>
    private void GetExtraBlackSmithUntls(int level, ref List<UpgradeNoticeItem> itemList)
    {
        // Gather all unique unit types, then filter to only get those that match our requirement
        UnitTypes[] units = UnitManager.Units;
        // Tracks units already reported as unlocked so the second pass does not also list them as
        // upgraded.
        List<UnitTypes> usedUnits = new List<UnitTypes>();
        for (int i = 0; i < units.Length; i++)
        {
            UnitTypes unitType = units[i];

            // We already processed this unit type
            if (usedUnits.Contains(unitType)) continue;

            // Get the current unit level
            int currentUnitLevel = UnitManager.Instance.GetUnitLevel(unitType);

            // If the unit is unlocked we don't care at all
            if (currentUnitLevel > 0) continue;

            // Get the unit stats but before it is unlocked
            UnitLevelStat unitLevelStat = UnitManager.Instance.GetUnitLevelStats(unitType, 1);
            if (unitLevelStat == null) continue;

            // If we were already qualified we don't care
            if (unitLevelStat.MeetsRequirements(eBuildingType.BLACKSMITH, level - 1)) continue;

            // If we make the cut we are unlocked here
            if (!unitLevelStat.MeetsRequirements(eBuildingType.BLACKSMITH, level)) continue;

            // We are unlocked
            usedUnits.Add(unitType);

            // Unit sprite
            string sprite = string.Empty;
            switch (unitType)
            {
                case UnitTypes.CALICO_KONG:
                    sprite = "tavern_unit_kong";
                    break;

                // Reuse tavern sprites
                case UnitTypes.SCOUNDRELL:
                    sprite = "tavern_unit_scoundrel";
                    break;

                case UnitTypes.CRAZY_CANNONEER:
                    sprite = "tavern_unit_cannoneer";
                    break;

                case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
                    sprite = "tavern_unit_jack_barrel";
                    break;

                case UnitTypes.LEADER_WALKER_LE_PLANC:
                    sprite = "tavern_unit_walker_de_planc";
                    break;

                case UnitTypes.CATAPULT_UNIT:
                    sprite = "tavern_unit_catapult";
                    break;

                case UnitTypes.CANNON_UNIT:
                    sprite = "tavern_unit_cannon";
                    break;

                default:
                    // Follow naming convention
                    sprite = "tavern_unit_" + unitType.ToString().ToLower();
                    break;
            }

            // Store it
            UpgradeNoticeItem upgradeNoticeItem = new UpgradeNoticeItem();
            upgradeNoticeItem.imageSprite = sprite;
            upgradeNoticeItem.isLevelUp = false;
            upgradeNoticeItem.imageAtlas = QualitySetter.Instance.UnitsReferenceAtlas;
            upgradeNoticeItem.text = Language.Get("INFO_WINDOW_UNLOCKS", "Buildings");

            // Add it to the list
            itemList.Add(upgradeNoticeItem);
        }

        // Now do it again to get all units that receive upgrades here
        for (int i = 0; i < units.Length; i++)
        {
            UnitTypes unitType = units[i];

            // We already processed this unit type
            if (usedUnits.Contains(unitType)) continue;

            // Get the unit stats
            UnitStat unitStats = UnitManager.Instance.GetUnitStats(unitType);
            // Starts at -1 so the first level entry always counts as a new requirement.
            int requiredLevel = -1;
            bool found = false;
            int blacksmithLevel;

            // Get all level stats
            UnitLevelStat unitLevelStat;
            // unitStats is used without a null check, so every type in UnitManager.Units needs
            // stats.
            for (int i2 = 0; i2 < unitStats.levels.Count; i2++)
            {
                unitLevelStat = unitStats.levels[i2];
                blacksmithLevel = unitLevelStat.GetBuildingRequirementLevel(eBuildingType.BLACKSMITH);
                // Consecutive level entries with the same blacksmith requirement are skipped, so
                // only changes are checked against level.
                if (blacksmithLevel == requiredLevel) continue;
                requiredLevel = blacksmithLevel;

                // Does it make the cut?
                if (blacksmithLevel == level)
                {
                    found = true;
                    break;
                }
            }

            // It was not found
            if (!found) continue;

            // Unit sprite
            string sprite = string.Empty;
            switch (unitType)
            {
                // Reuse tavern sprites
                case UnitTypes.SCOUNDRELL:
                    sprite = "tavern_unit_scoundrel";
                    break;

                case UnitTypes.CRAZY_CANNONEER:
                    sprite = "tavern_unit_cannoneer";
                    break;

                case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
                    sprite = "tavern_unit_jack_barrel";
                    break;

                case UnitTypes.LEADER_WALKER_LE_PLANC:
                    sprite = "tavern_unit_walker_de_planc";
                    break;

                case UnitTypes.CATAPULT_UNIT:
                    sprite = "tavern_unit_catapult";
                    break;

                case UnitTypes.CANNON_UNIT:
                    sprite = "tavern_unit_cannon";
                    break;

                case UnitTypes.CALICO_KONG:
                    sprite = "tavern_unit_kong";
                    break;

                default:
                    // Follow naming convention
                    sprite = "tavern_unit_" + unitType.ToString().ToLower();
                    break;
            }

            // Store it
            UpgradeNoticeItem upgradeNoticeItem = new UpgradeNoticeItem();
            upgradeNoticeItem.imageSprite = sprite;
            upgradeNoticeItem.isLevelUp = false;
            upgradeNoticeItem.imageAtlas = QualitySetter.Instance.UnitsReferenceAtlas;
            upgradeNoticeItem.text = Language.Get("INFO_WINDOW_UPGRADES", "Buildings");

            // Add it to the list
            itemList.Add(upgradeNoticeItem);
        }
    }

    /// <summary>
    /// Gets the extra raid camp unlocks like missions than need the building to process them
    /// </summary>
    /// <param name="level">upgrade level</param>
    /// <param name="itemList">list of unlocked items</param>
    private void GetExtraRaidCampUnlocks(int level, ref List<UpgradeNoticeItem> itemList)
    {
        // Check what raid camp missions are unlock with this level
        int required = level;
        // Only missions whose required raid camp level equals this level count; null entries are
        // ignored.
        int count = MissionManager.Instance.RaidCampMissions.Where(m => m != null && m.LevelRequirement == required).Count();
        // However many missions unlock, a single notice item is added.
        if (count > 0)
        {
            UpgradeNoticeItem upgradeNoticeItem = new UpgradeNoticeItem();
            upgradeNoticeItem.imageSprite = "mission_lv2";
            upgradeNoticeItem.isLevelUp = false;
            upgradeNoticeItem.imageAtlas = QualitySetter.Instance.MiscReferenceAtlas;
            upgradeNoticeItem.text = Language.Get("UNLOCK_RAID_CAMP", "Buildings");

            // Add it to the list
            itemList.Add(upgradeNoticeItem);
        }
    }

    /// <summary>
    /// Gets the barracks extra unlocks like newly hirable units
    /// </summary>
    /// <param name="type">building type</param>
    /// <param name="level">upgrade level</param>
    /// <param name="itemList">list of unlocked items</param>
    private void GetExtraBarrackUntls(eBuildingType type, int level, ref List<UpgradeNoticeItem> itemList)
    {
        List<UnitTypes> levelRecruitableUnits = Instance.GetHirableUnitsForBuilding(type).ToList<UnitTypes>();
        List<UnitTypes> upgradedUnits = new List<UnitTypes>();
        UpgradeNoticeItem upgradeNoticeItem;

        // Gather all the recruited units from that tavern that are unlocked by the given upgrage level
        foreach (UnitTypes item in levelRecruitableUnits)
        {
            // Only units whose minimum hiring level equals this level exactly are listed, not
            // those unlocked earlier.
            if (Instance.GetBuildingMinimumLevelFor(type, item) == level)
            {
                upgradedUnits.Add(item);
            }
        }

        // Display units unlocked by this level
        for (int i = 0; i < upgradedUnits.Count; i++)
        {
            UnitTypes item = upgradedUnits[i];
            string unitSprite = UnitManager.Instance.UnitIconTexture(item);

            // Store it, reuse code
            upgradeNoticeItem = new UpgradeNoticeItem();
            upgradeNoticeItem.imageSprite = unitSprite;
            upgradeNoticeItem.isLevelUp = false;
            upgradeNoticeItem.imageAtlas = QualitySetter.Instance.UnitsReferenceAtlas;
            upgradeNoticeItem.text = Language.Get(item.ToString(), "Units");

            // Save it
            itemList.Add(upgradeNoticeItem);
        }
    }

    /// <summary>
    /// Procedure that reflects damage reduction for the given building type
    /// </summary>
    /// <param name="type">building type</param>
    /// <param name="opponent">unit to be damaged</param>
    /// <returns>reduction percentage</returns>
    internal float GetBuildingUnitDamageModifier(eBuildingType type, UnitTypes opponent)
    {
        if (buildings != null) return buildings.GetDamageMultiplierAgainst(type, opponent);
        return 0f;
    }

    /// <summary>
    /// Destroys a given building
    /// </summary>
    /// <param name="building">building to destroy</param>
    /// <param name="refund">refund costs?</param>
    public void DestroyBuilding(Building building, bool refund)
    {
        // Make sure this is no longer accounted for
        InvalidateConstructionCount();

        // Remove it from the moved list if any
        RemoveFromMovedBuilding(building);
        if (building == null) return;

        // The building isn't placed yet, just free the memory
        if (building.Data == null)
        {
            // Locally stored, destroy it
            if (!building.merged)
            {
                Destroy(building.gameObject);
            }
            
            // Merged buildings are only moved out of sight
            else
            {
                // Merged buildings are kept and parked far outside the playfield instead of being
                // destroyed.
                building.cachedTransform.position = Vector3.one * -10000f;
            }

            // Early outs!
            return;
        }

        // Get the costs of this building before destroying the object
        PriceData priceData = GetPriceForLevel(building.buildingType, building.Level, false);

        // Let the rest of the crap happen
        dataList.Remove(building.Data);

        // Remove the highlight
        if (BlockerManager.Instance != null)
        {
            // A building being moved is not marked free, as its grid area is handled by the move
            // logic.
            if (!IsBuildingBeingMoved(building))
            {
                if (building.Placed)
                {
                    // Remove the highlight
                    BlockerManager.Instance.MarkBuildingAreaAsFree(building);
                }
            }
        }

        // Removing the building server side happens a bit differently on the gift barrels and special gifts...
        if (building.Data.Type == eBuildingType.GIFT_BARREL)
        {
            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/removegiftbarrel", new Hashtable
            {
                {
                    "id",
                    building.Data.Id
                }
            }, null, false, 0));
        }

        // Special gifts
        else if (building.Data.Type == eBuildingType.SPECIAL_GIFT)
        {
            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/removespecialgift", new Hashtable
            {
                {
                    "id",
                    building.Data.Id
                }
            }, null, false, 0));
        }

        // Normal buildings
        else
        {
            NetworkManager.Instance.BeginNetworkRequest(new RemoveBuildingRequest(GameManager.Instance.GetPlayerId(), new Hashtable
            {
                {
                    "id",
                    building.Data.Id
                }
            }, null, false));
        }

        if (building.merged)
        {
            building.cachedTransform.position = Vector3.one * -10000f;
            // Merged buildings are also deactivated so they stop updating while parked off-screen.
            building.gameObject.SetActive(false);
        }
        else
        {
            Destroy(building.gameObject);
        }

        // Refund!
        if (refund && priceData != null)
        {
            AddResourcesPrice(priceData);
        }
    }

    /// <summary>
    /// Gets the reason why the given building type can't be built
    /// </summary>
    /// <param name="type">building type</param>
    /// <returns>localized reason or empty if there is none</returns>
    public string GetDisabledReason(eBuildingType type)
    {
        // Not available yet
        if (!TutorialsManager.Instance.AllowConstruction(type, 0)) return Language.Get("BUILDING_NOT_AVAILABLE", "Sheet1");

        // Unknown building
        if (buildings.GetBuildingByType(type) == null) return string.Empty;

        // Check every requirement
        List<BuildingRequirement> requirements = buildings.GetBuildingRequirements(type, 0);
        if (requirements != null)
        {
            foreach (BuildingRequirement requirement in requirements)
            {
                // Requirements are checked in list order and the first unmet one decides the
                // message.
                switch (requirement.RequirementType)
                {
                    case eBuildingRequirementType.MAX_AMOUNT:
                    {
                        int amount = dataList.Count(data => data != null && data.Type == type);
                        // The cap counts every record of this type in dataList, including ones not
                        // yet placed.
                        if (amount >= requirement.RequirementValue) return Language.Get("BUILDING_ALREADY_BUILD", "Sheet1");
                        break;
                    }

                    case eBuildingRequirementType.MANSION_LEVEL:
                    {
                        int mansionLevel = GetMansionLevel();
                        if (mansionLevel < requirement.RequirementValue)
                        {
                            return Language.Get("MANSION_LEVEL_NOT_MET_CATEGORY", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
                        }
                        break;
                    }

                    case eBuildingRequirementType.PLAYER_LEVEL:
                    {
                        if (GameManager.Instance.GetPlayerLevel() < requirement.RequirementValue)
                        {
                            return Language.Get("PLAYER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
                        }
                        break;
                    }

                    // Checks the absolute cap first so a maxed-out type says "max reached" rather
                    // than asking for a higher mansion.
                    case eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL:
                    {
                        // Count the buildings of this type
                        int amount = 0;
                        for (int i = 0; i < dataList.Count; i++)
                        {
                            BuildingData data = dataList[i];
                            if (data != null && data.Type == type) amount++;
                        }

                        // Allowed now and at the highest mansion level
                        int mansionLevel = GetMansionLevel();
                        int allowedAmount = buildings.GetBuildingMaxAmountByMansionLevel(type, mansionLevel);
                        int maxMansionLevel = buildings.GetBuildingMaxLevel(eBuildingType.MANSION);
                        int maxAmount = buildings.GetBuildingMaxAmountByMansionLevel(type, maxMansionLevel);

                        if (amount >= maxAmount) return Language.Get("MAX_AMOUNT_REACHED", "Sheet1");

                        if (amount >= allowedAmount)
                        {
                            // amount is the number already owned, used to ask which mansion level
                            // allows one more.
                            int requiredMansionLevel = buildings.GetRequiredMansionLevelFor(type, amount);
                            return Language.Get("BUILDING_MORE_AT_MANSION", "Sheet1").Replace("{X}", requiredMansionLevel.ToString());
                        }
                        break;
                    }

                    case eBuildingRequirementType.BARRACKS_LEVEL:
                    {
                        eBuildingType barracksType = eBuildingType.BASIC_BARRACKS;
                        // The lambda reads data.Type without a null check, unlike the other counts
                        // here.
                        IEnumerable<BuildingData> barracks = dataList.Where(data => data.Type == barracksType);
                        bool met = false;
                        foreach (BuildingData data in barracks)
                        {
                            // Any single basic barracks at or above the value meets the
                            // requirement.
                            if (data.Level >= requirement.RequirementValue) met = true;
                        }

                        if (!met)
                        {
                            return Language.Get("BARRACKS_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
                        }
                        break;
                    }

                    case eBuildingRequirementType.IMPOSSIBLE:
                        return Language.Get("MAX_BUILDING_LEVEL_REACHED", "Sheet1");

                    default:
                        break;
                }
            }
        }

        // Not available in the current game mode
        if (!GameManager.Instance.IsPremiumBuildingValid(type)) return Language.Get("NOT_AVAILABLE", "CardGame");

        return string.Empty;
    }

    /// <summary>
    /// Gets the price for the given building and its current level
    /// </summary>
    /// <param name="building">a reference to a placed building</param>
    /// <returns>price or null if the building isn't placed</returns>
    internal PriceData GetPriceForCurrentLevel(Building building)
    {
        if (building == null) return null;
        if (!building.Placed) return null;

        // Price of the level the building is at now, which DestroyBuilding refunds at half.
        return GetPriceForLevel(building.buildingType, building.Level, false);
    }

    /// <summary>
    /// Refunds half of the given price to current in game currencies 
    /// </summary>
    /// <param name="priceData">price data</param>
    internal void AddResourcesPrice(PriceData priceData)
    {
        int rumCost;
        int goldCost;

        // Refund only half the cost rounding down (to avoid exploits of buy sell)
        priceData.TryGetPrice(InGameCurrency.RUM, out rumCost);
        priceData.TryGetPrice(InGameCurrency.GOLD, out goldCost);

        GameManager.Instance.AddRum(rumCost / 2, false);
        GameManager.Instance.AddGold(goldCost / 2, false);
    }

    /// <summary>
    /// Adds all missing in game currency
    /// </summary>
    /// <param name="currency">currency type</param>
    /// <param name="requiredAmount">requierd amount</param>
    private void AddMissingCurrencyAmount(InGameCurrency currency, int requiredAmount)
    {
        switch (currency)
        {
            case InGameCurrency.GOLD:
                if (requiredAmount > 0)
                {
                    int amount = GameManager.Instance.LocalPlayerGoldAmount();
                    if (amount < requiredAmount)
                    {
                        // need is the shortfall only; e.g. 300 required with 120 held adds 180.
                        int need = Mathf.Max(0, requiredAmount - amount);
                        GameManager.Instance.AddGold(need, true);
                    }
                }
                break;

            case InGameCurrency.RUM:
                if (requiredAmount > 0)
                {
                    int amount = GameManager.Instance.LocalPlayerRumAmount();
                    if (amount < requiredAmount)
                    {
                        int need = Mathf.Max(0, requiredAmount - amount);
                        GameManager.Instance.AddRum(need, true);
                    }
                }
                break;

            case InGameCurrency.SKULLS:
                if (requiredAmount > 0)
                {
                    int amount = GameManager.Instance.GetSkullAmount();
                    if (amount < requiredAmount)
                    {
                        int need = Mathf.Max(0, requiredAmount - amount);
                        // AddSkulls is passed the current total plus the shortfall rather than the
                        // shortfall alone, unlike the other currencies.
                        GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + need);
                    }
                }
                break;

            case InGameCurrency.PEARLS:
                if (requiredAmount > 0)
                {
                    int amount = GameManager.Instance.GetPearls();
                    if (amount < requiredAmount)
                    {
                        int need = Mathf.Max(0, requiredAmount - amount);
                        GameManager.Instance.ChangePearls(need, GameManager.PearlSource.GIFT);
                    }
                }
                break;

            case InGameCurrency.SPECIAL:
                // Special currency is never topped up.
                break;
        }
    }

    /// <summary>
    /// Resets the carpenter sleep
    /// </summary>
    public void ResetCarpenterAsleep()
    {
        // busyCarpenterCount counts busy carpenters; zero means all are idle.
        this.busyCarpenterCount = 0;
    }

    /// <summary>
    /// Updated carpenter sleeping state by the given amount
    /// </summary>
    /// <param name="amount">amount to update</param>
    public void UpdateCarpenterAsleep(int amount)
    {
        // Update the carpenter sleeping count
        this.busyCarpenterCount += amount;

        // Some carpenters are idle
        if (this.busyCarpenterCount < this.GetAvailableCarpenters())
        {
            // Show the sleep effect
            Building carpenter = Building.GetBuilding(eBuildingType.CARPENTER);
            if (carpenter)
            {
                CarpenterSleepingParticle sleepingParticle = carpenter.GetComponentInChildren<CarpenterSleepingParticle>();
                if (sleepingParticle)
                {
                    sleepingParticle.StartSleep();
                }
            }
        }

        // All carpenters are busy
        else
        {
            // Stop it there!
            Building carpenter = Building.GetBuilding(eBuildingType.CARPENTER);
            if (carpenter)
            {
                CarpenterSleepingParticle sleepingParticle = carpenter.GetComponentInChildren<CarpenterSleepingParticle>();
                if (sleepingParticle)
                {
                    sleepingParticle.StopSleep();
                }
            }
        }
    }

    /// <summary>
    /// Allows the building of the given type to be moved
    /// </summary>
    /// <param name="type">building type</param>
    public void EnableMovement(eBuildingType type)
    {
        // Get the building
        Building building = Building.GetBuilding(type);

        // Got it?
        if (building != null)
        {
            building.canMove = true;
        }
    }
    #endregion

    #region Helpers for menus and tutorials
    /// <summary>
    /// Set while a gift building is being moved, or is waiting for its message before it is
    /// placed.
    /// </summary>
    public bool IsInMoveState;
    public bool IsInPlaceState;

    /// <summary>
    /// Shows the buildable areas of the grid while buildings are moved.
    /// </summary>
    public void ToggleGridOverlay(bool show)
    {
        if (isGridOverlayVisible == show) return;
        isGridOverlayVisible = show;
        ShowBlocked(show);
    }

    /// <summary>
    /// Undoes what the singleton set up when it goes away.
    /// </summary>
    private void OnDestroyStatic()
    {
        UnRegisterEvents();
        instance = null;
    }

    /// <summary>
    /// Shows the placement circle of the shared visualizer shader while a gift item is being put
    /// down.
    /// </summary>
    public void CreateTransparentCircleShader(bool show)
    {
        Shader.SetGlobalFloat("_VisualizerAlpha", show ? 1.0f : 0.0f);
    }

    /// <summary>
    /// Shows or hides the indicators of the gift buildings being moved.
    /// </summary>
    public void HideGiftSprite(bool visible)
    {
        for (int i = 0; i < movedBuildings.Count; i++)
        {
            Building building = movedBuildings[i];
            if (!building || building.buildingIndicator == null) continue;
            if (building.buildingType == eBuildingType.GIFT_BARREL || building.buildingType == eBuildingType.SPECIAL_GIFT || building.buildingType == eBuildingType.GIFT_SIGN)
            {
                NGUITools.SetActive(building.buildingIndicator, visible);
            }
        }
    }

    /// <summary>
    /// Drops removed buildings from the moved list; move mode ends when none is left.
    /// </summary>
    public void RearrangeQueuePostions()
    {
        for (int i = movedBuildings.Count - 1; i >= 0; i--)
        {
            if (movedBuildings[i] == null || movedBuildings[i].Destroyed)
            {
                movedBuildings.RemoveAt(i);
            }
        }
        if (movedBuildings.Count == 0)
        {
            MoveBuilding(null);
        }
    }

    /// <summary>
    /// Pays for the new pieces being placed (level 0, not placed yet) that were added without
    /// payment, such as the walls laid out automatically. A piece the player cannot afford is
    /// removed again, with a message when showMessage is set.
    /// </summary>
    public void CheckPowerTilePurchases(bool showMessage)
    {
        for (int i = movedBuildings.Count - 1; i >= 0; i--)
        {
            Building building = movedBuildings[i];
            if (!building || building.Placed || building.Level > 0) continue;
            if (!PayForNewBuilding(building))
            {
                if (showMessage)
                {
                    GUIManager.Instance.ShowImportantMessage(Language.Get("NOT_ENOUGH_GOLD", "Sheet1"));
                }
                DestroyBuilding(building, false);
            }
        }
    }

    /// <summary>
    /// New buildings whose level 1 price has been taken.
    /// </summary>
    private HashSet<Building> paidNewBuildings = new HashSet<Building>();

    /// <summary>
    /// Takes the level 1 price of a new building once. True when it is paid, now or before; false
    /// when the player cannot afford it.
    /// </summary>
    internal bool PayForNewBuilding(Building building)
    {
        if (paidNewBuildings.Contains(building)) return true;
        if (!CanAfford(building.buildingType, 1)) return false;
        PayForBuilding(building.buildingType, 1);
        paidNewBuildings.Add(building);
        return true;
    }

    /// <summary>
    /// What the mansion unlocks when it reaches the given level.
    /// </summary>
    public List<UpgradeNoticeItem> GetMansionUnlocks(int level)
    {
        List<UpgradeNoticeItem> items = new List<UpgradeNoticeItem>();
        GetUnlocks(ref items, eBuildingType.MANSION, level);
        return items;
    }

    /// <summary>
    /// Puts a building of the type at its default place for free, at the given level.
    /// </summary>
    public Building GiveBuilding(eBuildingType type, int level)
    {
        Building building = CreateDefaultBuilding(type, true, true, true, true);
        if (building == null) return null;
        if (level != 1)
        {
            building.InitLevel = level;
            building.ReloadLevelData();
            building.UpdateData(true, false);
        }
        return building;
    }

    /// <summary>
    /// Points the tutorial at the building of the type.
    /// </summary>
    public void HighlightBuilding(eBuildingType type, int level)
    {
        Building building = GetBuildingOfType(type, level);
        if (building == null || TutorialsManager.Instance == null) return;
        TutorialElementDescriptor descriptor = new TutorialElementDescriptor();
        descriptor.element = eHLElement.BUILDING;
        descriptor.buildingType = type;
        TutorialsManager.Instance.HighlightElement(ref descriptor, true);
    }

    /// <summary>
    /// Opens the radial menu of the building of the type.
    /// </summary>
    public void OpenBuildingRadialMenu(eBuildingType type, int level)
    {
        Building building = GetBuildingOfType(type, level);
        if (building != null)
        {
            building.OpenRadialMenu();
        }
    }

    /// <summary>
    /// The first building of the type with at least the given level, else the first of the type.
    /// </summary>
    private Building GetBuildingOfType(eBuildingType type, int level)
    {
        List<Building> all = Building.GetAllBuildingsByType(type);
        for (int i = 0; i < all.Count; i++)
        {
            if (all[i] != null && all[i].Level >= level) return all[i];
        }
        return (all.Count > 0) ? all[0] : null;
    }

    /// <summary>
    /// Lets a tutorial build the type from the given mansion level on, until the building table
    /// is loaded again.
    /// </summary>
    public void SetTemporaryBuildingRequirement(eBuildingType type, int mansionLevel)
    {
        List<BuildingRequirement> requirements = buildings.GetBuildingRequirements(type, 0);
        if (requirements == null) return;
        for (int i = 0; i < requirements.Count; i++)
        {
            if (requirements[i].RequirementType == eBuildingRequirementType.MANSION_LEVEL)
            {
                requirements[i].RequirementValue = mansionLevel;
            }
        }
    }
    #endregion
}
