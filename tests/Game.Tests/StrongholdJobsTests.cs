using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// The state the stronghold's jobs start from: the player past the tutorial. The level holds its
/// own objects (the camera with its touch input, the ground, land areas, creatures) and the GUI
/// comes from the game's resources.
/// </summary>
static class StrongholdScene
{
	/// <summary>
	/// The player has played the first-time tutorial through, as its end leaves the game: the main
	/// tutorials done and the HUD unlocked.
	/// </summary>
	public static void AfterTutorial()
	{
		TutorialsManager tutorials = TutorialsManager.Instance;
		foreach (TutorialsManager.Tutorial t in new[] { TutorialsManager.Tutorial.FTUE_Narrative, TutorialsManager.Tutorial.FTUE_Storages,
			TutorialsManager.Tutorial.FTUE_FirstAttack, TutorialsManager.Tutorial.FTUE_Tavern, TutorialsManager.Tutorial.FTUE_End })
			tutorials.InsertNewTutorialAsDone(t);
		HUDElement.UnlockAll();
	}
}

/// <summary>
/// The stronghold's building jobs, played through the player stand-in from their handlers (a tap,
/// a frame, time passing) against the game-server stand-in.
/// </summary>
[Collection("Game")]
public class StrongholdJobsTests
{
	readonly GameWorld world;

	public StrongholdJobsTests(GameWorld world)
	{
		this.world = world;
		Assert.True(world.AtHome());
		// The stronghold is ready once its buildings hold their cells of the grid.
		Assert.True(world.RunUntil(() => BlockerManager.Instance.freeAreasInitialized));
	}

