using System;
using UnityEngine;

/// <summary>
/// Power-saving toggle of the graphics settings. status is the pending choice (on = the 30 fps
/// cap); the label shows it with the localized text of onKey or offKey.
/// </summary>
public class PowerConsumptionButton : MonoBehaviour
{
	public UILabel label;

	public string onKey;

	public string offKey;

	public string sheet = "Text";

	[NonSerialized]
	public bool status;

	private void Awake()
	{
		status = Application.targetFrameRate == 30;
		UpdateLabel();
	}

	public void UpdateLabel()
	{
		string key = status ? onKey : offKey;
		if (label && !string.IsNullOrEmpty(key))
		{
			label.text = Language.Get(key, sheet);
		}
	}
}
