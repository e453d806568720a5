/*
 * Runs the opening story tutorial in the player's stronghold as a numbered step machine. Run is
 * polled: it returns early while CheckForAbort/WaitForRun hold it, and otherwise hands
 * CurrentTutorialStep to a handler that shows a speech bubble, waits on game state, or stages the
 * scripted attack. The steps are a shipwreck speech, two pass-through steps, a defenses speech
 * that places an archer tower, a wait for that tower, an enemy speech that spawns and launches a
 * squad, a wait for the squad to die, and a closing speech. attackSquad carries the squad from
 * SpawnEnemies through StartEnemyAttack to WaitForEnemies.
 */
using UnityEngine;

public class FTUE_Narrative : TutorialBase
{
	/// <summary>
	/// Squad built by SpawnEnemies; it stays null if spawning bailed out early, and WaitForEnemies
	/// then moves on at once.
	/// </summary>
	protected Squad attackSquad;
	
	public override int GetPriority()
	{
		return(11000);
	}
	
	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return(TutorialsManager.Tutorial.FTUE_Narrative);
	}
	
	public override bool AllowBuildingRadialMenu(Building a)
	{
		return(false);
	}

	public override bool AllowBuildingDestroying(Building a)
	{
		return(false);
	}

	public override bool AllowUnitHiring(UnitTypes a)
	{
		return(false);
	}

	/// <summary>
	/// Only the archer tower may be built, and only on steps 3 (defenses speech) and 4 (waiting for
	/// the tower); the second argument is not consulted.
	/// </summary>
	public override bool AllowConstruction(eBuildingType a, int b)
	{
		if (CurrentTutorialStep >= 3 && CurrentTutorialStep <= 4)
		{
			if (a == eBuildingType.ARCHER_TOWER)
			{
				return(true);
			}
		}
		
		return(false);
	}
	
	/// <summary>
	/// Requires the tutorial, GUI, unit and battle singletons to exist and the player to be in
	/// their own stronghold.
	/// </summary>
	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || UnitManager.Instance == null)
		{
			return(false);
		}

		if (BattleControl.Instance == null)
		{
			return(false);
		}
		
		if (!TutorialsManager.Instance.InPlayerStronghold())
		{
			return(false);
		}
		
		return(true);
	}

	/// <summary>
	/// Counts as done once the step passes 7, or once the player has clearly moved past it: reward
	/// 0 collected, the storages tutorial finished, a gold storage or tavern built, or the
	/// distillery upgraded to level 2.
	/// </summary>
	public override bool IsComplete()
	{
		if (CurrentTutorialStep > 7)
		{
			return(true);
		}

		if (TutorialProgress.isRewardCollected(0))
		{
			return(true);
		}

		if (TutorialsManager.Instance.IsTutorialCompelete(TutorialsManager.Tutorial.FTUE_Storages))
		{
			return(true);
		}
		
		if (TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.GOLD_STORAGE))
		{
			return(true);
		}
		
		if (TutorialsManager.Instance.IsBuildingUpgraded(eBuildingType.DISTILLERY, 2))
		{
			return(true);
		}
		
		if (TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.TAVERN))
		{
			return(true);
		}
		
		return(false);
	}

	/// <summary>
	/// Starts at step 0, but a player whose archer tower is already built or being upgraded resumes
	/// at step 4, skipping the opening speeches and tower placement.
	/// </summary>
	public override void PrepareFirstRun()
	{
		HUDElement.HideElement(eHUDElement.SWITCH);
		
		ShouldAbort = false;
		
		CurrentTutorialStep = 0;

		if (TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.ARCHER_TOWER) ||
			TutorialsManager.Instance.IsBuildingBeingUpgraded(eBuildingType.ARCHER_TOWER))
		{
			CurrentTutorialStep = 4;
		}
		
		NextStepDelay(0.0f);
	}

	/// <summary>
	/// Records reward slot 0 in TutorialProgress, the same index IsComplete checks.
	/// </summary>
	public override void OnComplete()
	{
		base.OnComplete();
		
		if (TutorialProgress.instance)
		{
			TutorialProgress.instance.Set (0);
		}
	}
	
	public override void Run()
	{
		CheckForAbort();
		
		if (WaitForRun())
		{
			return;
		}
		
		// Steps 1 and 2 have no handler of their own and only call AdvanceStep; values above 7
		// fall to the empty default.
		switch (CurrentTutorialStep)
		{
		case 0:
		{
			ScoundrelShipwrecked();
			break;
		}
		
		case 1:
		{
			AdvanceStep();
			break;
		}
		
		case 2:
		{
			AdvanceStep();
			break;
		}
		
		case 3:
		{
			PlaceDefenses();
			break;
		}
		
		case 4:
		{
			EvilPirateApproaches();
			break;
		}
		
		case 5:
		{
			EvilPirateApproaches2();
			break;
		}
		
		case 6:
		{
			WaitForEnemies();
			break;
		}
		
		case 7:
		{
			DefenseHeld();
			break;
		}
		
		default:
		{
			break;
		}
		}
	}

	void ScoundrelShipwrecked()
	{
		SpeechResult tr;

		tr = ShowSpeechBubble("TUTORIAL_NARRATIVE_SHIPWRECKED", true, "scoundrel_spawn_06", eTutorialGuide.CREEPY_GUY, false);
		// The begin event is logged on SHOW_BUBBLE; ADVANCE logs the end event and a
		// first-time-experience marker.
		if (tr == SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("01 - Narrative speech begin");
		}
		else if (tr == SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("02 - Narrative speech end");
			PirateEventCreator.FirstTimeExperience(5);
		}
	}

	void PlaceDefenses()
	{
		SpeechResult tr;
		
		tr = ShowSpeechBubble("TUTORIAL_NARRATIVE_PLACE_DEFENSES", false, "scoundrel_spawn_02", eTutorialGuide.CREEPY_GUY, false);
		if (tr == SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("07 - Place defenses speech begin");
			PirateEventCreator.FirstTimeExperience(8);
		}
		// On ADVANCE the construction HUD is locked and hidden, and the archer tower is created
		// directly instead of through that menu.
		if (tr == SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("08 - Place defenses speech end");
			PirateEventCreator.FirstTimeExperience(10);

			HUDElement.Lock(eHUDElement.CONSTRUCTION, true);
			HUDElement.HideElement(eHUDElement.CONSTRUCTION);

			FocusCameraOnNewArcherTower();
		}
	}
	
	void EvilPirateApproaches()
	{
		// Comparing CurrentDisplayedStep with the step logs the begin event only on the first
		// poll, since this handler runs on every Run until the tower exists.
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			PirateEventCreator.RecordFTUE("09 - Wait for tower construction begin");
		}
		
		if (!TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.ARCHER_TOWER))
		{
			return;
		}

		PirateEventCreator.RecordFTUE("10 - Wait for tower construction end");
		
		// Tower finished: a one-second step delay is requested, then the step advances to the
		// enemy speech.
		NextStepDelay(1.0f);
		
		AdvanceStep();
	}
	
	void FocusCameraOnNewArcherTower()
	{
		// A default archer tower is requested from BuildingManager. If one comes back and a camera
		// exists, the camera jumps to it at a distance a quarter of the way from MinDistance to
		// MaxDistance (10 and 50 give 20), minimum tilt and rotation 175.
		Building b = BuildingManager.Instance.CreateDefaultBuilding(eBuildingType.ARCHER_TOWER, true, true, true);
		
		if (b)
		{
			if (RtsCamera.instance)
			{
				RtsCamera.instance.JumpTo(b.cachedTransform.position);
				RtsCamera.instance.Distance = Mathf.Lerp(RtsCamera.instance.MinDistance, RtsCamera.instance.MaxDistance, 0.25f);
				RtsCamera.instance.Tilt = RtsCamera.instance.MinTilt;
				RtsCamera.instance.Rotation = 175.0f;
			}
		}
	}
	
	void EvilPirateApproaches2()
	{
		SpeechResult tr;
		
		tr = ShowSpeechBubble("TUTORIAL_NARRATIVE_ENEMY_ATTACKS", false, "scallywag_attack_03", eTutorialGuide.EVIL_PIRATE, false);
		switch (tr)
		{
		case SpeechResult.SHOW_BUBBLE:
		{
			PirateEventCreator.RecordFTUE("11 - Enemy attacks speech begin");
			
			// Enemies spawn on SHOW_BUBBLE, so they are present during the speech; the attack
			// itself starts only on ADVANCE.
			SpawnEnemies();
			break;
		}
			
		case SpeechResult.ADVANCE:
		{
			PirateEventCreator.RecordFTUE("12 - Enemy attacks speech end");
			PirateEventCreator.FirstTimeExperience(11);

			StartEnemyAttack();
			break;
		}
		}
	}
	
	void WaitForEnemies()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			
			PirateEventCreator.RecordFTUE("13 - Wait enemies to die begin");
		}

		// Holds the step while the squad is alive; a null squad counts as finished, so a failed
		// spawn does not leave this step waiting.
		if (attackSquad != null && !attackSquad.IsDead())
		{
			return;
		}

		// Ends the follow started in StartEnemyAttack and pulls the camera back to halfway between
		// minimum and maximum distance.
		if (RtsCamera.instance)
		{
			RtsCamera.instance.EndFollow();
			RtsCamera.instance.Distance = Mathf.Lerp(RtsCamera.instance.MinDistance, RtsCamera.instance.MaxDistance, 0.5f);
		}

		PirateEventCreator.RecordFTUE("14 - Wait enemies to die end");
		
		AdvanceStep();
	}
	
	void DefenseHeld()
	{
		SpeechResult tr;
		
		tr = ShowSpeechBubble("TUTORIAL_NARRATIVE_DEFENSES_HELD", false, "scoundrel_spawn_04", eTutorialGuide.CREEPY_GUY, false);
		if (tr == SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("15 - Defenses held speech begin");
		}
		else if (tr == SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("16 - Defenses held speech end");
			PirateEventCreator.FirstTimeExperience(12);
		}
	}
	
	void StartEnemyAttack()
	{
		// Needs both the squad and an archer tower; without either, no target is set and the
		// camera is left alone.
		if (!attackSquad)
		{
			return;
		}

		Building bld;

		bld = Building.GetBuilding(eBuildingType.ARCHER_TOWER);
		
		if (!bld)
		{
			return;
		}

		// The tower gets SetControlled(0.0f) and becomes the squad's override target. The camera
		// then follows the squad centre at minimum distance, with tilt a quarter of the way up
		// from MinTilt and rotation 160.
		bld.SetControlled(0.0f);
		
		attackSquad.SetOverrideTarget(bld.cachedGameObject);

		if (RtsCamera.instance)
		{
			RtsCamera.instance.Follow(attackSquad.centerObject, false);
			RtsCamera.instance.Distance = RtsCamera.instance.MinDistance;
			RtsCamera.instance.Tilt = Mathf.Lerp(RtsCamera.instance.MinTilt, RtsCamera.instance.MaxTilt, 0.25f);
			RtsCamera.instance.Rotation = 160.0f;
		}
	}
	
	void SpawnEnemies()
	{
		if (SpawnZone.instance == null)
		{
			return;
		}
		
		// Without a spawn zone or an archer tower no squad is made; otherwise every attacker
		// appears at the spawn-zone edge point computed from the tower's position.
		Building def = Building.GetBuilding(eBuildingType.ARCHER_TOWER);
		
		if (!def)
		{
			return;
		}
		
		GameObject squadObject = new GameObject("Attacker Squad");
		attackSquad = squadObject.AddComponent<Squad>();
		attackSquad.SetEnemy();
		
		Vector3 spawnPosition = SpawnZone.instance.PointOnEdge(def.cachedTransform.position);
		
		// Tries five scallywags; a missing prefab, spawned object or SquadMemberAI skips that one,
		// so the squad can end up with fewer than five members.
		for (int i = 0; i < 5; i++)
		{
			Object p = UnitManager.Instance.GetPrefabForUnitType(UnitTypes.EVIL_SCALLYWAG);
			
			if (p == null)
			{
				continue;
			}
			
			GameObject g = TutorialsManager.Instance.PlayFoamAnimationsAtPosition(p, spawnPosition);
			
			if (g == null)
			{
				continue;
			}
			
			SquadMemberAI s = g.GetComponent<SquadMemberAI>();
			
			if (s == null)
			{
				continue;
			}
			
			s.cachedTransform.Rotate(0.0f, 180.0f, 0.0f);
			
			// AI auto-start is turned off and stats are loaded, then overridden so each attacker
			// deals no damage and has only 5 hitpoints.
			s.m_AutoStartAI = false;
			s.LoadStats(UnitTypes.EVIL_SCALLYWAG, false);

			s.baseDamage = 0;
			s.m_iHitpoints = s.maxHitpoints = 5;

			attackSquad.AddMember(s, true);

			Attachment att = s.gameObject.GetComponentInChildren<Attachment>();
			if (att != null)
			{
				att.Attach();
			}
		}
		
		// Children are merged only after every member has been added.
		attackSquad.MergeChildren();

		attackSquad.SquadColor = Color.red;
	}
}
