/*
 * Runs a Facebook login tip as a step machine driven by repeated Run calls, where
 * CurrentTutorialStep is the step reached and CurrentDisplayedStep is the step whose guide or
 * highlight has been shown. IsReadyToStart offers the tip only in the player's stronghold, with a
 * lighthouse, no window open, one fixed colony conquered, no valid Facebook session and the tip
 * not yet complete. Run shows a first guide and then a login popup. Declining or a failed login
 * leads through further guides to the settings panel, while a successful login jumps straight to
 * step 6. IsComplete reports done only at step 6 with that step displayed, inside the stronghold.
 */
using UnityEngine;

public class TutorialTipFacebook : TutorialBase
{
	public override int GetPriority() { return 3; }
	public override TutorialsManager.Tutorial GetTutorialType() { return TutorialsManager.Tutorial.TipFacebook; }


	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)
			return false;

		if (!BuildingManager.Instance.HasLighthouse())
			return false;

		if (!TutorialsManager.Instance.InPlayerStronghold())
			return false;

		if (GUIManager.Instance.AnyInGameWindowVisible)
			return false;

		if (!GameManager.Instance.IsColonyConquered("87407497-3755-4106-9763-90dc6b671820"))
			return false;

		bool logged = false;
		// An already valid session leaves nothing to ask for, so the tip is not offered.
		logged = Prime31.FacebookCombo.isSessionValid();
		if (logged)
			return false;

		if (TutorialsManager.Instance.IsTutorialCompelete(TutorialsManager.Tutorial.TipFacebook))
			return false;

		return true;
	}


	public override bool IsComplete()
	{
		if (TutorialsManager.Instance == null)
			return false;

		if (TutorialsManager.Instance.InPlayerStronghold())
		{
			// Both counters must reach 6: the step alone is not enough until Run's case 6 or the
			// login callback has synced the displayed step.
			if (CurrentTutorialStep >= 6 && CurrentDisplayedStep >= 6)
				return true;
		}
		
		return false;
	}


	public override void PrepareFirstRun()
	{
		StartDelay  = 1.0f;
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
		// The abort check runs before the start-time gate, so a higher-priority tutorial can abort
		// this one while it is still waiting to begin.
		CheckForAbort();

		if (Time.realtimeSinceStartup < AllowRunFromTime)
			return;

		switch (CurrentTutorialStep)
		{
			case 0:
				AdvanceStep(1);
				break;

			case 1:
				if (TutorialsManager.Instance.InPlayerStronghold())
				{
					toCheckAdvancement.Clear();
					toCheckAdvancement.element	= eHLElement.GUIDE_DISMISSED_BUTTON;
					if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
					{
						AdvanceStep(1);
					}
					else if (!TutorialsManager.Instance.InPlayerStronghold())
					{
						BacktrackStep(1);
					}
					else
					{
						// The guide is shown once per entry into the step; syncing the displayed
						// step stops it being reshown on later calls.
						if (CurrentDisplayedStep < CurrentTutorialStep)
						{
							TutorialsManager.Instance.ShowTutorialGuide("TIP_FACEBOOK_01");
							CurrentDisplayedStep	= CurrentTutorialStep;
						}
					}
				}
				break;

			// Ask player to login
			case 2:
				// The displayed step is synced even when the panel or its TutorialFacebook
				// component is missing, so the popup is attempted once per entry into step 2 and
				// not retried on every call.
				if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.FACEBOOKLOGIN);
					if (panel)
					{
						TutorialFacebook popup = panel.GetComponent<TutorialFacebook>();
						if (popup)
						{
							popup.SetTitleText(Language.Get("TIP_FACEBOOK_LOGIN_TITLE", "Tutorial"));
							popup.SetText(Language.Get("TIP_FACEBOOK_LOGIN_TEXT", "Tutorial"));
							popup.SetYesText(Language.Get("UI_CONFIRM", "Text"));
							popup.SetNoText(Language.Get("UI_CANCEL", "Text"));
							// No moves on to step 3 and the settings guidance. Yes subscribes both
							// login callbacks before starting the login, so neither result is
							// missed.
							popup.OnYesNoClicked += (bool wasYes) => 
							{
								if (!wasYes)
								{
									AdvanceStep(1);
								}
								else
								{
									Prime31.FacebookManager.sessionOpenedEvent += FBLoginComplete;
									Prime31.FacebookManager.loginFailedEvent   += FBLoginFailed;
									
									Prime31.FacebookCombo.login();
								}
							};
						}
					}

					CurrentDisplayedStep = CurrentTutorialStep;
				}
				break;

			case 3:
				if (TutorialsManager.Instance.InPlayerStronghold())
				{
					toCheckAdvancement.Clear();
					toCheckAdvancement.element	= eHLElement.GUIDE_DISMISSED_BUTTON;
					if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
					{
						// Moves on to the settings steps; the displayed step is synced first so
						// step 4 still shows its highlight.
						CurrentDisplayedStep	= CurrentTutorialStep;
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
							TutorialsManager.Instance.ShowTutorialGuide("TIP_FACEBOOK_02");
							CurrentDisplayedStep	= CurrentTutorialStep;
						}
					}
				}
				break;

			case 4:
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SETTINGS)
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
						toHighlight.element		= eHLElement.SETTINGS_BUTTON;

						// Unlock it!
						HUDElement.Unlock(eHUDElement.SETTINGS, true);
						HUDElement.ShowElement(eHUDElement.SETTINGS, true);

						TutorialsManager.Instance.HighlightElement(ref toHighlight);

						CurrentDisplayedStep	= CurrentTutorialStep;
					}
				}
				break;

			case 5:
				toCheckAdvancement.Clear();
				toCheckAdvancement.element	= eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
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
						TutorialsManager.Instance.ShowTutorialGuide("TIP_FACEBOOK_03");
						CurrentDisplayedStep	= CurrentTutorialStep;
					}
				}
				break;

			case 6:
				{
					CurrentDisplayedStep = CurrentTutorialStep;
				}
				break;
		}
	}

	/// <summary>
	/// Success skips the remaining guidance: after one advance it sets both counters to 6 directly,
	/// which is what IsComplete needs.
	/// </summary>
	void FBLoginComplete()
	{
		// OK we're in!
		AdvanceStep(1);	

		// Only when the player name is empty are 30 skulls added to the stored amount and reported
		// through CollectReward.
		if (GameManager.Instance.GetPlayerName() == "")
		{
			GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + 30);
			PirateEventCreator.CollectReward("Facebook Skulls", 0, 0, 30, 0, 0);
		}

		GameManager.Instance.OnFacebookLogin();

		CurrentTutorialStep = 6;
		CurrentDisplayedStep = CurrentTutorialStep;
		
		EventManager.Instance.AddEvent(PirateEventCreator.FacebookLogin(true));
	}

	/// <summary>
	/// A failed login moves from step 2 to step 3, the same path as declining, and records a failed
	/// login event.
	/// </summary>
	void FBLoginFailed(Prime31.P31Error loginError)
	{
		AdvanceStep(1);

		EventManager.Instance.AddEvent(PirateEventCreator.FacebookLogin(false));
	}

}
