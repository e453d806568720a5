/*
 * Opens the special shop with the HUD hidden, links the three tabs to the group and selects the
 * second. It titles the window from the current event type and shows the token balance. Destroying
 * the window restores the HUD; Refresh re-reads the balance and ShowInfo switches to the first
 * tab.
 */
using UnityEngine;

public class SpecialShopWindow : MonoBehaviour {
	
	public UITabGroup TabGroup;
	public UITab Tab1;
	public UITab Tab2;
	public UITab Tab3;
	
	public UILabel Tab1Label;
	public UILabel Tab2Label;
	public UILabel Tab3Label;
	
	public UILabel titleLabel;
	public UILabel currencyAmountLabel;
	void Awake()
	{
		HUDElement.HideHud(false);
		if(Tab1)
		{
			Tab1.TabGroup = TabGroup;
			NGUITools.SetActive(Tab1.gameObject, true);
		}
		if(Tab2)
		{
			Tab2.TabGroup = TabGroup;
			NGUITools.SetActive(Tab2.gameObject, true);
		}
		if(Tab3)
		{
			Tab3.TabGroup = TabGroup;
			NGUITools.SetActive(Tab3.gameObject, true);
		}
		TabGroup.Select(Tab2);
		
		// The key is the upper-cased event type plus a suffix, e.g. VALENTINE gives
		// "VALENTINE_BUILDING_TITLE".
		titleLabel.text = Language.Get (GameManager.Instance.specialEventType.ToString().ToUpper() + "_BUILDING_TITLE", "Events");
		currencyAmountLabel.text = GameManager.Instance.LocalPlayerData.GetTokens().ToString();
	}
	
	void OnDestroy()
	{
		HUDElement.ShowHud();
	}
	
	public void Refresh()
	{
		currencyAmountLabel.text = GameManager.Instance.LocalPlayerData.GetTokens().ToString();
	}
	
	public void ShowInfo(){
		TabGroup.Select(Tab1);
	}
}
