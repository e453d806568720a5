using UnityEngine;

/// <summary>
/// Keeps a sprite's proportions when its sprite is swapped: Init fits the current atlas sprite
/// inside the widget's original size (taken on the first Init), centred by the widget's pivot.
/// </summary>
public class KeepSpriteAspectRatio : MonoBehaviour
{
	private UISprite sprite;

	private int boxWidth;

	private int boxHeight;

	private bool boxKnown;

	public void Init()
	{
		if (sprite == null)
		{
			sprite = GetComponent<UISprite>();
			if (sprite == null)
			{
				return;
			}
		}
		if (!boxKnown)
		{
			boxWidth = sprite.width;
			boxHeight = sprite.height;
			boxKnown = true;
		}
		UISpriteData data = sprite.GetAtlasSprite();
		if (data == null || data.width <= 0 || data.height <= 0 || boxWidth <= 0 || boxHeight <= 0)
		{
			return;
		}
		float spriteRatio = (float)data.width / (float)data.height;
		float boxRatio = (float)boxWidth / (float)boxHeight;
		if (spriteRatio > boxRatio)
		{
			// Wider than the box: full width, reduced height.
			sprite.width = boxWidth;
			sprite.height = Mathf.Max(1, Mathf.RoundToInt(boxWidth / spriteRatio));
		}
		else
		{
			sprite.height = boxHeight;
			sprite.width = Mathf.Max(1, Mathf.RoundToInt(boxHeight * spriteRatio));
		}
	}
}
