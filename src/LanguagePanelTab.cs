/*
 * Sets its label from Language.Get(_key, _sheet) on each language change, subscribing in Start and
 * unsubscribing in OnDestroy. On click it hides the containers of the settings screen's language,
 * graphics, credits and linking panels.
 */
using UnityEngine;

public class LanguagePanelTab : MonoBehaviour
{
	public string _key;
	public string _sheet;
		
	public UILabel label;

	void Start()
	{
		Language.onLanguageChanged += OnLanguageChange;
	}
		
	void OnDestroy ()
	{
		Language.onLanguageChanged -= OnLanguageChange;
	}

	void OnClick()
	{
		if (SettingsScreen.instance)
        {
            if (SettingsScreen.instance.languagePanel)
                NGUITools.SetActive(SettingsScreen.instance.languagePanel.guiContainer, false);
            if (SettingsScreen.instance.graphicsPanel)
                NGUITools.SetActive(SettingsScreen.instance.graphicsPanel.guiContainer, false);
            if (SettingsScreen.instance.creditsPanel)
                NGUITools.SetActive(SettingsScreen.instance.creditsPanel.guiContainer, false);
            if (SettingsScreen.instance.linkingPanel)
                NGUITools.SetActive(SettingsScreen.instance.linkingPanel.guiContainer, false);
        }
	}

	void OnLanguageChange()
	{
		// The label keeps its text until the first language change, and whenever the key or sheet
		// is null.
		if (label && _key != null && _sheet != null)
		{
			label.text = Language.Get(_key, _sheet);
		}
	}
}
