using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of units, cards and consumables, cards and chests, and leaders, each from the control a
/// player touches (a building's ring menu, the HUD, the panels that open from them, all as the
/// resources folder holds them) to what it changes, saved to the server stand-in.
/// </summary>
[Collection("Game")]
public class UnitsCardsLeadersJobsTests : IDisposable
{
	readonly GameWorld world;

	public UnitsCardsLeadersJobsTests(GameWorld world)
	{
		this.world = world;
		// The player is at home once the loading screen is gone (it holds back the HUD's buttons),
		// his HUD whole.
		Assert.True(world.RunUntil(() => world.AtHome() && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn, 30));
		HUDElement.UnlockAll();
	}

	public void Dispose()
	{
		CloseWindows();
		world.Frames(2);
	}

	// ------------------------------------------------------------------ helpers

	/// <summary>Closes the ring menu, whatever in-game window is open, and the guide's tip (by a tap, as a player does).</summary>
	void CloseWindows()
	{
		if (RadialMenu.current != null)
			RadialMenu.current.Close();
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
		if (TutorialsManager.Instance.GuideScreen != null)
		{
			world.Tap(TutorialsManager.Instance.GuideScreen.gameObject);
			Assert.True(world.RunUntil(() => TutorialsManager.Instance.GuideScreen == null, 5));
		}
	}

	/// <summary>A finger taps the building on the island: its ring menu opens.</summary>
	RadialMenu TapBuilding(Building building)
	{
		CloseWindows();
		RtsCamera.instance.JumpTo(building.position, true);
		RtsCamera.instance.ForcedUpdate();
		world.Tap(building.gameObject);
		Assert.True(world.RunUntil(() => RadialMenu.current != null && RadialMenu.current.SelectedBuilding == building, 5));
		return RadialMenu.current;
	}

	/// <summary>
	/// A finger taps the building on the island, then its ring menu's info button: the building's
	/// screen (or its window) opens.
	/// </summary>
	void OpenFromRingMenu(Building building)
	{
		world.Tap(TapBuilding(building).infoButton);
		world.Frames(2);
	}

	/// <summary>The object of the open in-game window (screen) at the given path.</summary>
	static GameObject InWindow(string path)
	{
		return GUIManager.Instance.GetCurrentInGameWindow().transform.Find(path).gameObject;
	}

	/// <summary>The object of the HUD at the given path.</summary>
	static GameObject Hud(string path)
	{
		return HUDPanel.instance.transform.Find(path).gameObject;
	}

	/// <summary>The player's card as the server keeps it.</summary>
	JsonNode ServerCard(eCardName card)
	{
		return world.ServerDoc("player_cards").AsArray().FirstOrDefault(c => (string)c["card"] == card.ToString());
	}

	/// <summary>The player's barracks as the server keeps it.</summary>
	JsonNode ServerBarracks()
	{
		return world.ServerDoc("buildings").AsArray().First(b => (string)b["_id"] == BuildingManager.mainBarracks.Data.Id);
	}

	static int Rum { get { return GameManager.Instance.LocalPlayerRumAmount(); } }
	static int Gold { get { return GameManager.Instance.LocalPlayerGoldAmount(); } }
	static int Skulls { get { return GameManager.Instance.GetSkullAmount(); } }

	/// <summary>The card comes back from a battle with damaged units, as a battle's end reports them.</summary>
	void DamageInBattle(eCardName card, int amount)
	{
		PlayerCard playerCard = CardManager.GetPlayerCardWithName(card);
		UnitTypes unit = ((UnitCardData)CardManager.GetCardDataWithName(card)).GetUnits(playerCard.Level)[0];
		playerCard.AddDamage(unit, amount);
		CardManager.SendDamagedCards();
		Assert.True(world.RunUntil(() => ServerCard(card)?["damage"]?.AsArray().Count > 0, 5));
	}

	/// <summary>The barracks' screen, opened from the barracks' ring menu.</summary>
	ProductionScreen OpenBarracks()
	{
		OpenFromRingMenu(BuildingManager.mainBarracks);
		Assert.Equal(PanelContainer.ContainerID.PRODUCTION_SCREEN, GUIManager.Instance.CurrentInGamePanelID);
		return ProductionScreen.instance;
	}

	/// <summary>The card's button of the barracks' screen, which heals the damaged card on a short tap.</summary>
	static LongPress HealButton(ProductionScreen screen, eCardName card)
	{
		return screen.GetComponentsInChildren<LongPress>().First(b => b.cardName == card);
	}

	/// <summary>The battle deck, opened from the HUD's battle button and the battle menu's deck button.</summary>
	SquadSelectionScreen OpenSquadSelection()
	{
		CloseWindows();
		world.Tap(Hud("Stronghold_Layer/BattleButton"));
		world.Tap(UnityEngine.Object.FindObjectOfType<BattleAhoiMenu>().transform.Find("SquadButton").gameObject);
		Assert.Equal(PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN, GUIManager.Instance.CurrentInGamePanelID);
		return SquadSelectionScreen.instance;
	}

	/// <summary>A finger holds the card until it lifts from the page, moves it onto the target and lets go.</summary>
	void DragCard(ProductItem card, GameObject target)
	{
		Assert.True(UICamera.Press(card.gameObject));
		world.Frames(6);
		UICamera.DragTo(target);
		world.Frames(1);
		UICamera.Release();
		world.Frames(2);
	}

