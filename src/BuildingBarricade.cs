using UnityEngine;

/// <summary>
/// Barricades prevent passage across.
/// </summary>
public class BuildingBarricade : Building {

	// Use this for initialization
	protected override void Awake () {
        base.Awake(); // get the Building class started
        // Vertical barricades get a quarter turn after base setup, so the rotation is set after
        // Building.Awake has run.
        if (buildingType == eBuildingType.BARRICADE_VERTICAL) { // when one barricade did not match the unity style demand
            levelRotation = 90f;
        }
	}

}
