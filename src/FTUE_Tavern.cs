/*
 * Drives a step-by-step tutorial that has the player build a blacksmith and raise the SQUAD1 card
 * to level 2. PrepareFirstRun tops up the card count through a server request and picks a starting
 * step from the blacksmith's and the card's current state. Run then dispatches on
 * CurrentTutorialStep each call, doing nothing until the server data has arrived. Step handlers
 * advance when the wanted panel or state appears, and go back a step when the player leaves the
 * blacksmith panel early. The Allow overrides restrict building, the shop and hiring while the
 * tutorial runs, and IsComplete ends it at step 11 or once reward slot 3 is collected.
 */
using UnityEngine;
using System.Collections;


public class FTUE_Tavern : TutorialBase
{
	/// <summary>
	/// Gates Run: stays false until the card top-up reply arrives, or is set at once when no top-up
	/// is needed.
	/// </summary>
	private bool _hasData = false;
	/// <summary>
	/// The SQUAD1 card as owned at first run, replaced by whatever card the server callback adds.
	/// </summary>
	private PlayerCard _cardSquad1;
	/// <summary>
	/// Card amount needed for SQUAD1 level 2; the default of 2 is overwritten by PrepareFirstRun
	/// before it is used.
	/// </summary>
	private int _scallywagUpgradeCost = 2;
    
	public FTUE_Tavern() : base()
	{
	}
	
