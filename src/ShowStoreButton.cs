/*
 * A short tap opens the construction menu on categoryToShow, but only once the main tutorials and
 * their rewards are done and no building is being moved. During the lighthouse repair tutorial an
 * error message shows instead. If the panel or its menu fails to appear, the tap ends quietly
 * before the step event and the sound.
 */
using UnityEngine;

public class ShowStoreButton : TooltipButton
{
	public eBuildingShopCategory categoryToShow = eBuildingShopCategory.SKULLS;
	
	protected override void ShortTap()
	{
		if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo() || TutorialProgress.AnyUncollectedRewards()) return;
		
		if (BuildingManager.Instance.IsBuildingBeingMoved()) return;

		if (TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.RepairingLighthouse)
		{
			string message = Language.Get("ERROR_NEEDS_LIGHTHOUSE", "Errors");
			GUIManager.Instance.ShowImportantMessage(message);
			return;
		}
		
		UIPanel constructionMenuPanel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.CONSTRUCTION_MENU, true);
		if (!constructionMenuPanel) return;

		BuildingMenu buildingMenu = constructionMenuPanel.GetComponentInChildren<BuildingMenu>();
		if (!buildingMenu) return;

		PirateEventCreator.SendNextStepEvent(gameObject.name + " lable");

		buildingMenu.SetExpectedCategory(categoryToShow);
		
		AudioManager.sharedInstance.PlaySound("SFX/menu_click_02");
	}
}
