/*
 * Greys out lighthouse-dependent map controls until a lighthouse exists: at level 0 or below,
 * Start disables every listed button, tints every listed widget grey and shows the child
 * LighthouseIndicator, which is hidden otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapIconLighthouseChecker : MonoBehaviour
{
	public List<UIWidget> targetWidgets;

	public List<UIButton> targetButtons;

	private void Start()
	{
		int buildingLevel = BuildingManager.Instance.GetBuildingLevel(eBuildingType.LIGHTHOUSE);
		bool flag = buildingLevel <= 0;
		Transform transform = base.transform.FindChild("LighthouseIndicator");
		if (flag)
		{
			foreach (UIButton uIButton in this.targetButtons)
			{
				uIButton.isEnabled = false;
			}
			foreach (UIWidget uIWidget in this.targetWidgets)
			{
				uIWidget.color = Color.grey;
			}
		}
		if (transform != null)
		{
			NGUITools.SetActive(transform.gameObject, flag);
		}
	}
}
