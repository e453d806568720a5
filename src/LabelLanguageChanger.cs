/*
 * Fills a UILabel with the localized string for findText from the sheet named by kopLocTab,
 * upper-cased if asked. It refreshes the text each time Language.onLanguageChanged fires while the
 * component is enabled.
 */
using System;
using UnityEngine;

public class LabelLanguageChanger : MonoBehaviour
{
    public enum KopLokTab
    {
        Tools,
        Sheet1,
        Text,
        CardGame,
        Buildings,
        Missions,
        Units,
        Errors,
        Tutorial,
        Store,
        Backend,
        Tips,
        Notifications,
        Events,
        DailyMissions
    }

    public UILabel myLabel;
    public string findText;
    /// <summary>
    /// The member's name, taken through ToString, is the sheet name passed to Language.Get, so
    /// renaming a member changes which sheet is looked up.
    /// </summary>
    public LabelLanguageChanger.KopLokTab kopLocTab = LabelLanguageChanger.KopLokTab.Text;
    public bool ToUpperCase = false;
    
    private string resultstr = string.Empty;

    void Start()
    {
        ChangeTextToLang();	
    }

    void OnEnable()
    {
        ChangeTextToLang();
        Language.onLanguageChanged += ChangeTextToLang;
    }

    void OnDisable()
    {
        Language.onLanguageChanged -= ChangeTextToLang;
    }

    void ChangeTextToLang()
	{
		if (myLabel == null) myLabel = GetComponent<UILabel>();
		if (myLabel != null)
		{
			resultstr = Language.Get(findText, kopLocTab.ToString());
			if (ToUpperCase)
				resultstr = resultstr.ToUpper();
			myLabel.text = resultstr;
		}
	}
}
