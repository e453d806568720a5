using UnityEngine;

public class InstaHireUnit : MonoBehaviour
{
	public Building building;

	public InstaHireUnit()
	{
	}

	/// <summary>
	/// With a building set, heals its cards through UnitManager under the "Barracks" tag.
	/// </summary>
	private void OnClick()
	{
		if (this.building != null)
		{
			UnitManager.Instance.InstantHealCardsFrom(this.building, "Barracks", true);
		}
	}
}
