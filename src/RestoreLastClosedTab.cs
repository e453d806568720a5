/*
 * Remembers, per panel ID, which tab or item was selected when a panel's object is destroyed, and
 * reopens it when RestorePreviousTab is called on a later instance of the same panel. The memory
 * is a static dictionary, so it outlives each panel; OnDestroy writes it and RestorePreviousTab
 * reads it. The meaning of the stored index depends on the panel: a top-list category, a position
 * among gift barrels, or a tab position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RestoreLastClosedTab : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances; -1 is never stored, so a missing key means nothing was recorded.
    /// </summary>
    public static Dictionary<PanelContainer.ContainerID, int> _cachedTabDictionary = new Dictionary<PanelContainer.ContainerID, int>();

	public PanelContainer.ContainerID _panelID;
	public UITabGroup _tabGroup;

	private void OnDestroy()
	{
		int tabIndex = -1;
		switch(_panelID)
		{
		case PanelContainer.ContainerID.TOPLISTS:
			var topLists = this.GetComponent<TopLists>();
			if(topLists)
				tabIndex = (int)topLists.SelectedCategory;
			break;
		case PanelContainer.ContainerID.RECEIVE_GIFT:
			var giftWindow = this.GetComponent<GiftPopUp>();
			if(giftWindow && giftWindow._gift)
			{
				// Position of the gift's building among gift barrels in AllInstances order;
				// restoring finds the barrel by the same position.
				var barrels = Building.AllInstances.Where(b => b.buildingType == eBuildingType.GIFT_BARREL).ToList();
				if(barrels != null)
				{
					for(int i = 0; i < barrels.Count; ++i)
					{
						if(barrels[i] == giftWindow._gift.m_Building)
						{
							tabIndex = i;
							break;
						}
					}
				}
			}
			break;
		default:
			if(_tabGroup)
				tabIndex = _tabGroup.Tabs.IndexOf(_tabGroup.Selected);
			break;
		}
	
		// When no index was found, any earlier value for this panel is kept.
		if(tabIndex != -1)
		{
			if(_cachedTabDictionary.ContainsKey(_panelID))
			{
				_cachedTabDictionary[_panelID] = tabIndex;
			}
			else
			{
				_cachedTabDictionary.Add(_panelID, tabIndex);
			}
		}
	}

    public void RestorePreviousTab()
    {
        int tabIndex = -1;
        if (_cachedTabDictionary.ContainsKey(_panelID))
        {
            tabIndex = _cachedTabDictionary[_panelID];
        }
        if (tabIndex != -1)
        {
            switch (_panelID)
            {
                case PanelContainer.ContainerID.SEND_GIFT:
                    // Nothing is restored for this panel.
                    break;
                case PanelContainer.ContainerID.SOCIAL_HUB:
                    MenuWindow socialWindow = base.gameObject.GetComponent<MenuWindow>();
                    if (socialWindow)
                    {
                        socialWindow.SetTabActive(tabIndex);
                    }
                    // On tab index 2 the search panel's state is restored as well.
                    if (tabIndex == 2 && SocialHubMenu.Instance)
                        SocialHubMenu.Instance._searchPanel.Restore();
                    break;
                case PanelContainer.ContainerID.RECEIVE_GIFT:
                    List<Building> allGiftBarrels = Building.AllInstances.Where(b => b.buildingType == eBuildingType.GIFT_BARREL).ToList();
                    // Guards against there being fewer barrels now than when the index was saved;
                    // for example, a saved 3 with only 2 barrels is skipped.
                    if (allGiftBarrels != null && allGiftBarrels.Count > tabIndex)
                    {
                        BuildingGiftBarrel giftBarrel = (BuildingGiftBarrel)allGiftBarrels[tabIndex];
                        if (giftBarrel && giftBarrel.m_GiftBarrel)
                            giftBarrel.m_GiftBarrel.BeginCollect();
                    }
                    break;
                case PanelContainer.ContainerID.TOPLISTS:
                    TopLists toplist = base.GetComponent<TopLists>();
                    if(toplist)
                    {
						toplist.LoadData((TopLists.TopListType)tabIndex);
                    }
                    break;
                default:
                    break;
            }
        }
        else
        {
            // With nothing recorded, the current panel is closed at once instead.
            GUIManager.Instance.HideCurrentInGamePanelImmediate();
        }
    }

    public void SetTabActive(int num)
    {
        // Out-of-range numbers, including negative ones, are ignored.
        if (_tabGroup && _tabGroup.Tabs.Count > num)
        {
            if (num >= 0)
            {
                _tabGroup.Select(_tabGroup.Tabs[num]);
            }
        }
    }
}
