/*
 * Guides the player through picking a new leader at the leaders lounge: two guides, a highlight on
 * the lounge building, a highlight on its radial menu's info button, a third guide, then a fourth
 * guide inside the building info window. Each waiting step advances when its action is done or
 * when GameManager reports the user is promoting. Leaving the stronghold aborts through
 * CheckForAbort, and most steps also backtrack one step. The fields carry radial-menu and timer
 * state between Run calls.
 */
using UnityEngine;

public class TutorialTipLeaderDied : TutorialBase
{
	/// <summary>
	/// Set from the open RadialMenu in step 4, and null when the open window is not a radial menu.
	/// </summary>
	private RadialMenu	selectedRadialMenu;
	/// <summary>
	/// Whether the last radial menu seen in step 4 was for the leaders lounge; it keeps its value
	/// across calls and gates advancing on the info button click.
	/// </summary>
	private bool		leadersLoungeSelected;
	/// <summary>
	/// The Time.time at which the step 6 guide was shown, or -1 when no close-button highlight is
	/// pending.
	/// </summary>
	private float		lastBuildingInfoOpenTime = -1f;

	public override int GetPriority() { return 3; }


	public override bool IsComplete()
	{
		return true;
	}


	public override void PrepareFirstRun()
	{
		StartDelay		= 0.0f;
		StartTime		= Time.realtimeSinceStartup;
		ShouldAbort		= false;

		CurrentTutorialStep = 0;
	}


	public override void CheckForAbort()
	{
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
			Abort();

		// Unlike the priority check, this aborts whenever the player is outside the stronghold,
		// even during the start delay.
		if (!TutorialsManager.Instance.InPlayerStronghold())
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
				AdvanceStep(1);
				break;
				
			case 1:
				toCheckAdvancement.Clear();
				toCheckAdvancement.element		= eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) || GameManager.Instance.IsUserPromoting())
				{
					AdvanceStep(1);
				}
				else
				{
					if (CurrentDisplayedStep < CurrentTutorialStep)
					{
						TutorialsManager.Instance.ShowTutorialGuide("TIP_LEADER_DIED_01");
						CurrentDisplayedStep = CurrentTutorialStep;
					}
				}
				break;

			case 2:
				toCheckAdvancement.Clear();
				toCheckAdvancement.element		= eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) || GameManager.Instance.IsUserPromoting())
				{
					AdvanceStep(1);
				}
				else
				{
					if (!TutorialsManager.Instance.InPlayerStronghold())
					{
						BacktrackStep(1);
					}
					else
					{
						if (CurrentDisplayedStep < CurrentTutorialStep)
						{
							// After a backtrack into this step the guide is not reshown, but the
							// displayed step is still synced so this check does not repeat.
							if (!BacktrackedStep)
								TutorialsManager.Instance.ShowTutorialGuide("TIP_LEADER_DIED_02");
							
							CurrentDisplayedStep = CurrentTutorialStep;
						}
					}
				}
				break;

			case 3:
				{
					// Any radial menu counts here; step 4 checks that it belongs to the leaders
					// lounge and backtracks if it does not.
					if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU || GameManager.Instance.IsUserPromoting())
					{
						AdvanceStep(1);
					}
					else if (!TutorialsManager.Instance.InPlayerStronghold())
					{
						BacktrackStep(1);
					}
					else
					{
						if (CurrentDisplayedStep < CurrentTutorialStep)
						{
							toHighlight.Clear();
							toHighlight.element		= eHLElement.BUILDING;
							toHighlight.buildingType = eBuildingType.LEADERS_LOUNGE;
						
							TutorialsManager.Instance.HighlightElement(ref toHighlight);

							CurrentDisplayedStep = CurrentTutorialStep;
						}
					}
				}
				break;

			case 4:
				{
					toCheckAdvancement.Clear();
					toCheckAdvancement.element		= eHLElement.RADIAL_INFO_BUTTON;

					UIPanel panel	= GUIManager.Instance.GetCurrentInGameWindow();
					bool foundPanel = false;
					// With no window open, foundPanel stays false and the step backtracks below.
					if (panel != null)
					{
						if (panel.gameObject.GetComponent<RadialMenu>() != null)
						{
							selectedRadialMenu = panel.gameObject.GetComponent<RadialMenu>();
							if (selectedRadialMenu.SelectedBuilding.buildingType == eBuildingType.LEADERS_LOUNGE)
							{
								foundPanel				= true;
								leadersLoungeSelected	= true;
							}
							else
							{
								foundPanel				= false;
								leadersLoungeSelected	= false;
							}
						}
						else
						{
							selectedRadialMenu = null;
							foundPanel  = false;
						}
					}

					if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) || GameManager.Instance.IsUserPromoting())
					{
						// A click on another building's info button, or a promotion with no lounge
						// menu seen, leaves the step unchanged.
						if (leadersLoungeSelected)
							AdvanceStep(1);
					}
					else if (!TutorialsManager.Instance.InPlayerStronghold() || !foundPanel || GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
					{
						BacktrackStep(1);
					} 
					else 
					{
						if (CurrentDisplayedStep < CurrentTutorialStep)
						{
							if (foundPanel)
							{
								toHighlight.Clear();
								toHighlight.element		= eHLElement.RADIAL_INFO_BUTTON;
								
								TutorialsManager.Instance.HighlightElement(ref toHighlight);

								CurrentDisplayedStep  = CurrentTutorialStep;
							}
						}
					}
				}
				break;
				
			case 5:
				toCheckAdvancement.Clear();
				toCheckAdvancement.element		= eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) || GameManager.Instance.IsUserPromoting())
				{
					AdvanceStep(1);
				}
				else
				{
					if (!TutorialsManager.Instance.InPlayerStronghold())
					{
						BacktrackStep(1);
					}
					else
					{
						if (CurrentDisplayedStep < CurrentTutorialStep)
						{
							if (!BacktrackedStep)
								TutorialsManager.Instance.ShowTutorialGuide("TIP_LEADER_DIED_03");

							CurrentDisplayedStep = CurrentTutorialStep;
						}
					}
				}
				break;

			case 6:
				// Advances once the building info window is no longer the current panel, whether
				// it was closed or replaced.
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW || GameManager.Instance.IsUserPromoting())
				{
					AdvanceStep(1);
				}
				else if (!TutorialsManager.Instance.InPlayerStronghold())
				{
					BacktrackStep(1);
				} 
				else 
				{
					if (CurrentDisplayedStep < CurrentTutorialStep)
					{
						TutorialsManager.Instance.ShowTutorialGuide("TIP_LEADER_DIED_04");

						lastBuildingInfoOpenTime	= Time.time;
						CurrentDisplayedStep		= CurrentTutorialStep;
					}
					else if (lastBuildingInfoOpenTime >= 0f && lastBuildingInfoOpenTime + 3f <= Time.time)
					{
						lastBuildingInfoOpenTime = -1f;

						toHighlight.Clear();
						toHighlight.element		= eHLElement.CLOSE_WINDOW_BUTTON;
						
						TutorialsManager.Instance.HighlightElement(ref toHighlight);
					}
				}
				break;

			case 7: 
				if (CurrentDisplayedStep < CurrentTutorialStep)
					CurrentDisplayedStep = CurrentTutorialStep;
		
				break;

			default:
				break;
		}
	}

}
