/*
 * Bar for a building's consumable action. It takes a training bar from GUIManager and resets the
 * ConstructionBar on it. It then points that bar's instant-finish button at the parent building,
 * or destroys the bar object if it has no ConstructionBar.
 */
using UnityEngine;

public class ConsumableActionBar : BaseBar {

	public ConsumableActionBar(Building parent) : base(parent) 
	{
		if (GUIManager.Instance != null)
		{
			activeBar = GUIManager.Instance.AddTrainingBar();
			if (activeBar != null)
			{
				if (activeBar.gameObject != null)
				{
					barScript = activeBar.gameObject.GetComponent<ConstructionBar>();
					if (barScript != null)
					{
                        barScript.Reset();
                        // Linking the building here is what lets ConstructionBarFinish price and
                        // finish this building's timers.
                        ConstructionBarFinish constructionFinish = barScript.gameObject.GetComponentInChildren<ConstructionBarFinish>();
                        if (constructionFinish)
                            constructionFinish._building = parent;
					}
					else
					{
						Object.Destroy(activeBar.gameObject);
					}
				}
			}
		}
	}
}
