/// <summary>
/// One entry of a building level's "building_requirements": the kind of requirement and its one or
/// two values (for MAX_AMOUNT_BY_MANSION_LEVEL the mansion level and the cap).
/// </summary>
public class BuildingRequirement
{
	public eBuildingRequirementType RequirementType;
	public int RequirementValue;
	public int RequirementValue2;
}
