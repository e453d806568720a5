/*
 * Tells the player about a second unit card slot while the squad selection screen is open and at
 * least two basic barracks exist. Step 0 shows a speech bubble and highlights that slot. Step 1
 * keeps the highlight until the screen closes or slot index 4 holds a card. IsComplete needs step
 * 2 inside the stronghold.
 */
using UnityEngine;

public class TutorialTipNewCardSlotAvailable : TutorialBase
{
	public override int GetPriority() { return 8002; }
	public override TutorialsManager.Tutorial GetTutorialType() { return TutorialsManager.Tutorial.TipNewCardSlotAvailable; }


	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)
			return false;

		if (!TutorialsManager.Instance.InPlayerStronghold())
			return false;

		if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN)
			return false;

		int totalBarracks = BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.BASIC_BARRACKS);

		// Example: one barracks returns false; two or more pass.
		if (totalBarracks < 2)
			return false;

		return true;
	}


	public override bool IsComplete()
	{
		if (TutorialsManager.Instance.InPlayerStronghold())
		{
			if (CurrentTutorialStep >= 2)
				return true;
		}

		return false;
	}


	public override void PrepareFirstRun()
	{
		StartDelay  = 0f;
		StartTime   = Time.realtimeSinceStartup;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
	}


	public override void CheckForAbort()
	{
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
			Abort();
	}


	public override void Run()
	{
		CheckForAbort();

		if (Time.realtimeSinceStartup < AllowRunFromTime)
			return;

		switch (CurrentTutorialStep)
		{
			case 0:
				{
					SpeechResult result = ShowSpeechBubble("NEWPLAYER_TIP4", false, null, eTutorialGuide.CREEPY_GUY);
					if (result == SpeechResult.SHOW_BUBBLE)
					{
						toHighlight.Clear();
						toHighlight.element		= eHLElement.CARD_SLOT2;
						toHighlight.cardType = eCardType.UNIT;
						
						TutorialsManager.Instance.HighlightElement(ref toHighlight);
					}
				}
				break;
				
			case 1:
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN)
				{	
					AdvanceStep(1);
				}
				else
				{
					// A missing SelectionSlots instance or slot counts as empty, so in that case
					// only closing the screen advances the step.
					SelectionSlot slot = (SelectionSlots.instance) ? SelectionSlots.instance.GetSlotAt(4) : null;
					if (slot && slot.cardName != eCardName.NONE)
						AdvanceStep(1);
				}

				// This runs after the advance checks in the same call, so it compares against
				// whatever step they leave. Using != re-highlights whenever the two counters
				// differ.
				if (CurrentDisplayedStep != CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
					
					toHighlight.Clear();
					toHighlight.element		= eHLElement.CARD_SLOT2;
					toHighlight.cardType 	= eCardType.UNIT;
					
					TutorialsManager.Instance.HighlightElement(ref toHighlight);
				}
				
				break;
		}
	}

}
