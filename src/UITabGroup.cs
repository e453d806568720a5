/*
 * Keeps the list of UITab children that point back to this group. Select marks the chosen tab,
 * clears every other tab, and reports the chosen tab's list index through OnChange.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UITabGroup : MonoBehaviour 
{
	private Transform mCachedTransform;
	public Transform cachedTransform { get { if(mCachedTransform == null) { mCachedTransform = transform; } return mCachedTransform; } }

	public List<UITab> Tabs = new List<UITab>();

	public Action<int> OnChange;
	/// <summary>
	/// While this is false, Select, Hide, Show and OnClickTab call Init first, which rebuilds Tabs
	/// from the children.
	/// </summary>
	public bool Initialized = false;
	
	private UITab mSelectedTab;

	public void Clear()
	{
		Initialized = false;
		Tabs.Clear();
	}

	public void Init()
	{
		Tabs.Clear();
		
		// Inactive children are included, and tabs whose TabGroup is another group are skipped.
		UITab[] tabs = GetComponentsInChildren<UITab>(true);
		
		for (int i = 0, imax = tabs.Length; i < imax; ++i)
		{
			UITab tab = tabs[i];
			
			// Error Checking
			if (tab == null || tab.TabGroup != this)
				continue;
			
			// set default selected tab
			if (i == 0 && mSelectedTab == null)
			{
				tab.SetSelected(true);
			}

			Tabs.Add(tab);
		}
	}
	
	public UITab Selected
	{
		get
		{
			return mSelectedTab;
		}
	}
	
	internal void OnClickTab(int index)
	{
		if (!Initialized)
			Init();
		if (index >= 0 && index < Tabs.Count)
		{
			Select(Tabs[index]);
		}
	}
	
	public void Select(UITab tab)
	{
		if (tab == null)
			return;
		if (!Initialized)
			Init();
		
		int currentTabIndex;
		UITab foundTab;
		for (currentTabIndex = 0; currentTabIndex < Tabs.Count; currentTabIndex++)
		{
			foundTab = Tabs[currentTabIndex];
			
			// Error Checking
			if (foundTab == null)
				continue;
			
			if (foundTab == tab)
			{
				foundTab.SetSelected(true);
				foundTab.selected = true;
				mSelectedTab = foundTab;
				if (OnChange != null)
				{
					// The index is the tab's position in Tabs, so the third listed tab reports 2.
					OnChange(currentTabIndex);
				}
			}
			else
			{
				foundTab.SetSelected(false);	
			}	
		}

		// After each selection, an Indicator object under the Tab1 buttons is hidden if it exists.
		Transform ind = cachedTransform.FindChild("Tab1/Buttons/Indicator");
		GameObject go = !ind ? null : ind.gameObject;
		if (go) NGUITools.SetActive(go, false);
	}

	public void Hide(UITab tab)
	{
		if (tab == null)
			return;
		if (!Initialized)
			Init();
		
		NGUITools.SetActive(tab.gameObject, false);
	}
	
	public void Show(UITab tab)
	{
		if (tab == null)
			return;
		if (!Initialized)
			Init();
		
		NGUITools.SetActive(tab.gameObject, true);
	}
}
