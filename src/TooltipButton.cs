using UnityEngine;

/// <summary>
/// HUD button that acts on a short tap and explains itself on a long press: held for
/// longPressTime, it shows the tooltip of tooltipElement until released. Without a tooltip element
/// every release counts as a tap.
/// </summary>
public abstract class TooltipButton : MonoBehaviour
{
	public eHUDElement tooltipElement = eHUDElement.NONE;

	public float longPressTime = 0.5f;

	public Vector2 tooltipOffset;

	/// <summary>
	/// One tooltip shared by every button, built on first use.
	/// </summary>
	private static GameObject tooltip;

	private static SimpleTooltip tooltipScript;

	private bool pressed;

	private bool tooltipShown;

	private float pressStartTime;

	protected abstract void ShortTap();

	protected virtual void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			pressed = true;
			tooltipShown = false;
			pressStartTime = Time.realtimeSinceStartup;
			return;
		}
		if (!pressed)
		{
			return;
		}
		pressed = false;
		if (tooltipShown)
		{
			tooltipShown = false;
			if (tooltipScript)
			{
				tooltipScript.Deactivate();
			}
		}
		else
		{
			ShortTap();
		}
	}

	protected virtual void Update()
	{
		if (pressed && !tooltipShown && tooltipElement != eHUDElement.NONE && Time.realtimeSinceStartup - pressStartTime >= longPressTime)
		{
			tooltipShown = ShowTooltip();
		}
	}

	private bool ShowTooltip()
	{
		if (tooltipScript == null)
		{
			GameObject prefab = Resources.Load("GUI/Panels/TooltipBig") as GameObject;
			if (prefab == null)
			{
				return false;
			}
			tooltip = Instantiate(prefab) as GameObject;
			tooltipScript = tooltip.GetComponent<SimpleTooltip>();
			if (tooltipScript == null)
			{
				return false;
			}
		}
		tooltip.transform.parent = transform;
		tooltip.transform.localScale = Vector3.one;
		tooltip.transform.localPosition = Vector3.zero;
		tooltipScript.SetTextForElement(tooltipElement);
		tooltipScript.SetOffset(tooltipOffset);
		NGUITools.SetActive(tooltip, true);
		return true;
	}
}
