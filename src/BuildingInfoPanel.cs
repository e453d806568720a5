using UnityEngine;

/// <summary>
/// The information tab of a building window: a picture of the building, its stats (the tab's
/// BuildingInfoHitpoints rows) and the upgrade button. While the upgrade waits for confirmation the
/// stats show what the next level gains.
/// </summary>
public class BuildingInfoPanel : MonoBehaviour
{
	public static BuildingInfoPanel instance;

	public UIPanel Panel;
	public UpgradeButton upgradeButton;
	public GameObjectImageGenerator buildingImageGenerator;

	public bool isInUpgradeConfirmation;

	private Building parentBuilding;

	/// <summary>
	/// The building shown; setting it also renders its picture and fills the stat rows.
	/// </summary>
	public Building ParentBuilding
	{
		get { return parentBuilding; }
		set
		{
			parentBuilding = value;
			if (parentBuilding != null && buildingImageGenerator != null)
			{
				buildingImageGenerator.SetBuilding(parentBuilding);
			}
			if (parentBuilding != null)
			{
				SetRows();
			}
		}
	}

	/// <summary>
	/// Each stat row (named by its stat) gets the building's value at its level and at the next
	/// (the same at the top level); a row of a stat that the building lacks is hidden.
	/// </summary>
	private void SetRows()
	{
		BuildingLevel current = BuildingManager.Instance.GetBuildingLevelDataFor(parentBuilding.buildingType, parentBuilding.Level);
		BuildingLevel next = BuildingManager.Instance.GetBuildingLevelDataFor(parentBuilding.buildingType, parentBuilding.Level + 1) ?? current;
		BuildingInfoHitpoints[] rows = GetComponentsInChildren<BuildingInfoHitpoints>(true);
		for (int i = 0; i < rows.Length; i++)
		{
			rows[i].m_BuildingType = parentBuilding.buildingType;
			rows[i].CurrentValue = StatOf(current, rows[i].Name);
			rows[i].NextValue = StatOf(next, rows[i].Name);
			NGUITools.SetActive(rows[i].cachedGameObject, rows[i].CurrentValue > 0f || rows[i].NextValue > 0f);
			rows[i].Refresh();
		}
	}

	private float StatOf(BuildingLevel data, string stat)
	{
		if (data == null)
		{
			return 0f;
		}
		switch (stat)
		{
			case "HITPOINTS_TEXT": return data.hitpoints;
			case "GOLDPRODUCTION": return parentBuilding.HasGoldProduction() ? data.resourceProductionspeed : 0f;
			case "RUMPRODUCTION": return parentBuilding.HasRumProduction() ? data.resourceProductionspeed : 0f;
			case "GOLD_STORAGE": return data.storage1;
			case "RUM_STORAGE": return data.storage2;
			case "DAMAGE": return data.damage;
			case "RANGE": return data.range;
			case "POPULATIONCAP": return data.populationcap;
		}
		return 0f;
	}

	private void Awake()
	{
		instance = this;
		if (parentBuilding == null && BuildingManager.Instance != null && BuildingManager.Instance.activeBuilding != null)
		{
			ParentBuilding = BuildingManager.Instance.activeBuilding.GetComponent<Building>();
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Shows or hides the next-level gains of every stat row while the upgrade waits for its
	/// confirming click.
	/// </summary>
	public void SetConfirmationVisible(bool visible)
	{
		isInUpgradeConfirmation = visible;
		BuildingInfoHitpoints[] rows = GetComponentsInChildren<BuildingInfoHitpoints>(true);
		for (int i = 0; i < rows.Length; i++)
		{
			rows[i].ShowUpgradeInfo(visible);
		}
	}

	/// <summary>
	/// Turns the touch colliders of the panel's controls on or off; the upgrade button keeps its
	/// collider so the confirmation can be clicked.
	/// </summary>
	public void ToggleInteraction(bool enable)
	{
		Collider[] colliders = GetComponentsInChildren<Collider>(true);
		for (int i = 0; i < colliders.Length; i++)
		{
			if (upgradeButton != null && colliders[i].transform.IsChildOf(upgradeButton.transform))
			{
				continue;
			}
			colliders[i].enabled = enable;
		}
	}
}
