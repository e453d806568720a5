/*
 * A settings popup that, after the base setup, fills its assigned header and credits labels with
 * localized text.
 */
using UnityEngine;

public class CreditsPanel : SettingsPopupPanel
{
	public UILabel headerLabel;
	public UILabel creditsLabel;

	protected override void Start()
	{
		base.Start();

		if (headerLabel)
		{
			headerLabel.text = Language.Get("BUTTON_CREDITS", "Text");
		}
		if (creditsLabel)
		{
			creditsLabel.text = Language.Get("GAME_CREDITS", "Credits");
		}
	}
}