	/// <summary>Runs frames until until() holds; fails with the game's exceptions and last log lines otherwise.</summary>
	void Until(Func<bool> until, double seconds = 10, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
	{
		if (!world.RunUntil(until, seconds))
			Assert.Fail("line " + line + ": not reached in " + seconds + " s\n" + string.Join("\n", world.Exceptions) + "\n--- log:\n" + string.Join("\n", world.Log.Where(l => !l.Contains("[DDNA]")).TakeLast(25)));
	}

	/// <summary>The player's buildings as the server keeps them, by id.</summary>
	Dictionary<string, JsonNode> ServerBuildings()
	{
		return world.ServerDoc("buildings").AsArray().ToDictionary(b => (string)b["_id"], b => b);
	}

	/// <summary>Runs frames until the server's copy of the building satisfies holds.</summary>
	bool ServerHas(string id, Func<JsonNode, bool> holds, double seconds = 10)
	{
		return world.RunUntil(() => ServerBuildings().TryGetValue(id, out JsonNode b) && holds(b), seconds);
	}

	/// <summary>The gold and rum the server keeps in the player's buildings.</summary>
	(int gold, int rum) ServerResources()
	{
		JsonArray list = world.ServerDoc("buildings").AsArray();
		return (list.Sum(b => (int)b["goldamount"]), list.Sum(b => (int)b["rumamount"]));
	}

	/// <summary>Gives the player gold (into the storages, as a reward does) until there is at least amount.</summary>
	static void HaveGold(int amount)
	{
		int missing = amount - GameManager.Instance.LocalPlayerGoldAmount();
		if (missing > 0)
			GameManager.Instance.AddGold(missing, false);
		Assert.True(GameManager.Instance.LocalPlayerGoldAmount() >= amount);
	}

	/// <summary>An object of the HUD (its buttons that open the jobs, its placement buttons), by its path under the HUD.</summary>
	static GameObject Hud(string path)
	{
		return HUDPanel.instance.transform.Find(path).gameObject;
	}

	/// <summary>
	/// The build button of the type's card in the construction menu: the HUD's construction button
	/// opens the menu, a tap on the type's category lists its buildings.
	/// </summary>
	GameObject MenuEntry(eBuildingType type)
	{
		CloseWindows();
		world.Tap(Hud("Stronghold_Layer/ConstructionButton"));
		BuildingMenu menu = null;
		Until(() => (menu = UnityEngine.Object.FindObjectOfType<BuildingMenu>()) != null);
		eBuildingShopCategory category = BuildingManager.Instance.GetAllBuildings().Single(b => b.BuildingType == type).BuildingShopCategory;
		world.Tap(menu.GetComponentsInChildren<BuildMenuCategory>().Single(c => c._category == category).gameObject);
		ShopItem card = null;
		Until(() => (card = menu._buildingListGrid.GetComponentsInChildren<ShopItem>()
			.FirstOrDefault(i => i._buildButton.GetComponent<BuildBuildingButton>() is BuildBuildingButton b && b.buildingType == type)) != null);
		return card._buildButton;
	}

	/// <summary>A finger taps the building on the island; its ring menu opens.</summary>
	RadialMenu OpenMenu(Building building)
	{
		CloseWindows();
		// While the day's card game is on, a tap on the mansion opens it: it is played first.
		if (building is BuildingMansion)
			Gui.CloseCardGame(world);
		RtsCamera.instance.JumpTo(building.position, true);
		RtsCamera.instance.ForcedUpdate();
		world.Tap(building.gameObject);
		Until(() => RadialMenu.current != null && RadialMenu.current.SelectedBuilding == building);
		return RadialMenu.current;
	}

	/// <summary>Closes whatever in-game window is open.</summary>
	void CloseWindows()
	{
		if (RadialMenu.current != null)
			RadialMenu.current.Close();
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
	}

	/// <summary>A finger presses on from (a point of the world), moves to to over a few frames and lifts there.</summary>
	void Drag(Vector3 from, Vector3 to)
	{
		PlayerStandIn.PlayerHost.Drag(from, to);
		world.Frames(8);
	}

	/// <summary>A standing building of the type that nothing is being done to; one is built from the construction menu when there is none.</summary>
	Building IdleBuilding(eBuildingType type)
	{
		Building building = Building.GetAllBuildingsByType(type).FirstOrDefault(b => b != null && !b.Destroyed && !b.Upgrading && b.Level > 0);
		if (building != null)
			return building;
		HaveGold(Price(type, 1, InGameCurrency.GOLD));
		world.Tap(MenuEntry(type));
		Until(() => BuildingManager.Instance.IsBuildingBeingMoved());
		building = BuildingManager.Instance.MovedBuildings.Single();
		world.Tap(Hud("Placement/Place"));
		Until(() => building.Level > 0 && !building.Upgrading, 40);
		return building;
	}

	/// <summary>The price of the level in the currency.</summary>
	static int Price(eBuildingType type, int level, InGameCurrency currency)
	{
		int amount;
		BuildingManager.Instance.GetPriceForLevel(type, level, true).TryGetPrice(currency, out amount);
		return amount;
	}

	/// <summary>The building's upgrade is started from its ring menu (a tap, and a second to confirm); the menu stays open.</summary>
	RadialMenu BeginUpgrade(Building building)
	{
		HaveGold(Price(building.buildingType, building.Level + 1, InGameCurrency.GOLD));
		RadialMenu menu = OpenMenu(building);
		world.Tap(menu.upgradeButton);
		world.Tap(menu.upgradeButton);
		Until(() => building.Upgrading && !building.Data.dirty);
		return menu;
	}

	[Fact]
	public void PlaceANewBuildingFromTheConstructionMenu()
	{
		StrongholdScene.AfterTutorial();
		HaveGold(400);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		int towers = Building.GetAllBuildingsByType(eBuildingType.ARCHER_TOWER).Count;
		GameObject entry = MenuEntry(eBuildingType.ARCHER_TOWER);
		ShopItem card = entry.GetComponentInParent<ShopItem>();
		Assert.Equal("400", card.Price.text);
		Assert.Equal(towers + "/" + BuildingManager.Instance.GetMaxAmountOfBuilding(eBuildingType.ARCHER_TOWER), card._amount.text);

		world.Tap(entry);
		Until(() => BuildingManager.Instance.IsBuildingBeingMoved());
		Assert.Null(UnityEngine.Object.FindObjectOfType<BuildingMenu>());
		Building ghost = BuildingManager.Instance.MovedBuildings.Single();
		Assert.Equal(eBuildingType.ARCHER_TOWER, ghost.buildingType);
		Assert.True(ghost.CanPlace());
		Assert.Equal(gold, GameManager.Instance.LocalPlayerGoldAmount());

		world.Tap(Hud("Placement/Place"));
		Until(() => !BuildingManager.Instance.IsBuildingBeingMoved());
		world.AssertNoExceptions();
		Assert.Equal(towers + 1, Building.GetAllBuildingsByType(eBuildingType.ARCHER_TOWER).Count);
		Assert.Equal(gold - 400, GameManager.Instance.LocalPlayerGoldAmount());
		Assert.True(ghost.Upgrading);
		Assert.Equal(0, BuildingManager.Instance.GetAvailableCarpenters());
		Assert.True(ServerHas(ghost.Data.Id, b => (bool)b["upgrading"] && (string)b["building"] == "ARCHER_TOWER"));
		Assert.True(world.RunUntil(() => ServerResources().gold == gold - 400));
		world.Frames(2);
		ConstructionBar bar = GUIManager.Instance.indicatorPanel.transform.parent.GetComponentsInChildren<ConstructionBar>().Single(b => b.GetComponentInChildren<ConstructionBarFinish>()._building == ghost);
		Assert.NotEqual(string.Empty, bar.Label.text);

		// The construction ends by the server clock; the tower stands at level 1.
		Until(() => !ghost.Upgrading);
		Assert.Equal(1, ghost.Level);
		Assert.Equal(1, BuildingManager.Instance.GetAvailableCarpenters());
		Assert.True(ServerHas(ghost.Data.Id, b => !(bool)b["upgrading"] && (int)b["level"] == 1));
		world.AssertNoExceptions();
	}

	[Fact]
	public void PlacingIsCancelledAtNoCostAndRefusedWithoutTheGold()
	{
		StrongholdScene.AfterTutorial();
		HaveGold(400);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		int held = world.ServerDoc("buildings").AsArray().Count;

		// The menu's back button leads from a category's list to the categories.
		GameObject entry = MenuEntry(eBuildingType.ARCHER_TOWER);
		BuildingMenu menu = entry.GetComponentInParent<BuildingMenu>();
		world.Tap(menu._backButton.gameObject);
		Until(() => menu._currentCategory == eBuildingShopCategory.NONE && menu._defense.gameObject.activeSelf);
		Assert.Empty(menu._buildingListGrid.GetComponentsInChildren<ShopItem>());

		world.Tap(MenuEntry(eBuildingType.ARCHER_TOWER));
		Until(() => BuildingManager.Instance.IsBuildingBeingMoved());
		Building ghost = BuildingManager.Instance.MovedBuildings.Single();
		world.Tap(Hud("Placement/Cancel"));
		Until(() => ghost == null);
		Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
		Assert.Equal(gold, GameManager.Instance.LocalPlayerGoldAmount());
		Assert.Equal(held, world.ServerDoc("buildings").AsArray().Count);

		// Without the gold for it, the missing gold is offered for skulls; declined, no building is laid out.
		GameManager.Instance.RemoveGold(gold - 399);
		world.Tap(MenuEntry(eBuildingType.ARCHER_TOWER));
		UseSkullsDialog offer = null;
		Until(() => (offer = UnityEngine.Object.FindObjectOfType<UseSkullsDialog>()) != null);
		Assert.Equal(1, offer.GoldNeeded);
		// Its close button declines it.
		world.Tap(offer.transform.Find("CloseButton").gameObject);
		world.Frames(10);
		Assert.False(GUIManager.Instance.NotEnoughDialogOpen);
		Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());
		Assert.Equal(399, GameManager.Instance.LocalPlayerGoldAmount());
		HaveGold(gold);
		world.AssertNoExceptions();
	}

