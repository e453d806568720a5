/*
 * Gets a training bar from GUIManager for a building, resets its ConstructionBar and hands the
 * building to its ConstructionBarFinish child. A bar without a ConstructionBar is destroyed.
 */
using UnityEngine;

public class LeaderHealingBar : BaseBar
{
	public LeaderHealingBar(Building building) : base(building)
	{
		if (GUIManager.Instance != null)
		{
			bar = GUIManager.Instance.AddTrainingBar();
			if (bar != null && bar.gameObject != null)
			{
				barScript = bar.gameObject.GetComponent<ConstructionBar>();
				if (barScript != null)
				{
					barScript.Reset();
					var aux = barScript.gameObject.GetComponentInChildren<ConstructionBarFinish>();
					if (aux)
					{
						aux._building = building;
					}
				}
				else
				{
					Object.Destroy(bar.gameObject);
				}
			}
		}
	}
}
