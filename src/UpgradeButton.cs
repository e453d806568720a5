/*
 * Drives a building info panel's upgrade button with two clicks: the first switches it into a
 * confirm state with a short scale animation, and the second runs UpgradeRoutine on
 * BuildingManager's active building. requestConfirmation records which click comes next, and
 * ResetConfirmation clears it and hides the panel's confirmation view. When EnableUpgradeButton
 * has blocked upgrades, a click only shows a message. For the LIGHTHOUSE type without a player
 * name, UpgradeRoutine first runs the naming step, then checks resources, payment and carpenters
 * before calling BeginUpgrading and clearing the active building.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeButton : MonoBehaviour
{
	public UIWidget _widget;
	
	/// <summary>
	/// Set in Awake to the object of the first child UISprite; ResetIcon, ShowConfirmation and the
	/// animation all use it, so they depend on Awake having reached that assignment.
	/// </summary>
	GameObject buttonObject;
	Building targetBuilding;
	public BuildingInfoPanel InfoPanel;
	/// <summary>
	/// Seconds to wait before the confirmation animation; zero or less starts it at once.
	/// </summary>
	public float DelayedAnimation;
    bool requestConfirmation;

	bool upgradeEnabled = true;
	/// <summary>
	/// Saved in ShowConfirmation so the animation can scale the button back to its size before the
	/// squeeze.
	/// </summary>
	Vector3 originalScale = Vector3.zero;

    public bool RequestConfirmation { get { return requestConfirmation; } }

    void SetRequestConfirmation(bool value) { requestConfirmation = value; }

	public void EnableUpgradeButton(bool enable)
	{
		// Changing the enabled state also clears any pending confirmation and restores the normal
		// icon and label.
		upgradeEnabled = enable;
		ResetConfirmation();
		ResetIcon();
	}

	private void Awake()
	{
        SetRequestConfirmation(false);
		UIPlaySound uiPlaySound = GetComponent<UIPlaySound>();
		if(uiPlaySound)
			uiPlaySound.audioClip = Instantiate(Resources.Load("SFX/upgrade")) as AudioClip;
		
		// Awake returns early when there is no manager, active building or Building component, and
		// then targetBuilding and buttonObject stay unset.
		if(BuildingManager.Instance == null)
			return;

		if (!BuildingManager.Instance.activeBuilding) 
			return;
		
		var building = BuildingManager.Instance.activeBuilding;
		targetBuilding = building.GetComponent<Building>();
		if (!targetBuilding)
			return;
		
		if (!_widget)
			_widget = GetComponent<UIWidget>();
		
		if (gameObject != null)
		{           
            var button = gameObject.GetComponent<UIButton>();
			buttonObject = gameObject.GetComponentInChildren<UISprite>().gameObject;
			if (button != null)
			{
				if (BuildingManager.Instance == null)
				{
					button.enabled = false;
					button.UpdateColor(true);
					return;
				}				
				button.enabled = true;
				button.UpdateColor(true);
			}
		}
	}

	private void OnClick()
	{
		// When blocked, CanBuild fills in its own message if the upgrade is not possible; if it is
		// possible, the raid-in-progress text is shown instead.
		if (!upgradeEnabled)
		{
			var text = string.Empty;
			var canBeUpgraded = BuildingManager.Instance.CanBuild(targetBuilding.buildingType, targetBuilding.Level + 1, ref text, true);
			if(canBeUpgraded)
				text = Language.Get("UI_RAID_IN_PROGRESS");
			GUIManager.Instance.ShowImportantMessage(text);
			return;
		}

		if (!RequestConfirmation)
		{
			ShowConfirmation();			
			UIPlaySound ups = GetComponent<UIPlaySound>();
			if (ups)
				ups.audioClip = Instantiate(Resources.Load("SFX/upgrade")) as AudioClip;
        }
		else
		{
			// The confirmation is cleared before the routine starts, so a later click asks for
			// confirmation again.
			ResetConfirmation();
			PirateEventCreator.FirstTimeExperience(17);
			StartCoroutine(UpgradeRoutine());			
		}
	}
	
	private IEnumerator UpgradeRoutine()
	{
        if (!BuildingManager.Instance.activeBuilding)
        {
            GUIManager.Instance.HideCurrentInGamePanel();
            yield break;
        }
        GameObject building = BuildingManager.Instance.activeBuilding;
        Building _building = building.GetComponent<Building>();
        if (!_building)
        {
            GUIManager.Instance.HideCurrentInGamePanel();
            BuildingManager.Instance.activeBuilding = null;
            yield break;
        }

        //Stronghold upgrade
        if (_building.buildingType == eBuildingType.LIGHTHOUSE && GameManager.Instance.IsPlayerNameEntered() == false)// Reached Stronghold level 2 - Player naming step
        {
            NGUITools.SetActive(InfoPanel.Panel.gameObject, false);
            //Show player naming widget.
            PirateEventCreator.RecordFTUE("05 - Player naming dialog begin");
            PirateEventCreator.FirstTimeExperience(6);
            // The naming panel replaces the hidden info panel, and the loop below waits each frame
            // until the NAME_STRONGHOLD_BUTTON element is clicked or the panel is null.
            var panel = GUIManager.Instance.ShowTutorialPlayerNaming();
            var tutorialDescriptor = new TutorialElementDescriptor();
            tutorialDescriptor.element = eHLElement.NAME_STRONGHOLD_BUTTON;
            while (panel != null && TutorialsManager.Instance.IsElementClicked(ref tutorialDescriptor) == false)
                yield return null;

            PirateEventCreator.RecordFTUE("06 - Player naming dialog end");
            PirateEventCreator.FirstTimeExperience(7);
            // If no name was entered, the routine stops here without hiding the panel or
            // upgrading.
            if (GameManager.Instance.IsPlayerNameEntered() == false)
            {
                Debug.LogError("Player name not entered");
                yield break;
            }
            HUDElement.Unlock(eHUDElement.PLAYER_NAME, true);
            HUDElement.ShowElement(eHUDElement.PLAYER_NAME, true);
        }
        var text = string.Empty;
        // The ref text receives CanBuild's message, and it is shown in the else branch when the
        // upgrade is refused.
        var canBeUpgraded = BuildingManager.Instance.CanBuild(_building.buildingType, _building.Level + 1, ref text, true);
        if (canBeUpgraded)
        {
            //check marketplace level            
           yield return StartCoroutine(BuildingManager.Instance.TryPayForBuild(_building.buildingType, _building.Level + 1));

            //Check carpenters, if moving the building we are always returning carpenters
            // and there are going to be 2 alarms for the same carpenter.
            if (canBeUpgraded && BuildingManager.Instance.CanAfford(_building.buildingType, _building.Level + 1))
            {
                // check to see there are enough carpenters
                canBeUpgraded = BuildingManager.Instance.IsCarpenterAvailable(_building.buildingType);
                if (canBeUpgraded == false)
                {
                    GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
                    GUIManager.Instance.ShowNotEnoughCarpentersDialog();
                    while (GUIManager.Instance.NotEnoughCarpentersDialogOpen)
                        yield return null;

                    canBeUpgraded = BuildingManager.Instance.IsCarpenterAvailable(_building.buildingType);
                }
            }
            // enough resources for upgrade
            // and enough carpenters to upgrade to next level
            if (!canBeUpgraded || !BuildingManager.Instance.CanAfford(_building.buildingType, _building.Level + 1))//Is building being purchased
                yield break;

            _building.BeginUpgrading(true);

            // Waits each frame until the building's data is no longer dirty before the panel
            // closes.
            while (_building.Data.dirty)
                yield return null;
        }
        else
        {
            GUIManager.Instance.ShowImportantMessage(text);
        }

		// Reached after a started upgrade and after the refusal message, and both paths close the
		// panel and clear the active building.
		GUIManager.Instance.HideCurrentInGamePanel();
        BuildingManager.Instance.activeBuilding = null;
	}
	

	
	public void ResetConfirmation()
	{
		SetRequestConfirmation(false);
		if (InfoPanel)
			InfoPanel.SetConfirmationVisible(false);
	}
	
	public void ResetIcon()
	{
		UISprite sprite = buttonObject.GetComponent<UISprite>();
		if (sprite)
			sprite.spriteName = "BUTTON_RectangleButtonGreen";
		UILabel label = buttonObject.GetComponentInChildren<UILabel>();
		if (label)
			label.text = Language.Get("UI_UPGRADE");
	}

	public void ShowConfirmation()
	{
		SetRequestConfirmation(true);
		
		originalScale = buttonObject.transform.localScale;
		// The animation is started only while this component is active, because a coroutine cannot
		// run on an inactive object.
		if(NGUITools.GetActive(this))
			StartCoroutine(ConfirmationAnimation());
		
		if (InfoPanel)
			InfoPanel.SetConfirmationVisible(true);
	}

	private IEnumerator ConfirmationAnimation()
	{
        if (DelayedAnimation > 0)
            yield return new WaitForSeconds(DelayedAnimation);

		// Squeezes the button over 0.1s before swapping the label to the confirm text, then scales
		// it back. With originalScale (1,1,1) the target is (0.1,1,1), a horizontal squeeze.
		TweenScale.Begin(buttonObject, 0.1f, new Vector3(0.1f, originalScale.x, 1));
		yield return new WaitForSeconds(0.1f);

		UISprite sprite = buttonObject.GetComponent<UISprite>();
		if (sprite)
			sprite.spriteName = "BUTTON_RectangleButtonGreen";
		UILabel label = buttonObject.GetComponentInChildren<UILabel>();
		if (label)
			label.text = Language.Get("UI_CONFIRM");

		TweenScale.Begin(buttonObject, 0.1f, originalScale);
	}
}
