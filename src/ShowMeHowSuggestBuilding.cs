/*
 * Suggests either a new building, a chest, or an upgrade to an existing building. The public
 * fields choose which of these. Step 0 in Run resolves either a shop category or a random
 * upgradeable building. Later steps go to `NewBuilding` or `ExistingBuilding`, using the same test
 * order as step 0. `NewBuilding` walks the construction menu from the build button through the
 * category to the item. It can step backwards when the player changes category. `ExistingBuilding`
 * walks from the building through its radial menu to the info window.
 */
using UnityEngine;

public class ShowMeHowSuggestBuilding : ShowMeHowBase {
	
	/// <summary>
	/// When this flag is set and `_buildingType` is NONE, a chest is suggested. Step 6 tests this
	/// flag before `_buildingType`.
	/// </summary>
	public bool chest = false;
	/// <summary>
	/// Read only in step 6, and only when `chest` is set, to pick which chest button to highlight.
	/// </summary>
	public Chest.eChestType chestType;
	/// <summary>
	/// A value other than NONE takes precedence in step 0, so the category comes from this type
	/// even when `chest` is also set. Step 6, however, highlights the chest button in that case.
	/// </summary>
	public eBuildingType _buildingType;
	/// <summary>
	/// Overwritten in step 0 in both new-building modes. Steps 3 to 7 then compare the construction
	/// menu's categories against it. The existing-building mode does not use it.
	/// </summary>
	public eBuildingShopCategory _buildingCategory;
	
	/// <summary>
	/// Set only in the random-upgrade mode. Its non-null value is what sends later steps to
	/// `ExistingBuilding`.
	/// </summary>
	private Building _building;

