/*
 * Holds one server rule that ties a single kind of trigger (a building upgrade, a PvE level, a PvP
 * level or a player level) to a chest id or to a card id with an amount. The constructor reads the
 * reward fields and then the first requirement key it finds, and each Fills method returns true
 * only for its own trigger type with an exact value match.
 */
using UnityEngine;

public class ChestSpawn
{
	public enum RequirementType
	{
		BUILDING_UPGRADE,
		PVE_LEVEL,
		PVP_LEVEL,
		PLAYER_LEVEL,
	}

	RequirementType currentType;

	struct BuildingData
	{
		public eBuildingType eBuildingType;
		public int level;
	}

	struct PveLevelData
	{
		public string level;
	}

	struct PvpLevelData
	{
		public int score;
	}

	struct PlayerLevelData
	{
		public int player_level;
	}

	BuildingData buildingDataParsed;
	PveLevelData pveLevelDataParsed;
	PvpLevelData pvpLevelDataParsed;
	PlayerLevelData playerLevelDataParsed;

	string chestId;
	string cardId;
	int amount;

	public ChestSpawn(JSONObject formula)
	{
		JSONObject requirements = formula.GetField("requirements");
		// A rule without a requirements object keeps every field at its default.
		if (requirements == null)
			return;

        formula.GetField(ref this.chestId, "chest", string.Empty);
        formula.GetField(ref this.cardId, "card", string.Empty);
        formula.GetField(ref this.amount, "amount", 1);

        // Keys are tested in this order, so a rule holding several requirement keys becomes a
        // building rule first, then a PvP, PvE or player-level rule.
        if (requirements.HasField("building"))
		{
			currentType = RequirementType.BUILDING_UPGRADE;

			this.buildingDataParsed = new BuildingData();
			requirements.GetField(ref this.buildingDataParsed.level, "level", 1);
            requirements.GetFieldEnum(ref this.buildingDataParsed.eBuildingType, "building", eBuildingType.NONE);

		}
		else if (requirements.HasField("pvp_level"))
		{
			currentType = RequirementType.PVP_LEVEL;

			pvpLevelDataParsed = new PvpLevelData();
			// Stored as a score, and FillsPvpRequirements compares it with the PvP level the
			// caller passes in.
			requirements.GetField(ref pvpLevelDataParsed.score, "pvp_level", 0);
		}
		else if (requirements.HasField("pve_level"))
		{
			currentType = RequirementType.PVE_LEVEL;

			pveLevelDataParsed = new PveLevelData();
			requirements.GetField(ref pveLevelDataParsed.level, "pve_level", string.Empty);
		}
		else if (requirements.HasField("player_level"))
		{
			currentType = RequirementType.PLAYER_LEVEL;

			playerLevelDataParsed = new PlayerLevelData();
			requirements.GetField(ref playerLevelDataParsed.player_level, "player_level", 0);
		}
	}

	public string ChestId
	{
		get { return chestId; }
	}

	public string CardId
	{
		get { return cardId; }
	}

	public int Amount
	{
		get { return amount; }
	}

	public bool FillsBuildingRequirements(eBuildingType buildingType, int buildingLevel)
	{
		if (currentType != RequirementType.BUILDING_UPGRADE) { return false; }

		if (buildingType != buildingDataParsed.eBuildingType) { return false; }
		return buildingLevel == buildingDataParsed.level;
	}

	public bool FillsPveRequirements(string levelName)
	{
		if (currentType != RequirementType.PVE_LEVEL) { return false; }

		// A null or empty level name never matches, even against a rule whose own level is empty.
		if (string.IsNullOrEmpty(levelName)) { return false; }
		return this.pveLevelDataParsed.level == levelName;
	}

	public bool FillsPvpRequirements(int score)
	{
		if (currentType != RequirementType.PVP_LEVEL) { return false; }
        // Equality, not a threshold: a rule for 5 matches 5 only.
        if (this.pvpLevelDataParsed.score == score) { return true; }
		return false;
	}

	public bool FillsPlayerLevelRequirements(int playerLevel)
	{
		if (currentType != RequirementType.PLAYER_LEVEL) { return false; }

		return this.playerLevelDataParsed.player_level == playerLevel;
	}
}
