/*
 * Opens the in-game panel set in panelID when this object is clicked, after checks that depend on
 * which panel it is. Most branches either refuse with a localized message and return, or fall
 * through to the plain open at the end of OnClick. The two tournament panels instead send a server
 * parameter request and open only from ReturnBuildingAvailForEventRequest. While that request is
 * pending, _reqID holds its id so repeat clicks start no second request, and the callback sets it
 * back to -1.
 */
using System;
using UnityEngine;

public class ShowInGamePanel : MonoBehaviour
{
	public PanelContainer.ContainerID panelID;

	/// <summary>
	/// -1 means no BRAWL_COMBAT_ENABLED request is pending; any other value is the id returned by
	/// BeginNetworkRequest.
	/// </summary>
	public int _reqID = -1;

	private int _clickCount;

	public int ClickCount
	{
		get
		{
			return this._clickCount;
		}
	}

	private void OnClick()
	{
		if (GUIManager.Instance.loadingSreenIsOn)
		{
			return;
		}
		if (BuildingManager.Instance.IsBuildingBeingMoved())
		{
			return;
		}
		if (HUDElementTooltip.tooltipInstance)
		{
			HUDElementTooltip.tooltipInstance.Deactivate();
		}
		// The event and the count happen before the per-panel checks, so a click that is later
		// refused, or DOLLAR_SHOP which opens nothing here, still counts.
		PirateEventCreator.SendNextStepEvent(this.panelID.ToString());
		this._clickCount++;
		if (this.panelID == PanelContainer.ContainerID.DOLLAR_SHOP)
		{
			return;
		}
		if (this.panelID == PanelContainer.ContainerID.CHAT_WINDOW)
		{
			if (!NetworkManager.ChatEnabled)
			{
				string message = Language.Get("ERROR_DISABLED", "Errors");
				GUIManager.Instance.ShowImportantMessage(message);
				return;
			}
		}
		else if (this.panelID == PanelContainer.ContainerID.BATTLE_MENU)
		{
			// While main tutorials remain, the battle menu opens only when the tutorial allows it,
			// and that open is reported as first-time event 31.
			if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			{
				if (!TutorialsManager.Instance.CanOpenBattleMenu())
				{
					string message = Language.Get("COMPLETE_CURRENT_TASK_FIRST", "Tutorial");
					GUIManager.Instance.ShowImportantMessage(message);
					return;
				}
				PirateEventCreator.FirstTimeExperience(31);
			}
		}
		else if (this.panelID == PanelContainer.ContainerID.RANDOM_PVP_BATTLE)
		{
			// Without a lighthouse the click is ignored with no message.
			if (!BuildingManager.Instance.HasLighthouse())
			{
				return;
			}
			if (!NetworkManager.AttacksEnabled)
			{
				string message = Language.Get("ERROR_DISABLED", "Errors");
				GUIManager.Instance.ShowImportantMessage(message);
				return;
			}
			RaidManager.Instance._attackType = RaidManager.AttackType.REGULAR_PVP_BATTLE;
		}
		else if (this.panelID == PanelContainer.ContainerID.RANDOM_RANKED_BATTLE)
		{
			if (!BuildingManager.Instance.HasLighthouse())
			{
				return;
			}
			// An empty army is refused unless an event is active; the message is shown only when
			// its localized text is not empty.
			if (UnitManager.Instance.GetCurrentPopulation() <= 0 && !GameManager.Instance.eventActive)
			{
				string message = Language.Get("ERROR_NEED_UNITS", "Errors");
				if (message.Length > 0)
				{
					GUIManager.Instance.ShowImportantMessage(message);
				}
				return;
			}
			if (!NetworkManager.AttacksEnabled || !NetworkManager.TournamentsEnabled)
			{
				string message = Language.Get("ERROR_DISABLED", "Errors");
				GUIManager.Instance.ShowImportantMessage(message);
				return;
			}
			RaidManager.Instance._attackType = RaidManager.AttackType.BRAWL_MATCH;
			// The panel opens only in the request callback, and only when the server reports the
			// parameter true.
			if (this._reqID == -1)
			{
				this._reqID = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BRAWL_COMBAT_ENABLED", delegate(string a)
				{
					this.ReturnBuildingAvailForEventRequest(a, PanelContainer.ContainerID.RANDOM_RANKED_BATTLE);
				}, false));
			}
			return;
		}
		else if (this.panelID == PanelContainer.ContainerID.LEAGUE_MENU)
		{
			// When the lighthouse was just built, the brawl indicator is hidden half a second
			// later and the key is deleted so it happens only the first time; Invoke finds
			// HideBrawl by its name, so renaming that method breaks this.
			if (LocalDB.HasKey("lighthouse_just_built"))
			{
				base.Invoke("HideBrawl", 0.5f);
				LocalDB.DeleteKey("lighthouse_just_built");
			}
			// All three outcomes return, so the league menu never reaches the plain open at the
			// end.
			if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo() || !BuildingManager.Instance.HasLighthouse())
			{
				string message = Language.Get("ERROR_NEEDS_LIGHTHOUSE", "Errors");
				GUIManager.Instance.ShowImportantMessage(message);
			}
			else if (NetworkManager.TournamentsEnabled)
			{
				if (this._reqID == -1)
				{
					this._reqID = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BRAWL_COMBAT_ENABLED", delegate(string a)
					{
						this.ReturnBuildingAvailForEventRequest(a, PanelContainer.ContainerID.LEAGUE_MENU);
					}, false));
				}
			}
			else
			{
				string message = Language.Get("ERROR_DISABLED", "Errors");
				GUIManager.Instance.ShowImportantMessage(message);
			}
			return;
		}
		else if (this.panelID == PanelContainer.ContainerID.SPECIAL_SHOP)
		{
			if (!LocalDB.HasKey("special_event_seen"))
			{
				LocalDB.SaveString("special_event_seen", "seen");
			}
			GameManager.Instance._playedSpecialEvent = true;
			GUIManager.Instance.HideSpecialIndicator();
			// Event types below the lounge type get an unavailable dialog instead of the shop.
			if (GameManager.Instance.specialEventType < NetworkManager.loungeEventType())
			{
				string title = Language.Get("NO_AD_AVAILABLE_TITLE", "Events");
				string message = Language.Get("EVENT_UNAVAILABLE", "Events");
				string btnLabel = Language.Get("PURCHASE_BUTTON", "Store");
				GUIManager.Instance.ShowOkDialog(title, message, btnLabel, null, null, 4);
				return;
			}
			// Coming from the radial menu the shop opens without ShowInfo; from anywhere else
			// ShowInfo is called on its SpecialShopWindow.
			if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
			{
				GUIManager.Instance.ShowInGamePanel(this.panelID, true);
			}
			else
			{
				UIPanel uipanel = GUIManager.Instance.ShowInGamePanel(this.panelID, true);
				if (uipanel)
				{
					SpecialShopWindow component = uipanel.GetComponent<SpecialShopWindow>();
					if (component)
					{
						component.ShowInfo();
					}
				}
			}
			return;
		}
		else if (this.panelID == PanelContainer.ContainerID.SOCIAL_HUB)
		{
			// After selecting tab 1, this branch still reaches the plain open below with the same
			// id.
			UIPanel uipanel2 = GUIManager.Instance.ShowInGamePanel(this.panelID, true);
			if (uipanel2)
			{
				MenuWindow component2 = uipanel2.GetComponent<MenuWindow>();
				if (component2)
				{
					component2.SetTabActive(1);
				}
			}
		}
		else if (this.panelID == PanelContainer.ContainerID.SHOW_ME_HOW)
		{
			bool flag = false;
			// Only the first visit sets the FirstLilyOpen flag and starts its step tracking; the
			// panel then opens below.
			flag = !PirateEventCreator.IsFirstTimeEventDone(PirateEventCreator.FirstTimeEvents.FirstLilyOpen);
			if (flag)
			{
				PirateEventCreator.SetFirstTimeEvent(PirateEventCreator.FirstTimeEvents.FirstLilyOpen, true);
				PirateEventCreator.StartNextStepTracking(PirateEventCreator.FirstTimeEvents.FirstLilyOpen, true);
			}
		}
		else if (this.panelID == PanelContainer.ContainerID.GANGSEARCH_SCREEN)
		{
			// Opens the social hub on tab 2 with the search set to gangs, then continues to the
			// plain open below with GANGSEARCH_SCREEN.
			UIPanel uipanel3 = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SOCIAL_HUB, true);
			if (uipanel3)
			{
				MenuWindow component3 = uipanel3.GetComponent<MenuWindow>();
				if (component3)
				{
					component3.SetTabActive(2);
					SearchPanel componentInChildren = uipanel3.GetComponentInChildren<SearchPanel>();
					componentInChildren.SetSearchType(SearchPanel.eSearchType.GANG);
				}
			}
		}
		else if (this.panelID == PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN && base.name.ToLower().Contains("attack"))
		{
			// Reached only for squad selection on objects whose name contains attack in any letter
			// case; other squad selection buttons use the plain open. The revenge target and
			// player name come from a RevengeDataContainer on this object.
			RevengeDataContainer component4 = base.gameObject.GetComponent<RevengeDataContainer>();
			UIPanel panel = GUIManager.Instance.ShowInGamePanel(this.panelID, true);
			SquadSelectionScreen squadSelectionScreen = panel.gameObject.GetComponent<SquadSelectionScreen>();
			if (squadSelectionScreen && squadSelectionScreen.applyButton)
			{
				// Swaps the apply button's UIButton for SquadSelectionRevenge, linked to a new
				// child named attackScript that carries the LoadFriendStronghold loader.
				UnityEngine.Object.Destroy(squadSelectionScreen.applyButton.GetComponent<UIButton>());
				SquadSelectionRevenge squadSelectionRevenge = squadSelectionScreen.applyButton.AddComponent<SquadSelectionRevenge>();
				squadSelectionRevenge.ParentSquadSelectionScreen = squadSelectionScreen;
				GameObject gameObject = new GameObject();
				gameObject.name = "attackScript";
				gameObject.transform.parent = squadSelectionScreen.applyButton.transform;
				squadSelectionRevenge.friendStrongholdParent = gameObject.AddComponent<LoadFriendStronghold>();
				squadSelectionScreen.applyButton.name = "attackButton";
				LoadFriendStronghold loadFriendStronghold = squadSelectionRevenge.friendStrongholdParent;
				if (loadFriendStronghold != null)
				{
					string target = component4.GetTarget();
					loadFriendStronghold.SetData(target, component4.GetPlayerName(), false, "Stronghold_Var_01");
					loadFriendStronghold.SetSource(PirateEventCreator.VisitSource.BattleLog);
					// An invalid target id is logged and the attackScript object holding the
					// loader is destroyed.
					if (!NetworkManager.IsAValidPlayerId(target))
					{
						Debug.LogError(base.name + ": playerId '" + target + "' is not valid object id!");
						UnityEngine.Object.Destroy(loadFriendStronghold.gameObject);
						return;
					}
				}
			}
			return;
		}
		GUIManager.Instance.ShowInGamePanel(this.panelID, true);
	}

	private void ReturnBuildingAvailForEventRequest(string result, PanelContainer.ContainerID inGamePanel)
	{
		// Reads the boolean field value from the BRAWL_COMBAT_ENABLED reply; a missing field is
		// treated as false, which records the event unavailable and shows a returning-soon dialog.
		JSONObject jsonobject = new JSONObject(result, -2, false, false);
		if (jsonobject.HasField("value") && jsonobject["value"].b)
		{
			GameManager.Instance.trainingCampEventAvailable = true;
			GUIManager.Instance.ShowInGamePanel(inGamePanel, true);
		}
		else
		{
			GameManager.Instance.trainingCampEventAvailable = false;
			string title = Language.Get("BUILDING_NOT_AVAILABLE", "Sheet1").ToUpper();
			string description = Language.Get("NOTIFICATION_RETURNING_SOON", "Notifications");
			string btnLabel = Language.Get("NOTIFICATION_ACTION_BUTTON", "Notifications");
			GUIManager.Instance.ShowOkDialog(title, description, btnLabel, null, null, 4);
		}
		// Clearing the id lets the next click start a new request.
		this._reqID = -1;
	}

	private void HideBrawl()
	{
		GUIManager.Instance.HideBrawlIndicator();
	}
}
