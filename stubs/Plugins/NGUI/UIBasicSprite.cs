// Stands in for NGUI's UIBasicSprite: the sprite type and fill amount shared by sprites and
// textures. Nothing is drawn; the values are kept.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Filled = 3,
	}

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected float mFillAmount = 1.0f;

	public virtual Type type
	{
		get { return mType; }
		set { mType = value; }
	}

	/// <summary>Fill amount, clamped to 0..1 as NGUI does.</summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}