	/// <summary>
	/// The player goes home from the world map (its home button) and the stronghold's buildings
	/// stand again.
	/// </summary>
	void ComeHome()
	{
		Assert.True(world.RunUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.MAP && !GameManager.isLoadingLevel, 20));
		world.Tap(InWindow("Home"));
		Assert.True(world.RunUntil(() => world.AtHome() && BuildingManager.Instance.PlayerBuildingsReceived && BuildingManager.mainBarracks != null
			&& CardManager.CardsLoaded && UnitManager.Instance.IsDataLoadedFromBackend(), 20),
			string.Join("\n", world.Log.TakeLast(20)));
		world.Frames(2);
	}

	/// <summary>
	/// The chests that wait for the player (e.g. a level-up's) are opened from the HUD's chest
	/// button, each card turned by a tap: their cards join the collection.
	/// </summary>
	void OpenWaitingChests()
	{
		world.Frames(2);
		while (ChestManager.GetChestAmount() > 0)
		{
			int chests = ChestManager.GetChestAmount();
			OpenChest();
			Assert.Equal(chests - 1, ChestManager.GetChestAmount());
		}
	}

	/// <summary>The HUD's chest button opens the next chest; taps turn its cards until the panel closes.</summary>
	void OpenChest()
	{
		GameObject button = Hud("Stronghold_Layer/ChestButton");
		Assert.True(world.RunUntil(() => button.activeInHierarchy, 5));
		world.Tap(button);
		RewardPanel panel = RewardPanel.instance;
		Assert.NotNull(panel);
		Assert.True(world.RunUntil(() =>
		{
			if (panel != null)
				world.Tap(panel._button.gameObject);
			return panel == null;
		}, 10));
	}

	/// <summary>The player is given copies of a card (ChestManager.GiveCard, as a building reward) and opens the chest they come in.</summary>
	void GainCards(eCardName card, int amount)
	{
		if (amount <= 0)
			return;
		int before = ChestManager.GetChestAmount();
		ChestManager.GiveCard(card.ToString(), amount);
		Assert.True(world.RunUntil(() => ChestManager.GetChestAmount() > before, 5));
		OpenChest();
	}

	/// <summary>
	/// The player's blacksmith. A new player has none: it is built as a player does, from the
	/// construction menu's attack category, set down, and finished early for skulls on the bar over
	/// it; its first level brings a chest (the card of the server's chest spawns), which is opened.
	/// </summary>
	Building Blacksmith()
	{
		Building smithy = Building.GetBuilding(eBuildingType.BLACKSMITH);
		if (smithy != null)
			return smithy;
		int price = BuildingManager.Instance.GetPriceForLevel(eBuildingType.BLACKSMITH, 1).Get(InGameCurrency.GOLD);
		if (Gold < price)
			GameManager.Instance.AddGold(price - Gold, false);
		BuildingMenu menu = OpenConstructionMenu();
		world.Tap(menu._attack.gameObject);
		ShopItem card = null;
		Assert.True(world.RunUntil(() => (card = menu._buildingListGrid.GetComponentsInChildren<ShopItem>()
			.FirstOrDefault(i => i._buildButton.GetComponent<BuildBuildingButton>()?.buildingType == eBuildingType.BLACKSMITH)) != null, 5));
		world.Tap(card._buildButton);
		Assert.True(world.RunUntil(() => BuildingManager.Instance.IsBuildingBeingMoved(), 5));
		smithy = BuildingManager.Instance.MovedBuildings.Single();
		world.Tap(Hud("Placement/Place"));
		ConstructionBarFinish finish = null;
		Assert.True(world.RunUntil(() => smithy.Upgrading && (finish = UnityEngine.Object.FindObjectsOfType<ConstructionBarFinish>().FirstOrDefault(f => f._building == smithy)) != null, 5));
		GameManager.Instance.SetSkullAmount(Skulls + 100);
		int chests = ChestManager.GetChestAmount();
		world.Tap(finish.gameObject);
		Assert.True(world.RunUntil(() => smithy.Level == 1 && !smithy.Upgrading && ChestManager.GetChestAmount() > chests, 10));
		OpenWaitingChests();
		return smithy;
	}

	/// <summary>The blacksmith's screen, opened from the blacksmith's ring menu.</summary>
	BlacksmithScreen OpenBlacksmith()
	{
		OpenFromRingMenu(Blacksmith());
		Assert.Equal(PanelContainer.ContainerID.BLACKSMITH, GUIManager.Instance.CurrentInGamePanelID);
		return BlacksmithScreen.instance;
	}

	/// <summary>The construction and store window, opened from the HUD's construction button.</summary>
	BuildingMenu OpenConstructionMenu()
	{
		CloseWindows();
		world.Tap(Hud("Stronghold_Layer/ConstructionButton"));
		BuildingMenu menu = null;
		Assert.True(world.RunUntil(() => (menu = UnityEngine.Object.FindObjectOfType<BuildingMenu>()) != null, 5));
		return menu;
	}

	/// <summary>The card of a screen's pages.</summary>
	static ProductItem CardOf(MonoBehaviour screen, eCardName card)
	{
		return screen.GetComponentsInChildren<ProductItem>().First(p => p.cardName == card);
	}

	/// <summary>The card's details window, opened by a tap on the card at the blacksmith.</summary>
	CardDetailsPanel OpenCardDetails(eCardName card)
	{
		world.Tap(CardOf(OpenBlacksmith(), card).gameObject);
		Assert.NotNull(CardDetailsPanel.instance);
		return CardDetailsPanel.instance;
	}

	/// <summary>
	/// The building is upgraded from its ring menu (a tap, and a second to confirm) and finished
	/// early for skulls by the menu's finish button. (While the day's card game is on, a tap on the
	/// mansion opens it: it is closed first.)
	/// </summary>
	void UpgradeAtOnce(Building building)
	{
		int level = building.Level;
		GameManager.Instance.AddGold(10000, false);
		GameManager.Instance.AddRum(10000, false);
		GameManager.Instance.SetSkullAmount(Skulls + 1000);
		CloseWindows();
		if (building is BuildingMansion)
			Gui.CloseCardGame(world);
		RadialMenu menu = TapBuilding(building);
		world.Tap(menu.upgradeButton);
		world.Tap(menu.upgradeButton);
		Assert.True(world.RunUntil(() => building.Upgrading && menu.finishButton.activeSelf, 5));
		world.Tap(menu.finishButton);
		Assert.True(world.RunUntil(() => building.Level == level + 1 && !building.Upgrading, 5));
	}

	/// <summary>The Mad Alchemist's window (its tab of consumables), opened from its ring menu.</summary>
	BuildingMadAlchemist OpenAlchemist()
	{
		Building alchemist = Building.AllInstances.First(b => b.buildingType == eBuildingType.MAD_ALCHEMIST);
		OpenFromRingMenu(alchemist);
		world.Frames(2);
		BuildingMadAlchemist panel = GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<BuildingMadAlchemist>();
		Assert.Equal(alchemist, panel.ParentBuilding);
		return panel;
	}

	/// <summary>The consumable's part of the alchemist's panel.</summary>
	static BuyPowerupPanel ConsumableOf(BuildingMadAlchemist alchemist, PowerupType type)
	{
		return alchemist.GetComponentsInChildren<BuyPowerupPanel>().First(p => p.powerupType == type);
	}

	/// <summary>A dataset table as the server serves it.</summary>
	JsonNode ServerTable(string name)
	{
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
			return JsonNode.Parse(http.GetStringAsync(world.Server.Url + "/" + name).Result);
	}

	/// <summary>The list field of a document the server keeps for the player (empty when there is none yet).</summary>
	JsonArray ServerList(string doc, string field)
	{
		return world.ServerDoc(doc) is JsonObject o && o[field] is JsonArray list ? list : new JsonArray();
	}

	JsonNode ServerPowerup(PowerupType type)
	{
		return ServerList("powerups", "powerups").FirstOrDefault(p => string.Equals((string)p["type"], type.ToString(), StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>The card of the free daily chest in the store's chest category (the construction menu's chest button).</summary>
	ShopItem DailyChest()
	{
		BuildingMenu menu = OpenConstructionMenu();
		world.Tap(menu._chest.gameObject);
		ShopItem card = null;
		Assert.True(world.RunUntil(() => (card = menu._buildingListGrid.GetComponentsInChildren<ShopItem>().FirstOrDefault(i => i.localizationKey == "DAILY_CHEST")) != null, 5));
		return card;
	}

	static readonly UnitTypes[] Leaders = { UnitTypes.LEADER_WALKER_LE_PLANC, UnitTypes.LEADER_CAPTAIN_JACK_BARREL };

	/// <summary>
	/// The leader shop tab of the leaders lounge's window, opened from the lounge's ring menu once
	/// the player's leaders are loaded (a new player's are made and saved first).
	/// </summary>
	LeaderShopLeaderTab OpenLeaderShop()
	{
		Assert.True(world.RunUntil(() => world.ServerDoc("leaders") is JsonObject
			&& LeaderManager.Instance.GetLeaderState(UnitTypes.LEADER_WALKER_LE_PLANC) != BuyStates.COMINGSOON, 10));
		OpenFromRingMenu(Building.GetBuilding(eBuildingType.LEADERS_LOUNGE));
		// The lounge's window opens on the talents (its second tab); the shop is its first.
		world.Tap(InWindow("Tabs/Tab1/Buttons"));
		return GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<LeaderShopLeaderTab>();
	}

	static ChooseLeaderButton LeaderButton(LeaderShopLeaderTab tab, UnitTypes leader)
	{
		return tab.leaderSelectionButtons.First(b => b.leaderType == leader);
	}

	JsonNode ServerLeader(UnitTypes leader)
	{
		return ServerList("leaders", "leaders").FirstOrDefault(l => (string)l["leader"] == leader.ToString());
	}

	/// <summary>A player without a leader picks the starter the leader shop opens on.</summary>
	void ChooseStarterLeader(LeaderShopLeaderTab tab)
	{
		if (LeaderManager.Instance.Leader != UnitTypes.NONE)
			return;
		Assert.True(tab.selectButton.activeSelf);
		world.Tap(tab.selectButton);
		Assert.NotEqual(UnitTypes.NONE, LeaderManager.Instance.Leader);
	}

	/// <summary>The leader talents tab of the open leaders lounge's window.</summary>
	LeaderTalents LeaderTalentsTab()
	{
		world.Tap(InWindow("Tabs/Tab2/Buttons"));
		return GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<LeaderTalents>();
	}

	// ------------------------------------------------------------------ units, cards & consumables

	[Fact]
	public void TrainUnits_ADamagedCardTappedInTheBarracksIsQueuedPaidAndHealedWhenItsTimeIsUp()
	{
		GameManager.Instance.AddRum(1000, false);
		DamageInBattle(eCardName.SQUAD1, 1);
		PlayerCard card = CardManager.GetPlayerCardWithName(eCardName.SQUAD1);
		int price = card.GetHealingPrice().Get(InGameCurrency.RUM);
		Assert.True(price > 0);

		// The barracks' ring menu opens its screen; a short tap on the card queues it.
		LongPress button = HealButton(OpenBarracks(), eCardName.SQUAD1);
		int rum = Rum;
		world.Tap(button.gameObject);

		Building barracks = BuildingManager.mainBarracks;
		Assert.True(barracks.Data.IsTraining(eCardName.SQUAD1));
		Assert.Equal(rum - price, Rum);
		Assert.True(world.RunUntil(() => ServerBarracks()["unit_queue_list"]?.AsArray().Count == 1, 5));
		// The time bar over the barracks shows the time left, with its finish-early button.
		CloseWindows();
		ConstructionBarFinish finish = null;
		Assert.True(world.RunUntil(() => (finish = UnityEngine.Object.FindObjectsOfType<ConstructionBarFinish>().FirstOrDefault(f => f._building == barracks)) != null, 5));
		Assert.NotEqual(string.Empty, finish.transform.parent.GetComponent<ConstructionBar>().Label.text);

		// When its time is up the card is healed, the barracks' queue is empty again and the bar gone.
		Assert.True(world.RunUntil(() => !card.IsDamaged() && ServerCard(eCardName.SQUAD1)["damage"].AsArray().Count == 0
			&& ServerBarracks()["unit_queue_list"] == null, 15));
		Assert.False(barracks.Data.IsTraining());
		world.Frames(2);
		Assert.True(finish == null);

		// A card upgraded at the blacksmith holds its unit a level up, whose rum its healing costs
		// (a clubber's at level 2 is above the least a unit's healing costs); insta-hire ends it.
		eCardName rare = eCardName.SQUAD3;
		if (CardManager.GetPlayerCardLevel(rare) < 2)
		{
			Blacksmith();
			GainCards(rare, CardManager.GetLevelAmountRequirement(rare, 2) - CardManager.GetPlayerCardAmount(rare));
			GameManager.Instance.AddGold(CardManager.GetNextLevelCost(rare).Get(InGameCurrency.GOLD), false);
			world.Tap(OpenCardDetails(rare).upgradeButton);
			Assert.True(world.RunUntil(() => CardUpgradePanel.instance?._confirmButton.gameObject.activeSelf == true, 8));
			world.Tap(CardUpgradePanel.instance._confirmButton.gameObject);
		}
		Assert.Equal(2, CardManager.GetPlayerCardLevel(rare));
		DamageInBattle(rare, 1);
		JsonNode clubber = ServerTable("unitstats")["units"].AsArray().First(u => (string)u["_unit"] == "CLUBBER")["unit_levels"][1];
		float discount = 1 - Building.AllInstances.Where(b => b.buildingType == eBuildingType.BASIC_BARRACKS).Sum(b => b.Level) * 0.005f;
		rum = Rum;
		world.Tap(HealButton(OpenBarracks(), rare).gameObject);
		Assert.Equal(rum - Mathf.CeilToInt((int)clubber["price"]["RUM"] * discount), Rum);
		GameManager.Instance.SetSkullAmount(Skulls + 1000);
		world.Tap(InWindow("InstaHire"));
		Assert.False(CardManager.GetPlayerCardWithName(rare).IsDamaged());
		world.AssertNoExceptions();
	}

	[Fact]
	public void TrainUnits_InstaHireFinishesTheBarracksQueueAtOnce()
	{
		GameManager.Instance.AddRum(1000, false);
		DamageInBattle(eCardName.SQUAD2, 3);
		ProductionScreen screen = OpenBarracks();
		world.Tap(HealButton(screen, eCardName.SQUAD2).gameObject);
		Building barracks = BuildingManager.mainBarracks;
		Assert.True(barracks.Data.IsTraining(eCardName.SQUAD2));

		// The screen's insta-hire button. Past the main tutorials, finishing early costs the
		// skulls of the queue's time left.
		Assert.False(TutorialsManager.Instance.AnyMainTutorialsLeftToDo());
		int price = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME, barracks.Data.GetTotalQueueTimeLeft(false).TotalSeconds);
		Assert.True(price > 0);
		if (Skulls < price)
			GameManager.Instance.SetSkullAmount(price);
		int skulls = Skulls;
		world.Tap(InWindow("InstaHire"));

		Assert.False(barracks.Data.IsTraining());
		Assert.False(CardManager.GetPlayerCardWithName(eCardName.SQUAD2).IsDamaged());
		Assert.Equal(skulls - price, Skulls);
		Assert.True(world.RunUntil(() => ServerCard(eCardName.SQUAD2)["damage"].AsArray().Count == 0
			&& ServerBarracks()["unit_queue_list"] == null && (int)world.ServerDoc("profile")["skulls"] == skulls - price, 5));
		world.AssertNoExceptions();
	}

	[Fact]
	public void BattleDeck_ACardDraggedIntoASlotIsStoredAsTheDeckWhenApplied()
	{
		SquadSelectionScreen screen = OpenSquadSelection();
		SelectionSlot[] slots = SelectionSlots.instance.slots;
		// One barracks opens one unit slot, the alchemist one powerup slot and the lounge one
		// leader slot; the deck's first unit card sits there, and the unit cards fill the page.
		Assert.Equal(new[] { false, true, false, false }, slots.Select(x => x.Locked));
		eCardName first = slots[0].cardName;
		Assert.NotEqual(eCardName.NONE, first);
		world.AssertNoExceptions();
		ProductItem other = ProductItem.allInstances.First(p => p.cardName != first && p.cardName != eCardName.NONE && p.cardType == eCardType.UNIT);

		DragCard(other, slots[0].gameObject);
		Assert.Equal(other.cardName, slots[0].cardName);
		Assert.True(screen.applyButton.activeSelf);

		List<(string, int)> deck = slots.Select((x, i) => (x.cardName.ToString(), i)).Where(x => x.Item1 != "NONE").ToList();
		Assert.Equal((other.cardName.ToString(), 0), deck[0]);
		world.Tap(screen.applyButton);
		Assert.Equal(deck, CardManager.BattleDeck.Select(t => (t.First.ToString(), t.Second)));
		Assert.True(world.RunUntil(() => world.ServerDoc("player_deck").AsArray().Select(c => ((string)c["card"], (int)c["slot"])).SequenceEqual(deck), 5));
		// The map loads for choosing a target; the player comes home again.
		Assert.True(world.RunUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.MAP, 5));
		ComeHome();
		world.AssertNoExceptions();
	}

	[Fact]
	public void BattleDeck_ACardSentBackFromASlotByAnotherCanBeDraggedIntoItAgain()
	{
		OpenSquadSelection();
		SelectionSlot slot = SelectionSlots.instance.slots[0];
		ProductItem first = slot.GetComponentInChildren<ProductItem>();
		Assert.NotNull(first);
		ProductItem other = ProductItem.allInstances.First(p => p.cardName != first.cardName && p.cardName != eCardName.NONE && p.cardType == eCardType.UNIT);

		// The card dropped on the slot sends the slot's card back to the others, from where the
		// player drags it into the slot again.
		DragCard(other, slot.gameObject);
		Assert.Equal(other.cardName, slot.cardName);
		DragCard(first, slot.gameObject);
		Assert.Equal(first.cardName, slot.cardName);
		world.AssertNoExceptions();
	}

	[Fact]
	public void TrainUnits_InstantHealOfTheSquadHealsItsDamagedCardsForTheSkullsItShows()
	{
		SquadSelectionScreen screen = OpenSquadSelection();
		eCardName card = SelectionSlots.instance.slots[0].cardName;
		DamageInBattle(card, 2);
		world.Frames(2);
		// A damaged card in the squad: no battle until it is healed, and the instant heal shows its price.
		Assert.True(screen.instantHeal.activeSelf);
		Assert.False(screen.applyButton.activeSelf);
		int price = int.Parse(screen.instantHealPriceLabel.text);
		Assert.True(price > 0);
		if (Skulls < price)
			GameManager.Instance.SetSkullAmount(price);
		int skulls = Skulls;
		int rum = Rum;

		world.Tap(screen.instantHeal);
		Assert.False(CardManager.GetPlayerCardWithName(card).IsDamaged());
		Assert.Equal(skulls - price, Skulls);
		Assert.Equal(rum, Rum);
		Assert.False(BuildingManager.mainBarracks.Data.IsTraining());
		Assert.True(screen.applyButton.activeSelf);
		Assert.True(world.RunUntil(() => ServerCard(card)["damage"].AsArray().Count == 0
			&& (int)world.ServerDoc("profile")["skulls"] == skulls - price, 5));
		world.AssertNoExceptions();
	}

	[Fact]
	public void UpgradeCard_TheBlacksmithsCardDetailsUpgradeTheCardWithItsCopiesAndPrice()
	{
		// The blacksmith stands (a new one's chest is opened) before the copies are counted.
		Blacksmith();
		eCardName name = eCardName.SQUAD1;
		PlayerCard card = CardManager.GetPlayerCardWithName(name);
		OpenWaitingChests();
		GainCards(name, CardManager.GetNextLevelAmountRequirement(name) - card.Amount);
		PriceData price = CardManager.GetNextLevelCost(name);
		int goldPrice = price.Get(InGameCurrency.GOLD);
		GameManager.Instance.AddGold(goldPrice, false);
		int level = card.Level;
		int copies = card.Amount;
		int required = CardManager.GetNextLevelAmountRequirement(name);
		int gold = Gold;

		// A tap on the card at the blacksmith opens its details window.
		CardDetailsPanel details = OpenCardDetails(name);
		Assert.Equal(copies + "/" + required, details.amountLabel.text);
		Assert.Equal(goldPrice.ToString(), details.upgradePriceLabel.text);
		Assert.True(details.upgradeButton.activeSelf);

		world.Tap(details.upgradeButton);
		Assert.True(world.RunUntil(() => card.Level == level + 1, 5));
		Assert.Equal(copies - required, card.Amount);
		Assert.Equal(gold - goldPrice, Gold);
		JsonNode server = ServerCard(name);
		Assert.Equal(level + 1, (int)server["level"]);
		Assert.Equal(copies - required, (int)server["amount"]);

		// The level-up panel counts the copies down and the stats up, then can be confirmed.
		CardUpgradePanel panel = CardUpgradePanel.instance;
		Assert.NotNull(panel);
		Assert.True(world.RunUntil(() => panel._confirmButton.gameObject.activeSelf, 8));
		world.Tap(panel._confirmButton.gameObject);
		Assert.True(panel == null);
		world.Tap(details.transform.Find("CloseButton").gameObject);
		Assert.True(details == null);
		world.AssertNoExceptions();
	}

	[Fact]
	public void UnitInfo_AUnitCardsDetailsShowItsUnitsStatsAndTheNextLevelsGains()
	{
		eCardName name = eCardName.SQUAD2;
		UnitInfoScreen info = OpenCardDetails(name).GetComponentInChildren<UnitInfoScreen>();
		// The unit of the card, at the level the card holds it.
		UnitCardData data = (UnitCardData)CardManager.GetCardDataWithName(name);
		int cardLevel = CardManager.GetPlayerCardLevel(name);
		UnitTypes unit = data.GetUnits(cardLevel)[0];
		UnitLevelStat current = UnitManager.Instance.GetUnitLevelStats(unit, data.GetUnitLevel(unit, cardLevel));
		UnitLevelStat next = UnitManager.Instance.GetUnitLevelStats(unit, current.level + 1);
		Assert.Equal(UnitManager.Instance.UnitImageTexture(unit), info.unitSprite.spriteName);
		Assert.Equal(current.maxHitpoints.ToString(), info.currentLevelHitpointsAmount.text);
		Assert.Equal(current.damage.ToString(), info.currentLevelDamageAmount.text);
		Assert.True(info.nextLevelBox.gameObject.activeSelf);
		Assert.Equal("+" + (next.maxHitpoints - current.maxHitpoints), info.nextLevelHitpointsAmount.text);
		world.Tap(CardDetailsPanel.instance.transform.Find("CloseButton").gameObject);
		world.AssertNoExceptions();
	}

	[Fact]
	public void Alchemist_AConsumableIsBrewedIntoTheStockAndUpgradedForItsPriceAndTime()
	{
		PowerupType type = PowerupType.Repair;
		GameManager.Instance.AddRum(10000, false);
		BuildingMadAlchemist alchemist = OpenAlchemist();
		world.Tap(alchemist.GetComponentsInChildren<ConsumableSelectionButton>().First(b => b.category == PowerupCategory.Defensive).gameObject);
		BuyPowerupPanel repair = ConsumableOf(alchemist, type);

		// The brew button: the price is paid and the brew queued on the alchemist.
		int count = UnitManager.Instance.GetConsumableAmount(type);
		int price = UnitManager.Instance.GetUnitConsumablePrice(type);
		int rum = Rum;
		world.Tap(repair.transform.Find("Buy/Button").gameObject);
		Assert.Equal(1, UnitManager.Instance.BrewingCount(type));
		Assert.Equal(rum - price, Rum);
		Assert.True(world.RunUntil(() => ServerList("brewing_consumables", "consumables").Count == 1, 5));

		// When its time is up the consumable joins the stock, and the alchemist's effect plays.
		Assert.True(world.RunUntil(() => UnitManager.Instance.GetConsumableAmount(type) == count + 1, 10));
		Assert.NotNull(GameObject.Find("ConsumableFinishedParticle(Clone)"));
		Assert.True(world.RunUntil(() => ServerList("brewing_consumables", "consumables").Count == 0
			&& (int?)ServerPowerup(type)?["count"] == count + 1, 5));

		// The consumable's next level needs the alchemist at that level (and the alchemist's, the
		// mansion): they are upgraded first, and the window opened again.
		int level = UnitManager.Instance.GetConsumableLevel(type);
		Building building = Building.GetBuilding(eBuildingType.MAD_ALCHEMIST);
		if (building.Level <= level)
		{
			CloseWindows();
			Building mansion = Building.GetBuilding(eBuildingType.MANSION);
			if (mansion.Level <= level)
				UpgradeAtOnce(mansion);
			UpgradeAtOnce(building);
			alchemist = OpenAlchemist();
			world.Tap(alchemist.GetComponentsInChildren<ConsumableSelectionButton>().First(b => b.category == PowerupCategory.Defensive).gameObject);
			repair = ConsumableOf(alchemist, type);
		}

		// The upgrade: two taps, the second confirms; the upgrade's price is paid and its timer saved.
		int upgradePrice = UnitManager.Instance.GetConsumableUpgradeCostForNextLevel(type);
		GameObject upgrade = repair.transform.Find("Upgrade/Button").gameObject;
		rum = Rum;
		world.Tap(upgrade);
		Assert.True(repair.InConfirmUpgradeMode);
		world.Tap(upgrade);
		Assert.True(UnitManager.Instance.IsUpgradingConsumable(type));
		Assert.Equal(rum - upgradePrice, Rum);
		Assert.True(world.RunUntil(() => ServerList("consumable_upgrades", "upgrades").Count == 1, 5));

		// The instant finish (two taps) ends it for skulls.
		GameManager.Instance.SetSkullAmount(Skulls + 1000);
		int skulls = Skulls;
		GameObject finish = repair.transform.Find("InstantFinish").gameObject;
		world.Tap(finish);
		world.Tap(finish);
		Assert.False(UnitManager.Instance.IsAnyConsumableBeingUpgraded());
		Assert.Equal(level + 1, UnitManager.Instance.GetConsumableLevel(type));
		Assert.True(Skulls < skulls);
		Assert.True(world.RunUntil(() => (int?)ServerPowerup(type)?["level"] == level + 1
			&& ServerList("consumable_upgrades", "upgrades").Count == 0, 5));
		world.AssertNoExceptions();
	}

	[Fact]
	public void Chest_TheFreeDailyChestIsTakenOnceAndItsCardsTurnOnePerTap()
	{
		// Chests the player got earlier are opened first (into the collection).
		OpenWaitingChests();
		Dictionary<eCardName, int> before = CardManager.PlayersCards.ToDictionary(c => c.Name, c => c.Amount);
		int skulls = Skulls;
		int chests = ChestManager.GetChestAmount();
		Chest chest = null;
		Action<Chest> received = c => chest = c;
		ChestManager.onChestReceived += received;
		// The store's chest category offers the day's chest for free (once the server says it is there).
		ShopItem daily = DailyChest();
		Assert.True(world.RunUntil(() => daily._buildButton.activeSelf && daily._buildButton.GetComponent<BuyPremiumButton>() != null, 5));
		world.Tap(daily._buildButton);
		Assert.True(world.RunUntil(() => ChestManager.GetChestAmount() == chests + 1
			&& (string)world.ServerDoc("profile")["daily_chest_taken"] == DateTime.UtcNow.ToString("yyyy-MM-dd"), 5));
		ChestManager.onChestReceived -= received;
		Assert.Equal(skulls, Skulls);
		world.Tap(daily.GetComponentInParent<BuildingMenu>().transform.Find("CloseButton").gameObject);

		// The HUD's chest button opens the chest in the chest opening panel; each tap turns one card.
		GameObject chestButton = Hud("Stronghold_Layer/ChestButton");
		Assert.True(world.RunUntil(() => chestButton.activeInHierarchy, 5));
		List<Tuple<eCardName, int>> content = chest.cardAmounts.ToList();
		Assert.NotEmpty(content);
		world.Tap(chestButton);
		RewardPanel panel = RewardPanel.instance;
		Assert.NotNull(panel);
		Assert.Equal(PanelContainer.ContainerID.CHEST_OPENING, GUIManager.Instance.CurrentInGamePanelID);
		for (int i = 0; i < content.Count; i++)
		{
			world.Tap(panel._button.gameObject);
			Assert.Equal((content.Count - 1 - i).ToString(), panel._chestCardAmount.text);
			// The card pops in to its idle state.
			Assert.True(world.RunUntil(() => panel._cards.Any(c => c.gameObject.activeSelf && c._animator.GetCurrentAnimatorStateInfo(0).IsName("Chest_Opening_Card_Idle")), 2));
		}
		// The last tap pops the last card out and closes the panel once it has gone; the cards join the collection.
		world.Tap(panel._button.gameObject);
		Assert.True(world.RunUntil(() => panel == null, 5));
		foreach (Tuple<eCardName, int> card in content)
		{
			int had = before.TryGetValue(card.First, out int n) ? n : 0;
			Assert.Equal(had + card.Second, CardManager.GetPlayerCardAmount(card.First));
			Assert.Equal(had + card.Second, (int)ServerCard(card.First)["amount"]);
		}

		// The daily chest is taken for today: the chest category shows the time to the next one in
		// place of its buy button.
		daily = DailyChest();
		Assert.True(world.RunUntil(() => daily._cooldownRemaining.text != string.Empty, 5));
		Assert.False(daily._buildButton.activeSelf);
		Assert.Equal(chests, ChestManager.GetChestAmount());
		world.AssertNoExceptions();
	}

	[Fact]
	public void CardGame_TheDrawsOfTheDayTurnCardsToTheirRewardsAndAreRecorded()
	{
		// The storages have room for a gold or rum reward (other tests may have filled them).
		GameManager.Instance.RemoveGold(Gold);
		GameManager.Instance.RemoveRum(Rum);
		// Today's draws come in at the start: the card indicator over the mansion opens the game;
		// the intro, then the deal, are each moved on by a tap on the overlay; the cards are
		// shuffled. (A game closed earlier in this session is offered again at the next start.)
		DailyCardGame Open(string draws)
		{
			if (UnityEngine.Object.FindObjectOfType<OpenCardGame>() == null)
			{
				GameManager.Instance.Restart();
				Assert.True(world.RunUntil(() => !GameManager.ApplicationIsRestarting && world.AtHome() && GameManager.PlayerLoaded, 60));
			}
			OpenCardGame indicator = null;
			Assert.True(world.RunUntil(() => (indicator = UnityEngine.Object.FindObjectOfType<OpenCardGame>()) != null, 5));
			world.Tap(indicator.gameObject);
			DailyCardGame opened = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<DailyCardGame>();
			Assert.Equal(draws, opened.drawsLabel.text);
			Assert.False(indicator.gameObject.activeSelf);
			Assert.True(world.RunUntil(() => opened.overlay.activeSelf, 5));
			world.Tap(opened.overlay);
			Assert.True(world.RunUntil(() => opened.overlay.activeSelf, 5));
			world.Tap(opened.overlay);
			world.Frames(40);
			return opened;
		}
		Assert.NotEmpty(DailyCardGameParams.CardRewards);
		DailyCardGame game = Open("2");

		// Each draw turns a card to its reward, which the player receives. The game closed after
		// the first draw (back, then the overlay) has the second at the next start, which uses up
		// the day.
		for (int draw = 1; draw <= 2; draw++)
		{
			if (draw == 2)
			{
				world.Back();
				Assert.True(world.RunUntil(() => game.overlay.activeSelf, 5));
				world.Tap(game.overlay);
				Assert.True(world.RunUntil(() => game == null, 5));
				game = Open("1");
			}
			Card card = game.cards[draw];
			int skulls = Skulls, gold = Gold, rum = Rum;
			world.Tap(card.gameObject);
			Assert.True(world.RunUntil(() => card.rewardContainer.activeSelf, 2));
			int value = int.Parse(card.rewardLabel.text);
			Assert.True(value > 0);
			switch (card.rewardImage.spriteName)
			{
				case "skull_icon": Assert.Equal(skulls + value, Skulls); break;
				case "gold_coin_large": Assert.Equal(gold + value, Gold); break;
				case "rum_icon": Assert.Equal(rum + value, Rum); break;
				default: Assert.Fail("reward " + card.rewardImage.spriteName); break;
			}
			Assert.Equal((2 - draw).ToString(), game.drawsLabel.text);
			Assert.True(world.RunUntil(() => (int?)world.ServerDoc("profile")["card_game"]?["used"] == draw, 5));
		}
		// No draw is left: the other cards no longer answer a tap.
		int before = Skulls + Gold + Rum;
		world.Tap(game.cards[5].gameObject);
		Assert.Equal(before, Skulls + Gold + Rum);

		// The close button shows the next draw's countdown; the overlay closes the game.
		world.Tap(game.transform.Find("CloseButton").gameObject);
		Assert.True(world.RunUntil(() => game.overlay.activeSelf, 5));
		world.Tap(game.overlay);
		Assert.True(world.RunUntil(() => game == null, 5));
		Assert.False(GameManager.Instance.IsCardGameAvailable);
		world.AssertNoExceptions();
	}

	[Fact]
	public void LevelUp_EnoughExperienceOpensTheLevelUpChestWithItsRewards()
	{
		int level = GameManager.Instance.GetPlayerLevel();
		int needed = GameManager.Instance.GetXPRequiredForNextLevel() - GameManager.Instance.GetCurrentExperience();
		Assert.True(needed > 0);
		int skulls = Skulls;

		// Experience reaches the next level (from the debug tools' experience button: no job of the
		// game pays a level's worth at once).
		GameObject xp = new GameObject("AddExperience");
		xp.transform.parent = GUIManager.Instance.uiAnchor.transform;
		xp.AddComponent<BoxCollider>();
		xp.AddComponent<AddExperience>().Amount = needed;
		world.Tap(xp);
		UnityEngine.Object.Destroy(xp);
		Assert.True(world.RunUntil(() => LevelUpWindow.instance != null, 5));
		LevelUpWindow window = LevelUpWindow.instance;
		Assert.Equal(level + 1, GameManager.Instance.GetPlayerLevel());
		JsonNode reward = ServerTable("xplevels")["xplevels"].AsArray().First(l => (int)l["xplevel"] == level + 1);
		Assert.Equal((string)reward["rewardgold"].ToString(), window.m_GoldLabel.text);
		Assert.Equal((string)reward["rewardrum"].ToString(), window.m_RumLabel.text);
		Assert.Equal(skulls + (int)reward["rewardskulls"], Skulls);

		// A tap opens the chest: the reward texts and the close button appear; closing ends it.
		GameObject close = window.transform.Find("CloseButton").gameObject;
		Assert.False(close.activeSelf);
		world.Tap(window.gameObject);
		Assert.True(close.activeSelf && window.transform.Find("Container").gameObject.activeSelf);
		world.Tap(close);
		Assert.True(window == null);
		Assert.True(world.RunUntil(() => (int?)world.ServerDoc("profile")["xplevel"] == level + 1, 5));
		world.AssertNoExceptions();
	}

	// ------------------------------------------------------------------ leaders

	[Fact]
	public void Leaders_AStarterIsChosenAnotherUnlockedForSkullsAndTheLeaderSwitched()
	{
		bool newPlayer = LeaderManager.Instance.Leader == UnitTypes.NONE;
		LeaderShopLeaderTab tab = OpenLeaderShop();
		if (newPlayer)
		{
			// The shop opens on the first leader with the starter select button.
			Assert.Equal(UnitTypes.LEADER_WALKER_LE_PLANC, tab.selectedLeader);
			world.Tap(tab.selectButton);
			Assert.Equal(UnitTypes.LEADER_WALKER_LE_PLANC, LeaderManager.Instance.Leader);
			Assert.Equal(BuyStates.BOUGHT, LeaderManager.Instance.GetLeaderState(UnitTypes.LEADER_WALKER_LE_PLANC));
			Assert.Equal(BuyStates.LOCKED, LeaderManager.Instance.GetLeaderState(UnitTypes.LEADER_CAPTAIN_JACK_BARREL));
			Assert.False(tab.selectButton.activeSelf);
		}
		UnitTypes first = LeaderManager.Instance.Leader;
		UnitTypes other = Leaders.First(l => l != first);

		// Another leader is shown; a locked one offers its unlock at its skull price.
		world.Tap(LeaderButton(tab, other).gameObject);
		Assert.Equal(other, tab.selectedLeader);
		if (LeaderManager.Instance.GetLeaderState(other) == BuyStates.LOCKED)
		{
			int price = LeaderManager.Instance.GetLeaderUnlockPrice(other);
			Assert.True(tab.unlockContainer.activeSelf);
			Assert.Equal(price.ToString(), tab.unlockPriceLabel.text);
			if (Skulls < price)
				GameManager.Instance.SetSkullAmount(price);
			int skulls = Skulls;
			world.Tap(tab.unlockButton);
			Assert.Equal(skulls - price, Skulls);
			Assert.Equal(BuyStates.BOUGHT, LeaderManager.Instance.GetLeaderState(other));
			Assert.Equal(other, LeaderManager.Instance.Leader);
			Assert.True(world.RunUntil(() => (string)world.ServerDoc("leaders")["selected_leader"] == other.ToString()
				&& (string)ServerLeader(other)?["lockstate"] == "BOUGHT" && (int)world.ServerDoc("profile")["skulls"] == skulls - price, 5));
		}

		// The first leader is shown again and switched to.
		world.Tap(LeaderButton(tab, first).gameObject);
		Assert.True(tab.switchButton.GetComponent<UIButton>().isEnabled);
		world.Tap(tab.switchButton);
		Assert.Equal(first, LeaderManager.Instance.Leader);
		Assert.False(tab.switchButton.GetComponent<UIButton>().isEnabled);
		Assert.True(world.RunUntil(() => (string)world.ServerDoc("leaders")["selected_leader"] == first.ToString(), 5));
		world.AssertNoExceptions();
	}

	[Fact]
	public void Leaders_TalentPointsArePickedAppliedAndResetForSkulls()
	{
		ChooseStarterLeader(OpenLeaderShop());
		UnitTypes leader = LeaderManager.Instance.Leader;
		int free = LeaderManager.Instance.Leader_Skillpoints - LeaderManager.Instance.GetLeaderUsedSkillpoints();
		Assert.True(free > 0);
		LeaderTalents talents = LeaderTalentsTab();
		Assert.Equal(free.ToString(), talents.talentPointsLeftNumber.text);
		GameObject active = talents.talentButtons[(int)LeaderTalents.LeaderTalentGroup.ACTIVE1].gameObject;
		int points = LeaderManager.Instance.Leader_Points_Active1;

		// A talent tapped takes a point for now; cancel gives it back.
		world.Tap(active);
		Assert.Equal((free - 1).ToString(), talents.talentPointsLeftNumber.text);
		Assert.True(talents.applyButton.activeSelf);
		world.Tap(talents.cancelButton);
		Assert.Equal(free.ToString(), talents.talentPointsLeftNumber.text);
		Assert.Equal(points, LeaderManager.Instance.Leader_Points_Active1);

		// Tapped again and applied: the point is the leader's, saved.
		world.Tap(active);
		world.Tap(talents.applyButton);
		Assert.Equal(points + 1, LeaderManager.Instance.Leader_Points_Active1);
		Assert.False(talents.applyButton.activeSelf);
		Assert.True(world.RunUntil(() => (int?)ServerLeader(leader)?["points_active1"] == points + 1, 5));

		// The reset costs skulls and gives the points back (it changes something once more than
		// the first active's one point is applied: a leader loaded with none takes one more here).
		if (LeaderManager.Instance.GetLeaderUsedSkillpoints() <= 1)
		{
			world.Tap(active);
			world.Tap(talents.applyButton);
		}
		int price = LeaderManager.Instance.GetLeaderResetPrice;
		Assert.Equal(price.ToString(), talents.resetPriceText.text);
		if (Skulls < price)
			GameManager.Instance.SetSkullAmount(price);
		int skulls = Skulls;
		world.Tap(talents.resetPointsButton);
		Assert.Equal(skulls - price, Skulls);
		Assert.Equal(1, LeaderManager.Instance.Leader_Points_Active1);
		Assert.True(world.RunUntil(() => (int?)ServerLeader(leader)?["points_active1"] == 1, 5));
		world.AssertNoExceptions();
	}

	[Fact]
	public void Leaders_AFallenLeaderIsRevivedForTheSkullsItsButtonShows()
	{
		ChooseStarterLeader(OpenLeaderShop());
		UnitTypes leader = LeaderManager.Instance.Leader;
		// The leader falls in battle and waits to respawn.
		LeaderManager.Instance.SetLeaderRespawnTime();
		Assert.True(LeaderManager.Instance.LeaderTimespanToRespawn(leader) > TimeSpan.Zero);

		// The leader shop shows the respawn countdown and the revive button with its price.
		LeaderShopLeaderTab tab = OpenLeaderShop();
		Assert.True(tab.liveBar.container.activeSelf);
		world.Frames(2);
		Assert.NotEqual(string.Empty, tab.liveBar.Label.text);
		ReviveLeaderButton revive = tab.GetComponentInChildren<ReviveLeaderButton>();
		int price = int.Parse(revive.transform.Find("PriceLbl").GetComponent<UILabel>().text);
		if (Skulls < price)
			GameManager.Instance.SetSkullAmount(price);
		int skulls = Skulls;

		world.Tap(revive.gameObject);
		Assert.Equal(skulls - price, Skulls);
		Assert.Equal(TimeSpan.Zero, LeaderManager.Instance.LeaderTimespanToRespawn(leader));
		Assert.False(revive.gameObject.activeSelf);
		world.Frames(2);
		Assert.False(tab.liveBar.container.activeSelf);
		Assert.True(world.RunUntil(() => (int)world.ServerDoc("profile")["skulls"] == skulls - price, 5));
		world.AssertNoExceptions();
	}

	// ------------------------------------------------------------------ rules the jobs rest on

	[Fact]
	public void Rules_HealingIsRefusedForAnUndamagedOrQueuedCardAndForAPriceThatCantBePaid()
	{
		eCardName card = eCardName.SQUAD2;
		Building barracks = BuildingManager.mainBarracks;
		Assert.False(barracks.Data.IsTraining(card));
		ProductionScreen screen = OpenBarracks();
		LongPress button = HealButton(screen, card);

		// An undamaged card is not queued, and nothing is paid.
		Assert.False(CardManager.GetPlayerCardWithName(card).IsDamaged());
		int held = Rum;
		world.Tap(button.gameObject);
		Assert.False(barracks.Data.IsTraining(card));
		Assert.Equal(held, Rum);

		// A damaged card without the rum for its healing is refused, and nothing is paid.
		DamageInBattle(card, 1);
		GameManager.Instance.RemoveRum(Rum);
		Assert.Equal(0, Rum);
		world.Tap(button.gameObject);
		Assert.False(barracks.Data.IsTraining(card));
		// The rum is offered for skulls: declined.
		world.Tap(UnityEngine.Object.FindObjectOfType<UseSkullsDialog>().transform.Find("CloseButton").gameObject);
		Assert.False(GUIManager.Instance.NotEnoughDialogOpen);

		// Paid once, it is queued once: a second tap does not queue or charge it again.
		GameManager.Instance.AddRum(1000, false);
		int rum = Rum;
		int price = CardManager.GetHealingCost(card).Get(InGameCurrency.RUM);
		world.Tap(button.gameObject);
		world.Frames(8);
		world.Tap(button.gameObject);
		Assert.Equal(1, barracks.Data.GetNumUnitsInQueue(card));
		Assert.Equal(rum - price, Rum);
		Assert.True(world.RunUntil(() => !CardManager.GetPlayerCardWithName(card).IsDamaged() && !barracks.Data.IsTraining(), 15));
		world.AssertNoExceptions();
	}

	[Fact]
	public void Rules_ACardUpgradeIsRefusedWithoutItsPriceAndUndoneNothingWhenTheServerRefusesIt()
	{
		Blacksmith();
		eCardName name = eCardName.SQUAD2;
		PlayerCard card = CardManager.GetPlayerCardWithName(name);
		OpenWaitingChests();
		GainCards(name, CardManager.GetNextLevelAmountRequirement(name) - card.Amount);
		int level = card.Level;
		int copies = card.Amount;
		int goldPrice = CardManager.GetNextLevelCost(name).Get(InGameCurrency.GOLD);
		CardDetailsPanel details = OpenCardDetails(name);

		// Without the gold the upgrade is refused before anything is sent.
		GameManager.Instance.RemoveGold(Gold);
		world.Tap(details.upgradeButton);
		world.Frames(10);
		Assert.Equal(level, card.Level);
		Assert.Equal(level, (int)ServerCard(name)["level"]);

		// The server refuses when the copies are gone there (spent from another device): the
		// card keeps its level, copies and the gold. The server's cards are put back after.
		string cardsFile = System.IO.Path.Combine(world.ServerData, "players", world.PlayerId, "player_cards.json");
		string serverCards = System.IO.File.ReadAllText(cardsFile);
		try
		{
			using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
			{
				System.Net.Http.FormUrlEncodedContent form = new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string> { { "data", "{\"card\":\"" + name + "\"}" } });
				Assert.Equal("true", http.PostAsync(world.Server.Url + "/cardsystem/upgrade/" + world.PlayerId, form).Result.Content.ReadAsStringAsync().Result);
			}
			GameManager.Instance.AddGold(goldPrice, false);
			int gold = Gold;
			world.Tap(details.upgradeButton);
			world.Frames(30);
			Assert.Equal(level, card.Level);
			Assert.Equal(copies, card.Amount);
			Assert.Equal(gold, Gold);
			world.Tap(details.transform.Find("CloseButton").gameObject);
			world.AssertNoExceptions();
		}
		finally
		{
			System.IO.File.WriteAllText(cardsFile, serverCards);
		}
	}

	[Fact]
	public void Rules_LeaderUnlockReviveAndTalentResetAreRefusedWithoutTheSkulls()
	{
		LeaderShopLeaderTab tab = OpenLeaderShop();
		ChooseStarterLeader(tab);
		UnitTypes leader = LeaderManager.Instance.Leader;
		int held = Skulls;
		GameManager.Instance.SetSkullAmount(0);

		// Unlock: a locked leader stays locked.
		UnitTypes locked = Leaders.FirstOrDefault(l => LeaderManager.Instance.GetLeaderState(l) == BuyStates.LOCKED);
		if (locked != UnitTypes.NONE && LeaderManager.Instance.GetLeaderUnlockPrice(locked) > 0)
		{
			world.Tap(LeaderButton(tab, locked).gameObject);
			world.Tap(tab.unlockButton);
			Assert.Equal(BuyStates.LOCKED, LeaderManager.Instance.GetLeaderState(locked));
			Assert.Equal(leader, LeaderManager.Instance.Leader);
			world.Tap(LeaderButton(tab, leader).gameObject);
		}

		// Revive: the fallen leader keeps waiting (the shop, opened again, offers the revive).
		LeaderManager.Instance.SetLeaderRespawnTime();
		tab = OpenLeaderShop();
		ReviveLeaderButton revive = tab.GetComponentInChildren<ReviveLeaderButton>();
		world.Frames(2);
		Assert.NotEqual("0", revive.transform.Find("PriceLbl").GetComponent<UILabel>().text);
		world.Tap(revive.gameObject);
		Assert.True(LeaderManager.Instance.LeaderTimespanToRespawn(leader) > TimeSpan.Zero);
		Assert.True(revive.gameObject.activeSelf);

		// Talent reset: the applied points stay. (A reset changes something once more than one
		// point is applied: a leader never reset holds none, one reset holds the first active's.)
		LeaderTalents talents = LeaderTalentsTab();
		int usedBefore = LeaderManager.Instance.GetLeaderUsedSkillpoints();
		if (usedBefore <= 1)
		{
			for (int i = usedBefore; i <= 1; i++)
				world.Tap(talents.talentButtons[(int)LeaderTalents.LeaderTalentGroup.ACTIVE1].gameObject);
			world.Tap(talents.applyButton);
		}
		int used = LeaderManager.Instance.GetLeaderUsedSkillpoints();
		Assert.True(used > 1);
		world.Tap(talents.resetPointsButton);
		Assert.Equal(used, LeaderManager.Instance.GetLeaderUsedSkillpoints());
		Assert.Equal(0, Skulls);
		LeaderManager.Instance.RespawnLeader(leader, 0);
		world.AssertNoExceptions();

		// The points applied here are given back (by a paid reset), and the skulls are as they were.
		if (usedBefore <= 1)
		{
			GameManager.Instance.SetSkullAmount(LeaderManager.Instance.GetLeaderResetPrice);
			world.Tap(talents.resetPointsButton);
			Assert.True(LeaderManager.Instance.GetLeaderUsedSkillpoints() <= 1);
		}
		GameManager.Instance.SetSkullAmount(held);
	}
}
