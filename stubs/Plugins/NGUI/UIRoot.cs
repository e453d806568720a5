// Stands in for NGUI's UIRoot: the top of a UI hierarchy. It doesn't scale its transform (nothing
// is drawn, so UI units stay world units), but it gives NGUI's pixel size adjustment: how many UI
// units a screen pixel is, for Flexible scaling (kept between minimumHeight and maximumHeight) or
// Constrained scaling (manualHeight units over the screen height).
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
	}

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

	public float GetPixelSizeAdjustment (int height)
	{
		height = Mathf.Max(2, height);
		if (scalingStyle == Scaling.Constrained) return (float)manualHeight / height;
		if (height < minimumHeight) return (float)minimumHeight / height;
		if (height > maximumHeight) return (float)maximumHeight / height;
		return 1f;
	}

	/// <summary>The adjustment of go's UIRoot, or 1 when go is under none.</summary>
	static public float GetPixelSizeAdjustment (GameObject go)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(go);
		return (root != null) ? root.pixelSizeAdjustment : 1f;
	}
}
