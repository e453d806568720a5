/*
 * Adds a training-style progress bar for a building through GUIManager and points the bar's finish
 * element at that building. It destroys the bar's object when that object has no ConstructionBar
 * component.
 */
using UnityEngine;

public class RaidMissionBar : BaseBar
{
	public RaidMissionBar(Building building)
		: base(building)
	{
		if (!(GUIManager.Instance != null))
		{
			return;
		}
		bar = GUIManager.Instance.AddTrainingBar();
		if (bar == null || !(bar.gameObject != null))
		{
			return;
		}
		barScript = bar.gameObject.GetComponent<ConstructionBar>();
		if (barScript != null)
		{
			barScript.Reset();
			ConstructionBarFinish componentInChildren = barScript.gameObject.GetComponentInChildren<ConstructionBarFinish>();
			if ((bool)componentInChildren)
			{
				componentInChildren._building = building;
			}
		}
		else
		{
			Object.Destroy(bar.gameObject);
		}
	}
}
