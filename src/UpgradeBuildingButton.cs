/*
 * A button tied to a building type and level. On Start it writes its building type into a
 * TutorialElement, CheckEnabled sets its UIButton state from BuildingManager checks, and a click
 * runs a coroutine that tries to upgrade to level + 1. That coroutine goes through the limit,
 * resource, payment and carpenter checks in order and may wait for the carpenter dialog to close.
 * Then it moves the camera to the building and starts the upgrade. The isUpgrading flag links
 * OnClick and the coroutine, so clicks are ignored while an attempt is in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeBuildingButton : MonoBehaviour
{

    public eBuildingType buildingType;
    /// <summary>
    /// The building's current level; UpgradeRoutine always targets level + 1, while CheckEnabled
    /// passes level itself to CanBuild.
    /// </summary>
    public int level;
 

	// Use this for initialization
	public void Start ()
	{	
        if (gameObject != null)
            {
                // Copying the building type into the tutorial descriptor lets tutorial steps match
                // this button to its building type.
                TutorialElement tutorialElement = gameObject.GetComponent<TutorialElement>();
                if (tutorialElement != null)
                {
                    tutorialElement.descriptor.buildingType = buildingType;
                }
            }

	
	}
	

    public void CheckEnabled()
    {
        // Only a button with a Collider is updated; otherwise the UIButton is left as it is.
        if (gameObject != null && gameObject.GetComponent<Collider>() != null)
        {
            UIButton button = gameObject.GetComponent<UIButton>();
            if (button != null)
            {
                // With no BuildingManager there is nothing to check against, so the button is
                // disabled and its colour refreshed at once.
                if (BuildingManager.Instance == null)
                {
                    button.enabled = false;
                    button.UpdateColor(true);
                    return;
                }
                if (BuildingManager.Instance.CanBuild(buildingType, level))
                {
                    if (BuildingManager.Instance.CanAfford(buildingType, 1))
                    {
                        button.enabled = false;
                        button.UpdateColor(true);
                    }
                    else
                    {                                
                        button.enabled = true;
                        button.UpdateColor(true);
                    }
                }
                else
                {
                    button.enabled = false;
                    button.UpdateColor(true);
                }
            }            
        }
    }

    
    /// <summary>
    /// Set at the start of UpgradeRoutine and cleared on each of its exit paths; OnClick reads it
    /// so a second click cannot start an overlapping routine.
    /// </summary>
    bool isUpgrading;

    private void OnClick()
    {
        if (!isUpgrading)
        {
            StartCoroutine(UpgradeRoutine());
        }
    }

    private IEnumerator UpgradeRoutine()
    {
        isUpgrading = true;

        // An upgrade is not started while any building is being moved.
        if (BuildingManager.Instance.IsBuildingBeingMoved())
        {
            isUpgrading = false;
            yield break;
        }
        var message = string.Empty;
        var canUpgrade = true;
        if (canUpgrade)
        {
            //Check max amount of active buildings
            canUpgrade = BuildingManager.Instance.CanUpgradeToLevel(buildingType, level + 1);
            if (!canUpgrade)
            {                
                message = Language.Get("MAX_AMOUNT_REACHED", "Sheet1");
            }
        }
        // check resources
        canUpgrade = BuildingManager.Instance.CanBuild(buildingType, level + 1, ref message, true);
        // TryPayForBuild runs as a nested coroutine, and this routine goes on only after it has
        // finished, so the CanAfford check below runs after the payment step.
        if (canUpgrade)
        {
            //check marketplace level                    
            yield return StartCoroutine(BuildingManager.Instance.TryPayForBuild(buildingType, level + 1));
        }

        //Check carpenters, if moving the building we are always returning carpenters
        // and there are going to be 2 alarms for the same carpenter.
        if (canUpgrade && BuildingManager.Instance.CanAfford(buildingType, level + 1))
        {
            // check to see there are enough carpenters
            canUpgrade = BuildingManager.Instance.IsCarpenterAvailable(buildingType);
            if (canUpgrade == false)
            {
                GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
                GUIManager.Instance.ShowNotEnoughCarpentersDialog();
                // Polls once per frame until the dialog closes, then checks carpenter availability
                // again, so the result reflects the state after the dialog.
                while (GUIManager.Instance.NotEnoughCarpentersDialogOpen)
                    yield return null;

                canUpgrade = BuildingManager.Instance.IsCarpenterAvailable(buildingType);
            }
        }
        // enough resources for upgrade
        // and enough carpenters to upgrade to next level
        if (canUpgrade == false)
        {
            isUpgrading = false;
            yield break;
        }
        // A last CanAfford check before committing; failing it ends the routine without starting
        // the upgrade or hiding the panel.
        if (!BuildingManager.Instance.CanAfford(buildingType, level + 1)) //Is building being purchased
        {

            isUpgrading = false;
            yield break;
        }
        // If no Building is found, the camera and upgrade steps are skipped but the panel is still
        // hidden.
        var building = Building.GetBuilding(buildingType);

        if (building)
        {
            // Move the camera to the building
            if (RtsCamera.instance)
            {
                RtsCamera.instance.JumpTo(building.gameObject, true);
                RtsCamera.instance.ForcedUpdate();
            }

            building.BeginUpgrading(true);
            // Waits frame by frame until the building's data is no longer dirty before closing the
            // panel.
            while (building.Data.dirty)
                yield return null;
        }

        GUIManager.Instance.HideCurrentInGamePanel();
        isUpgrading = false;
    }
    
}
