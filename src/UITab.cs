/*
 * Represents one tab of a UITabGroup. Init links the tab to its group and finds its button under a
 * Buttons child. It then clones a window prefab beneath the tab and hands that clone to the
 * button, so the button's selection shows or hides it. The button label comes from a fixed mapping
 * of the prefab's name to localized text.
 */
using UnityEngine;

public class UITab : MonoBehaviour 
{
	private Transform mCachedTransform;
	public Transform cachedTransform { get { if(mCachedTransform == null) { mCachedTransform = transform; } return mCachedTransform; } }

	public bool selected = false;

	public UITabGroup TabGroup;
	public UIButton_Tab Button;
	
	// NGUI Label
	public UILabel titleLabel;
	
	/// <summary>
	/// This is true only when both a group and a button are linked, and Init leaves Button null if
	/// no Buttons child holds a UIButton_Tab.
	/// </summary>
	public bool IsInitialized
	{
		get
		{
			if (TabGroup != null &&
				Button != null)
				return true;
			return false;
		}
	}
	
	public void Init(UITabGroup grp, GameObject window)
	{
		TabGroup = grp;
		
		// A Button assigned beforehand is kept, and only a missing one is looked up.
		if (Button == null)
		{
			Transform trans = cachedTransform.FindChild("Buttons");
			if (trans)
			{
				Button = trans.gameObject.GetComponent<UIButton_Tab>();
			}
		}
		
		if (window)
		{
			if (Button != null)
			{
				Button.Tab = this;
				Button.TabGroup = TabGroup;
				Button.SetText(GetText(window.name));
			}

			// The prefab is cloned rather than moved, then parented to this tab at zero offset and
			// unit scale. Its later visibility follows the button's SetSelected.
			GameObject go = Instantiate(window, Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			NGUITools.SetActive(go, true);
			
			if (Button != null)
			{
				// set window
				Button.Window = go;
			}
		}
	}
	
	public void SetSelected(bool sel)
	{
		if (Button != null)
		{
			Button.SetSelected(sel);
		}
	}
	
	public void SetTitle(string title)
	{
		titleLabel.text = title;
	}

	/// <summary>
	/// Known window names map to localized labels, so a window named Barracks gets the TAB_HIRE
	/// text. Any other name is returned unchanged.
	/// </summary>
	private string GetText(string txt)
	{
		if (txt == "Info") return Language.Get("TAB_INFO", "Buildings");
		else if (txt == "LeaderShop") return Language.Get("TAB_LEADER_SHOP", "Buildings");
		else if (txt == "LeaderTalents") return Language.Get("TAB_LEADER_TALENTS", "Buildings");
		else if (txt == "Barracks") return Language.Get("TAB_HIRE", "Buildings");
		else if (txt == "Missions") return Language.Get("TAB_MISSIONS", "Buildings");
		else if (txt == "TavernUnits") return Language.Get("TAB_UNITS", "Buildings");
		else if (txt == "Blacksmith") return Language.Get("TAB_UPGRADES", "Buildings");
		else if (txt == "Alchemist") return Language.Get("TAB_CONSUMABLES", "Buildings");
		else if (txt == "Toplists") return Language.Get("TAB_TOPLISTS", "Buildings");
		else if (txt == "Tribes") return Language.Get("TAB_GANGS", "Buildings");
		else if (txt == "GlobalChat") return Language.Get("TAB_GLOBALCHAT", "Buildings");
		else if (txt == "TribeChat") return Language.Get("TAB_GANGCHAT", "Buildings");
		else if (txt == "SearchGangs") return Language.Get("TAB_SEARCH_GANGS", "Buildings");
		else if (txt == "DefenseLog") return Language.Get("TAB_DEFENSE_LOG", "Buildings");
		else if (txt == "About") return Language.Get("TAB_ABOUT", "Buildings");
		else if (txt == "Settings") return Language.Get("TAB_SETTINGS", "Buildings");
		else if (txt == "Languages") return Language.Get("TAB_LANGUAGE", "Buildings");
		else if (txt == "RaidCamp") return Language.Get("RAID_CAMP_WO", "Buildings");	
		else if (txt == "SocialMedia") return Language.Get("UI_TITLE_COMMUNITY", "Text");	
		else if (txt == "BuffShop") return Language.Get("BUFF_SHOP_ALLCAPS", "Buildings");
		
		return txt;
	}
}
