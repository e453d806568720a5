// Stands in for NGUI's UISprite: a widget showing a named sprite of an atlas. Nothing is drawn; the
// atlas and sprite name are kept, and the sprite's data is looked up in the atlas.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	/// <summary>The sprite's data in the atlas, or null when the atlas doesn't hold it.</summary>
	public UISpriteData GetAtlasSprite ()
	{
		return (mAtlas != null && !string.IsNullOrEmpty(mSpriteName)) ? mAtlas.GetSprite(mSpriteName) : null;
	}

	/// <summary>Simple and filled sprites take their sprite's size, as NGUI does.</summary>
	public override void MakePixelPerfect ()
	{
		base.MakePixelPerfect();
		if (mType != Type.Simple && mType != Type.Filled) return;
		UISpriteData sp = GetAtlasSprite();
		if (sp == null) return;
		float pixelSize = (mAtlas != null) ? mAtlas.pixelSize : 1f;
		width = Mathf.RoundToInt(sp.width * pixelSize);
		height = Mathf.RoundToInt(sp.height * pixelSize);
	}
}
