/*
 * Drives a battle-time tutorial that grants the GrenadeBomb consumable and leads the player to it.
 * PrepareFirstRun unlocks one bomb, hides the battle panel and halts the raid. Run then steps
 * through a spawned ConsumableTutorial object that appears, shows two guide texts and moves the
 * object onto the bomb's placeable item. A particle burst follows that sets the bomb count to 3,
 * then a last guide, and finally the raid resumes. The fields carry the spawned object, the item
 * and the two particles across Run calls, since each step spans many frames.
 */
using System;

public class TutorialSea4Consumable : TutorialBase
{
	/// <summary>
	/// Spawned in step 1, polled for appearComplete in step 1 and moveComplete in step 5, and
	/// destroyed in step 6.
	/// </summary>
	private ConsumableTutorial consumableTutorial;
	/// <summary>
	/// Transform of the GrenadeBomb item, target of the move in step 5 and parent of the tap
	/// particle in step 6.
	/// </summary>
	private UnityEngine.Transform itemTransform;
	private PlaceableItem placeableItem;
	/// <summary>
	/// Both particles are held only so step 6 can wait for their timed Destroy, since Unity's null
	/// comparison turns true once a destroyed object is gone.
	/// </summary>
	private UnityEngine.GameObject upgradeParticle;
	private UnityEngine.GameObject tapParticle;

	public override int GetPriority()
	{
		return 9000;
	}

	/// <summary>
	/// Reports complete at every step, so this class has no step-based completion test.
	/// </summary>
	public override bool IsComplete()
	{
		return true;
	}

	public override void PrepareFirstRun()
	{
		StartDelay = 0.0f;
		StartTime = UnityEngine.Time.realtimeSinceStartup;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
		// Grants a single bomb here; step 6 later calls AddConsumable with 3 and sets the item's
		// shown amount to 3.
		UnitManager.Instance.UnlockConsumable(PowerupType.GrenadeBomb, 1);
		if (BattleControl.Instance)
		{
			BattleControl.Instance.ShowPanel(false);
		}
		if (RaidManager.Instance != null)
		{
			RaidManager.Instance.HaltRaidSimulation();
		}
	}

	/// <summary>
	/// Left empty, so the call at the top of Run never aborts this tutorial.
	/// </summary>
	public override void CheckForAbort()
	{
	}