	public override int GetPriority()
	{
		return 10997;
	}
	
	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.FTUE_Tavern;
	}
	
	/// <summary>
	/// Only the blacksmith can open its radial menu, so steps 5 and 6 cannot be sidetracked by
	/// other buildings.
	/// </summary>
	public override bool AllowBuildingRadialMenu(Building building)
    {
		if ( building.buildingType == eBuildingType.BLACKSMITH )
		{
			return true;
		}
		else
		{
			return false;
		}
    }
	
    /// <summary>
    /// Construction stays locked at step 0; from step 1 on, only the blacksmith may be
    /// built.
    /// </summary>
    public override bool AllowConstruction(eBuildingType type, int magicNum)
    {
		if ( CurrentTutorialStep >= 1 )
		{
	        if ( type == eBuildingType.BLACKSMITH )
	        {
	            return true;
	        }
		}
		
        return false;
    }

    /// <summary>
    /// Only the ATTACK category of the building shop is allowed while this tutorial runs.
    /// </summary>
    public override bool AllowBuildingShopCategory(eBuildingShopCategory category)
    {
        if ( category == eBuildingShopCategory.ATTACK )
        {
            return true;
        }
		
        return false;
    }

	/// <summary>
	/// Destroying is refused for every building during this tutorial.
	/// </summary>
	public override bool AllowBuildingDestroying(Building building)
    {
		return false;
    }

    /// <summary>
    /// Hiring is refused for every unit type during this tutorial.
    /// </summary>
    public override bool AllowUnitHiring(UnitTypes unitType)
    {
		return false;
    }
	
    /// <summary>
    /// Starts only after FTUE_FirstAttack is complete, while the player is in their own stronghold
    /// with no in-game window open and all the manager singletons exist.
    /// </summary>
    public override bool IsReadyToStart()
    {
		if ( TutorialsManager.Instance == null || GUIManager.Instance == null || UnitManager.Instance == null )
		{
			return false;
		}
		
		if ( BattleControl.Instance == null )
		{
			return false;
		}

		if ( GUIManager.Instance.AnyInGameWindowVisible == true )
		{
			return false;
		}
		
		if ( TutorialsManager.Instance.IsTutorialCompelete(TutorialsManager.Tutorial.FTUE_FirstAttack) == false )
		{
			return false;
		}
		
		if ( TutorialsManager.Instance.InPlayerStronghold() == false )
		{
			return false;
		}

		return true;
    }

	/// <summary>
	/// Step 11 is reached only when StepFinalReminder advances past step 10; reward slot 3 is the
	/// same index that OnComplete passes to TutorialProgress.Set.
	/// </summary>
	public override bool IsComplete()
	{
		// Check if all the steps have been done
		if ( CurrentTutorialStep >= 11 )
		{
			return true;
		}
		
		// Check if the reward has already been collected
		if ( TutorialProgress.isRewardCollected(3) == true )
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Parses the reply as an array of entries with card and amount fields and adds each one to the
	/// player; _hasData is set first, so Run proceeds even if parsing stops early.
	/// </summary>
	private void HandleServerDataCallback(string recvString)
	{
		_hasData = true;
		JSONObject jsonObj = new JSONObject(recvString);
		for (int i = 0; i < jsonObj.Count; ++i)
		{
			JSONObject refJsonObj = jsonObj[i];
			eCardName cardID = refJsonObj.GetEnum<eCardName>("card", eCardName.NONE);
			int cardAmount = refJsonObj.GetInt("amount", 0);
			// An entry with no card or a zero amount ends the loop, so entries after it are not
			// added.
			if(cardID == eCardName.NONE || cardAmount == 0)
			{
				//error
				return;
			}
			// With several entries, _cardSquad1 ends up holding the card from the last one added.
			_cardSquad1 = CardManager.AddCardToPlayer(cardID, cardAmount);
		}
	}
	
	public override void PrepareFirstRun()
	{
		ShouldAbort = false;
		CurrentTutorialStep = 0;
		
		_cardSquad1 = CardManager.GetPlayerCardWithName(eCardName.SQUAD1);
		_scallywagUpgradeCost = CardManager.GetLevelAmountRequirement(eCardName.SQUAD1, 2);
		
		// Cards still missing for level 2: a cost of 2 with 1 owned asks the server for 1, while
		// owning no card at all asks for the full 2.
		int fallback = _cardSquad1 == null ? 0 : _cardSquad1.Amount;
		int toAsk = _scallywagUpgradeCost - fallback;
		if(toAsk > 0)
		{
			JSONObject objs = new JSONObject();
			// The missing count is sent under the "step" field.
			objs.AddField("step", toAsk);
			Hashtable urlData = new Hashtable();
		    urlData.Add("data", objs.ToString());
		
		    NetworkManager.Instance.BeginNetworkRequest(
					new NetworkRequest("/cardsystem/ftue/" + GameManager.Instance.GetPlayerId(), urlData, HandleServerDataCallback));
		}
		else
		{
			_hasData = true;
		}

		// Reminder while the blacksmith is being built
		if ( TutorialsManager.Instance.IsBuildingBeingUpgraded(eBuildingType.BLACKSMITH) == true )
		{
			// Resuming mid-build jumps straight to step 3, the PlaceBuilding step, skipping the
			// give and buy steps.
			CurrentTutorialStep = 3;
		}
		// Reminder after the blacksmith is built
		else if ( TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.BLACKSMITH) == true )
		{
			// A finished blacksmith resumes at the upgrade reminder, step 4.
			CurrentTutorialStep = 4;

			int upgradeLevel = CardManager.GetPlayerCardLevel(eCardName.SQUAD1);
			if ( upgradeLevel >= 2 )
			{
				// If SQUAD1 is already level 2 or higher, only the final reminder step remains.
				CurrentTutorialStep = 10;
			}
		}
		NextStepDelay(1.0f);
	}

    public override void OnComplete()
    {
        HUDElement.Unlock(eHUDElement.PLAYER_NAME, false);
		HUDElement.ShowElement(eHUDElement.PLAYER_NAME, false);

		if (TutorialProgress.instance)
		{
			TutorialProgress.instance.Set(3);
		}
	}
	
	public override void Run()
	{
		CheckForAbort();
		
		// Returns early while WaitForRun reports true, so no step handler runs in that case.
		if ( WaitForRun() == true )
		{
			return;
		}

		if (!_hasData)
		{
			return;
		}

		switch ( CurrentTutorialStep )
		{
		case 0:
			// Step 0 locks and hides the battle menu and the friends list on every call before
			// showing the reminder.
			HUDElement.Lock(eHUDElement.BATTLE_MENU, true);
			HUDElement.HideElement(eHUDElement.BATTLE_MENU);
			
			HUDElement.Lock(eHUDElement.FRIENDS, true);
			HUDElement.HideElement(eHUDElement.FRIENDS);
			
			StepMakeBuildingReminder();
			break;
			
		case 1:
			GoToConstructionMenu(eBuildingType.BLACKSMITH, "BLACKSMITH_REMINDER");
			break;
			
		case 2:
			BuyBuilding(eBuildingType.BLACKSMITH);
			break;

		case 3:
			PlaceBuilding(eBuildingType.BLACKSMITH);
			break;
			
		case 4:
			ShowReminderForScallywagUpgrade();
			break;
			
		case 5:
			OpenBuildingRadialMenu(eBuildingType.BLACKSMITH);
			break;
			
		case 6:
			OpenBlacksmithPanel();
			break;
			
		case 7:
			ShowReminderForUpgradeScallywag();
			break;
			
		case 8:
			UpgradeScallywag();
			break;
			
		case 9:
			StepNotForced();
			break;
			
		case 10:
			StepFinalReminder();
			break;
		}
	}
	
	private void StepMakeBuildingReminder()
	{
		// The blacksmith gift, the construction unlock and the build-menu highlight happen only
		// when the bubble is first shown. The step advances whenever the construction menu is the
		// current panel, whatever state the bubble is in.
		SpeechResult result = ShowSpeechBubble("TUTORIAL_BLACKSMITH_CONSTRUCT_BLACKSMITH", false, null, eTutorialGuide.CREEPY_GUY, true);
		
		if ( result == SpeechResult.SHOW_BUBBLE )
		{
			PirateEventCreator.RecordFTUE("61 - Reminder for BLACKSMITH speech begin");
			if (TutorialsManager.Instance.GuideScreen)
			{
				TutorialsManager.Instance.GuideScreen.ShowBackground(false);
			}
			
			PirateEventCreator.FirstTimeExperience(42);
						
			// give them the blacksmith
			BuildingManager.Instance.GiveBuilding( eBuildingType.BLACKSMITH, 1 );	
			
			HUDElement.Unlock(eHUDElement.CONSTRUCTION, true);
			HUDElement.ShowElement(eHUDElement.CONSTRUCTION, true);
			
			// highlight Build menu
			toHighlight.Clear();
			toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}
		else if ( result == SpeechResult.ADVANCE )
		{
			PirateEventCreator.RecordFTUE("62 - Reminder for BLACKSMITH speech end");
		}
		
		if( GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU )
		{
			AdvanceStep(1);
		}
	}

	/// <summary>
	/// Step 4 never calls AdvanceStep itself; it records CurrentDisplayedStep as 4, so step 5's
	/// displayed-step check (4 &lt; 5) runs the camera and highlight setup once.
	/// </summary>
	protected void ShowReminderForScallywagUpgrade()
	{
		SpeechResult result = ShowSpeechBubble("TUTORIAL_BLACKSMITH_UPGRADE_SCALLYWAG", false, null, eTutorialGuide.CREEPY_GUY, true);
		
		if ( result == SpeechResult.SHOW_BUBBLE )
		{
			PirateEventCreator.RecordFTUE("69 - Opening BLACKSMITH radial menu dialog begin");
			CurrentDisplayedStep = CurrentTutorialStep;
		}
		else if ( result == SpeechResult.ADVANCE )
		{
			PirateEventCreator.RecordFTUE("70 - Reminder BLACKSMITH radial menu dialog end");
		}
	}
	
	/// <summary>
	/// The setup block runs once per step because it raises CurrentDisplayedStep to the current
	/// step; the radial-menu check below runs on every call.
	/// </summary>
	protected void OpenBuildingRadialMenu( eBuildingType buildingType )
	{
		if ( CurrentDisplayedStep < CurrentTutorialStep )
		{
			PirateEventCreator.RecordFTUE("71 - Opening BLACKSMITH radial menu begin");
			CurrentDisplayedStep = CurrentTutorialStep;
			
			if (RtsCamera.instance)
			{
				Building building = Building.GetBuilding(buildingType);
				if (building)
				{
					RtsCamera.instance.JumpTo(building.cachedTransform.position, false);
					// Sets the zoom to 10% of the way from MinDistance to MaxDistance; for
					// example, 10 and 50 give 14.
					RtsCamera.instance.Distance = Mathf.Lerp(RtsCamera.instance.MinDistance, RtsCamera.instance.MaxDistance, 0.1f);
				}
			}
			
			toHighlight.Clear();
			toHighlight.element = eHLElement.BUILDING;
			toHighlight.buildingType = buildingType;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}
	
		// when they open the building
		if ( RadialMenu.current != null && RadialMenu.current.IsBuildingOfType(buildingType) == true )
		{
			if ( buildingType == eBuildingType.BLACKSMITH )
			{
				PirateEventCreator.RecordFTUE("72 - Opening BLACKSMITH radial menu end");
			}
			AdvanceStep(1);
		}
	}
	
	protected void OpenBlacksmithPanel()
	{
		// Step 6 falls back to step 5 if neither the radial menu nor the blacksmith panel is open,
		// so closing the menu returns the player to the open-menu step.
		if ( GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU 
		  && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH )
		{
			BacktrackStep(1);
			return;
		}
			
		if ( CurrentDisplayedStep < CurrentTutorialStep )
		{
			PirateEventCreator.RecordFTUE("73 - Opening BLACKSMITH panel begin");
			CurrentDisplayedStep = CurrentTutorialStep;
			
			toHighlight.Clear();
			toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}
		
		if ( GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BLACKSMITH )
		{
			PirateEventCreator.RecordFTUE("74 - Opening BLACKSMITH panel end");
			AdvanceStep(1);
		}
	}
	
	/// <summary>
	/// Step 7 only shows a speech bubble and logs; it falls back to step 6 when the blacksmith
	/// panel is not current.
	/// </summary>
	protected void ShowReminderForUpgradeScallywag()
	{
		if ( GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH )
		{
			BacktrackStep(1);
			return;
		}

		SpeechResult result = ShowSpeechBubble("TUTORIAL_BLACKSMITH_UPGRADE_SCALLYWAG 2", false, null, eTutorialGuide.CREEPY_GUY, true);
		
		if ( result == SpeechResult.SHOW_BUBBLE )
		{
			PirateEventCreator.RecordFTUE("75 - Opening BLACKSMITH panel dialog begin");
		}
		else if ( result == SpeechResult.ADVANCE )
		{
			PirateEventCreator.RecordFTUE("76 - Reminder BLACKSMITH panel dialog end");
		}
	}
	
	/// <summary>
	/// The level check comes before the panel check, so reaching level 2 advances even if the panel
	/// has already closed.
	/// </summary>
	protected void UpgradeScallywag()
	{
		int cardLevel = CardManager.GetPlayerCardLevel(eCardName.SQUAD1);
		
		if ( cardLevel >= 2 )
		{
			PirateEventCreator.RecordFTUE("78 - Scallywag upgrade end");
			AdvanceStep(1);
			return;
		}

		if ( GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH )
		{
			BacktrackStep(1);
			return;
		}

		if ( CurrentDisplayedStep < CurrentTutorialStep )
		{
			PirateEventCreator.RecordFTUE("77 - Scallywag upgrade begin");
			CurrentDisplayedStep = CurrentTutorialStep;
			
			int cardLevelReq = CardManager.GetLevelAmountRequirement(eCardName.SQUAD1, 2);
			int cardAmount = CardManager.GetPlayerCardAmount(eCardName.SQUAD1);
			
			// Tops up cards so the upgrade is affordable: a requirement of 2 with 1 owned grants
			// 1, and nothing is added when the player already has enough.
			int getAmount = cardLevelReq - cardAmount;
			if ( getAmount > 0 )
			{
				CardManager.AddCardToPlayer(eCardName.SQUAD1, getAmount);
			}
			
			// toHighlight is shared and cleared before each use, so the card and the hire button
			// get separate highlight requests.
			toHighlight.Clear();
			toHighlight.element = eHLElement.CARD;
			toHighlight.cardName = eCardName.SQUAD1;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
			
			toHighlight.Clear();
			toHighlight.element = eHLElement.HIRE_UNIT_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}
	}
	
	private void StepNotForced()
	{
		if ( GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH )
		{
			BacktrackStep(1);
			return;
		}

		// The first call only sets the highlight and returns, so the upgrade-panel check runs from
		// the next call on.
		if ( CurrentDisplayedStep < CurrentTutorialStep )
		{
			PirateEventCreator.RecordFTUE("79 - Card upgrade screen begin");
			CurrentDisplayedStep = CurrentTutorialStep;
			
			toHighlight.Clear();
			toHighlight.element = eHLElement.HIRE_UNIT_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
			return;
		}
		
		// Advances once a CardUpgradePanel instance exists.
		if ( CardUpgradePanel.instance != null )
		{
			PirateEventCreator.RecordFTUE("80 - Card upgrade screen end");
			AdvanceStep(1);
		}
	}
	
	private void StepFinalReminder()
	{
		if ( CurrentDisplayedStep < CurrentTutorialStep )
		{
			PirateEventCreator.RecordFTUE("81 - Close upgrade screen begin");
			CurrentDisplayedStep = CurrentTutorialStep;
			
			toHighlight.Clear();
			toHighlight.element = eHLElement.HIRE_UNIT_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
			return;
		}
		
		// Waits for the upgrade panel to close before judging the result.
		if ( CardUpgradePanel.instance == null )
		{
			int cardLevel = CardManager.GetPlayerCardLevel(eCardName.SQUAD1);
			
			// if they didnt upgrade, it will reset the loop
			if ( cardLevel == 1 )
			{
				BacktrackStep(1);
				return;
			}
			
			GUIManager.Instance.HideCurrentInGamePanel();
			PirateEventCreator.RecordFTUE("82 - Close upgrade screen begin");
			AdvanceStep(1);
		}
	}
}
