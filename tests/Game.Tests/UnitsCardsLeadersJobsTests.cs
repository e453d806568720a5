using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of units, cards and consumables, cards and chests, and leaders, each from its handler
/// (a tap on a panel's button as the panel's prefab holds it, or time passing) to what it changes,
/// saved to the server stand-in.
/// </summary>
[Collection("Game")]
public class UnitsCardsLeadersJobsTests : IDisposable
{
	readonly GameWorld world;
	/// <summary>The UI root of the panels a test builds; destroyed after the test.</summary>
	readonly GameObject ui;

	public UnitsCardsLeadersJobsTests(GameWorld world)
	{
		this.world = world;
		Assert.True(world.AtHome());
		ui = new GameObject("TestUI");
		ui.AddComponent<UIRoot>();
	}

	public void Dispose()
	{
		if (inGamePanels != null)
			GUIManager.Instance.ingamepanels = inGamePanels;
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		UnityEngine.Object.Destroy(ui);
		// The game's resource cache forgets the panel prefabs the test gave it.
		if (prefabsGiven)
			ResourceManager.Clear();
		world.Frames(2);
	}

	bool prefabsGiven;
	PanelContainer[] inGamePanels;

	/// <summary>The GUI's in-game panel of the given id is the given prefab, as the Loader scene lists it.</summary>
	void GiveInGamePanel(PanelContainer.ContainerID id, GameObject prefab)
	{
		if (inGamePanels == null)
			inGamePanels = GUIManager.Instance.ingamepanels ?? new PanelContainer[0];
		PanelContainer entry = new PanelContainer { ID = id, panel = prefab.GetComponent<UIPanel>() };
		GUIManager.Instance.ingamepanels = new[] { entry }.Concat(inGamePanels).ToArray();
	}

	/// <summary>
	/// The game loads the panel prefab at path by name (ResourceManager.Load): the test gives it
	/// the prefab as the game holds it. The cache starts afresh, so no earlier load of the path
	/// (or a failed one) stands in its way; it is cleared again after the test.
	/// </summary>
	void GivePrefab(string path, GameObject prefab)
	{
		ResourceManager.Clear();
		ResourceManager.AddObject(path, prefab);
		prefabsGiven = true;
	}

	// ------------------------------------------------------------------ helpers

