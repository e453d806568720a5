using UnityEngine;

/// <summary>
/// A timer bar shown over a building (a consumable action, a leader healing, a raid camp mission).
/// The subclass asks GUIManager for the bar panel and keeps its ConstructionBar script.
/// </summary>
public abstract class BaseBar
{
	/// <summary>
	/// The building the bar belongs to.
	/// </summary>
	protected Building building;

	/// <summary>
	/// The bar panel; ConsumableActionBar keeps it as activeBar.
	/// </summary>
	protected UIPanel bar;

	protected UIPanel activeBar;

	protected ConstructionBar barScript;

	protected BaseBar(Building building)
	{
		this.building = building;
	}
}
