/*
 * Handles the upgrade button, refusing clicks with a message while EnableUpgradeButton(false) is
 * in effect. Outside the radial-menu upgrade flow, and unless the building info window is current,
 * a click closes the radial menu and opens the building panel with its upgrade confirmation shown.
 * Otherwise the first click arms confirm, swaps in the confirm sound and icon and scales the
 * radial menu; the second runs DelayUpgradeProgress, which checks, pays, waits for a carpenter if
 * needed, starts the upgrade and resets the button.
 */
using UnityEngine;
using System.Collections;

public class StartUpgrade : MonoBehaviour
{
	public GameObject upgradeButtonImage;
	
	bool confirm = false;
	Vector3 buttonScale = Vector3.zero;
	
	private bool _isUpgradeable = true;
	
	void Awake()
	{
		UIPlaySound uiSoundButton = GetComponent<UIPlaySound>();
		// The clip is swapped to the confirm sound on the first click and back to this one on the
		// second.
		if(uiSoundButton)
			uiSoundButton.audioClip = Object.Instantiate(Resources.Load("SFX/general_upgrade")) as AudioClip;
	}
	
	public void EnableUpgradeButton(bool value)
	{
		_isUpgradeable = value;
	}
	
	void OnClick()
	{
		if (!_isUpgradeable)
		{
			string log = Language.Get("UI_RAID_IN_PROGRESS");
			GUIManager.Instance.ShowImportantMessage(log);
			return;
		}
		
		if(!GUIManager.Instance.UseRadialMenuUpgrade && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
		{
			PirateEventCreator.FirstTimeExperience(FirstTimeExperienceType.FTE_UPGRADE_BUILDING);
			upgradeBuilding();
		} else 
		{
			if(confirm)
			{
				StartCoroutine(DelayUpgradeProgress());
				return;
			}
		
			RadialMenu radialMenu = transform.parent.GetComponent<RadialMenu>();
			confirm = true;
			
			// sound on confirmation
			UIPlaySound uiSoundButton = GetComponent<UIPlaySound>();
			if(uiSoundButton)
				uiSoundButton.audioClip 
					= Object.Instantiate(Resources.Load("SFX/general_confirm")) as AudioClip;
			
			if(upgradeButtonImage)
			{
				// The scale is saved so PlaySound can tween the image back after squeezing it.
				buttonScale = upgradeButtonImage.transform.localScale;
				StartCoroutine(PlaySound());
			}
			
			radialMenu = transform.parent.GetComponent<RadialMenu>();
			if(radialMenu)
			{
				radialMenu.ToggleScale(true);
				radialMenu.ToggleIconScale(true);
			}
		}
	}
	
	IEnumerator DelayUpgradeProgress()
	{
		if(!transform.parent)
			yield break;
		
		UIPlaySound uiSoundButton = GetComponent<UIPlaySound>();
		if(uiSoundButton)
			uiSoundButton.audioClip = Object.Instantiate(Resources.Load("SFX/general_upgrade")) as AudioClip;
		
		RadialMenu radialMenu  = transform.parent.GetComponent<RadialMenu>();
		if(radialMenu && radialMenu.SelectedBuilding)
		{
			radialMenu.ToggleScale(false);
			Building buliding = radialMenu.SelectedBuilding;
			
			string msg = string.Empty;
			// Checks the next level (Level+1) before paying; a failure skips straight to resetting
			// the button.
			bool canUpgrade = BuildingManager.Instance.CanBuild(buliding.buildingType, buliding.Level+1, ref msg, true);
			
			if(canUpgrade)
			{
				yield return StartCoroutine(BuildingManager.Instance.TryPayForBuild(buliding.buildingType, buliding.Level+1));
				
				// Affordability is read again after TryPayForBuild finishes; if it is still
				// unaffordable, the check below ends the coroutine.
				if(BuildingManager.Instance.CanAfford(buliding.buildingType, buliding.Level+1))
				{
					// Player has the resources but needs a free carpenter
					canUpgrade = BuildingManager.Instance.IsCarpenterAvailable(buliding.buildingType);	
				
					if(!canUpgrade)
					{
						GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
						GUIManager.Instance.ShowNotEnoughCarpentersDialog();
						
						// Suspends the coroutine one frame at a time while the dialog stays open.
						while(GUIManager.Instance.NotEnoughCarpentersDialogOpen)
							yield return null;
						
						// Carpenter dialog is closed, check again
						canUpgrade = BuildingManager.Instance.IsCarpenterAvailable(buliding.buildingType);
					}
				}
				
				// Exits here skip the reset at the end, so confirm stays true.
				if(!canUpgrade)
					yield break;
				
				// check if still has enough resources
				if(!BuildingManager.Instance.CanAfford(buliding.buildingType, buliding.Level+1))
					yield break;
				
				// Upgrade building
				buliding.BeginUpgrading(true);
				
				// Waits frame by frame until the building's data is no longer marked dirty before
				// resetting the button.
				while(buliding.Data.dirty)
					yield return null;
			}
		}
		
		confirm = false;
		radialMenu.Initialize();
		
		if(upgradeButtonImage)
		{
			UISprite sprite_icon = upgradeButtonImage.GetComponent<UISprite>();
			if(sprite_icon)
				sprite_icon.spriteName = "radial_upgrade_btn";
		}
	}
	
	IEnumerator PlaySound()
	{
		// Squeezes the image's x scale to 0.1 over 0.1 s, swaps in the confirm icon, then tweens
		// back to the saved scale.
		TweenScale.Begin(upgradeButtonImage,0.1f, new Vector3(0.1f,buttonScale.x,1f));
		yield return new WaitForSeconds(0.1f);
		UISprite sprite_icon = upgradeButtonImage.GetComponent<UISprite>();
		
		if(sprite_icon)
			sprite_icon.spriteName = "radial_confirm_btn";
		
		TweenScale.Begin(upgradeButtonImage,0.1f,buttonScale);
	}
	
	void upgradeBuilding()
	{
		RadialMenu radialMenu  = transform.parent.GetComponent<RadialMenu>();
		if (!radialMenu || !radialMenu.SelectedBuilding) 
			return; 

		radialMenu.Close();

		// Opens the building panel with argument 1; when its selected tab holds a
		// BuildingInfoPanel, that panel is pointed at this building and shows the upgrade
		// confirmation with no animation delay.
		BuildingPanel panel = radialMenu.SelectedBuilding.OpenBuildingPanel (1);



		if (panel) {
			UITab selectedTab = panel.GetSelectedTab();
			BuildingInfoPanel infopanel = (selectedTab) ? selectedTab.gameObject.GetComponentInChildren<BuildingInfoPanel>() : null;
			if (infopanel) {
				infopanel.ParentBuilding = radialMenu.SelectedBuilding;

				// NGUI Update
				if (infopanel.upgradeButton) {
					infopanel.upgradeButton.DelayedAnimation = 0.0f;
					infopanel.upgradeButton.ShowConfirmation ();
					infopanel.ToggleInteraction (true);
				}
			}
		}
	}
}
