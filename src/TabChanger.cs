/*
 * Hides the panel stored in the shared static activeTab, then shows this button's panel and stores
 * it there.
 */
using UnityEngine;

public class TabChanger : MonoBehaviour {
	public UIPanel openTab;
	
	public static UIPanel activeTab;
	
	void OnClick()
	{
		if(activeTab)
		{
			NGUITools.SetActive(activeTab.gameObject, false);
		}
		
		if(openTab)
		{
			NGUITools.SetActive(openTab.gameObject, true);
			activeTab = openTab;
		}
	}
}
