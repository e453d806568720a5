/*
 * Inspector data tying a building type to the unit types it lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitUpgradeBuilding : MonoBehaviour {
	
	public eBuildingType buildingType;
	
	public List<UnitTypes> unitTypes = new List<UnitTypes>();
	
}