	/// <summary>A widget of a panel: a child of parent with a collider, so a finger can touch it, and the given components.</summary>
	static GameObject Widget(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.AddComponent<BoxCollider>();
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	static T Add<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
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

	/// <summary>The barracks screen with a card button that heals the card on a short tap.</summary>
	LongPress HealButton(eCardName card)
	{
		GameObject screen = Widget(ui, "ProductionScreen", typeof(ProductionScreen));
		LongPress button = Widget(screen, card.ToString(), typeof(LongPress)).GetComponent<LongPress>();
		button.cardName = card;
		button.productionScreen = screen.GetComponent<ProductionScreen>();
		return button;
	}

	/// <summary>Holds prefab stand-ins of a test: inactive, so what lies under it is cloned but never runs.</summary>
	GameObject Prefabs()
	{
		Transform held = ui.transform.Find("Prefabs");
		if (held != null)
			return held.gameObject;
		GameObject go = new GameObject("Prefabs");
		go.transform.parent = ui.transform;
		go.SetActive(false);
		return go;
	}

	/// <summary>A button of a panel whose click calls the given method, as the panel's prefab wires it.</summary>
	static GameObject Button(GameObject parent, string name, EventDelegate.Callback onClick)
	{
		GameObject go = Widget(parent, name, typeof(UIButton));
		EventDelegate.Add(go.GetComponent<UIButton>().onClick, onClick);
		return go;
	}

	/// <summary>
	/// The squad selection screen as its prefab holds it: the card pages (a grid in a scroll view,
	/// and the card prefab), the slot row (two unit slots, a powerup and a leader slot), the
	/// instant heal and apply buttons. It opens (wakes) once its fields are set.
	/// </summary>
	SquadSelectionScreen OpenSquadSelection()
	{
		GameObject root = new GameObject("SquadSelectionScreen");
		root.SetActive(false);
		root.transform.parent = ui.transform;
		root.AddComponent<UIPanel>();
		SquadSelectionScreen screen = root.AddComponent<SquadSelectionScreen>();
		screen.cardPickupDelay = 0.1f;
		screen.selectionWindow = Add<UIWidget>(root, "Window").gameObject;
		UIScrollView scroll = Add<UIScrollView>(root, "Scroll");
		scroll.gameObject.AddComponent<UIPanel>();
		screen.pageScroll = scroll;
		screen.pageGrid = Add<UIGrid>(scroll.gameObject, "Grid");
		screen.pageGrid.gameObject.AddComponent<UICenterOnChild>();
		screen.cardPrefab = CardPrefab();

		SelectionSlots slots = Add<SelectionSlots>(root, "Slots");
		eCardType[] types = { eCardType.UNIT, eCardType.UNIT, eCardType.POWERUP, eCardType.LEADER };
		slots.slots = types.Select((t, i) =>
		{
			SelectionSlot slot = Widget(slots.gameObject, "Slot" + i, typeof(UIWidget), typeof(SelectionSlot)).GetComponent<SelectionSlot>();
			slot.cardType = t;
			return slot;
		}).ToArray();
		screen.instantHeal = Button(root, "InstantHeal", screen.HealAllCards);
		screen.instantHealPriceLabel = Add<UILabel>(screen.instantHeal, "Price");
		screen.applyButton = Button(root, "Apply", screen.ApplyBattleDeck);
		root.SetActive(true);
		world.Frames(2);
		return screen;
	}

	/// <summary>The card prefab of the card pages: the card with its level badge.</summary>
	GameObject CardPrefab()
	{
		GameObject card = Widget(Prefabs(), "Card", typeof(UIWidget), typeof(ProductItem));
		ProductItem item = card.GetComponent<ProductItem>();
		item.spriteLevel = Add<UISprite>(card, "Level");
		item.goLevel = item.spriteLevel.gameObject;
		item.lblLevel = Add<UILabel>(item.goLevel, "LevelLabel");
		return card;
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

	/// <summary>The player goes home from another level (the return-home button) and the stronghold's buildings stand again.</summary>
	void ComeHome()
	{
		GameObject home = new GameObject("ReturnHomeUI");
		home.AddComponent<UIRoot>();
		world.Tap(Widget(home, "ReturnHome", typeof(ReturnHome)));
		Assert.True(world.RunUntil(() => world.AtHome() && BuildingManager.Instance.PlayerBuildingsReceived && BuildingManager.mainBarracks != null
			&& CardManager.CardsLoaded && UnitManager.Instance.IsDataLoadedFromBackend(), 20),
			string.Join("\n", world.Log.TakeLast(20)));
		UnityEngine.Object.Destroy(home);
		world.Frames(2);
	}

	/// <summary>The GUI's anchor, which the Loader scene gives GUIManager: panels loaded by name go under it.</summary>
	static GameObject UiAnchor()
	{
		if (GUIManager.Instance.uiAnchor == null)
		{
			GameObject anchor = new GameObject("UIAnchor");
			anchor.AddComponent<UIRoot>();
			UnityEngine.Object.DontDestroyOnLoad(anchor);
			GUIManager.Instance.uiAnchor = anchor;
		}
		return GUIManager.Instance.uiAnchor;
	}

	/// <summary>The player is given copies of a card (ChestManager.GiveCard, as a building reward) and opens the chest they come in.</summary>
	/// <summary>
	/// The chests that wait for the player (e.g. a level-up's) are opened: their cards, which the
	/// server counts from the start, are the player's in the game too.
	/// </summary>
	void OpenWaitingChests()
	{
		while (ChestManager.GetChestAmount() > 0)
			ChestManager.GetNextChest().Open();
		world.Frames(2);
	}

	void GainCards(eCardName card, int amount)
	{
		if (amount <= 0)
			return;
		int before = ChestManager.GetChestAmount();
		ChestManager.GiveCard(card.ToString(), amount);
		Assert.True(world.RunUntil(() => ChestManager.GetChestAmount() > before, 5));
		ChestManager.GetNextChest().Open();
		world.Frames(2);
	}

	/// <summary>
	/// The blacksmith screen as its prefab holds it: pages of cards (the page prefab holds a grid)
	/// in a scroll view, and the card prefab.
	/// </summary>
	BlacksmithScreen OpenBlacksmith()
	{
		GameObject root = new GameObject("BlacksmithScreen");
		root.SetActive(false);
		root.transform.parent = ui.transform;
		root.AddComponent<UIPanel>();
		BlacksmithScreen screen = root.AddComponent<BlacksmithScreen>();
		UIScrollView scroll = Add<UIScrollView>(root, "Scroll");
		scroll.gameObject.AddComponent<UIPanel>();
		screen.pageScroll = scroll;
		screen.pageGrid = Add<UIGrid>(scroll.gameObject, "Pages");
		screen.pageGrid.gameObject.AddComponent<UICenterOnChild>();
		GameObject page = new GameObject("Page");
		page.transform.parent = Prefabs().transform;
		Add<UIGrid>(page, "Cards");
		screen.pagePrefab = page;
		screen.cardPrefab = CardPrefab();
		root.SetActive(true);
		world.Frames(2);
		return screen;
	}

	/// <summary>The card of a screen's pages.</summary>
	static ProductItem CardOf(MonoBehaviour screen, eCardName card)
	{
		return screen.GetComponentsInChildren<ProductItem>().First(p => p.cardName == card);
	}

	/// <summary>
	/// The card details window's prefab (the unit info screen of the UNIT_INFO_SCREEN panel): the
	/// card's level and copies, its upgrade price, and the unit's info screen with the unit's
	/// portrait, its current stats and the next level's gains.
	/// </summary>
	void GiveCardDetailsWindow()
	{
		GameObject go = new GameObject("CardDetailsWindow");
		go.transform.parent = Prefabs().transform;
		go.AddComponent<UIPanel>();
		CardDetailsPanel details = go.AddComponent<CardDetailsPanel>();
		details.levelLabel = Add<UILabel>(go, "Level");
		details.amountLabel = Add<UILabel>(go, "Amount");
		details.upgradePriceLabel = Add<UILabel>(go, "Price");
		UnitInfoScreen info = Add<UnitInfoScreen>(go, "UnitInfo");
		info.unitSprite = Add<UISprite>(info.gameObject, "Portrait");
		info.unitLevelLabel = Add<UILabel>(info.gameObject, "UnitLevel");
		info.currentLevelBox = Add<UIWidget>(info.gameObject, "Current");
		info.currentLevelHitpointsAmount = Add<UILabel>(info.currentLevelBox.gameObject, "Hitpoints");
		info.currentLevelDamageAmount = Add<UILabel>(info.currentLevelBox.gameObject, "Damage");
		info.nextLevelBox = Add<UIWidget>(info.gameObject, "Next");
		info.nextLevelHitpointsAmount = Add<UILabel>(info.nextLevelBox.gameObject, "Hitpoints");
		info.nextLevelDamageAmount = Add<UILabel>(info.nextLevelBox.gameObject, "Damage");
		GivePrefab(GUIManager.Instance.GetPanelResourceName(PanelContainer.ContainerID.UNIT_INFO_SCREEN), go);
	}

	/// <summary>
	/// The upgrade panel's prefab: the card with its level and copies bar, the stat row template,
	/// the panel and confirm buttons.
	/// </summary>
	GameObject CardUpgradePanelPrefab()
	{
		GameObject go = new GameObject("CardUpgradePanel");
		go.transform.parent = Prefabs().transform;
		CardUpgradePanel panel = go.AddComponent<CardUpgradePanel>();
		panel._cardIcon = Add<UISprite>(go, "Icon");
		panel._cardFrame = Add<UISprite>(go, "Frame");
		panel._cardName = Add<UILabel>(go, "Name");
		panel._cardLevel = Add<UILabel>(go, "Level");
		panel._cardAmountBar = Add<UIProgressBar>(go, "Amount");
		panel._cardAmountBar.foregroundWidget = Add<UISprite>(panel._cardAmountBar.gameObject, "Fill");
		panel._cardAmountLabel = Add<UILabel>(go, "AmountLabel");
		panel._cardUpgradeArrow = Add<UISprite>(go, "Arrow");
		panel._panelButton = Widget(go, "PanelButton", typeof(UIButton)).GetComponent<UIButton>();
		panel._confirmButton = Widget(go, "Confirm", typeof(UIButton)).GetComponent<UIButton>();
		UpgradeInfo info = Add<UpgradeInfo>(go, "StatRow");
		info._infoName = Add<UILabel>(info.gameObject, "Name");
		info._infoValue = Add<UILabel>(info.gameObject, "Value");
		info._infoBonus = Add<UILabel>(info.gameObject, "Bonus");
		info._infoIcon = Add<UISprite>(info.gameObject, "Icon");
		panel._info = info;
		return go;
	}

	static GameObject Child(GameObject parent, string path)
	{
		GameObject go = parent;
		foreach (string name in path.Split('/'))
		{
			Transform t = go.transform.Find(name);
			if (t == null)
			{
				GameObject c = new GameObject(name);
				c.transform.parent = go.transform;
				t = c.transform;
			}
			go = t.gameObject;
		}
		return go;
	}

	/// <summary>
	/// The Mad Alchemist's window, opened on the building (the building window of the GUI's
	/// in-game panels, whose tab is the alchemist's panel: category tabs on the left, the
	/// consumables of the chosen category on the right, the brewing or upgrading progress on top).
	/// </summary>
	BuildingMadAlchemist OpenAlchemist()
	{
		GameObject window = new GameObject("BuildingWindow");
		window.transform.parent = Prefabs().transform;
		window.AddComponent<UIPanel>();
		window.AddComponent<BuildingPanel>();
		// The window's tab group: the alchemist's panel is its default (second) tab.
		Child(window, "Tabs").AddComponent<UITabGroup>();
		foreach (string name in new[] { "Tab1", "Tab2", "Tab3" })
			Child(window, "Tabs/" + name).AddComponent<UITab>();
		GameObject tab = Child(window, "Tabs/Tab2/Alchemist");
		tab.AddComponent<BuildingMadAlchemist>();
		Child(tab, "Background");
		Child(tab, "Left/Contents/PanelLeft/Grid").AddComponent<UIGrid>();
		foreach (PowerupCategory category in new[] { PowerupCategory.Offensive, PowerupCategory.Defensive })
			Widget(Child(tab, "Left/Contents/PanelLeft/Grid"), category.ToString(), typeof(ConsumableSelectionButton)).GetComponent<ConsumableSelectionButton>().category = category;
		Child(tab, "Right/Contents/PanelRight/Grid").AddComponent<UIGrid>();
		Child(tab, "Top/Label").AddComponent<UILabel>();
		Child(tab, "Top/Progress/Filled_Bar").AddComponent<UISprite>();
		foreach (string label in new[] { "DurationLbl", "Desc_Label", "Desc_Label_2", "InstaFinish/PriceLbl" })
			Child(tab, "Top/Progress/" + label).AddComponent<UILabel>();
		GiveInGamePanel(PanelContainer.ContainerID.BUILDING_INFO_WINDOW, window);
		UiAnchor();

		Building alchemist = Building.AllInstances.First(b => b.buildingType == eBuildingType.MAD_ALCHEMIST);
		Assert.NotNull(alchemist.OpenBuildingPanel());
		world.Frames(3);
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

	/// <summary>
	/// The chest opening panel's prefab (CHEST_OPENING): two card slots that take turns, each with
	/// its animator, the chest's card count, the card's name and rarity, and the button that turns
	/// the next card.
	/// </summary>
	void GiveChestOpeningPanel()
	{
		GameObject go = new GameObject("ChestOpeningPanel");
		go.transform.parent = Prefabs().transform;
		go.AddComponent<UIPanel>();
		RewardPanel panel = go.AddComponent<RewardPanel>();
		panel._cards = new[] { 0, 1 }.Select(i =>
		{
			ChestOpeningCard card = Add<ChestOpeningCard>(go, "Card" + i);
			card.gameObject.AddComponent<Animator>();
			card.gameObject.AddComponent<ChestCardAnimatorController>();
			card._animator = card.GetComponent<Animator>();
			card._cardAmount = Add<UILabel>(card.gameObject, "Amount");
			card._cardLevelAmount = Add<UILabel>(card.gameObject, "LevelAmount");
			return card;
		}).ToArray();
		panel._cardName = Add<UILabel>(go, "CardName");
		panel._cardRarity = Add<UILabel>(go, "CardRarity");
		panel._chestCountObject = Add<UIWidget>(go, "ChestCount").gameObject;
		panel._chestCardAmount = Add<UILabel>(panel._chestCountObject, "Amount");
		panel._button = Widget(go, "Button", typeof(UIButton)).GetComponent<UIButton>();
		GivePrefab(GUIManager.Instance.GetPanelResourceName(PanelContainer.ContainerID.CHEST_OPENING), go);
	}

	/// <summary>
	/// The store's free daily chest row as the construction menu shows it while the chest is
	/// available: a free CARDS row of the "daily" chest with its buy button.
	/// </summary>
	GameObject DailyChestRow()
	{
		GameObject row = new GameObject("DailyChest");
		row.transform.parent = ui.transform;
		ShopItem item = row.AddComponent<ShopItem>();
		StoreData data = GameManager.Instance.StoreDatas[StoreCategory.CARDS].First(d => d.localizationKey == "DAILY_CHEST");
		item.category = StoreCategory.CARDS;
		item.currency = data.currency;
		item.price = data.price;
		item.yield = data.yield;
		item.yieldtype = data.yieldType;
		item.localizationKey = data.localizationKey;
		item.productId = data.productId;
		item.chest = data.chest;
		item._buildButton = Widget(row, "Buy", typeof(BuyPremiumButton));
		return item._buildButton;
	}

	/// <summary>
	/// The daily card game panel's prefab (CARD_GAME): the overlay that moves the game on, the day,
	/// streak and draws labels, and ten cards, each showing its reward's image, amount and duration.
	/// </summary>
	void GiveCardGamePanel()
	{
		GameObject go = new GameObject("DailyCardGameNew");
		go.transform.parent = Prefabs().transform;
		go.AddComponent<UIPanel>();
		DailyCardGame game = go.AddComponent<DailyCardGame>();
		game.overlay = Widget(go, "Overlay");
		game.dayLabel = Add<UILabel>(go, "Day");
		game.streakLabel = Add<UILabel>(go, "Streak");
		game.drawsLabel = Add<UILabel>(go, "Draws");
		game.nextLabel = Add<UILabel>(go, "Next");
		game.slots = new TimelineBarSlot[0];
		game.cards = Enumerable.Range(0, 10).Select(i =>
		{
			Card card = Widget(go, "Card" + i, typeof(Card)).GetComponent<Card>();
			card.parentScreen = game;
			card.rewardContainer = Add<UIWidget>(card.gameObject, "Reward").gameObject;
			card.rewardImage = Add<UISprite>(card.rewardContainer, "Image");
			card.rewardLabel = Add<UILabel>(card.rewardContainer, "Amount");
			card.durationLabel = Add<UILabel>(card.rewardContainer, "Duration");
			return card;
		}).ToArray();
		GivePrefab(GUIManager.Instance.GetPanelResourceName(PanelContainer.ContainerID.CARD_GAME), go);
	}

	/// <summary>
	/// The level-up window's prefab (LEVEL_UP): the chest window that opens on a tap, its close
	/// button and reward texts (hidden until it opens), the level and reward labels.
	/// </summary>
	void GiveLevelUpWindow()
	{
		GameObject go = Widget(Prefabs(), "Level_Up", typeof(UIPanel), typeof(LevelUpWindow));
		LevelUpWindow window = go.GetComponent<LevelUpWindow>();
		Widget(go, "CloseButton").SetActive(false);
		GameObject texts = Child(go, "Container");
		texts.SetActive(false);
		window.m_LevelLabel = Add<UILabel>(texts, "Level");
		window.m_GoldLabel = Add<UILabel>(texts, "Gold");
		window.m_RumLabel = Add<UILabel>(texts, "Rum");
		window.m_SkullLabel = Add<UILabel>(texts, "Skulls");
		GivePrefab(GUIManager.Instance.GetPanelResourceName(PanelContainer.ContainerID.LEVEL_UP), go);
	}

	static readonly UnitTypes[] Leaders = { UnitTypes.LEADER_WALKER_LE_PLANC, UnitTypes.LEADER_CAPTAIN_JACK_BARREL };

	/// <summary>
	/// The leader tab of the leader shop as its prefab holds it: a selection button per leader,
	/// the leader's name, description, level and talents, its respawn bar and revive button, the
	/// unlock (with its price), switch and starter select buttons.
	/// </summary>
	LeaderShopLeaderTab OpenLeaderShop()
	{
		// The player's leaders are loaded (a new player's are made and saved first).
		Assert.True(world.RunUntil(() => world.ServerDoc("leaders") is JsonObject
			&& LeaderManager.Instance.GetLeaderState(UnitTypes.LEADER_WALKER_LE_PLANC) != BuyStates.COMINGSOON, 10));
		world.Frames(2);
		GameObject root = new GameObject("LeaderShop");
		root.SetActive(false);
		root.transform.parent = ui.transform;
		root.AddComponent<UIPanel>();
		UIScrollView text = Add<UIScrollView>(root, "Text");
		GameObject go = Child(root, "LeaderTab");
		LeaderShopLeaderTab tab = go.AddComponent<LeaderShopLeaderTab>();
		tab.unlockContainer = Child(go, "Unlock");
		tab.unlockButton = Widget(tab.unlockContainer, "UnlockButton");
		tab.unlockPriceLabel = Add<UILabel>(tab.unlockContainer, "Price");
		tab.switchButton = Widget(go, "Switch", typeof(UIButton));
		tab.switchBG = Add<UISprite>(tab.switchButton, "Background");
		tab.applyLeaderLabel = Add<UILabel>(tab.switchButton, "Label");
		tab.selectButton = Widget(go, "Select");
		tab.selectLeaderLabel = Add<UILabel>(tab.selectButton, "Label");
		tab.backButton = Widget(go, "Back");
		tab.leaderHeader = Add<UILabel>(go, "Header");
		tab.textScrollView = text;
		tab.leaderDescription = Add<UILabel>(tab.textScrollView.gameObject, "Description");
		tab.leaderSelectionButtons = Leaders.Select(l =>
		{
			ChooseLeaderButton b = Widget(Child(go, "Leaders"), l.ToString(), typeof(UIButton), typeof(ChooseLeaderButton)).GetComponent<ChooseLeaderButton>();
			b.leaderType = l;
			b.leaderTab = tab;
			b.button = b.GetComponent<UIButton>();
			b.highlight = Add<UISprite>(b.gameObject, "Highlight");
			b.background = Add<UISprite>(b.gameObject, "Background");
			b.lockIcon = Add<UISprite>(b.gameObject, "Lock");
			b.text = Add<UILabel>(b.gameObject, "Text");
			return b;
		}).ToArray();
		tab.talentSprites = Enumerable.Range(0, 4).Select(i => Add<UISprite>(Child(go, "Talents"), "TalentIcon" + i)).ToArray();
		tab.talentButtons = Enumerable.Range(0, 4).Select(i => Widget(Child(go, "Talents"), "Talent" + i, typeof(LeaderTooltipButton)).GetComponent<LeaderTooltipButton>()).ToArray();
		tab.xpbar = Add<XPBar>(go, "XPBar");
		tab.talentIND = Add<LeaderTalentIndicator>(go, "TalentPoints");
		tab.liveBar = Add<LeaderRessurectionBar>(go, "RespawnBar");
		tab.liveBar.container = Child(tab.liveBar.gameObject, "Container");
		tab.liveBar.Bar = Add<UISprite>(tab.liveBar.container, "Bar");
		tab.liveBar.Label = Add<UILabel>(tab.liveBar.container, "Time");
		tab.liveBar.LeaderImage = Add<UITexture>(tab.liveBar.gameObject, "Portrait");
		GameObject revive = Widget(tab.liveBar.container, "Revive", typeof(ReviveLeaderButton));
		Add<UILabel>(revive, "PriceLbl");
		revive.SetActive(false);
		revive.SetActive(true);
		root.SetActive(true);
		world.Frames(2);
		return tab;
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

	/// <summary>
	/// The leader talents tab as its prefab holds it: a button per talent (with its tooltip and
	/// points), the points left, the apply and cancel buttons, and the reset button with its price.
	/// </summary>
	LeaderTalents OpenLeaderTalents()
	{
		GameObject root = new GameObject("LeaderTalentsTab");
		root.SetActive(false);
		root.transform.parent = ui.transform;
		LeaderTalents talents = root.AddComponent<LeaderTalents>();
		talents.talentButtons = Enumerable.Range(0, 7).Select(i =>
		{
			SelectLeaderTalent b = Widget(Child(root, "Talents"), "Talent" + i, typeof(SelectLeaderTalent), typeof(LeaderTooltipButton)).GetComponent<SelectLeaderTalent>();
			b.talentCategory = (LeaderTalents.LeaderTalentGroup)i;
			return b;
		}).ToArray();
		talents.talentButtonPoints = talents.talentButtons.Select(b => Add<UILabel>(b.gameObject, "Points")).ToArray();
		talents.talentPointsLeftNumber = Add<UILabel>(root, "PointsLeft");
		talents.resetPriceText = Add<UILabel>(root, "ResetPrice");
		talents.resetPointsElement = Child(root, "Reset");
		talents.resetPointsButton = Widget(talents.resetPointsElement, "ResetButton");
		talents.resetLabel = Add<UILabel>(talents.resetPointsButton, "Label");
		talents.applyButton = Widget(root, "Apply");
		talents.applyLabel = Add<UILabel>(talents.applyButton, "Label");
		talents.cancelButton = Widget(root, "Cancel", typeof(CancelTalentSelection));
		talents.cancelLabel = Add<UILabel>(talents.cancelButton, "Label");
		talents.leaderLabel = Add<UILabel>(root, "Leader");
		talents.xpBar = Add<XPBar>(root, "XPBar");
		root.SetActive(true);
		world.Frames(2);
		return talents;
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

		LongPress button = HealButton(eCardName.SQUAD1);
		int rum = Rum;
		world.Tap(button.gameObject);

		Building barracks = BuildingManager.mainBarracks;
		Assert.True(barracks.Data.IsTraining(eCardName.SQUAD1));
		Assert.Equal(rum - price, Rum);
		Assert.True(world.RunUntil(() => ServerBarracks()["unit_queue_list"]?.AsArray().Count == 1, 5));

		// When its time is up the card is healed, and the barracks' queue is empty again.
		Assert.True(world.RunUntil(() => !card.IsDamaged() && ServerCard(eCardName.SQUAD1)["damage"].AsArray().Count == 0
			&& ServerBarracks()["unit_queue_list"] == null, 15));
		Assert.False(barracks.Data.IsTraining());
		world.AssertNoExceptions();
	}

	[Fact]
	public void TrainUnits_InstaHireFinishesTheBarracksQueueAtOnce()
	{
		GameManager.Instance.AddRum(1000, false);
		DamageInBattle(eCardName.SQUAD2, 3);
		world.Tap(HealButton(eCardName.SQUAD2).gameObject);
		Building barracks = BuildingManager.mainBarracks;
		Assert.True(barracks.Data.IsTraining(eCardName.SQUAD2));

		// The barracks' insta-hire button, as the barracks panel holds it. Past the main
		// tutorials, finishing early costs the skulls of the queue's time left.
		InstaHireUnit instaHire = Widget(ui, "InstaHire", typeof(InstaHireUnit)).GetComponent<InstaHireUnit>();
		instaHire.building = barracks;
		Assert.False(TutorialsManager.Instance.AnyMainTutorialsLeftToDo());
		int price = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME, barracks.Data.GetTotalQueueTimeLeft(false).TotalSeconds);
		Assert.True(price > 0);
		if (Skulls < price)
			GameManager.Instance.SetSkullAmount(price);
		int skulls = Skulls;
		world.Tap(instaHire.gameObject);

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
		// One barracks opens one unit slot, the alchemist's level one powerup slot and the lounge
		// one leader slot; the deck's first unit card sits there, and the unit cards fill the page.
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
		UiAnchor();
		GiveCardDetailsWindow();

		// A tap on the card at the blacksmith opens its details window.
		BlacksmithScreen blacksmith = OpenBlacksmith();
		world.Tap(CardOf(blacksmith, name).gameObject);
		CardDetailsPanel details = CardDetailsPanel.instance;
		Assert.NotNull(details);
		Assert.Equal(copies + "/" + required, details.amountLabel.text);
		Assert.Equal(goldPrice.ToString(), details.upgradePriceLabel.text);
		// The window's upgrade button calls the panel's upgrade.
		details.upgradeButton = Button(details.gameObject, "Upgrade", details.UpgradeClicked);
		details.cardUpgradePanelPrefab = CardUpgradePanelPrefab();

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
		details.CloseClicked();
		world.AssertNoExceptions();
	}

	[Fact]
	public void UnitInfo_AUnitCardsDetailsShowItsUnitsStatsAndTheNextLevelsGains()
	{
		UiAnchor();
		GiveCardDetailsWindow();
		BlacksmithScreen blacksmith = OpenBlacksmith();
		eCardName name = eCardName.SQUAD2;
		world.Tap(CardOf(blacksmith, name).gameObject);

		UnitInfoScreen info = CardDetailsPanel.instance.GetComponentInChildren<UnitInfoScreen>();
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
		CardDetailsPanel.instance.CloseClicked();
		world.AssertNoExceptions();
	}

	[Fact]
	public void Alchemist_AConsumableIsUpgradedThenBrewedAndJoinsTheStockWhenItsTimeIsUp()
	{
		PowerupType type = PowerupType.Repair;
		GameManager.Instance.AddRum(1000, false);
		BuildingMadAlchemist alchemist = OpenAlchemist();
		world.Tap(alchemist.GetComponentsInChildren<ConsumableSelectionButton>().First(b => b.category == PowerupCategory.Defensive).gameObject);
		BuyPowerupPanel repair = ConsumableOf(alchemist, type);

		// A new player's consumable is unlocked by its first upgrade: two taps, the second
		// confirms; the upgrade's price is paid and its timer saved.
		int level = UnitManager.Instance.GetConsumableLevel(type);
		if (level == 0)
		{
			int upgradePrice = UnitManager.Instance.GetConsumableUpgradeCostForNextLevel(type);
			GameObject upgrade = repair.transform.Find("Upgrade/Button").gameObject;
			int rumBefore = Rum;
			world.Tap(upgrade);
			Assert.True(repair.InConfirmUpgradeMode);
			world.Tap(upgrade);
			Assert.True(UnitManager.Instance.IsUpgradingConsumable(type));
			Assert.Equal(rumBefore - upgradePrice, Rum);
			Assert.True(world.RunUntil(() => ServerList("consumable_upgrades", "upgrades").Count == 1, 5));

			// The instant finish (two taps) ends it; free while the main tutorials run.
			GameObject finish = repair.transform.Find("InstantFinish").gameObject;
			world.Tap(finish);
			world.Tap(finish);
			Assert.False(UnitManager.Instance.IsAnyConsumableBeingUpgraded());
			Assert.Equal(1, UnitManager.Instance.GetConsumableLevel(type));
			Assert.True(world.RunUntil(() => (int?)ServerPowerup(type)?["level"] == 1
				&& ServerList("consumable_upgrades", "upgrades").Count == 0, 5));
		}

		// The brew button: the price is paid and the brew queued on the alchemist.
		int count = UnitManager.Instance.GetConsumableAmount(type);
		int price = UnitManager.Instance.GetUnitConsumablePrice(type);
		int rum = Rum;
		world.Tap(repair.transform.Find("Buy/Button").gameObject);
		Assert.Equal(1, UnitManager.Instance.BrewingCount(type));
		Assert.Equal(rum - price, Rum);
		Assert.True(world.RunUntil(() => ServerList("brewing_consumables", "consumables").Count == 1, 5));

		// When its time is up the consumable joins the stock, and the alchemist's effect plays.
		Assert.True(world.RunUntil(() => UnitManager.Instance.GetConsumableAmount(type) == count + 1, 5));
		Assert.NotNull(GameObject.Find("ConsumableFinishedParticle(Clone)"));
		Assert.True(world.RunUntil(() => ServerList("brewing_consumables", "consumables").Count == 0
			&& (int?)ServerPowerup(type)?["count"] == count + 1, 5));
		world.AssertNoExceptions();
	}

	[Fact]
	public void Chest_TheFreeDailyChestIsTakenOnceAndItsCardsTurnOnePerTap()
	{
		// Chests the player got earlier are opened first (into the collection).
		world.Frames(15);
		while (ChestManager.GetChestAmount() > 0)
			ChestManager.GetNextChest().Open();
		Dictionary<eCardName, int> before = CardManager.PlayersCards.ToDictionary(c => c.Name, c => c.Amount);
		int skulls = Skulls;
		int chests = ChestManager.GetChestAmount();
		world.Tap(DailyChestRow());
		Assert.True(world.RunUntil(() => ChestManager.GetChestAmount() == chests + 1
			&& (string)world.ServerDoc("profile")["daily_chest_taken"] == DateTime.UtcNow.ToString("yyyy-MM-dd"), 5));
		Assert.Equal(skulls, Skulls);

		// The chest icon opens the chest in the chest opening panel; each tap turns one card.
		UiAnchor();
		GiveChestOpeningPanel();
		Chest chest = ChestManager.GetNextChest();
		List<Tuple<eCardName, int>> content = chest.dip.ToList();
		Assert.NotEmpty(content);
		chest.Open();
		RewardPanel panel = RewardPanel.instance;
		Assert.NotNull(panel);
		for (int i = 0; i < content.Count; i++)
		{
			world.Tap(panel._button.gameObject);
			Assert.Equal((content.Count - 1 - i).ToString(), panel._chestCardAmount.text);
		}
		// The last tap closes it once the last card has gone; the cards join the collection.
		world.Tap(panel._button.gameObject);
		Assert.True(world.RunUntil(() => panel == null, 5));
		foreach (Tuple<eCardName, int> card in content)
		{
			int had = before.TryGetValue(card.First, out int n) ? n : 0;
			Assert.Equal(had + card.Second, CardManager.GetPlayerCardAmount(card.First));
			Assert.Equal(had + card.Second, (int)ServerCard(card.First)["amount"]);
		}

		// The daily chest is taken for today: the server gives no cards for a second claim.
		world.Tap(DailyChestRow());
		Assert.True(world.RunUntil(() => ChestManager.GetChestAmount() == chests + 1, 5));
		Assert.Empty(ChestManager.GetNextChest().dip);
		foreach (Tuple<eCardName, int> card in content)
			Assert.Equal(CardManager.GetPlayerCardAmount(card.First), (int)ServerCard(card.First)["amount"]);
		world.AssertNoExceptions();
	}

	[Fact]
	public void CardGame_TheDrawsOfTheDayTurnCardsToTheirRewardsAndAreRecorded()
	{
		// The storages have room for a gold or rum reward (other tests may have filled them).
		GameManager.Instance.RemoveGold(Gold);
		GameManager.Instance.RemoveRum(Rum);
		// The mansion asks the server for today's draws; the card indicator opens the game.
		GameManager.Instance.requestCardGame();
		Assert.True(world.RunUntil(() => GameManager.Instance.drawsReceived, 5));
		Assert.NotEmpty(DailyCardGameParams.CardRewards);
		UiAnchor();
		GiveCardGamePanel();
		world.Tap(Widget(ui, "CardIndicator", typeof(OpenCardGame)));
		DailyCardGame game = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<DailyCardGame>();
		Assert.Equal("2", game.drawsLabel.text);

		// The intro, then the deal, each moved on by a tap on the overlay; the cards are shuffled.
		Assert.True(world.RunUntil(() => game.overlay.activeSelf, 5));
		world.Tap(game.overlay);
		Assert.True(world.RunUntil(() => game.overlay.activeSelf, 5));
		world.Tap(game.overlay);
		world.Frames(40);

		// Each draw turns a card to its reward, which the player receives.
		for (int draw = 1; draw <= 2; draw++)
		{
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
		GameObject close = Button(game.gameObject, "Close", game.ShowNextDraw);
		world.Tap(close);
		Assert.True(world.RunUntil(() => game.overlay.activeSelf, 5));
		world.Tap(game.overlay);
		Assert.True(world.RunUntil(() => game == null, 5));
		Assert.False(GameManager.Instance.IsCardGameAvailable);
		world.AssertNoExceptions();
	}

	[Fact]
	public void LevelUp_EnoughExperienceOpensTheLevelUpChestWithItsRewards()
	{
		UiAnchor();
		GiveLevelUpWindow();
		int level = GameManager.Instance.GetPlayerLevel();
		int needed = GameManager.Instance.GetXPRequiredForNextLevel() - GameManager.Instance.GetCurrentExperience();
		Assert.True(needed > 0);
		int skulls = Skulls;

		// Experience (here from the experience button) reaches the next level.
		AddExperience xp = Widget(ui, "AddExperience", typeof(AddExperience)).GetComponent<AddExperience>();
		xp.Amount = needed;
		world.Tap(xp.gameObject);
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
		LeaderTalents talents = OpenLeaderTalents();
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
		LongPress button = HealButton(card);
		ProductionScreen screen = button.productionScreen;

		// An undamaged card is not queued.
		Assert.False(CardManager.GetPlayerCardWithName(card).IsDamaged());
		Assert.False(screen.EnqueueProduct(card));

		// A damaged card without the rum for its healing is refused, and nothing is paid.
		DamageInBattle(card, 1);
		GameManager.Instance.RemoveRum(Rum);
		Assert.Equal(0, Rum);
		world.Tap(button.gameObject);
		Assert.False(barracks.Data.IsTraining(card));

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
		eCardName name = eCardName.SQUAD2;
		PlayerCard card = CardManager.GetPlayerCardWithName(name);
		OpenWaitingChests();
		GainCards(name, CardManager.GetNextLevelAmountRequirement(name) - card.Amount);
		int level = card.Level;
		int copies = card.Amount;
		int goldPrice = CardManager.GetNextLevelCost(name).Get(InGameCurrency.GOLD);
		UiAnchor();
		GiveCardDetailsWindow();
		world.Tap(CardOf(OpenBlacksmith(), name).gameObject);
		CardDetailsPanel details = CardDetailsPanel.instance;
		details.upgradeButton = Button(details.gameObject, "Upgrade", details.UpgradeClicked);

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
			details.CloseClicked();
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

		// Revive: the fallen leader keeps waiting.
		LeaderManager.Instance.SetLeaderRespawnTime();
		tab.liveBar.Refresh(leader);
		ReviveLeaderButton revive = tab.GetComponentInChildren<ReviveLeaderButton>();
		world.Frames(2);
		Assert.NotEqual("0", revive.transform.Find("PriceLbl").GetComponent<UILabel>().text);
		world.Tap(revive.gameObject);
		Assert.True(LeaderManager.Instance.LeaderTimespanToRespawn(leader) > TimeSpan.Zero);
		Assert.True(revive.gameObject.activeSelf);

		// Talent reset: the applied points stay. (A reset changes something once more than one
		// point is applied: a leader never reset holds none, one reset holds the first active's.)
		LeaderTalents talents = OpenLeaderTalents();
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

/// <summary>
/// The chest opening card's animator controller: the card pops in to its idle state when it shows,
/// and the PopOut trigger plays its pop-out state.
/// </summary>
public class ChestCardAnimatorController : MonoBehaviour
{
	void OnEnable()
	{
		GetComponent<Animator>().Play("Chest_Opening_Card_Idle");
	}

	void Update()
	{
		Animator animator = GetComponent<Animator>();
		if (animator.GetBool("PopOut"))
		{
			animator.ResetTrigger("PopOut");
			animator.Play("Chest_Opening_Card_PopOut");
		}
	}
}
