using UnityEngine;

/// <summary>
/// The information tab of a building window: a picture of the building, its stats and the upgrade
/// button. While the upgrade waits for confirmation the stats show what the next level gains.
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
	/// The building shown; setting it also renders its picture.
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
		}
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
