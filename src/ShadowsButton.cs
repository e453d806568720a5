using System;
using UnityEngine;

/// <summary>
/// Dynamic shadows toggle of the graphics settings. A click flips the pending state
/// wantedDynamicShadowState while shadows are available: the device must support them and the
/// pending quality level must be at least minimumQualityLevel.
/// </summary>
public class ShadowsButton : MonoBehaviour
{
	public UILabel label;

	public UISprite background;

	public string onKey;

	public string offKey;

	public string sheet = "Text";

	public int minimumQualityLevel;

	[NonSerialized]
	public bool wantedDynamicShadowState;

	private bool available = true;

	private void Awake()
	{
		wantedDynamicShadowState = QualitySetter.Instance && QualitySetter.Instance.DynamicShadows;
		UpdateLabel();
	}

	private void OnClick()
	{
		if (!available)
		{
			return;
		}
		wantedDynamicShadowState = !wantedDynamicShadowState;
		UpdateLabel();
	}

	/// <summary>
	/// Rechecks availability for a quality level; when unavailable the pending state turns off and
	/// the button is greyed.
	/// </summary>
	public void CheckAvailability(int qualityLevel)
	{
		available = SystemInfo.supportsShadows && qualityLevel >= minimumQualityLevel;
		if (!available)
		{
			wantedDynamicShadowState = false;
		}
		if (background)
		{
			background.color = available ? Color.white : Color.gray;
		}
		UpdateLabel();
	}

	private void UpdateLabel()
	{
		string key = wantedDynamicShadowState ? onKey : offKey;
		if (label && !string.IsNullOrEmpty(key))
		{
			label.text = Language.Get(key, sheet);
		}
	}
}
