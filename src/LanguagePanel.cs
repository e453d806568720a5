/*
 * LanguageButton entries let the player pick a language. LanguagePanel holds them, marks the
 * current one and hides those missing from Language.GetLanguages. A click selects the button and
 * calls ChangeLanguage, which moves the highlight, tells GameManager to switch language, retitles
 * the settings tab and sets GameManager.CacheUpdateFrame two frames ahead. Enabling the panel
 * shows hidden buttons again, filtered by the language list once Start has filled it, and
 * disabling hides them all.
 */
using UnityEngine;
using System.Collections.Generic;

public class LanguageButton : MonoBehaviour
{
	public LanguagePanel	languagePanel;	// The panel this button belongs to
	
	public string 			language;
	public UILabel 			label;
	public UISprite 		highlight;

	private bool isSelected = false;
	/// <summary>
	/// Setting this also shows or hides the highlight sprite, if there is one, to match the value.
	/// </summary>
	public bool selected
	{
		get
		{
			return isSelected;
		}
		set
		{
			if (highlight)
			{	
				NGUITools.SetActive(highlight.gameObject, value);
			}
			isSelected = value;
		}
	}

	public void Init(string language, string name)
	{
		this.language = language;
		
		if (label) label.text = name;
	}
	
	void OnClick()
	{	
		// The button selects itself before the panel call, and ChangeLanguage then deselects the
		// previous selection.
		selected = true;
		
		if (languagePanel != null)
		{
				languagePanel.ChangeLanguage(this);
		}
	}
}

public class LanguagePanel : SettingsPopupPanel
{
	private List<string> activeLanguages;
	[HideInInspector]
	public LanguageButton currentSelection;
	public List<LanguageButton> languageButtons = new List<LanguageButton>();
	public UIGrid grid;

	protected override void Start ()
	{	
		base.Start();

		// The languages are copied into a list so Contains can filter buttons here and in
		// SetPanelActive.
		activeLanguages = new List<string>(Language.GetLanguages());
		
		string currentLang = Language.CurrentLanguageString();
		
		for (var i = 0; i < languageButtons.Count; i++)
		{
			LanguageButton button = languageButtons[i];
				
			if (button != null)
			{
				if (currentLang == button.language)
				{
					button.selected = true;
					currentSelection = button;			
				}
				
				// Only show the languages that have translation
				if (!activeLanguages.Contains(button.language))
				{
					NGUITools.SetActive(button.gameObject, false);
				}
			}
		}
	}

	public void ChangeLanguage (LanguageButton button)
	{
		if (button != null)
		{
			if (currentSelection != null)
			{
				currentSelection.selected = false;
			}
			
			button.selected   = true;
			currentSelection = button;
		
			GameManager.Instance.SetLanguage(button.language);
		}
		else
		{
			// A null button still switches the language, passing an empty string.
			GameManager.Instance.SetLanguage(string.Empty);
		}
		
		if (tabbedPanel)
		{
			tabbedPanel.SetTitle(Language.Get("SETTINGS", "Text"));
		}
		
		GameManager.CacheUpdateFrame = Time.frameCount + 2;
	}

	private void SetPanelInActive()
	{
		for (var i = 0; i < languageButtons.Count; i++)
		{
			LanguageButton button = languageButtons[i];
			if (button == null) { continue; }
			NGUITools.SetActive(button.gameObject, false);
		}
	}
	
	private void SetPanelActive()
	{
		for (var i = 0; i < languageButtons.Count; i++)
		{
			LanguageButton button = languageButtons[i];
			if (button == null) { continue; }

			// Once Start has read them, only the languages that have translation come back.
			if (!button.gameObject.activeSelf && (activeLanguages == null || activeLanguages.Contains(button.language)))
			{
				NGUITools.SetActive(button.gameObject, true);
			}
		}
	}

	void OnEnable()
	{
		SetPanelActive();
	}

	void OnDisable()
	{
		SetPanelInActive();
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy();
		
		languageButtons.Clear();
	}
}
