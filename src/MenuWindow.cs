/*
 * Base for tabbed menu windows: Awake selects the tab at _selectedTab, and SetTitle writes the
 * header label.
 */
using UnityEngine;

public class MenuWindow : MonoBehaviour
{
	/// <summary>
	/// Pages of a menu window by tab index.
	/// </summary>
	public enum MENU_WINDOW_TYPE
	{
		MENU_WINDOW_FACEBOOK_FRIENDS = 0
	}

	public int _selectedTab;

	public UILabel _headerLabel;

	public UITabGroup _tabGroup;

	private void Awake()
	{
		this.SetTabActive(this._selectedTab);
	}

	internal virtual void OnTabSelected(int selectedTab)
	{
	}

	public void SetTitle(string title)
	{
		this._headerLabel.text = title;
	}

	public void SetTabActive(int tabIndex)
	{
		// Indices outside 0 to Tabs.Count − 1, or a missing tab group, are ignored.
		if (this._tabGroup && this._tabGroup.Tabs.Count > tabIndex && tabIndex >= 0)
		{
			this._tabGroup.Select(this._tabGroup.Tabs[tabIndex]);
		}
	}
}