	[Fact]
	public void TapABuildingForItsRingMenuAndInfoWindow()
	{
		Building mansion = Building.GetBuilding(eBuildingType.MANSION);
		RadialMenu menu = OpenMenu(mansion);
		Assert.Equal(Language.Get("MANSION", "Buildings"), menu.nameLabel.text);
		Assert.Equal(Language.Get("LEVEL_X", "Buildings").Replace("{X}", mansion.Level.ToString()), menu.levelLabel.text);
		Assert.True(menu.moveButton.activeSelf);
		Assert.Equal(Price(eBuildingType.MANSION, mansion.Level + 1, InGameCurrency.GOLD).ToString(), menu.upgradePriceLabel.text.Replace(",", "").Replace(" ", ""));

		world.Tap(menu.infoButton);
		Until(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW);
		world.Frames(2);
		Assert.Null(RadialMenu.current);
		BuildingPanel window = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<BuildingPanel>();
		Assert.Same(mansion, window.ParentBuilding);
		Assert.Same(window.Tab2, window.GetSelectedTab());
		Assert.Same(mansion, BuildingInfoPanel.instance.ParentBuilding);
		Assert.Equal(Language.Get("TAB_INFO", "Buildings"), window.Tab2.Button.GetComponentInChildren<UILabel>().text);
		// The info tab lists the mansion's stats at its level, without the next level's gains.
		BuildingLevel now = BuildingManager.Instance.GetBuildingLevelDataFor(eBuildingType.MANSION, mansion.Level);
		BuildingLevel next = BuildingManager.Instance.GetBuildingLevelDataFor(eBuildingType.MANSION, mansion.Level + 1);
		Transform stats = BuildingInfoPanel.instance.transform.Find("Stats");
		Assert.Equal(new[] { "Hitpoints", "GoldStorage", "RumStorage" }, stats.GetComponentsInChildren<BuildingInfoHitpoints>().Select(r => r.name));
		Assert.Equal(now.hitpoints.ToString(), stats.Find("Hitpoints/LabelCurrent").GetComponent<UILabel>().text);
		Assert.Equal(now.storage1.ToString(), stats.Find("GoldStorage/LabelCurrent").GetComponent<UILabel>().text);
		UILabel gain = stats.Find("Hitpoints/LabelAmount").GetComponent<UILabel>();
		Assert.False(gain.gameObject.activeSelf);

		// The info tab's upgrade button: the first tap asks for confirmation (the rows show the next
		// level's gains), the second upgrades and closes the window.
		int price = Price(eBuildingType.MANSION, mansion.Level + 1, InGameCurrency.GOLD);
		HaveGold(price);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		UpgradeButton upgrade = BuildingInfoPanel.instance.upgradeButton;
		world.Tap(upgrade.gameObject);
		Assert.True(upgrade.RequestConfirmation);
		Assert.True(gain.gameObject.activeSelf);
		Assert.Equal("+" + (next.hitpoints - now.hitpoints) + Language.Get("PER_HOUR", "Buildings").Replace("{X}", ""), gain.text);
		Assert.False(mansion.Upgrading);
		world.Tap(upgrade.gameObject);
		Until(() => mansion.Upgrading && GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE);
		Assert.Equal(gold - price, GameManager.Instance.LocalPlayerGoldAmount());
		mansion.CancelUpgrade();
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheCarpentersWindowListsTheBuildingsByCategoryAndLaysOneOut()
	{
		StrongholdScene.AfterTutorial();
		HaveGold(Price(eBuildingType.ARCHER_TOWER, 1, InGameCurrency.GOLD));
		Building carpenter = Building.GetBuilding(eBuildingType.CARPENTER);
		world.Tap(OpenMenu(carpenter).infoButton);
		BuildBuildingWindow window = null;
		Until(() => (window = UnityEngine.Object.FindObjectOfType<BuildBuildingWindow>()) != null && window.GetSelectedCategory() != eBuildingShopCategory.NONE);
		Assert.Same(carpenter, window.Panel.ParentBuilding);
		Assert.Equal(Language.Get("CONSTRUCTION_MENU", "Buildings").ToUpper(), window.Panel.transform.Find("Title Label").GetComponent<UILabel>().text);
		// A button per category; with the mansion built, production is shown first.
		CategorySelection[] categories = window.GetComponentsInChildren<CategorySelection>();
		Assert.Equal(Enum.GetValues<eBuildingShopCategory>(), categories.Select(c => c.category));
		Assert.Equal(eBuildingShopCategory.PRODUCTION, window.GetSelectedCategory());

		// A tap on a category lists its buildings; a locked one says what opens it and keeps the list.
		world.Tap(categories.Single(c => c.category == eBuildingShopCategory.DEFENSE).gameObject);
		Until(() => window.GetSelectedCategory() == eBuildingShopCategory.DEFENSE);
		BuildBuildingPanel[] rows = window.GetComponentsInChildren<BuildBuildingPanel>();
		Assert.Equal(new[] { eBuildingType.ARCHER_TOWER, eBuildingType.CANNON_TOWER, eBuildingType.WALL_CORNER }, rows.Select(r => r.buildingBase.BuildingType).OrderBy(t => t));
		world.Tap(categories.Single(c => c.category == eBuildingShopCategory.CHEST).gameObject);
		Assert.Equal(eBuildingShopCategory.DEFENSE, window.GetSelectedCategory());
		Assert.Equal(Language.Get("MANSION_LEVEL_NOT_MET_CATEGORY", "Sheet1").Replace("{X}", "1"), UnityEngine.Object.FindObjectOfType<ImportantMessage>().GetComponentInChildren<UILabel>().text);

		// A row's build button, enabled as the player can pay for the building, lays it out in place of the window.
		GameObject build = rows.Single(r => r.buildingBase.BuildingType == eBuildingType.ARCHER_TOWER).transform.Find("Build_Button").gameObject;
		Assert.True(build.GetComponent<UIButton>().enabled);
		world.Tap(build);
		Until(() => BuildingManager.Instance.IsBuildingBeingMoved());
		Assert.Equal(eBuildingType.ARCHER_TOWER, BuildingManager.Instance.MovedBuildings.Single().buildingType);
		Assert.Equal(PanelContainer.ContainerID.NONE, GUIManager.Instance.CurrentInGamePanelID);
		world.Tap(Hud("Placement/Cancel"));
		Until(() => !BuildingManager.Instance.IsBuildingBeingMoved());
		world.AssertNoExceptions();
	}

	[Fact]
	public void UpgradeABuildingFromItsRingMenu()
	{
		Building mansion = Building.GetBuilding(eBuildingType.MANSION);
		int level = mansion.Level;
		int price = Price(eBuildingType.MANSION, level + 1, InGameCurrency.GOLD);
		HaveGold(price);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		RadialMenu menu = OpenMenu(mansion);

		// The first tap asks for confirmation; the second upgrades.
		world.Tap(menu.upgradeButton);
		world.Frames(5);
		Assert.False(mansion.Upgrading);
		Assert.Equal(gold, GameManager.Instance.LocalPlayerGoldAmount());
		world.Tap(menu.upgradeButton);
		Until(() => mansion.Upgrading);
		Assert.Equal(gold - price, GameManager.Instance.LocalPlayerGoldAmount());
		Assert.Equal(level, mansion.Level);
		Assert.Equal(0, BuildingManager.Instance.GetAvailableCarpenters());
		Assert.True(ServerHas(mansion.Data.Id, b => (bool)b["upgrading"] && (int)b["level"] == level));
		Until(() => !menu.upgradeButton.activeSelf && menu.bar.activeSelf);
		Assert.NotEqual(string.Empty, menu.barLabel.text);

		CloseWindows();
		mansion.CancelUpgrade();
		world.AssertNoExceptions();
	}

	[Fact]
	public void FinishAnUpgradeEarlyForSkulls()
	{
		StrongholdScene.AfterTutorial();
		Building mansion = Building.GetBuilding(eBuildingType.MANSION);
		int level = mansion.Level;
		RadialMenu menu = BeginUpgrade(mansion);
		int cost = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME_BUILDING, mansion.GetConstructionTimeLeft().TotalSeconds);
		Assert.True(cost > 0);
		GameManager.Instance.SetSkullAmount(Math.Max(GameManager.Instance.GetSkullAmount(), cost));
		int skulls = GameManager.Instance.GetSkullAmount();

		// The ring menu shows the price the finish takes.
		Until(() => menu.finishButton.activeSelf);
		world.Frames(2);
		Assert.Equal(cost.ToString(), menu.finishButton.transform.Find("PriceLbl").GetComponent<UILabel>().text);
		// Beside it, the video button: the ads never have a video, and the game says so.
		Until(() => menu.adButton.activeSelf);
		world.Tap(menu.adButton);
		OkDialog noAd = null;
		Until(() => (noAd = UnityEngine.Object.FindObjectOfType<OkDialog>()) != null);
		Assert.Equal(Language.Get("NO_AD_AVAILABLE_MESSAGE", "Events"), noAd.textLabel.text);
		world.Tap(noAd.transform.Find("OkButton").gameObject);
		Until(() => UnityEngine.Object.FindObjectOfType<OkDialog>() == null);
		Assert.True(mansion.Upgrading);
		// The device's back key closes the ring menu.
		world.Back();
		Until(() => RadialMenu.current == null);

		// The finish button on the bar over the building.
		Until(() => UnityEngine.Object.FindObjectsOfType<ConstructionBarFinish>().Any(f => f._building == mansion));
		ConstructionBarFinish finish = UnityEngine.Object.FindObjectsOfType<ConstructionBarFinish>().Single(f => f._building == mansion);
		// Short of skulls, nothing is finished or taken.
		GameManager.Instance.SetSkullAmount(cost - 1);
		world.Tap(finish.gameObject);
		Assert.True(mansion.Upgrading);
		Assert.Equal(cost - 1, GameManager.Instance.GetSkullAmount());
		// The offer to buy skulls shows instead; it is closed.
		Assert.NotNull(SceneUi.Dialog<BuySkullsDialog>());
		Wallet.CloseDialogs(world);
		GameManager.Instance.SetSkullAmount(skulls);
		world.Tap(finish.gameObject);
		Until(() => !mansion.Upgrading);
		Assert.Equal(level + 1, mansion.Level);
		Assert.Equal(skulls - cost, GameManager.Instance.GetSkullAmount());
		Assert.True(ServerHas(mansion.Data.Id, b => !(bool)b["upgrading"] && (int)b["level"] == level + 1));
		Assert.True(world.RunUntil(() => (int)world.ServerDoc("profile")["skulls"] == skulls - cost));
		Assert.Equal(1, BuildingManager.Instance.GetAvailableCarpenters());
		world.AssertNoExceptions();
	}

