/*
 * Sets up a panel with three tabs: Init finds the tab group, the title label and the tabs, loads
 * each tab's prefab from Resources and selects Tab2. SetTitle and SelectTab act on the references
 * Init stores, so Init must run first.
 */
using UnityEngine;

public class TabbedPanel : MonoBehaviour 
{
	public string tab1prefab;

	public string tab2prefab;

	public string tab3prefab;

	public UITabGroup TabGroup;

	private UILabel 	m_title;

	public UITab Tab1;
	public UITab Tab2;
	public UITab Tab3;

	public void Init()
	{
		if (TabGroup == null) 
		{
			TabGroup = GetComponentInChildren<UITabGroup>();
		}
		
		// The title is optional; without a child named Title Label, SetTitle does nothing.
		Transform tl = transform.FindChild("Title Label");
		if ( tl!=null)
		{
			if (tl.gameObject != null) 
			{
				m_title = tl.gameObject.GetComponent<UILabel>();
			}
		}
		
		// Tabs not assigned in the Inspector are looked up as children of the tab group named Tab1
		// to Tab3, and a UITab is added when one is missing.
		if (Tab1 == null) 
		{
			Transform t1 = TabGroup.transform.FindChild("Tab1");
			if ( t1!=null)
			{
				if (t1.gameObject != null) 
				{
					Tab1 = t1.gameObject.GetComponent<UITab>() ?? t1.gameObject.AddComponent<UITab>();
				}
			}
		}

		if (Tab2 == null) 
		{
			Transform t2 = TabGroup.transform.FindChild("Tab2");
			if ( t2!=null)
			{
				if (t2.gameObject != null) 
				{
					Tab2 = t2.gameObject.GetComponent<UITab>() ?? t2.gameObject.AddComponent<UITab>();
				}
			}
		}

		if (Tab3 == null) 
		{
			Transform t3 = TabGroup.transform.FindChild("Tab3");
			if ( t3!=null)
			{
				if (t3.gameObject != null) 
				{
					Tab3 = t3.gameObject.GetComponent<UITab>() ?? t3.gameObject.AddComponent<UITab>();
				}
			}
		}

		if (Tab1) 
		{
			GameObject go = Resources.Load(tab1prefab) as GameObject;
			Tab1.Init(TabGroup, go );
			// Tab1 is shown only if its prefab loaded; Tab2 and Tab3 are shown either way.
			NGUITools.SetActive(Tab1.gameObject, go != null);
		}
		
		if (Tab2) 
		{
			GameObject go = Resources.Load(tab2prefab) as GameObject;
			Tab2.Init(TabGroup, go );
			NGUITools.SetActive(Tab2.gameObject, true);
		}

		if (Tab3) 
		{
			GameObject go = Resources.Load(tab3prefab) as GameObject;
			Tab3.Init(TabGroup, go);
			NGUITools.SetActive(Tab3.gameObject, true );
		}

		TabGroup.Select(Tab2);

		if( Tab2.gameObject.activeSelf )
		{
			TabGroup.Select( Tab2 );
		}
	}

	public void SetTitle(string title)
	{
		if (m_title == null) 
		{
			return;
		}

		m_title.text = title.ToUpper();
	}

	/// <summary>
	/// Indices 1 to 3 select the matching tab; any other index is ignored.
	/// </summary>
	public void SelectTab(int index)
	{
		switch(index)
		{
		case 1:
		    TabGroup.Select(Tab1);
			break;
			
		case 2:
			TabGroup.Select(Tab2);
			break;
			
		case 3:
			TabGroup.Select(Tab3);
			break;
		}
	}
}
