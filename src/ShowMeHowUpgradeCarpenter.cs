/*
 * Guides the player to build a Carpenter from the construction menu. `PrepareRun` resolves the
 * Carpenter's shop category. Run then highlights the build menu button, then the category, then
 * the Carpenter button, and scrolls the list so that button is in view. `ShouldAbort` never
 * returns true, so the manager singletons are not checked before the steps use them.
 */
using UnityEngine;

public class ShowMeHowUpgradeCarpenter : ShowMeHowBase {
	
	private eBuildingShopCategory _carpenterCategory;
	
	#region ShowMeHowBase Methods
	public override ShowMeHowManager.ShowMeHow GetShowMeHowType() {
		return ShowMeHowManager.ShowMeHow.UpgradeCarpenter;
	}

	public override void PrepareRun() {
		base.PrepareRun();
		
		// Called after `base.PrepareRun`. Every category step reads this value.
		_carpenterCategory = BuildingManager.Instance.GetBuildingShopCategoryFor(eBuildingType.CARPENTER);	
	}

    #region Abort
    public override bool ShouldAbort() {
        // always return false since we'll allow the players to finish building the carpenter even if the rest of the tutorial was cancelled
        return false;
    }
    #endregion

    #region Run
    public override void Run() {
        if (Time.realtimeSinceStartup < _allowRunFromTime) {
            return;
        }

        if (ShouldAbort()) {
            Abort();
            return;
        }

        switch (_step) {
            case 0:
                // highlight the menu icon
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                AdvanceStep();
                break;
            case 1:
                // wait for the assisted building menu to be visible
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU) {
                    ClearHighlights();
                    AdvanceStep();
                } else if (GUIManager.Instance.AnyInGameWindowVisible) {
                    // Any other window instead of the construction menu ends the sequence.
                    Abort();
                }
                break;
            case 2:
                // highlight the category
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
                _toHighlight.buildingShopCategory = _carpenterCategory;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                AdvanceStep();
                break;
            case 3:
                // verify that the construction menu is currently not showing the target category
                UIPanel panel = GUIManager.Instance.GetCurrentInGameWindow();
                if (panel == null) {
                    Abort();
                    return;
                }
                BuildingMenu buildingMenu = panel.GetComponent<BuildingMenu>();
                if (buildingMenu == null) {
                    Abort();
                    return;
                }
                // This waits on `_expectedCategory`, not `_currentCategory`. While nothing is
                // expected and the menu is open, the step keeps waiting. Expecting another
                // category, or closing the menu, aborts.
                if (buildingMenu._expectedCategory == _carpenterCategory) {
                    ClearHighlights();
                    AdvanceStep();
                } else {
                    if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU || buildingMenu._expectedCategory != eBuildingShopCategory.NONE) {
                        Abort();
                    }
                }
                break;
            case 4:
                // verify that the construction menu is currently on the target category
                UIPanel panel2 = GUIManager.Instance.GetCurrentInGameWindow();
                if (panel2 == null) {
                    Abort();
                    return;
                }
                BuildingMenu buildingMenu2 = panel2.GetComponent<BuildingMenu>();
                if (buildingMenu2 == null) {
                    Abort();
                    return;
                }
                // If the menu closes or a different category becomes expected, the highlights are
                // cleared and `BacktrackStep` is called to return to the category wait.
                if (buildingMenu2._currentCategory == _carpenterCategory) {
                    AdvanceStep();
                } else {
                    if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU || buildingMenu2._expectedCategory != _carpenterCategory) {
                        ClearHighlights();
                        BacktrackStep();
                    }
                }
                break;
            case 5:
                // highlight the building button
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.BUILD_BUILDING_BUTTON;
                _toHighlight.buildingType = eBuildingType.CARPENTER;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                // scroll the building menu to place the button in view
                UIDraggablePanel scrollView = GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<UIDraggablePanel>();
                ShopItem[] shopItems = GUIManager.Instance.GetCurrentInGameWindow().GetComponentsInChildren<ShopItem>();
                foreach (ShopItem shopItem in shopItems) {
                    // The match is on the label's displayed text. If no label reads exactly
                    // "CARPENTER", no scrolling happens and the step still advances.
                    if (shopItem._name.text == "CARPENTER") {
                        // Moving by the negative of the item's local position brings the item
                        // toward the scroll view's origin. `RestrictWithinBounds` then pulls the
                        // content back inside the scroll limits.
                        scrollView.MoveRelative(-shopItem.transform.localPosition);
                        scrollView.RestrictWithinBounds(false);
                        break;
                    }
                }
                AdvanceStep();
                break;
            case 6:
                // wait for the building to be built
                UIPanel panel3 = GUIManager.Instance.GetCurrentInGameWindow();
                if (panel3 == null) {
                    Abort();
                    return;
                }
                BuildingMenu buildingMenu3 = panel3.GetComponent<BuildingMenu>();
                if (buildingMenu3 == null) {
                    Abort();
                    return;
                }
                // Either closing the menu or leaving the category counts as done. The following
                // call then aborts through the default branch.
                if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU || buildingMenu3._currentCategory != _carpenterCategory) {
                    AdvanceStep();
                }
                break;
            default:
                Abort();
                break;
        }
    }
    #endregion
    #endregion
}
