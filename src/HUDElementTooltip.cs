using UnityEngine;

/// <summary>
/// Put on a HUD widget: held down, it shows the explanation of its eHUDElement in the shared
/// tooltip (one for all widgets); released, the tooltip fades. GUIManager and ShowInGamePanel fade
/// it when a window opens.
/// </summary>
public class HUDElementTooltip : MonoBehaviour
{
	public static SimpleTooltip tooltipInstance;

	public eHUDElement element = eHUDElement.NONE;

	public Vector2 offset;

	private void OnPress(bool isPressed)
	{
		if (!isPressed)
		{
			if (tooltipInstance)
			{
				tooltipInstance.Deactivate();
			}
			return;
		}
		if (element == eHUDElement.NONE)
		{
			return;
		}
		if (tooltipInstance == null)
		{
			GameObject prefab = Resources.Load("GUI/Panels/TooltipBig") as GameObject;
			if (prefab == null)
			{
				return;
			}
			GameObject tooltip = Instantiate(prefab) as GameObject;
			tooltipInstance = tooltip.GetComponent<SimpleTooltip>();
			if (tooltipInstance == null)
			{
				Destroy(tooltip);
				return;
			}
		}
		Transform tooltipTransform = tooltipInstance.transform;
		tooltipTransform.parent = transform;
		tooltipTransform.localScale = Vector3.one;
		tooltipTransform.localPosition = Vector3.zero;
		tooltipInstance.SetTextForElement(element);
		tooltipInstance.SetOffset(offset);
		NGUITools.SetActive(tooltipInstance.gameObject, true);
	}
}