	public override void Run()
	{
		CheckForAbort();
		if (UnityEngine.Time.realtimeSinceStartup < AllowRunFromTime)
		{
			return;
		}
		switch (CurrentTutorialStep)
		{
			case 0:
			{
				if (RaidManager.Instance)
				{
					RaidManager.Instance.HaltRaidSimulation();
				}
				AdvanceStep(1);
				break;
			}
			case 1:
			{
				// This is checked before the display guard. The first pass finds no object and
				// spawns it, and later passes only poll appearComplete.
				if (consumableTutorial != null && consumableTutorial.appearComplete)
				{
					AdvanceStep(1);
					break;
				}
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					break;
				}
				// The spawn is tried once per entry into this step, because CurrentDisplayedStep
				// is set below whether or not the prefab and its ConsumableTutorial component were
				// found.
				UnityEngine.Object prefab = UnityEngine.Resources.Load("Misc/Sea4Decorative");
				if (prefab)
				{
					UnityEngine.GameObject instance = UnityEngine.Object.Instantiate(prefab) as UnityEngine.GameObject;
					if (instance)
					{
						consumableTutorial = instance.GetComponent<ConsumableTutorial>();
						if (consumableTutorial)
						{
							consumableTutorial.transform.position = UnityEngine.Vector3.zero;
							consumableTutorial.transform.localScale = UnityEngine.Vector3.one;
							consumableTutorial.StartAppear();
						}
					}
				}
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 2:
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					// A click on the dismiss button advances the step; if the guide is not ready
					// to advance by itself, it is dismissed explicitly first.
					if (!TutorialsManager.Instance.GuideReadyForAdvancement())
					{
						TutorialsManager.Instance.DismissGuide(false);
					}
					AdvanceStep(1);
					break;
				}
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					break;
				}
				TutorialsManager.Instance.ShowTutorialGuide("CONSUMABLE_THICK_GROWTH_1", true, "scoundrel_spawn_04");
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 3:
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					if (!TutorialsManager.Instance.GuideReadyForAdvancement())
					{
						TutorialsManager.Instance.DismissGuide(false);
					}
					// Advancing by 2 passes over case 4, which does nothing, and lands on the move
					// step in case 5.
					AdvanceStep(2);
					break;
				}
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					break;
				}
				TutorialsManager.Instance.ShowTutorialGuide("CONSUMABLE_THICK_GROWTH_2", false, null);
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 5:
			{
				// Precondition: consumableTutorial must have been spawned in step 1, as it is read
				// here without a null check.
				if (consumableTutorial.moveComplete)
				{
					AdvanceStep(1);
					break;
				}
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					break;
				}
				toHighlight.Clear();
				// The battle panel hidden in PrepareFirstRun is shown again here, with this
				// tutorial's buttons added to it.
				if (BattleControl.Instance)
				{
					BattleControl.Instance.AddTutorialButtons(TutorialsManager.Tutorial.Sea4Consumable);
					BattleControl.Instance.ShowPanel(true);
				}
				// If no GrenadeBomb item is found, StartMovement is not called and itemTransform
				// stays null, which also skips the tap particle in step 6.
				placeableItem = PlaceableItem.GetItemByType(PowerupType.GrenadeBomb);
				if (placeableItem)
				{
					itemTransform = placeableItem.transform;
					consumableTutorial.StartMovement(itemTransform);
				}
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 6:
			{
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					// Later passes wait until both particles are destroyed by their 2 second
					// timers or were never created. For example, with both spawned, the step
					// advances about 2 seconds after the burst.
					if (upgradeParticle == null && tapParticle == null)
					{
						AdvanceStep(1);
					}
					break;
				}
				UnityEngine.Object upgradeParticlePrefab = UnityEngine.Resources.Load("Particles/StPatrick/UpgradeButtonParticle");
				if (upgradeParticlePrefab)
				{
					upgradeParticle = UnityEngine.Object.Instantiate(upgradeParticlePrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
					if (upgradeParticle)
					{
						upgradeParticle.transform.localScale = UnityEngine.Vector3.one;
						// The burst is placed where the moving object ended, so its position is
						// read before that object is destroyed just below.
						upgradeParticle.transform.localPosition = consumableTutorial.transform.position;
						UnityEngine.Object.Destroy(upgradeParticle, 2.0f);
					}
				}
				if (consumableTutorial)
				{
					UnityEngine.Object.Destroy(consumableTutorial.gameObject);
				}
				if (itemTransform)
				{
					UnityEngine.Object tapParticlePrefab = UnityEngine.Resources.Load("Particles/DailyMissions/DailyMissions_TapUncommonCard");
					if (tapParticlePrefab)
					{
						tapParticle = UnityEngine.Object.Instantiate(tapParticlePrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
						if (tapParticle)
						{
							// Parented to the item with a zero local offset, so it sits on the
							// item and follows it.
							tapParticle.transform.parent = itemTransform;
							tapParticle.transform.localScale = UnityEngine.Vector3.one;
							tapParticle.transform.localPosition = UnityEngine.Vector3.zero;
							UnityEngine.Object.Destroy(tapParticle, 2.0f);
						}
					}
				}
				UnitManager.Instance.AddConsumable(PowerupType.GrenadeBomb, 3);
				if (placeableItem)
				{
					placeableItem.SetAmount(3);
					placeableItem.SetEnabled(true, true);
				}
				AudioManager.sharedInstance.playSfx("consumable_finished");
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 7:
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					if (!TutorialsManager.Instance.GuideReadyForAdvancement())
					{
						TutorialsManager.Instance.DismissGuide(false);
					}
					AdvanceStep(1);
					break;
				}
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					break;
				}
				TutorialsManager.Instance.ShowTutorialGuide("CONSUMABLE_BATTLE_START", false, null);
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 8:
			{
				if (RaidManager.Instance)
				{
					RaidManager.Instance.SetRaidSimulation();
				}
				// Final step with no exit. Only setting CurrentDisplayedStep keeps
				// RaidManager.SetRaidSimulation() from being re-triggered by the display guard, although it is
				// called on every Run.
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 4:
			{
				break;
			}
			default:
			{
				break;
			}
		}
	}

	public override void OnComplete()
	{
		base.OnComplete();
	}
}