	#region ShowMeHowBase Methods
	public override ShowMeHowManager.ShowMeHow GetShowMeHowType() {
		return ShowMeHowManager.ShowMeHow.SuggestBuilding;
	}
	#region Abort
	public override bool ShouldAbort() {
        // Step 0 uses `BuildingManager` and `ShowMeHowManager`, so both must exist along with the
        // GUI and tutorial managers.
        if (TutorialsManager.Instance == null || GUIManager.Instance == null || ShowMeHowManager.Instance == null || BuildingManager.Instance == null) {
			return true;
		}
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
                // Example: with `_buildingType` set to some type, `BuildingManager` supplies that
                // type's shop category, and step 1 then highlights the build menu button.
                if (_buildingType != eBuildingType.NONE) {
                    // get the building category
                    _buildingCategory = BuildingManager.Instance.GetBuildingShopCategoryFor(_buildingType);
                    AdvanceStep();
                } else if (chest) {
                    // we're suggesting a chest so find the right category
                    _buildingCategory = eBuildingShopCategory.CHEST;
                    AdvanceStep();
                } else {
                    // find a random upgradeable building
                    _building = ShowMeHowManager.Instance.RandomUpgradeableBuilding;
                    // Unity's bool conversion on an object is false for both null and destroyed
                    // buildings. With no upgradeable building, the sequence aborts.
                    if (_building) {
                        AdvanceStep();
                    } else {
                        Abort();
                    }
                }
                break;
            default:
                // This mirrors the order used in step 0. If no mode applies and no building was
                // found, the sequence aborts.
                if (_buildingType != eBuildingType.NONE || chest) {
                    NewBuilding();
                } else if (_building != null) {
                    ExistingBuilding();
                } else {
                    Abort();
                }
                break;
        }
	}

    /// <summary>
    /// Expects `_step` to be 1 or more. It relies on Run having already passed the time gate and
    /// the `ShouldAbort` check, and it does neither itself.
    /// </summary>
    public void NewBuilding() {
        UIPanel panel = null;
        BuildingMenu buildingMenu = null;
        switch (_step) {
            case 1:
                // highlight the menu icon
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                AdvanceStep();
                break;
            case 2:
                // wait for the assisted building menu to be visible
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU) {
                    ClearHighlights();
                    AdvanceStep();
                } else if (GUIManager.Instance.AnyInGameWindowVisible) {
                    Abort();
                }
                break;
            case 3:
                // highlight the category
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
                _toHighlight.buildingShopCategory = _buildingCategory;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                // verify that the construction menu is currently not showing the target category
                panel = GUIManager.Instance.GetCurrentInGameWindow();
                if (panel == null) {
                    Abort();
                    return;
                }
                buildingMenu = panel.GetComponent<BuildingMenu>();
                if (buildingMenu == null) {
                    Abort();
                    return;
                }
                // Step 3 highlights the category again on every call while it waits. It moves on
                // when the menu shows any category at all, not only the target one. If the
                // construction menu closes, the sequence aborts.
                if (buildingMenu._currentCategory != eBuildingShopCategory.NONE) {
                    ClearHighlights();
                    AdvanceStep();
                } else {
                    if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU) {
                        Abort();
                    }
                }
                break;
            case 4:
                // highlight the category
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
                _toHighlight.buildingShopCategory = _buildingCategory;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                // verify that the construction menu is currently not showing the target category
                panel = GUIManager.Instance.GetCurrentInGameWindow();
                if (panel == null) {
                    Abort();
                    return;
                }
                buildingMenu = panel.GetComponent<BuildingMenu>();
                if (buildingMenu == null) {
                    Abort();
                    return;
                }
                // If the menu went back to no category, this returns to step 3. When
                // `_expectedCategory` matches the target, the step advances. Otherwise the code
                // keeps waiting while the menu stays open.
                if (buildingMenu._currentCategory == eBuildingShopCategory.NONE) {
                    ClearHighlights();
                    BacktrackStep();
                } else if (buildingMenu._expectedCategory == _buildingCategory) {
                    ClearHighlights();
                    AdvanceStep();
                } else {
                    if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU) {
                        Abort();
                    }
                }
                break;
            case 5:
                // verify that the construction menu is currently on the target category
                panel = GUIManager.Instance.GetCurrentInGameWindow();
                if (panel == null) {
                    Abort();
                    return;
                }
                buildingMenu = panel.GetComponent<BuildingMenu>();
                if (buildingMenu == null) {
                    Abort();
                    return;
                }
                // When the target category is showing, the step advances. When the menu closes or
                // a different category is expected, highlights are cleared and the count of 2 is
                // passed to `BacktrackStep` to restart the category choice.
                if (buildingMenu._currentCategory == _buildingCategory) {
                    AdvanceStep();
                } else {
                    if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU || buildingMenu._expectedCategory != _buildingCategory) {
                        ClearHighlights();
                        BacktrackStep(2);
                    }
                }
                break;
            case 6:
                // highlight the building button
                _toHighlight.Clear();
                // Chests are found by the CHEST shop category plus `chestType`. Buildings are
                // found by `_buildingType` alone.
                if (chest) {
                    _toHighlight.element = eHLElement.BUILD_BUILDING_BUTTON;
                    _toHighlight.buildingShopCategory = eBuildingShopCategory.CHEST;
                    _toHighlight.chestType = chestType;
                } else {
                    _toHighlight.element = eHLElement.BUILD_BUILDING_BUTTON;
                    _toHighlight.buildingType = _buildingType;
                }
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                AdvanceStep();
                break;
            case 7:
                // wait for the building to be built
                panel = GUIManager.Instance.GetCurrentInGameWindow();
                if (panel == null) {
                    Abort();
                    return;
                }
                buildingMenu = panel.GetComponent<BuildingMenu>();
                if (buildingMenu == null) {
                    Abort();
                    return;
                }
                // Either closing the construction menu or leaving the category counts as done. The
                // next call then falls to the default branch and aborts.
                if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU || buildingMenu._currentCategory != _buildingCategory) {
                    AdvanceStep();
                }
                break;
            default:
                Abort();
                break;
        }
    }

    /// <summary>
    /// Reached only when `_building` is non-null, so its `gameObject` and `buildingType` can be
    /// read without a check.
    /// </summary>
    private void ExistingBuilding() {
        switch (_step) {
            case 1:
                // focus the camera on the building
                if (RtsCamera.instance != null) {
                    RtsCamera.instance.JumpTo(_building.gameObject, true);
                    RtsCamera.instance.ForcedUpdate();
                }
                
                // highlight the building
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.BUILDING;
                _toHighlight.buildingType = _building.buildingType;
                _toHighlight.objectRef = _building.gameObject;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                AdvanceStep();
                break;
            case 2:
                // wait for the radial menu to be visible
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU) {
                    ClearHighlights();
                    
                    // highlight the upgrade button
                    _toHighlight.Clear();
                    _toHighlight.element = eHLElement.UPGRADE_BUILDING_BUTTON;
                    TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                    
                    AdvanceStep();
                } else if (GUIManager.Instance.AnyInGameWindowVisible) {
                    Abort();
                    return;
                }
                break;
            case 3:
                // wait for the building info window to be shown
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW) {
                    ClearHighlights();
                    
                    // highlight the upgrade button again
                    _toHighlight.Clear();
                    _toHighlight.element = eHLElement.UPGRADE_BUILDING_BUTTON;
                    TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                    
                    AdvanceStep();
                } else if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU) {
                    Abort();
                    return;
                }
                break;
            case 4:
                // wait for the building info window to be hidden or replaced
                if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW) {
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