	[Fact]
	public void CancelARunningUpgradeForHalfItsPrice()
	{
		StrongholdScene.AfterTutorial();
		Building mansion = Building.GetBuilding(eBuildingType.MANSION);
		int level = mansion.Level;
		int price = Price(eBuildingType.MANSION, level + 1, InGameCurrency.GOLD);
		RadialMenu menu = BeginUpgrade(mansion);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		Until(() => menu.cancelButton.activeSelf);

		world.Tap(menu.cancelButton);
		OkDialog dialog = null;
		Until(() => (dialog = UnityEngine.Object.FindObjectOfType<OkDialog>()) != null);
		Assert.True(mansion.Upgrading);
		world.Tap(dialog.transform.Find("OkButton").gameObject);
		Until(() => !mansion.Upgrading);
		Assert.Equal(level, mansion.Level);
		Assert.Equal(gold + price / 2, GameManager.Instance.LocalPlayerGoldAmount());
		Assert.Equal(1, BuildingManager.Instance.GetAvailableCarpenters());
		Assert.True(ServerHas(mansion.Data.Id, b => !(bool)b["upgrading"] && (int)b["level"] == level));
		Assert.True(world.RunUntil(() => ServerResources().gold == gold + price / 2));
		CloseWindows();
		world.AssertNoExceptions();
	}

	[Fact]
	public void ABuildWaitsOnTheBusyCarpenterDialogUntilItIsClosed()
	{
		StrongholdScene.AfterTutorial();
		Building mansion = Building.GetBuilding(eBuildingType.MANSION);
		BeginUpgrade(mansion);
		Assert.Equal(0, BuildingManager.Instance.GetAvailableCarpenters());
		HaveGold(400);
		GameObject entry = MenuEntry(eBuildingType.ARCHER_TOWER);

		// Every carpenter is busy: the dialog says so and the build waits for it.
		world.Tap(entry);
		GameObject dialog = null;
		Until(() => (dialog = GUIManager.Instance.uiAnchor.transform.Find("CarpenterDialog(Clone)")?.gameObject) != null);
		Assert.True(GUIManager.Instance.NotEnoughCarpentersDialogOpen);
		world.Tap(dialog.transform.Find("OkButton").gameObject);
		Until(() => dialog == null && !GUIManager.Instance.NotEnoughCarpentersDialogOpen);
		world.Frames(2);
		Assert.False(BuildingManager.Instance.IsBuildingBeingMoved());

		// With the carpenter free again, the same button lays the building out.
		mansion.CancelUpgrade();
		world.Tap(entry);
		Until(() => BuildingManager.Instance.IsBuildingBeingMoved());
		world.Tap(Hud("Placement/Cancel"));
		Until(() => !BuildingManager.Instance.IsBuildingBeingMoved());
		CloseWindows();
		world.AssertNoExceptions();
	}

