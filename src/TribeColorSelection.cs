/*
 * Clickable emblem-editor tile: on click it passes its emblem index or color to the parent
 * CreateGang panel according to its type, and SetSprite paints its UISprite to preview that
 * choice.
 */
using UnityEngine;

public class TribeColorSelection : MonoBehaviour
{
	/// <summary>
	/// The different types of colour selection available.
	/// </summary>
	public enum Type
	{
		PrimaryColor,
		SecondaryColor,
		Symbol,
	}

	public Type type;
	public CreateGang parentPanel;
	public int emblem;
	public BaseTribePanel.EmblemColor color = BaseTribePanel.EmblemColor.Blue;

	private void OnClick()
	{
		// Tiles without a parent panel ignore clicks.
		if (parentPanel == null)
			return;

		if (type == Type.Symbol)
		{
			parentPanel.SetEmblemSymbol(emblem);
		}
		else if (type == Type.PrimaryColor)
		{
			parentPanel.SetPrimaryColor(color);
		}
		else if (type == Type.SecondaryColor)
		{
			parentPanel.SetSecondaryColor(color);
		}
	}

	public void SetSprite()
	{
		UISprite sprite = GetComponent<UISprite>();
		if (!sprite)
			return;

		if (type == Type.Symbol)
		{
			// Symbol tiles use the sprite for their index, e.g. 3 gives "Emblem_symbol_3",
			// untinted; color tiles tint one shared sliced sprite.
			sprite.spriteName = "Emblem_symbol_" + emblem;
			sprite.type = UIBasicSprite.Type.Simple;
			sprite.color = Color.white;
		}
		else
		{
			sprite.spriteName = "colour_selection_graphic";
			sprite.type = UIBasicSprite.Type.Sliced;
			sprite.color = BaseTribePanel.EnumToColor(color);
		}
	}
}
