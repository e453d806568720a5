/*
 * Runs step-by-step in-game guides. PrepareRun resets the step and abort flag and sets the start
 * time; Run does nothing until the start delay has passed, then checks the current UI state,
 * highlights the next element and moves _step on. Aborting clears highlights and sets
 * _shouldAbort. ShowMeHowBrewConsumables leads the player to a Mad Alchemist, its info window, the
 * right category and the brew button for a consumable taken from the timed quests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class ShowMeHowBase
{
	protected float _allowRunFromTime;

	protected float _startDelay;

	protected int _step;

	public bool _shouldAbort;

	protected TutorialElementDescriptor _toHighlight = new TutorialElementDescriptor();

	public ShowMeHowBase()
	{
		this._step = 0;
	}

	/// <summary>
	/// Adds _startDelay, so the delay must be set before the start time.
	/// </summary>
	protected float StartTime
	{
		set
		{
			this._allowRunFromTime = value + this._startDelay;
		}
	}

	protected void ClearHighlights()
	{
		this._toHighlight.Clear();
		if (TutorialsManager.Instance)
		{
			TutorialsManager.Instance.ClearHighlights();
		}
	}

	protected void AdvanceStep()
	{
		this.AdvanceStep(1);
	}

	protected void AdvanceStep(int amount)
	{
		this._step += amount;
	}

	protected void BacktrackStep()
	{
		this.BacktrackStep(1);
	}

	/// <summary>
	/// Clamps at 0, e.g. step 1 backtracked by 3 gives 0.
	/// </summary>
	protected void BacktrackStep(int amount)
	{
		this._step -= amount;
		if (this._step < 0)
		{
			this._step = 0;
		}
	}

	protected virtual void Abort()
	{
		this.ClearHighlights();
		this._shouldAbort = true;
	}

	public abstract ShowMeHowManager.ShowMeHow GetShowMeHowType();

	public abstract bool ShouldAbort();

	public abstract void Run();

	public virtual void PrepareRun()
	{
		// The delay is set before StartTime because the setter reads it: started at realtime 10.0,
		// Run acts from 10.6.
		this._startDelay = 0.6f;
		this.StartTime = Time.realtimeSinceStartup;
		this._shouldAbort = false;
		this._step = 0;
	}

	/// <summary>
	/// Uses Unity's null check, so a destroyed object also aborts; the object is returned either
	/// way.
	/// </summary>
	public T AbortIfNull<T>(T obj) where T : UnityEngine.Object
	{
		if (obj == null)
		{
			this.Abort();
		}
		return obj;
	}
}

public class ShowMeHowBrewConsumables : ShowMeHowBase
{
	/// <summary>
	/// LAST_ITEM and NONE mean no consumable has been chosen yet; step 0 fills them from the timed
	/// quests.
	/// </summary>
	private PowerupType _powerupToBrew = PowerupType.LAST_ITEM;

	private PowerupCategory _powerupCategory = PowerupCategory.NONE;

	private Building _brewingBuilding;

	private BuildingMadAlchemist _madAlchemistScript;

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.BrewConsumables;
	}

	public override bool ShouldAbort()
	{
		// Aborts if any of the three managers is missing.
		return TutorialsManager.Instance == null || GUIManager.Instance == null || ShowMeHowManager.Instance == null;
	}

	public override void Run()
	{
		if (Time.realtimeSinceStartup < this._allowRunFromTime)
		{
			return;
		}
		if (this.ShouldAbort())
		{
			this.Abort();
			return;
		}
		UIPanel uipanel = null;
		RadialMenu radialMenu = null;
		Building building = null;
		PowerupCategory powerupCategory = PowerupCategory.NONE;
		// Steps: 0 finds the building and consumable, 1 waits for its radial menu, 2 highlights
		// info or instant finish, 3 waits for the info window, 4 highlights the category, 5 waits
		// for that category, 6 highlights the brew button, 7 waits for brewing; any other step
		// aborts, which ends the guide.
		int step = this._step;
		if (step != 0)
		{
			if (step != 1)
			{
				if (step != 2)
				{
					if (step != 3)
					{
						if (step != 4)
						{
							if (step != 5)
							{
								if (step != 6)
								{
									if (step != 7)
									{
										this.Abort();
									}
									else
									{
										// Closing the window and starting the brew each advance a
										// step, so either moves past 7 and the next Run aborts;
										// switching category aborts.
										if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
										{
											this.ClearHighlights();
											this.AdvanceStep();
										}
										if (UnitManager.Instance.isBrewingConsumable(this._powerupToBrew))
										{
											this.ClearHighlights();
											this.AdvanceStep();
										}
										powerupCategory = this._madAlchemistScript.currentCategory;
										if (powerupCategory != this._powerupCategory)
										{
											this.Abort();
										}
									}
								}
								else
								{
									this._toHighlight.Clear();
									this._toHighlight.element = eHLElement.BREW_CONSUMABLE_BUTTON;
									this._toHighlight.powerupType = this._powerupToBrew;
									TutorialsManager.Instance.HighlightElement(ref this._toHighlight, true);
									this.AdvanceStep();
								}
							}
							else
							{
								// Aborts if the info window was closed; advances once the player
								// picks the quest's category.
								if (!this._madAlchemistScript)
								{
									this.Abort();
									return;
								}
								if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
								{
									this.Abort();
									return;
								}
								powerupCategory = this._madAlchemistScript.currentCategory;
								if (powerupCategory == this._powerupCategory)
								{
									this.ClearHighlights();
									this.AdvanceStep();
								}
							}
						}
						else
						{
							this._toHighlight.Clear();
							this._toHighlight.element = eHLElement.CONSUMABLE_CATEGORY_BUTTON;
							this._toHighlight.powerupCategory = this._powerupCategory;
							TutorialsManager.Instance.HighlightElement(ref this._toHighlight, true);
							if (!this._madAlchemistScript)
							{
								// Caches the Mad Alchemist component from the open window for
								// steps 5 and 7.
								this._madAlchemistScript = GUIManager.Instance.GetCurrentInGameWindow().transform.GetComponentInChildren<BuildingMadAlchemist>();
							}
							this.AdvanceStep();
						}
					}
					else if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU)
					{
						// Step 3 acts only after the radial menu has closed. A brew already
						// running jumps 5 steps to 8, which aborts on the next Run; an open info
						// window moves to step 4; anything else aborts.
						if (UnitManager.Instance.isBrewingConsumable(this._powerupToBrew))
						{
							this.ClearHighlights();
							this.AdvanceStep(5);
						}
						else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
						{
							this.ClearHighlights();
							this.AdvanceStep();
						}
						else
						{
							this.Abort();
						}
					}
				}
				else
				{
					this._toHighlight.Clear();
					// An existing brew of the chosen consumable highlights instant finish instead
					// of the info button.
					if (UnitManager.Instance.isBrewingConsumable(this._powerupToBrew))
					{
						this._toHighlight.element = eHLElement.INSTANT_FINISH;
					}
					else
					{
						this._toHighlight.element = eHLElement.RADIAL_INFO_BUTTON;
					}
					TutorialsManager.Instance.HighlightElement(ref this._toHighlight, true);
					this.AdvanceStep();
				}
			}
			else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
			{
				// Step 1 advances only when the radial menu belongs to a Mad Alchemist; any other
				// in-game window aborts, and no window keeps waiting.
				uipanel = GUIManager.Instance.GetCurrentInGameWindow();
				if (!uipanel)
				{
					this.Abort();
				}
				else
				{
					radialMenu = uipanel.GetComponent<RadialMenu>();
					if (!radialMenu)
					{
						this.Abort();
					}
					else
					{
						building = radialMenu.SelectedBuilding;
						if (!building)
						{
							this.Abort();
						}
						else if (building.buildingType == eBuildingType.MAD_ALCHEMIST)
						{
							this.ClearHighlights();
							this.AdvanceStep();
						}
						else
						{
							this.Abort();
						}
					}
				}
			}
			else if (GUIManager.Instance.AnyInGameWindowVisible)
			{
				this.Abort();
			}
		}
		else
		{
			if (!BuildingManager.Instance.isBuildingConstructed(eBuildingType.MAD_ALCHEMIST))
			{
				this.Abort();
				return;
			}
			// Picks the first Mad Alchemist that is not upgrading; if every one is upgrading
			// nothing is highlighted, but the step still continues.
			List<Building> allInstances = Building.AllInstances;
			building = allInstances.FirstOrDefault(new Func<Building, bool>(ShowMeHowBrewConsumables.IsIdleMadAlchemist));
			GameObject gameObject = null;
			if (building != null)
			{
				gameObject = building.gameObject;
			}
			if (gameObject)
			{
				if (RtsCamera.instance)
				{
					RtsCamera.instance.JumpTo(gameObject, true);
					RtsCamera.instance.ForcedUpdate();
				}
				this._brewingBuilding = gameObject.GetComponent<Building>();
				if (this._brewingBuilding)
				{
					this._toHighlight.Clear();
					this._toHighlight.element = eHLElement.BUILDING;
					this._toHighlight.buildingType = eBuildingType.MAD_ALCHEMIST;
					this._toHighlight.objectRef = gameObject;
					TutorialsManager.Instance.HighlightElement(ref this._toHighlight, true);
				}
			}
			// A quest with a specific consumable wins and ends the search; a quest with LAST_ITEM
			// falls back to GrenadeBomb and the search goes on.
			foreach (BaseQuest baseQuest in MissionManager.Instance.CurrentTimedQuests)
			{
				if (baseQuest.QuestType == MissionManager.QuestTypes.USE_CONSUMABLES)
				{
					if (baseQuest.Consumable == PowerupType.LAST_ITEM)
					{
						this._powerupToBrew = PowerupType.GrenadeBomb;
					}
					else
					{
						this._powerupToBrew = baseQuest.Consumable;
						break;
					}
				}
			}
			// With no consumables quest, the guide aborts.
			if (this._powerupToBrew != PowerupType.LAST_ITEM)
			{
				this._powerupCategory = UnitManager.Instance.GetCategoryForPowerup(this._powerupToBrew);
				this.AdvanceStep();
			}
			else
			{
				this.Abort();
			}
		}
	}

	private static bool IsIdleMadAlchemist(Building building)
	{
		// Filter used by step 0 to skip upgrading buildings.
		return building.buildingType == eBuildingType.MAD_ALCHEMIST && !building.Upgrading;
	}
}