	[Fact]
	public void RemoveABuildingForHalfItsPrice()
	{
		StrongholdScene.AfterTutorial();
		Building tower = IdleBuilding(eBuildingType.ARCHER_TOWER);
		string id = tower.Data.Id;
		Assert.True(ServerHas(id, b => true));
		int refund = Price(eBuildingType.ARCHER_TOWER, tower.Level, InGameCurrency.GOLD) / 2;
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		RadialMenu menu = OpenMenu(tower);
		Assert.True(menu.destroyButton.activeSelf);

		// The first tap asks for confirmation; the second removes.
		world.Tap(menu.destroyButton);
		world.Frames(3);
		Assert.False(tower == null);
		world.Tap(menu.destroyButton);
		Until(() => tower == null);
		Assert.Equal(gold + refund, GameManager.Instance.LocalPlayerGoldAmount());
		Assert.True(world.RunUntil(() => !ServerBuildings().ContainsKey(id)));
		CloseWindows();
		world.AssertNoExceptions();
	}

	[Fact]
	public void MoveABuildingToAnotherSpot()
	{
		StrongholdScene.AfterTutorial();
		Building storage = IdleBuilding(eBuildingType.GOLD_STORAGE);
		Vector3 from = storage.transform.position;
		float size = storage.cachedCollider.bounds.size.x;
		Vector3 to = new[] { new Vector3(0f, 0f, -6f), new Vector3(-6f, 0f, 0f), new Vector3(6f, 0f, 0f), new Vector3(0f, 0f, 6f), new Vector3(-6f, 0f, -6f) }
			.Select(d => from + d).First(p => BlockerManager.Instance.IsGridFree(BlockerManager.Instance.GetReservedAreaFor(p, size)));
		RadialMenu menu = OpenMenu(storage);

		world.Tap(menu.moveButton);
		Until(() => BuildingManager.Instance.IsBuildingBeingMoved(storage));
		Drag(from + Vector3.up, to);
		Assert.True(ToolKit.SqrDistance2D(storage.transform.position, to) < 1f, "at " + storage.transform.position + " wanted " + to);
		Assert.True(storage.CanPlace());
		world.Tap(Hud("Placement/Place"));
		Until(() => !BuildingManager.Instance.IsBuildingBeingMoved());
		Vector3 placed = storage.transform.position;
		Assert.True(ServerHas(storage.Data.Id, b => Math.Abs((float)b["position"]["x"] - placed.x) < 0.01f && Math.Abs((float)b["position"]["z"] - placed.z) < 0.01f));
		// The new cells are taken, the old ones free again.
		Assert.False(BlockerManager.Instance.IsGridFree(BlockerManager.Instance.GetReservedAreaFor(storage)));
		Assert.True(BlockerManager.Instance.IsGridFree(BlockerManager.Instance.GetReservedAreaFor(from, size)));
		world.AssertNoExceptions();
	}

	/// <summary>The floating icon over the building, once its production shows one.</summary>
	CollectResource Collectible(Building building)
	{
		CollectResource found = null;
		Until(() => (found = UnityEngine.Object.FindObjectsOfType<CollectResource>().FirstOrDefault(c => c.OwnerBuilding == building)) != null, 40);
		return found;
	}

	[Fact]
	public void ABuildingIsSetDownBesideAnotherButNotOnIt()
	{
		StrongholdScene.AfterTutorial();
		Building storage = IdleBuilding(eBuildingType.GOLD_STORAGE);
		Building mansion = Building.GetBuilding(eBuildingType.MANSION);
		GameObject place = Hud("Placement/Place");
		Bounds house = mansion.cachedCollider.bounds;
		Vector3 size = storage.cachedCollider.bounds.size, at = mansion.transform.position;
		Vector3 onIt = at + new Vector3(1.5f, 0f, 1.5f);
		// Edge to edge with the mansion's front, where no other building stands.
		Vector3 beside = new[] { 0f, 1f, -1f, 2f, -2f, 3f, -3f }.Select(dx => new Vector3(at.x + 0.5f + dx, at.y, house.min.z - size.z / 2))
			.First(p => !Building.AllInstances.Any(b => b != storage && b != mansion && b.cachedCollider.bounds.Intersects(new Bounds(p + Vector3.up, size * 0.9f))));
		RadialMenu menu = OpenMenu(storage);
		world.Tap(menu.moveButton);
		Until(() => BuildingManager.Instance.IsBuildingBeingMoved(storage));

		Drag(storage.transform.position + Vector3.up, onIt);
		Assert.False(storage.CanPlace());
		Assert.Contains(mansion, storage.buildingBlockers);
		Assert.False(place.activeInHierarchy);

		// Beside the mansion is free ground (the finger takes the storage where the mansion is not
		// under it).
		Drag(storage.transform.position + Vector3.one, beside + new Vector3(1f, 0f, 1f));
		Assert.True(ToolKit.SqrDistance2D(storage.transform.position, beside) < 0.01f, "at " + storage.transform.position + " wanted " + beside);
		Assert.True(storage.CanPlace());
		Assert.True(place.activeInHierarchy);
		world.Tap(place);
		Until(() => !BuildingManager.Instance.IsBuildingBeingMoved());
		Assert.False(storage.cachedCollider.bounds.Intersects(new Bounds(house.center, house.size - new Vector3(0.01f, 0.01f, 0.01f))));
		Assert.True(ServerHas(storage.Data.Id, b => Math.Abs((float)b["position"]["z"] - beside.z) < 0.01f));
		world.AssertNoExceptions();
	}

	[Fact]
	public void CollectRumFromTheDistillery()
	{
		StrongholdScene.AfterTutorial();
		Building distillery = Building.GetBuilding(eBuildingType.DISTILLERY);
		CollectResource icon = Collectible(distillery);
		// The distillery has made what its time gave it (a job that held it, such as an upgrade, has
		// ended); the storages have room for it (other tests may have filled them).
		Until(() => (NetworkManager.GetCurrentUTCTime() - distillery.Data.ItemGenNextTime).TotalSeconds < 1);
		GameManager.Instance.RemoveRum(GameManager.Instance.LocalPlayerRumAmount());
		int rum = GameManager.Instance.LocalPlayerRumAmount();
		int stored = (int)distillery.Data.ItemAmount;
		Assert.True(stored > 0 && rum + stored <= GameManager.Instance.GetFreeRumSpace());

		world.Tap(icon.gameObject);
		Until(() => icon == null);
		int collected = GameManager.Instance.LocalPlayerRumAmount() - rum;
		Assert.InRange(collected, stored, stored + 5);
		Assert.True(distillery.Data.ItemAmount < 5f);
		// The server keeps the storages as they stand (rum that comes in meanwhile included).
		Assert.True(world.RunUntil(() => ServerResources().rum == GameManager.Instance.LocalPlayerRumAmount()));
		Assert.True(ServerHas(distillery.Data.Id, b => (float)b["item_amount"] < 5f));
		world.AssertNoExceptions();
	}

