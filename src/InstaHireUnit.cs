using UnityEngine;

public class InstaHireUnit : MonoBehaviour
{
	public Building building;

	public InstaHireUnit()
	{
	}

	/// <summary>
	/// Heals the cards of its building (else of the barracks whose screen holds it) through
	/// UnitManager under the "Barracks" tag.
	/// </summary>
	private void OnClick()
	{
		Building target = this.building != null ? this.building : (ProductionScreen.instance != null ? ProductionScreen.instance.GetHealingBuilding() : null);
		if (target != null)
		{
			UnitManager.Instance.InstantHealCardsFrom(target, "Barracks", true);
		}
	}
}
