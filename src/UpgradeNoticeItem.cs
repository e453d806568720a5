/*
 * Data for one notice row: its image, an optional background, its text and colour, and flags that
 * select the level-up label.
 */
using UnityEngine;

public class UpgradeNoticeItem {
	public UIAtlas imageAtlas;
	public string imageSprite;

	public string backgroundSprite;
	public UIAtlas backgroundAtlas;

	public bool isLevelUp = false;

	public bool isCard = false;
	public string text;
	public Color textColor = Color.white;
}