	[Fact]
	public void RumIsNotCollectedIntoFullStorages()
	{
		StrongholdScene.AfterTutorial();
		Building distillery = Building.GetBuilding(eBuildingType.DISTILLERY);
		CollectResource icon = Collectible(distillery);
		// The storages have room for it (other tests may have filled them).
		GameManager.Instance.RemoveRum(GameManager.Instance.LocalPlayerRumAmount());
		int rum = GameManager.Instance.LocalPlayerRumAmount();
		int room = GameManager.Instance.GetFreeRumSpace() - rum;
		GameManager.Instance.AddRum(room, false);
		Assert.True(BuildingManager.Instance.AreRumStoragesFull());
		float stored = distillery.Data.ItemAmount;

		world.Tap(icon.gameObject);
		world.Frames(3);
		Assert.False(icon == null);
		Assert.True(distillery.Data.ItemAmount >= stored);
		Assert.Equal(rum + room, GameManager.Instance.LocalPlayerRumAmount());
		GameManager.Instance.RemoveRum(room);
		world.AssertNoExceptions();
	}

	[Fact]
	public void ProductionRunsByTheServerClockUpToTheLevelsStorage()
	{
		StrongholdScene.AfterTutorial();
		Building distillery = Building.GetBuilding(eBuildingType.DISTILLERY);
		BuildingLevel level = BuildingManager.Instance.GetBuildingLevelDataFor(eBuildingType.DISTILLERY, distillery.Level);
		Assert.Equal(level.itemStorageAmount, distillery.Data.ItemStorageSpace);
		float perSecond = level.resourceProductionspeed / 3600f;
		// Emptied through its collect icon, into storages with room.
		GameManager.Instance.RemoveRum(GameManager.Instance.LocalPlayerRumAmount());
		world.Tap(Collectible(distillery).gameObject);
		Until(() => distillery.Data.ItemAmount < 5f);
		float before = distillery.Data.ItemAmount;
		DateTime start = NetworkManager.GetCurrentUTCTime();
		world.Frames(60);
		double seconds = (NetworkManager.GetCurrentUTCTime() - start).TotalSeconds;
		Assert.InRange(distillery.Data.ItemAmount - before, perSecond * (seconds - 1.5), perSecond * (seconds + 1.5));

		// It stops at the storage of its level.
		Until(() => distillery.Data.ItemAmount >= distillery.Data.ItemStorageSpace);
		world.Frames(40);
		Assert.Equal((float)distillery.Data.ItemStorageSpace, distillery.Data.ItemAmount);
		world.AssertNoExceptions();
	}

	[Fact]
	public void UnlockALandAreaForGold()
	{
		StrongholdScene.AfterTutorial();
		// (The player has seen the tip that a second area brings, to let the forest grow back.)
		TutorialsManager.Instance.InsertNewTutorialAsDone(TutorialsManager.Tutorial.TipRegrowForest);
		// The island's area after its first one, still locked.
		GridBlocker area = GridBlocker.GetBlocker("east");
		Assert.True(area.blocked);
		AreaSubGrid cells = area.subGrids[0];
		Assert.False(BlockerManager.Instance.IsGridFree(cells));
		int price = BlockerManager.Instance.GetNextUnblockPrice();
		Assert.True(price > 0);
		HaveGold(price);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();

		CloseWindows();
		RtsCamera.instance.JumpTo(area.transform.position, true);
		RtsCamera.instance.ForcedUpdate();
		world.Tap(area.gameObject);
		YesNoDialog dialog = null;
		Until(() => (dialog = UnityEngine.Object.FindObjectOfType<YesNoDialog>()) != null);
		Assert.Equal(price.ToString(), dialog.PriceLabel.text);
		Assert.Same(area, dialog.Blocker);

		// The first tap on yes asks for confirmation; the second unlocks.
		world.Tap(dialog.YesButton);
		Assert.True(area.blocked);
		world.Tap(dialog.YesButton);
		Until(() => !area.blocked);
		Assert.Equal(gold - price, GameManager.Instance.LocalPlayerGoldAmount());
		Assert.True(BlockerManager.Instance.IsGridFree(cells));
		Assert.True(BlockerManager.Instance.IsBlockerUnlocked("east"));
		Assert.True(world.RunUntil(() => world.ServerDoc("grids") is JsonObject doc && doc["grids"].AsArray().Any(g => (string)g == "east")));
		CloseWindows();
		world.AssertNoExceptions();
	}

