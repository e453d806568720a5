using System;
using UnityEngine;

/// <summary>
/// Shader quality toggle of the graphics settings. qualityLevel is the pending shader LOD; the label
/// shows lowKey's text at the lowest LOD and highKey's otherwise.
/// </summary>
public class ShaderQualityButton : MonoBehaviour
{
	public UILabel label;

	public string lowKey;

	public string highKey;

	public string sheet = "Text";

	[NonSerialized]
	public int qualityLevel;

	private void Awake()
	{
		qualityLevel = QualitySetter.Instance ? QualitySetter.Instance.GetShaderQuality() : QualitySetter.ShaderLODHighest;
		UpdateLabel();
	}

	public void UpdateLabel()
	{
		string key = (qualityLevel <= QualitySetter.ShaderLODLowest) ? lowKey : highKey;
		if (label && !string.IsNullOrEmpty(key))
		{
			label.text = Language.Get(key, sheet);
		}
	}
}
