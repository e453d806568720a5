/*
 * Shows consumables grouped by category in a building panel, along with brew and upgrade progress
 * and the gang consumable slots. Start takes the BuildingPanel on the current in-game window and
 * assigns ParentBuilding. Its setter runs InitPanel, which finds the child widgets by path,
 * collects the category tabs from the left grid and wires the gang buttons. SelectCategory
 * destroys the panels it spawned before and fills the right grid again, with one panel per
 * consumable or, for the gang category, owned gang consumables padded to three slots. In the
 * player stronghold, a coroutine polls UnitManager every half second to show progress with an
 * instant-finish price, the gang request area or the top label, chosen by the showingGang flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BuildingMadAlchemist : MonoBehaviour
{
	/// <summary>
	/// Joins a tab's object, its category and its button component, so SelectCategory can mark
	/// exactly one tab as selected.
	/// </summary>
	private struct CategoryEntry
	{
		public GameObject ButtonObject;

		public PowerupCategory Category;

		public ConsumableSelectionButton Button;
	}

	/// <summary>
	/// Start overwrites this with the BuildingPanel component of the current in-game window.
	/// </summary>
	public BuildingPanel Panel;

	private Building parentBuilding;

	public GameObject GangTopObject;

	public GameObject RequestDonationButton;

	public UILabel RequestButtonLabel;

	public UISprite RequestButtonSprite;

	public GameObject NoGangObject;

	public GameObject JoinGangButton;

	public GameObject CreateGangButton;

	public DisplayRudder Rudder;

	private GameObject leftGridObject;

	private UIGrid leftGrid;

	private GameObject rightGridObject;

	private UIGrid rightGrid;

	private UILabel topLabel;

	private GameObject progressObject;

	private UISprite progressBar;

	private UILabel durationLabel;

	private UILabel descriptionLabel;

	private UILabel descriptionLabel2;

	private UILabel priceLabel;

	private UISprite upgradedIcon;

	private GameObject cancelButton;

	private PowerupCategory selectedCategory;

	private bool progressRoutineStarted;

	private bool showingGang;

	/// <summary>
	/// Filled by CreateCategoryButtons with at most one entry per category; when two tabs share a
	/// category, the first one found is kept.
	/// </summary>
	private Dictionary<PowerupCategory, CategoryEntry> categoryEntries = new Dictionary<PowerupCategory, CategoryEntry>(PowerupCategoryComparer.Instance);

	/// <summary>
	/// Every object spawned into the right grid is recorded here, so the next SelectCategory call
	/// can destroy them all before it spawns new ones.
	/// </summary>
	private List<GameObject> spawnedPanels = new List<GameObject>();

	/// <summary>
	/// A single WaitForSeconds is reused by every pass of UpdateProgressRoutine rather than
	/// allocating one per wait.
	/// </summary>
	private WaitForSeconds progressWait = new WaitForSeconds(0.5f);

	public Building ParentBuilding
	{
		set
		{
			// InitPanel runs only when the value changes, so assigning the same building again
			// does not look up the widgets or add the click handlers a second time.
			if (parentBuilding != value)
			{
				parentBuilding = value;
				InitPanel();
			}
		}
		get
		{
			return parentBuilding;
		}
	}

	public PowerupCategory currentCategory
	{
		get
		{
			return selectedCategory;
		}
	}

	private void Start()
	{
		// If GUIManager or its current in-game window is missing, Start returns before anything is
		// set up, including category selection.
		if (!GUIManager.Instance)
		{
			return;
		}
		UIPanel uIPanel = GUIManager.Instance.GetCurrentInGameWindow();
		if (uIPanel == null)
		{
			return;
		}
		Panel = uIPanel.GetComponent<BuildingPanel>();
		if ((bool)Panel)
		{
			ParentBuilding = Panel.ParentBuilding;
		}
		// The panel opens on the Offensive category unless the Gang category was already selected
		// before Start ran.
		if (selectedCategory != PowerupCategory.Gang)
		{
			SelectCategory(PowerupCategory.Offensive);
		}
		GameObject gameObject = base.transform.FindChild("Background").gameObject;
		if (gameObject != null)
		{
			// Deactivating and reactivating the background runs the disable and enable callbacks
			// of its components.
			gameObject.SetActive(value: false);
			gameObject.SetActive(value: true);
		}
		if ((bool)Rudder)
		{
			Rudder.Init(Rudder.gameObject);
		}
	}

	private void InitPanel()
	{
		// Each widget is looked up by a fixed child path. A missing path leaves its field null,
		// and the later code checks these fields before using them.
		Transform transform = base.transform.FindChild("Left/Contents/PanelLeft/Grid");
		if (transform != null)
		{
			leftGridObject = transform.gameObject;
		}
		transform = base.transform.FindChild("Right/Contents/PanelRight/Grid");
		if (transform != null)
		{
			rightGridObject = transform.gameObject;
		}
		transform = base.transform.FindChild("Top/Label");
		if (transform != null)
		{
			topLabel = transform.GetComponent<UILabel>();
			if ((bool)topLabel)
			{
				topLabel.text = Language.Get("BREW_OR_UPGRADE_CONSUMABLES", "Buildings");
			}
		}
		transform = base.transform.FindChild("Top/Progress");
		if (transform != null)
		{
			progressObject = transform.gameObject;
		}
		transform = base.transform.FindChild("Top/Progress/Filled_Bar");
		if (transform != null)
		{
			progressBar = transform.GetComponent<UISprite>();
		}
		transform = base.transform.FindChild("Top/Progress/DurationLbl");
		if (transform != null)
		{
			durationLabel = transform.GetComponent<UILabel>();
		}
		transform = base.transform.FindChild("Top/Progress/Desc_Label");
		if (transform != null)
		{
			descriptionLabel = transform.GetComponent<UILabel>();
		}
		transform = base.transform.FindChild("Top/Progress/Desc_Label_2");
		if (transform != null)
		{
			descriptionLabel2 = transform.GetComponent<UILabel>();
		}
		transform = base.transform.FindChild("Top/Progress/InstaFinish/PriceLbl");
		if (transform != null)
		{
			priceLabel = transform.GetComponent<UILabel>();
		}
		transform = base.transform.FindChild("Top/Progress/upgraded_icon");
		if (transform != null)
		{
			upgradedIcon = transform.GetComponent<UISprite>();
		}
		transform = base.transform.FindChild("Top/Progress/Cancel");
		if (transform != null)
		{
			cancelButton = transform.gameObject;
		}
		if (progressObject != null)
		{
			NGUITools.SetActive(progressObject, state: false);
		}
		// Without both grids, InitPanel stops here, so the category tabs, the progress coroutine
		// and the button handlers are never set up.
		if (leftGridObject == null || rightGridObject == null)
		{
			Debug.LogError("Error initializing grids!");
			return;
		}
		// GetComponentInChildren also searches the grid object itself, so the UIGrid may sit on
		// that object or on a child of it.
		leftGrid = leftGridObject.GetComponentInChildren<UIGrid>();
		rightGrid = rightGridObject.GetComponentInChildren<UIGrid>();
		CreateCategoryButtons();
		// The coroutine starts here only in the player stronghold level, and only if no pass of
		// UpdateProgressRoutine has set the flag yet.
		if (!progressRoutineStarted && GUIManager.Instance.GetCurrentLevelType() == LevelType.PLAYER_STRONGHOLD)
		{
			StartCoroutine(UpdateProgressRoutine());
		}
		if ((bool)RequestDonationButton)
		{
			UIEventListener.Get(RequestDonationButton).onClick += OnRequestDonationClicked;
		}
		if ((bool)JoinGangButton)
		{
			UIEventListener.Get(JoinGangButton).onClick += OnJoinGangClicked;
		}
		if ((bool)CreateGangButton)
		{
			UIEventListener.Get(CreateGangButton).onClick += OnCreateGangClicked;
		}
		// The no-gang view stays hidden until ShowGangCategory finds that the player has no tribe
		// id.
		NGUITools.SetActive(NoGangObject, state: false);
	}

	/// <summary>
	/// Removes the three click handlers that InitPanel added, so the buttons' listeners stop
	/// calling into this component once it is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		if ((bool)RequestDonationButton)
		{
			UIEventListener component = RequestDonationButton.GetComponent<UIEventListener>();
			if ((bool)component)
			{
				component.onClick -= OnRequestDonationClicked;
			}
		}
		if ((bool)JoinGangButton)
		{
			UIEventListener component2 = JoinGangButton.GetComponent<UIEventListener>();
			if ((bool)component2)
			{
				component2.onClick -= OnJoinGangClicked;
			}
		}
		if ((bool)CreateGangButton)
		{
			UIEventListener component3 = CreateGangButton.GetComponent<UIEventListener>();
			if ((bool)component3)
			{
				component3.onClick -= OnCreateGangClicked;
			}
		}
	}

	/// <summary>
	/// Takes the category tabs the left grid holds, one per category, and makes each select its
	/// category on this panel.
	/// </summary>
	private void CreateCategoryButtons()
	{
		categoryEntries.Clear();
		// The true argument also collects inactive tabs.
		ConsumableSelectionButton[] buttons = leftGridObject.GetComponentsInChildren<ConsumableSelectionButton>(true);
		for (int i = 0; i < buttons.Length; i++)
		{
			ConsumableSelectionButton button = buttons[i];
			// Null buttons, tabs with category NONE and repeated categories are skipped.
			if (button == null || button.category == PowerupCategory.NONE || categoryEntries.ContainsKey(button.category))
			{
				continue;
			}
			button.ParentPanel = this;
			CategoryEntry entry = new CategoryEntry();
			entry.ButtonObject = button.gameObject;
			entry.Category = button.category;
			entry.Button = button;
			categoryEntries.Add(button.category, entry);
		}
		if ((bool)leftGrid)
		{
			// Asks the grid to lay out its children again.
			leftGrid.repositionNow = true;
		}
	}

	private void OnRequestDonationClicked(GameObject go)
	{
		if ((bool)UnitManager.Instance)
		{
			// The request itself is only sent from OnRequestConsumableReady, and only when the
			// callback reports that a request is allowed.
			UnitManager.Instance.CanRequestConsumable(true, OnRequestConsumableReady);
		}
	}

	private void OnJoinGangClicked(GameObject go)
	{
		// Nothing happens unless both managers exist.
		if (!(BuildingManager.Instance == null) && !(GUIManager.Instance == null))
		{
			// With a lighthouse at level 1 or lower, an OK dialog is shown in place of the social
			// hub.
			if (BuildingManager.Instance.GetBuildingLevel(eBuildingType.LIGHTHOUSE) <= 1)
			{
				string title = Language.Get("UI_TITLE_SOCIAL", "Text");
				string message = Language.Get("ERROR_ONLINE_MESSAGE", "Errors");
				string okText = Language.Get("PURCHASE_BUTTON", "Store");
				GUIManager.Instance.ShowOkDialog(title, message, okText, null, null);
				return;
			}
			if ((bool)GUIManager.Instance)
			{
				// Opens the social hub on tab 2, then starts a gang search with the clicked
				// object.
				UIPanel uIPanel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SOCIAL_HUB, true);
				if ((bool)uIPanel)
				{
					MenuWindow component = uIPanel.GetComponent<MenuWindow>();
					if ((bool)component)
					{
						component.SetTabActive(2);
					}
				}
			}
			if ((bool)SocialHubMenu.Instance)
			{
				SocialHubMenu.Instance.SearchGang(go);
			}
		}
	}

	private void OnCreateGangClicked(GameObject go)
	{
		// Unlike OnJoinGangClicked, a missing BuildingManager skips the level check, and the
		// social hub opens on tab 1 with the create-gang form.
		if ((bool)BuildingManager.Instance && BuildingManager.Instance.GetBuildingLevel(eBuildingType.LIGHTHOUSE) <= 1)
		{
			string title = Language.Get("UI_TITLE_SOCIAL", "Text");
			string message = Language.Get("ERROR_ONLINE_MESSAGE", "Errors");
			string okText = Language.Get("PURCHASE_BUTTON", "Store");
			GUIManager.Instance.ShowOkDialog(title, message, okText, null, null);
		}
		else
		{
			if ((bool)GUIManager.Instance)
			{
				UIPanel uIPanel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SOCIAL_HUB, true);
				if ((bool)uIPanel)
				{
					MenuWindow component = uIPanel.GetComponent<MenuWindow>();
					if ((bool)component)
					{
						component.SetTabActive(1);
					}
				}
			}
			if ((bool)SocialHubMenu.Instance)
			{
				SocialHubMenu.Instance.OpenCreateGang();
			}
		}
	}

	private void OnEnable()
	{
		// Deactivating a GameObject stops its coroutines, so the progress loop is started again
		// whenever the panel is enabled in the stronghold level.
		if ((bool)GUIManager.Instance && GUIManager.Instance.GetCurrentLevelType() == LevelType.PLAYER_STRONGHOLD)
		{
			StartCoroutine(UpdateProgressRoutine());
		}
	}

	/// <summary>
	/// Loops for as long as the component runs, once every half second. Progress is shown only
	/// while something is brewing or upgrading, the level is the stronghold and the gang view is
	/// off. Otherwise the progress area is hidden, and either the gang top area or the top label
	/// appears.
	/// </summary>
	private IEnumerator UpdateProgressRoutine()
	{
		progressRoutineStarted = true;
		while (true)
		{
			if ((UnitManager.Instance.IsAnyConsumableBeingBrewed() || UnitManager.Instance.IsAnyConsumableBeingUpgraded()) && GUIManager.Instance.GetCurrentLevelType() == LevelType.PLAYER_STRONGHOLD && !showingGang)
			{
				HideGangTop();
				// The icon, bar colour and cancel button are set on every pass, so they follow a
				// switch between brewing and upgrading while the progress object stays visible.
				if ((bool)progressObject)
				{
					if (!progressObject.activeSelf)
					{
						NGUITools.SetActive(progressObject, state: true);
					}
					if (UnitManager.Instance.IsAnyConsumableBeingUpgraded())
					{
						if ((bool)upgradedIcon)
						{
							NGUITools.SetActive(upgradedIcon.cachedGameObject, state: true);
							upgradedIcon.spriteName = UnitManager.Instance.GetConsumableSprite(UnitManager.Instance.GetConsumableBeingUpgraded());
						}
						if ((bool)progressBar)
						{
							progressBar.spriteName = "radial_bar_greenfill";
						}
						if ((bool)cancelButton)
						{
							NGUITools.SetActive(cancelButton, state: true);
						}
					}
					else
					{
						if ((bool)upgradedIcon)
						{
							NGUITools.SetActive(upgradedIcon.cachedGameObject, state: false);
						}
						if ((bool)progressBar)
						{
							progressBar.spriteName = "radial_bar_redfill";
						}
						if ((bool)cancelButton)
						{
							NGUITools.SetActive(cancelButton, state: false);
						}
					}
				}
				// While progress is shown, the top label is hidden, because both occupy the top
				// area.
				if ((bool)topLabel && topLabel.cachedGameObject.activeSelf)
				{
					NGUITools.SetActive(topLabel.cachedGameObject, state: false);
				}
				RefreshProgress();
			}
			else
			{
				if ((bool)progressObject && progressObject.activeSelf)
				{
					NGUITools.SetActive(progressObject, state: false);
				}
				if (showingGang)
				{
					ShowGangTop();
					// Refreshing on every pass keeps the request countdown and the button colour
					// current while the gang view is open.
					RefreshRequestButton();
				}
				else
				{
					HideGangTop();
				}
				if ((bool)topLabel)
				{
					// The top label is visible exactly when the gang view is not.
					NGUITools.SetActive(topLabel.cachedGameObject, !showingGang);
				}
			}
			yield return progressWait;
		}
	}

	private void RefreshRequestButton()
	{
		if (!RequestDonationButton)
		{
			return;
		}
		// While the wait is positive, the label shows the remaining hours and minutes. At zero or
		// below, it shows the request text.
		TimeSpan timeUntilNextRequest = UnitManager.Instance.GetTimeUntilNextRequest();
		if ((bool)RequestButtonLabel)
		{
			if (timeUntilNextRequest > TimeSpan.Zero)
			{
				RequestButtonLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(timeUntilNextRequest);
			}
			else
			{
				RequestButtonLabel.text = Language.Get("UI_BUTTON_REQUEST", "Text");
			}
		}
		if ((bool)RequestButtonSprite)
		{
			// The colour is set from an asynchronous answer, so the callback checks both widgets
			// again, since they may have been destroyed by the time it runs.
			UnitManager.Instance.CanRequestConsumable(false, delegate(bool readyToRequest)
			{
				if (readyToRequest)
				{
					if ((bool)RequestButtonSprite)
					{
						RequestButtonSprite.color = Color.white;
					}
					if ((bool)RequestButtonLabel)
					{
						RequestButtonLabel.color = Color.white;
					}
				}
				else
				{
					if ((bool)RequestButtonSprite)
					{
						RequestButtonSprite.color = Color.gray;
					}
					if ((bool)RequestButtonLabel)
					{
						RequestButtonLabel.color = Color.gray;
					}
				}
			});
		}
	}

	private void RefreshProgress()
	{
		// Does nothing unless all six progress widgets were found.
		if (!progressObject || !progressBar || !durationLabel || !descriptionLabel || !descriptionLabel2 || !priceLabel)
		{
			return;
		}
		UnitManager instance = UnitManager.Instance;
		TimeSpan timeLeft = TimeSpan.MinValue;
		// Upgrading takes precedence over brewing, in the same way as in UpdateProgressRoutine and
		// InstaFinishClicked.
		if (instance.IsAnyConsumableBeingUpgraded())
		{
			timeLeft = instance.GetConsumableUpgradeTimeLeft();
			// Adds one to show the level being upgraded to. For a consumable at level 2, {X}
			// becomes 3.
			int consumableLevel = instance.GetConsumableLevel(instance.GetConsumableBeingUpgraded()) + 1;
			descriptionLabel.text = Language.Get("UI_UPGRADING_CONSUMABLE", "Text");
			NGUITools.SetActive(descriptionLabel2.gameObject, state: true);
			descriptionLabel2.text = Language.Get(instance.GetConsumableBeingUpgraded().ToString().ToUpper(), "Text") + " - " + Language.Get("UI_LVL", "Text").Replace("{X}", consumableLevel.ToString());
			float consumableUpgradeInMins = instance.GetUpgradeTimeInMinsToNextLevel(instance.GetConsumableBeingUpgraded());
			float minutesLeft = (float)timeLeft.TotalMinutes;
			float upgradeProgress = 1f;
			if (consumableUpgradeInMins > 0f)
			{
				// For a 60-minute upgrade with 15 minutes left, the fill is 1 - 15/60 = 0.75.
				// Negative time left counts as zero, and a total of zero leaves the bar full.
				upgradeProgress = Mathf.Clamp01(1f - Mathf.Max(minutesLeft, 0f) / consumableUpgradeInMins);
			}
			progressBar.fillAmount = upgradeProgress;
		}
		else if (instance.IsAnyConsumableBeingBrewed())
		{
			timeLeft = instance.GetBrewQueueTimeLeft();
			NGUITools.SetActive(descriptionLabel2.gameObject, state: false);
			descriptionLabel.text = Language.Get("UI_TOTAL_BREWING_TIME", "Text");
			float totalBrewSeconds = instance.TotalBrewInSeconds;
			float secondsLeft = (float)timeLeft.TotalSeconds;
			float brewProgress = 1f;
			if (totalBrewSeconds > 0f)
			{
				// Same ratio in seconds: a 120-second brew queue with 30 seconds left gives 0.75.
				brewProgress = Mathf.Clamp01(1f - Mathf.Max(secondsLeft, 0f) / totalBrewSeconds);
			}
			progressBar.fillAmount = brewProgress;
		}
		else
		{
			// When nothing is running, the duration and price labels keep their last values.
			return;
		}
		durationLabel.text = ToolKit.GetTimeAsString(timeLeft);
		// The price is computed from the remaining time converted to seconds (TotalMinutes × 60).
		int instaFinishPriceFromTime = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME, timeLeft.TotalMinutes * 60);
		if (instaFinishPriceFromTime < 1)
		{
			// A price below one skull is shown as the free text, with a pulsing scale tween on the
			// label.
			priceLabel.text = Language.Get("LEADER_SELECT_FREE", "Text");
			// The TweenScale is added once and reused on the refreshes, every half second, while
			// the price stays below 1.
			TweenScale tweenScale = priceLabel.cachedGameObject.GetComponent<TweenScale>();
			if (tweenScale == null)
			{
				tweenScale = priceLabel.cachedGameObject.AddComponent<TweenScale>();
				tweenScale.from = new Vector3(1f, 1f, 1f);
				tweenScale.to = new Vector3(1.25f, 1.25f, 1.25f);
				tweenScale.duration = 1f;
				tweenScale.style = UITweener.Style.PingPong;
				tweenScale.method = UITweener.Method.BounceOut;
				tweenScale.ResetToBeginning();
				tweenScale.enabled = true;
				tweenScale.PlayForward();
			}
		}
		else
		{
			priceLabel.text = instaFinishPriceFromTime.ToString();
		}
	}

	public void InstaFinishClicked()
	{
		// The sound plays even when nothing is brewing or upgrading.
		AudioManager.sharedInstance.PlaySound("SFX/instant_finish", SoundInterruptType.DontInterrupt, false);
		// Upgrading is checked before brewing, matching the progress display, so if both are
		// running, instant finish completes only the upgrade.
		if (UnitManager.Instance.IsAnyConsumableBeingUpgraded())
		{
			UnitManager.Instance.InstantFinishConsumableUpgrades();
		}
		else if (UnitManager.Instance.IsAnyConsumableBeingBrewed())
		{
			UnitManager.Instance.InstantFinishConsumableBrews();
		}
	}

	public void CancelUpgradeClicked()
	{
		if (!UnitManager.Instance.IsAnyConsumableBeingUpgraded())
		{
			return;
		}
		// Without stats for the next level, no dialog is shown and nothing is cancelled.
		PowerUpStat consumableStatsForNextLevel = UnitManager.Instance.GetConsumableStatsForNextLevel(UnitManager.Instance.GetConsumableBeingUpgraded());
		if (consumableStatsForNextLevel != null)
		{
			// The refund is half the upgrade cost, rounded down. A cost of 1001 refunds 500.
			int refundedRum = Mathf.FloorToInt((float)consumableStatsForNextLevel.upgradeCost * 0.5f);
			// The free space is the storage value minus the rum already held. When the refund
			// exceeds it, a storage warning is appended to the message.
			int freeRumSpace = GameManager.Instance.GetFreeRumSpace() - GameManager.Instance.LocalPlayerRumAmount();
			string text = Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", refundedRum.ToString());
			if (refundedRum > freeRumSpace)
			{
				text = text + "\n\n" + Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");
			}
			GUIManager.Instance.ShowOkDialog(Language.Get("UI_CONFIRM_CANCEL_TITLE", "Text"), text, Language.Get("UI_CONFIRM", "Text"), OnCancelUpgradeConfirmed, null);
		}
	}

	private void OnCancelUpgradeConfirmed(OkDialog dialog)
	{
		// The upgrade is only cancelled after the player confirms the dialog.
		UnitManager.Instance.CancelConsumableUpgrades();
	}

	public void SelectCategory(PowerupCategory category)
	{
		if ((bool)Rudder)
		{
			Rudder.SetActive(active: false);
		}
		// The category is recorded even when no tab exists for it. In that case the method returns
		// without changing the tabs or the spawned panels.
		selectedCategory = category;
		if (!categoryEntries.TryGetValue(category, out var value))
		{
			return;
		}
		foreach (CategoryEntry value2 in categoryEntries.Values)
		{
			if (!(value2.Button == null))
			{
				value2.Button.Selected = value2.Category == category;
			}
		}
		for (int i = 0; i < spawnedPanels.Count; i++)
		{
			// DestroyImmediate removes the old panels at once, so the grid's next reposition does
			// not include them. Plain Destroy would wait until the end of the frame.
			UnityEngine.Object.DestroyImmediate(spawnedPanels[i]);
		}
		spawnedPanels.Clear();
		// In the gang view, showingGang is set by ShowGangCategory instead of being cleared below.
		if (category == PowerupCategory.Gang)
		{
			if ((bool)GangConsumableIndicatorHandler.instance)
			{
				GangConsumableIndicatorHandler.instance.Refresh();
			}
			ShowGangCategory();
			return;
		}
		NGUITools.SetActive(NoGangObject, state: false);
		showingGang = false;
		UnityEngine.Object original = Resources.Load("GUI/Buttons/PowerupButton");
		int num = 0;
		List<PowerupType> consumablesInCategoryInPriorityOrder = UnitManager.Instance.GetConsumablesInCategoryInPriorityOrder(category);
		foreach (PowerupType item in consumablesInCategoryInPriorityOrder)
		{
			// One PowerupButton clone per consumable, in priority order, named with a running
			// index: "Upgrade Panel 0", "Upgrade Panel 1", and so on. Position and scale are reset
			// after parenting to the grid.
			GameObject gameObject = UnityEngine.Object.Instantiate(original, rightGridObject.transform.position, Quaternion.identity) as GameObject;
			gameObject.name = "Upgrade Panel " + num++;
			gameObject.transform.parent = rightGridObject.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			BuyPowerupPanel component = gameObject.GetComponent<BuyPowerupPanel>();
			if ((bool)component)
			{
				component.powerupType = item;
				component.Init();
				component.Refresh();
			}
			spawnedPanels.Add(gameObject);
		}
		if ((bool)rightGrid)
		{
			// Consumable panels use 550-unit rows, while gang slots use 320.
			rightGrid.cellHeight = 550f;
			rightGrid.repositionNow = true;
			StartCoroutine(ResetScrollRoutine());
		}
	}

	/// <summary>
	/// Waits two frames before resetting the scroll position, giving the reposition requested by
	/// SelectCategory time to run first. It then enables the SpringPanel if there is one.
	/// </summary>
	private IEnumerator ResetScrollRoutine()
	{
		if ((bool)rightGrid)
		{
			UIDraggablePanel enclosingDraggablePanel = NGUITools.FindInParents<UIDraggablePanel>(rightGrid.gameObject);
			if ((bool)enclosingDraggablePanel)
			{
				yield return null;
				yield return null;
				enclosingDraggablePanel.ResetPosition();
				SpringPanel component = enclosingDraggablePanel.GetComponent<SpringPanel>();
				if ((bool)component)
				{
					component.enabled = true;
				}
			}
		}
	}

	private void ShowGangCategory()
	{
		// Without NoGangObject, nothing is shown and showingGang keeps its previous value.
		if ((bool)NoGangObject)
		{
			showingGang = true;
			// An empty tribe id means the player has no gang, so the no-gang view replaces the
			// request button and the slots.
			if (string.IsNullOrEmpty(GameManager.Instance.getTribeId()))
			{
				NGUITools.SetActive(NoGangObject, state: true);
				NGUITools.SetActive(RequestDonationButton, state: false);
				return;
			}
			NGUITools.SetActive(RequestDonationButton, state: true);
			NGUITools.SetActive(NoGangObject, state: false);
			PopulateGangConsumables();
		}
	}

	private void PopulateGangConsumables()
	{
		// The this == null test uses Unity's destroyed-object check. The category test keeps slots
		// from being added after the player has switched away from Gang.
		if (this == null || selectedCategory != PowerupCategory.Gang)
		{
			return;
		}
		UnityEngine.Object original = Resources.Load("GUI/Buttons/GangConsumableButton");
		int i = 0;
		using (List<PowerupType>.Enumerator enumerator = UnitManager.Instance.GetGangConsumableTypes().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PowerupType current = enumerator.Current;
				// Each owned unit gets its own slot. Holding 2 of one type and 0 of another gives
				// two item slots.
				int num = UnitManager.Instance.GetConsumableAmount(current);
				i += num;
				for (int j = 0; j < num; j++)
				{
					GangConsumablePanel gangConsumablePanel = CreateGangConsumablePanel(original);
					gangConsumablePanel.ShowItem(current);
				}
			}
		}
		// Pads the slots to three with empty ones. In the example above, one empty slot is added,
		// and none are added once three or more items are owned.
		for (int k = i; k < 3; k++)
		{
			GangConsumablePanel gangConsumablePanel2 = CreateGangConsumablePanel(original);
			gangConsumablePanel2.ShowEmpty();
		}
		if ((bool)rightGrid)
		{
			rightGrid.cellHeight = 320f;
			rightGrid.repositionNow = true;
			UIDraggablePanel uIDraggablePanel = NGUITools.FindInParents<UIDraggablePanel>(rightGrid.gameObject);
			if ((bool)uIDraggablePanel)
			{
				// Here the scroll position is reset right away, without the frame delay of
				// ResetScrollRoutine.
				uIDraggablePanel.ResetPosition();
			}
		}
	}

	private GangConsumablePanel CreateGangConsumablePanel(UnityEngine.Object prefab)
	{
		// Clones the prefab under the right grid and records it in spawnedPanels so it is
		// destroyed on the next category change. Returns the clone's GangConsumablePanel
		// component.
		GameObject panelObject = UnityEngine.Object.Instantiate(prefab, rightGridObject.transform.position, Quaternion.identity) as GameObject;
		panelObject.name = "Gang Consumable";
		panelObject.transform.parent = rightGridObject.transform;
		panelObject.transform.localPosition = Vector3.zero;
		panelObject.transform.localScale = Vector3.one;
		spawnedPanels.Add(panelObject);
		return panelObject.GetComponent<GangConsumablePanel>();
	}

	private void ShowGangTop()
	{
		if ((bool)GangTopObject)
		{
			NGUITools.SetActive(GangTopObject, state: true);
		}
	}

	private void HideGangTop()
	{
		if ((bool)GangTopObject)
		{
			NGUITools.SetActive(GangTopObject, state: false);
		}
	}

	private void OnRequestConsumableReady(bool readyToRequest)
	{
		// The this != null check skips the request if the panel was destroyed before the callback
		// arrived.
		if (this != null && readyToRequest)
		{
			JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
			jSONObject.AddField("tribe", GameManager.Instance.getTribeId());
			// The last donation time is stored locally before the network request is sent.
			GameManager.Instance.LocalPlayerData.SetLastDonationTime(NetworkManager.GetCurrentUTCTime());
			PirateEventCreator.GangConsumableRequest();
			NetworkManager instance = NetworkManager.Instance;
			string url = "/gang_consumable/request/" + GameManager.Instance.GetPlayerId();
			Hashtable hashtable = new Hashtable();
			hashtable.Add("data", jSONObject.Print());
			instance.BeginNetworkRequest(new NetworkRequest(url, hashtable));
			// Selecting Gang again rebuilds the slots and the gang view after the request.
			SelectCategory(PowerupCategory.Gang);
		}
	}
}