	[Fact]
	public void RaidCampMissionIsPaidRunsAndPaysItsRewardWhenItsTimeIsUp()
	{
		StrongholdScene.AfterTutorial();
		Building camp = IdleBuilding(eBuildingType.RAID_CAMP);
		MissionManager.RaidCampMission mission = MissionManager.Instance.RaidCampMissions.Single(m => m.Id == "R1");
		GameManager.Instance.AddRum(2 * mission.Price, false);
		int room = GameManager.Instance.GetFreeGoldSpace() - GameManager.Instance.LocalPlayerGoldAmount();
		if (room < mission.Gold)
			GameManager.Instance.RemoveGold(mission.Gold - room);

		// The ring menu's missions button opens the camp's window; a tap on the mission's start pays its rum.
		RadialMenu menu = OpenMenu(camp);
		world.Tap(menu.infoButton);
		RaidCampMissionItem row = null;
		Until(() => (row = UnityEngine.Object.FindObjectsOfType<RaidCampMissionItem>().FirstOrDefault(r => r.missionId == mission.Id)) != null);
		BuildingPanel window = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<BuildingPanel>();
		Assert.Same(window.Tab2, window.GetSelectedTab());
		Assert.Equal(mission.Price.ToString(), row.rumLabel.text);
		int rum = GameManager.Instance.LocalPlayerRumAmount();
		world.Tap(row.buttonScript.gameObject);
		Until(() => camp.Data.ActiveRaidMission != null);
		Assert.Equal(rum - mission.Price, GameManager.Instance.LocalPlayerRumAmount());
		Assert.True(row.buttonScript.InProgress);
		Assert.True(row.queueBar.activeSelf);

		// Cancelled with two taps: the rum is not given back.
		world.Tap(row.buttonScript.gameObject);
		Assert.NotNull(camp.Data.ActiveRaidMission);
		world.Tap(row.buttonScript.gameObject);
		Until(() => camp.Data.ActiveRaidMission == null);
		Assert.Equal(rum - mission.Price, GameManager.Instance.LocalPlayerRumAmount());

		// Started again: saved with its end time, an hour on; the mission's bar shows the time left.
		world.Tap(row.buttonScript.gameObject);
		Until(() => camp.Data.ActiveRaidMission != null);
		Assert.Equal(rum - 2 * mission.Price, GameManager.Instance.LocalPlayerRumAmount());
		DateTime end = camp.Data.ActiveRaidMission.missionEndTime;
		Assert.InRange((end - NetworkManager.GetCurrentUTCTime()).TotalHours, mission.Duration - 0.01, mission.Duration);
		Assert.True(ServerHas(camp.Data.Id, b => b["raidmission"] is JsonObject r && (string)r["id"] == mission.Id
			&& Math.Abs((DateTime.Parse((string)r["end_time"], new System.Globalization.CultureInfo("fi-FI")) - end).TotalSeconds) < 1));
		Until(() => row.queueBar.GetComponentInChildren<UILabel>().text != string.Empty);
		// So does the bar over the camp.
		ConstructionBar bar = null;
		Until(() => (bar = UnityEngine.Object.FindObjectsOfType<ConstructionBar>().FirstOrDefault(b => b.GetComponentInChildren<ConstructionBarFinish>()?._building == camp)) != null);
		Assert.NotEqual(string.Empty, bar.Label.text);

		// The time is brought up with the bar's skulls; the raid is back with its gold and skulls.
		ConstructionBarFinish finish = row.queueBar.GetComponentInChildren<ConstructionBarFinish>();
		Assert.Same(camp, finish._building);
		int cost = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME, camp.Data.GetRaidTimeLeft().TotalSeconds);
		GameManager.Instance.SetSkullAmount(Math.Max(GameManager.Instance.GetSkullAmount(), cost));
		int skulls = GameManager.Instance.GetSkullAmount();
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		world.Tap(finish.gameObject);
		Until(() => camp.Data.ActiveRaidMission == null);
		Assert.Equal(gold + mission.Gold, GameManager.Instance.LocalPlayerGoldAmount());
		Assert.InRange(GameManager.Instance.GetSkullAmount(), skulls - cost + mission.Skullmin, skulls - cost + mission.Skullmax);
		Assert.True(ServerHas(camp.Data.Id, b => b["raidmission"] == null));
		Assert.True(world.RunUntil(() => ServerResources().gold == gold + mission.Gold
			&& (int)world.ServerDoc("profile")["skulls"] == GameManager.Instance.GetSkullAmount()));
		// The other missions are open again; the bar over the camp is gone.
		Until(() => !row.queueBar.activeSelf && row.buttonScript.button.isEnabled && bar == null);
		CloseWindows();
		world.AssertNoExceptions();
	}

	[Fact]
	public void BuyATimedBoostInTheBuffShop()
	{
		StrongholdScene.AfterTutorial();
		if (!BuffManager.Instance.StaticBuffListReceived)
		{
			// The boosts are offered once the lighthouse is repaired: repaired, and home again.
			Building lighthouse = Building.GetBuilding(eBuildingType.LIGHTHOUSE);
			if (lighthouse.Level < 2)
			{
				lighthouse.BeginUpgrading(false);
				lighthouse.InstantFinishUpgrade(true);
			}
			Until(() => ServerHas(lighthouse.Data.Id, b => (int)b["level"] >= 2));
			GoHome();
			Until(() => BuffManager.Instance.StaticBuffListReceived);
		}
		Building shop = IdleBuilding(eBuildingType.BUFF_SHOP);
		StaticBuff boost = default(StaticBuff);
		Assert.True(BuffManager.Instance.GetStaticBuffByID(BuffID.BOLSTER_LOCKS, ref boost));
		Assert.Equal(InGameCurrency.GOLD, boost.resourceType);
		HaveGold(boost.buffPriceResource);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		RadialMenu menu = OpenMenu(shop);
		Assert.False(menu.infoButton.activeSelf);

		world.Tap(menu.veteranHallButton);
		Until(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW);
		BuffShopItem row = null;
		Until(() => (row = UnityEngine.Object.FindObjectsOfType<BuffShopItem>().FirstOrDefault(r => r._buffID == BuffID.BOLSTER_LOCKS)) != null);
		Assert.Equal(Language.Get("BOLSTER_LOCKS", "Text"), row._nameLabel.text);
		Assert.Equal(boost.buffPriceResource.ToString(), row._buttonScript._currencyLabel.text);
		world.Tap(row._buttonScript.gameObject);
		Until(() => BuffManager.Instance.GetIsBuffActive(true, BuffID.BOLSTER_LOCKS));
		Assert.Equal(gold - boost.buffPriceResource, GameManager.Instance.LocalPlayerGoldAmount());
		Assert.True(row._buttonScript._bought.activeSelf);
		Assert.True(row._durationBar.activeSelf);
		TimeSpan left = BuffManager.Instance.GetActiveBuff(true, BuffID.BOLSTER_LOCKS).endTime - NetworkManager.GetCurrentUTCTime();
		Assert.InRange(left.TotalHours, boost.buffDuration - 0.1, boost.buffDuration);
		Assert.True(world.RunUntil(() => world.ServerDoc("buffs").AsArray().Any(b => (string)b["buffid"] == "BOLSTER_LOCKS")));
		CloseWindows();
		world.AssertNoExceptions();
	}

	[Fact]
	public void LookAroundTheIslandByDraggingAndPinching()
	{
		// An open window (the day's card game too) holds the camera still.
		Gui.CloseCardGame(world);
		CloseWindows();
		RtsCamera rts = RtsCamera.instance;
		Transform eye = Camera.main.transform;
		Vector3 island = GameObject.Find("Island").transform.position;
		float distance = rts.Distance;
		Vector3 look = rts.LookAt;
		Vector3 seen = eye.position;

		// One finger drags the island: the camera moves against the finger, at most 5 units a frame.
		Drag(island, island + new Vector3(6f, 0f, 0f));
		Assert.True(rts.LookAt.x < look.x);
		Assert.True(eye.position.x < seen.x);
		look = rts.LookAt;
		Drag(island, island + new Vector3(0f, 0f, 1000f));
		Assert.Equal(-25f, rts.LookAt.z - look.z, 3);

		// Two fingers pinch together: the camera comes nearer, down to its limit; apart: up to the other.
		PlayerStandIn.PlayerHost.Pinch(island, -200f);
		world.Frames(8);
		Assert.Equal(rts.MinDistance, rts.Distance);
		Assert.True((eye.position - rts.LookAt).magnitude < (seen - look).magnitude);
		PlayerStandIn.PlayerHost.Pinch(island, 200f);
		world.Frames(8);
		Assert.Equal(rts.MaxDistance, rts.Distance);

		// A frozen camera stays where it is.
		rts.Freeze = true;
		look = rts.LookAt;
		Drag(island, island + new Vector3(6f, 0f, 0f));
		Assert.Equal(look, rts.LookAt);
		rts.Freeze = false;
		rts.Distance = distance;
		world.Frames(2);
		Assert.False(rts.moving);
		world.AssertNoExceptions();
	}

	[Fact]
	public void TapARatForAPearlAndAMapChestForGold()
	{
		StrongholdScene.AfterTutorial();
		// The island's rat comes out beside a building after its sleep and runs about.
		RatAI rat = UnityEngine.Object.FindObjectOfType<RatAI>();
		Func<bool> clear = () =>
		{
			Bounds around = rat.cachedCollider.bounds;
			around.Expand(2f);
			return !Building.AllInstances.Any(b => b != null && b.cachedCollider != null && b.cachedCollider.bounds.Intersects(around));
		};
		Until(() => !rat.Sleeping && rat.cachedRenderer.enabled && clear(), 30);
		// It stops to sniff around in the open; a finger catches it there.
		float speed = rat.Speed;
		rat.Speed = 0f;
		int pearls = GameManager.Instance.GetPearls();
		RtsCamera.instance.JumpTo(rat.transform.position, true);
		RtsCamera.instance.ForcedUpdate();
		world.Tap(rat.gameObject);
		Until(() => GameManager.Instance.GetPearls() == pearls + GameManager.Instance.pearlPerRat);
		Assert.True(GameManager.Instance.pearlPerRat > 0);
		Assert.False(rat.cachedRenderer.enabled);
		Assert.True(world.RunUntil(() => (int)world.ServerDoc("profile")["pearls"] == pearls + GameManager.Instance.pearlPerRat));
		rat.Speed = speed;

		// The world map (the HUD's map button) shows its treasure chests; one is tapped.
		world.Tap(Hud("Stronghold_Layer/MapButton"));
		GameObject chest = null;
		Until(() => (chest = GameObject.Find("Treasure Chest")) != null, 20);
		int room = GameManager.Instance.GetFreeGoldSpace() - GameManager.Instance.LocalPlayerGoldAmount();
		if (room < 500)
			GameManager.Instance.RemoveGold(500 - room);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		world.Tap(chest);
		Until(() => chest == null);
		Assert.Equal(gold + 500, GameManager.Instance.LocalPlayerGoldAmount());
		GoHome();
		world.AssertNoExceptions();
	}

	/// <summary>Goes home through the game's own way home, and waits for the stronghold to stand again.</summary>
	void GoHome()
	{
		ReturnHome.Close();
		world.Frames(2);
		Until(() => world.AtHome() && BuildingManager.Instance.PlayerBuildingsReceived && BlockerManager.Instance.freeAreasInitialized
			&& Building.AllInstances.Count >= world.ServerDoc("buildings").AsArray().Count, 30);
		Until(() => EngineHost.PendingRequests == 0);
	}

	[Fact]
	public void TheServerKeepsTheLatestStateAndTheStrongholdLoadsItBack()
	{
		// Two changes of one building in a row: the server ends with the later one.
		Building storage = Building.GetBuilding(eBuildingType.GOLD_STORAGE);
		int hitpoints = storage.Hitpoints;
		storage.Hitpoints = hitpoints - 1;
		storage.UpdateData(true, false);
		storage.Hitpoints = hitpoints - 2;
		storage.UpdateData(true, false);
		Until(() => !storage.Data.dirty && EngineHost.PendingRequests == 0);
		Assert.Equal(hitpoints - 2, (int)ServerBuildings()[storage.Data.Id]["hitpoints"]);
		storage.Hitpoints = hitpoints;
		storage.UpdateData(true, false);
		Until(() => !storage.Data.dirty && EngineHost.PendingRequests == 0);

		// The stronghold as the player leaves it comes back from the server (the league's statue and
		// the event's shop are the scene's, made anew on each load).
		var before = Building.AllInstances.Where(b => b != null && !b.Destroyed && b.buildingType != eBuildingType.BRAWL_MERMAID && b.buildingType != eBuildingType.SPECIAL_SHOP)
			.Select(b => (b.Data.Id, b.buildingType, b.Level, b.Upgrading, b.transform.position.x, b.transform.position.z)).OrderBy(b => b.Id).ToList();
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		int rum = GameManager.Instance.LocalPlayerRumAmount();
		GoHome();
		var after = Building.AllInstances.Where(b => b != null && !b.Destroyed && b.buildingType != eBuildingType.BRAWL_MERMAID && b.buildingType != eBuildingType.SPECIAL_SHOP)
			.Select(b => (b.Data.Id, b.buildingType, b.Level, b.Upgrading, b.transform.position.x, b.transform.position.z)).OrderBy(b => b.Id).ToList();
		Assert.Equal(before, after);
		Assert.Equal(gold, GameManager.Instance.LocalPlayerGoldAmount());
		Assert.Equal(rum, GameManager.Instance.LocalPlayerRumAmount());
		// As the server answers them: the type's name and its number.
		JsonArray held = world.ServerDoc("buildings").AsArray();
		Assert.All(held, b => Assert.Equal((int)Enum.Parse<eBuildingType>((string)b["building"]), (int)b["type"]));
		world.AssertNoExceptions();
	}
}
