using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Prime31;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The UI of the Loader scene (the anchor that GUIManager puts its panels under) and its dialogs.</summary>
static class SceneUi
{
	/// <summary>
	/// The start's flood of requests has been answered (no download in flight for a while), so
	/// the server's settings and prices are in; then the UI's anchor.
	/// </summary>
	public static GameObject Ready(GameWorld world)
	{
		int quiet = 0;
		world.RunUntil(() => (quiet = EngineHost.PendingRequests == 0 ? quiet + 1 : 0) >= 10, 20);
		return GUIManager.Instance.uiAnchor;
	}

	/// <summary>An object of the UI, under its anchor.</summary>
	public static GameObject Child(string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = GUIManager.Instance.uiAnchor.transform;
		go.transform.localScale = Vector3.one;
		return go;
	}

	/// <summary>The open dialog holding T, or null.</summary>
	public static T Dialog<T>() where T : Component
	{
		return Object.FindObjectOfType<T>();
	}
}

/// <summary>The HUD's buttons at the stronghold (all unlocked, as after the tutorial) and the panels they open.</summary>
static class Hud
{
	public static GameObject Button(string name)
	{
		StrongholdScene.AfterTutorial();
		return HUDPanel.instance.transform.Find("Stronghold_Layer/" + name).gameObject;
	}

	/// <summary>The HUD button tapped; the panel it opened.</summary>
	public static Transform Open(GameWorld world, string button)
	{
		world.Tap(Button(button));
		UIPanel panel = GUIManager.Instance.GetCurrentInGameWindow();
		Assert.True(panel != null, button + " opened no panel");
		return panel.transform;
	}
}

/// <summary>
/// The store (GUI/Panels/BuildingMenu), as the HUD's store buttons open it at their category
/// (StoreButton: gold and rum, Skulls/BuySkulls: skulls, TopRight/Immunity/BuyShield: shields).
/// </summary>
static class Store
{
	public static BuildingMenu Open(GameWorld world, string button)
	{
		BuildingMenu menu = Hud.Open(world, button).GetComponent<BuildingMenu>();
		Assert.Equal(PanelContainer.ContainerID.CONSTRUCTION_MENU, GUIManager.Instance.CurrentInGamePanelID);
		return menu;
	}

	/// <summary>The shown button of the category (in the overview or the side bar), tapped.</summary>
	public static void Category(GameWorld world, BuildingMenu menu, eBuildingShopCategory category)
	{
		world.Tap(menu.GetComponentsInChildren<BuildMenuCategory>().Single(c => c._category == category).gameObject);
	}

	/// <summary>The card of the offer, once the store lists it.</summary>
	public static ShopItem Item(GameWorld world, BuildingMenu menu, string productId)
	{
		ShopItem item = null;
		Assert.True(world.RunUntil(() => (item = menu._buildingListGrid.GetComponentsInChildren<ShopItem>().FirstOrDefault(i => i.productId == productId)) != null, 10),
			productId + " is not listed");
		return item;
	}

	public static void Close(GameWorld world, BuildingMenu menu)
	{
		if (menu != null)
			world.Tap(menu.transform.Find("CloseButton").gameObject);
		Assert.True(world.RunUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE, 5), "the store stays open");
	}
}

/// <summary>
/// The device's store knows the game's money products (their prices) from the start, as a
/// published game's store does; it still takes no payment unless a test lets it.
/// </summary>
static class StoreProducts
{
	public static readonly IAPProduct[] Known =
	{
		new IAPProduct { productId = "skulls_small", title = "skulls_small", price = "$1.99", currencyCode = "USD", priceAmountMicros = 1990000 },
		new IAPProduct { productId = "skulls_large", title = "skulls_large", price = "$9.99", currencyCode = "USD", priceAmountMicros = 9990000 },
	};

	[ModuleInitializer]
	internal static void KnownFromTheStart()
	{
		// A Google Play build, as its bundle identifier makes it: Config picks that store.
		typeof(Config).GetField("storeType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
			.SetValue(null, StoreType.Google_Play_Store);
		BillingTestHooks.SetProductsForTests(Known);
	}

	/// <summary>Back to the start's billing: these products known, purchases cancelled.</summary>
	public static void Reset()
	{
		BillingTestHooks.ResetForTests();
		BillingTestHooks.SetProductsForTests(Known);
	}
}

/// <summary>Store &amp; economy: buying skulls for money through the store.</summary>
[Collection("Game")]
public class StoreIapJobsTests : IDisposable
{
	readonly GameWorld world;

	public StoreIapJobsTests(GameWorld world)
	{
		this.world = world;
		SceneUi.Ready(world);
	}

	public void Dispose()
	{
		StoreProducts.Reset();
		Wallet.CloseDialogs(world);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
	}

	/// <summary>The store's failure notice, closed with its OK button.</summary>
	void TapOkOfTheFailure()
	{
		Assert.True(world.RunUntil(() => SceneUi.Dialog<OkDialog>() != null, 5), "no purchase failure shown");
		world.Tap(SceneUi.Dialog<OkDialog>().transform.Find("OkButton").gameObject);
		Assert.Null(SceneUi.Dialog<OkDialog>());
	}

	int ServerSkulls()
	{
		return (int)world.ServerDoc("profile")["skulls"];
	}

	/// <summary>
	/// In-app purchase plumbing, from the start: the store backend starts once the store data is
	/// in, takes the device store's product data and prices the money packs with it.
	/// </summary>
	[Fact]
	public void TheStoreStartsWithTheDeviceStoresPrices()
	{
		Assert.Equal(StoreType.Google_Play_Store, PurchaseManager.GetAppType());
		Assert.True(world.RunUntil(PurchaseManager.IsStoreEnabled, 10), "the store did not start");
		StoreData pack = PurchaseManager.Instance.getStoreDataByItemID("skulls_large");
		Assert.Equal("$9.99", pack.formattedPrice);
		Assert.Equal("USD", pack.currencyCode);
		Assert.Equal(9.99f, pack.price, 3);
		BuildingMenu store = Store.Open(world, "Skulls/BuySkulls");
		Assert.Equal("$9.99", Store.Item(world, store, "skulls_large").Price.text);
		Store.Close(world, store);
		world.AssertNoExceptions();
	}

	/// <summary>The skulls category lists the money packs; the store answers unpaid, so nothing is given.</summary>
	[Fact]
	public void BuyingSkullsForMoneyShowsTheStoreFailureAndGivesNothing()
	{
		Assert.True(world.RunUntil(PurchaseManager.IsStoreEnabled, 10), "the store did not start\n" + string.Join("\n", world.Exceptions));
		int skulls = GameManager.Instance.GetSkullAmount();
		// The gold and rum store, then its skulls category.
		BuildingMenu store = Store.Open(world, "StoreButton");
		Store.Category(world, store, eBuildingShopCategory.SKULLS);
		ShopItem pack = Store.Item(world, store, "skulls_small");
		Assert.Equal(StoreCurrency.MONEY, pack.currency);

		world.Tap(pack._buildButton);
		Assert.True(world.RunUntil(() => SceneUi.Dialog<OkDialog>() != null, 5), "no purchase failure shown");
		Assert.Null(GUIManager.purchaseConnectingDialog);
		Assert.False(PurchaseManager.jui);
		// The back key closes the failure, then the store.
		world.Back();
		Assert.Null(SceneUi.Dialog<OkDialog>());
		Assert.False(GUIManager.Instance.dialogOpen);
		Assert.Equal(PanelContainer.ContainerID.CONSTRUCTION_MENU, GUIManager.Instance.CurrentInGamePanelID);
		Assert.False(PurchaseManager.validateReceiptInProgress);
		world.Back();
		Store.Close(world, null);
		world.Frames(30);
		Assert.Equal(skulls, GameManager.Instance.GetSkullAmount());
		Assert.Equal(skulls, ServerSkulls());
		world.AssertNoExceptions();
	}

	/// <summary>
	/// The store takes the payment (a test's own billing hook), the purchase is consumed and its
	/// receipt sent to the server, which never finds it valid: no skulls are given.
	/// </summary>
	[Fact]
	public void APaidPurchaseWithAnInvalidReceiptIsNotRewarded()
	{
		Assert.True(world.RunUntil(PurchaseManager.IsStoreEnabled, 10), "the store did not start\n" + string.Join("\n", world.Exceptions));
		BillingTestHooks.SetPurchasesGoThroughForTests(true);
		int skulls = GameManager.Instance.GetSkullAmount();
		int receipts = world.ServerDoc("receipts").AsArray().Count;
		BuildingMenu store = Store.Open(world, "Skulls/BuySkulls");
		world.Tap(Store.Item(world, store, "skulls_large")._buildButton);
		TapOkOfTheFailure();
		Store.Close(world, store);
		JsonArray sent = world.ServerDoc("receipts").AsArray();
		Assert.Equal(receipts + 1, sent.Count);
		Assert.Equal("skulls_large", (string)sent[sent.Count - 1]["productid"]);
		world.Frames(30);
		Assert.Equal(skulls, GameManager.Instance.GetSkullAmount());
		Assert.Equal(skulls, ServerSkulls());
		world.AssertNoExceptions();
	}
}

/// <summary>Player state the tests read and set up: currencies, here and on the server.</summary>
static class Wallet
{
	public static int Skulls { get { return GameManager.Instance.GetSkullAmount(); } }
	public static int Gold { get { return GameManager.Instance.LocalPlayerGoldAmount(); } }
	public static int Rum { get { return GameManager.Instance.LocalPlayerRumAmount(); } }

	public static int ServerSkulls(GameWorld world)
	{
		return (int)world.ServerDoc("profile")["skulls"];
	}

	/// <summary>The gold the server holds in the player's buildings.</summary>
	public static int ServerGold(GameWorld world)
	{
		return world.ServerDoc("buildings").AsArray().Sum(b => (int?)b["goldamount"] ?? 0);
	}

	/// <summary>The player holds this many skulls (a test's starting point), saved as the game saves it.</summary>
	public static void SetSkulls(GameWorld world, int skulls)
	{
		GameManager.Instance.SetSkullAmount(skulls);
		world.RunUntil(() => ServerSkulls(world) == skulls, 5);
	}

	public static int Pearls { get { return GameManager.Instance.GetPearls(); } }

	/// <summary>The player holds this many pearls (a test's starting point).</summary>
	public static void SetPearls(int pearls)
	{
		int change = pearls - Pearls;
		if (change > 0)
			GameManager.Instance.ChangePearls(change, GameManager.PearlSource.GIFT);
		else if (change < 0)
			GameManager.Instance.ChangePearls(-change, GameManager.PearlSource.PURCHASE);
	}

	/// <summary>The storages are emptied of gold and rum (a test's starting point).</summary>
	public static void EmptyStorages(GameWorld world)
	{
		GameManager.Instance.RemoveGold(Gold);
		GameManager.Instance.RemoveRum(Rum);
		world.Frames(2);
	}

	/// <summary>The open dialogs closed with their buttons.</summary>
	public static void CloseDialogs(GameWorld world)
	{
		foreach (MonoBehaviour d in Object.FindObjectsOfType<OkDialog>().Cast<MonoBehaviour>().Concat(Object.FindObjectsOfType<UseSkullsDialog>())
			.Concat(Object.FindObjectsOfType<BuySkullsDialog>()))
			world.Tap(d.transform.Find("CloseButton").gameObject);
		foreach (PurchaseResultsDialog d in Object.FindObjectsOfType<PurchaseResultsDialog>())
			world.Tap(d.transform.Find("OkButton").gameObject);
		world.Frames(2);
	}
}

/// <summary>Store &amp; economy: skulls spent on gold and rum, in the store and on a shortfall.</summary>
[Collection("Game")]
public class StoreSkullSpendingJobsTests : IDisposable
{
	readonly GameWorld world;

	public StoreSkullSpendingJobsTests(GameWorld world)
	{
		this.world = world;
		SceneUi.Ready(world);
	}

	public void Dispose()
	{
		Wallet.CloseDialogs(world);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
	}

	[Fact]
	public void AGoldPackOfTheStoreIsPaidInSkullsAndFillsTheStorages()
	{
		Wallet.EmptyStorages(world);
		Wallet.SetSkulls(world, 50);
		BuildingMenu store = Store.Open(world, "StoreButton");
		ShopItem pack = Store.Item(world, store, "gold_small");
		int price = (int)pack.GetDiscountedPrice();
		int room = GameManager.Instance.GetFreeGoldSpace();
		Assert.True(price > 0 && room > 0);
		world.Tap(pack._buildButton);
		Assert.Equal(50 - price, Wallet.Skulls);
		Assert.Equal(Math.Min(pack.yield, room), Wallet.Gold);
		Assert.True(SceneUi.Dialog<PurchaseResultsDialog>().isSuccessFull);
		Wallet.CloseDialogs(world);
		Store.Close(world, store);
		Assert.True(world.RunUntil(() => Wallet.ServerSkulls(world) == 50 - price && Wallet.ServerGold(world) == Wallet.Gold, 5),
			"server: skulls " + Wallet.ServerSkulls(world) + " gold " + Wallet.ServerGold(world));
		world.AssertNoExceptions();
	}

	[Fact]
	public void AStorePackThatCostsMoreSkullsThanHeldIsRefused()
	{
		Wallet.EmptyStorages(world);
		Wallet.SetSkulls(world, 5);
		BuildingMenu store = Store.Open(world, "StoreButton");
		ShopItem pack = Store.Item(world, store, "gold_small");
		int price = (int)pack.GetDiscountedPrice();
		world.Tap(pack._buildButton);
		BuySkullsDialog more = SceneUi.Dialog<BuySkullsDialog>();
		Assert.Equal(price - 5, more.SkullsNeeded);
		Assert.True(GUIManager.Instance.NotEnoughDialogOpen);
		world.Tap(more.transform.Find("CloseButton").gameObject);
		// Closed: whatever waited for the dialog goes on.
		Assert.False(GUIManager.Instance.NotEnoughDialogOpen);
		Store.Close(world, store);
		Assert.Equal(5, Wallet.Skulls);
		Assert.Equal(0, Wallet.Gold);
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheBuyGoldButtonPaysSkullsForGold()
	{
		Wallet.EmptyStorages(world);
		Wallet.SetSkulls(world, 50);
		BuyGoldButton button = SceneUi.Child("BuyGold").AddComponent<BuyGoldButton>();
		button.Amount = 100;
		int price = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.GOLD, 100);
		Assert.True(price > 0);
		world.Tap(button.gameObject);
		Object.Destroy(button.gameObject);
		Assert.Equal(100, Wallet.Gold);
		Assert.Equal(50 - price, Wallet.Skulls);
		Assert.True(world.RunUntil(() => Wallet.ServerSkulls(world) == 50 - price, 5));
		world.AssertNoExceptions();
	}

	/// <summary>
	/// The row of a boost of the currency that the buff shop sells now, in the shop's tab of its
	/// window, from the shop's ring menu. The shop sells once the lighthouse is repaired (repaired
	/// here, and the island loaded again, as the stronghold's tests do), and the island gets its
	/// shop from the construction menu when it has none.
	/// </summary>
	BuffShopItem BuffShopRow(InGameCurrency currency)
	{
		StrongholdScene.AfterTutorial();
		if (!BuffManager.Instance.StaticBuffListReceived)
		{
			Building lighthouse = Building.GetBuilding(eBuildingType.LIGHTHOUSE);
			if (lighthouse.Level < 2)
			{
				lighthouse.BeginUpgrading(false);
				lighthouse.InstantFinishUpgrade(true);
			}
			Assert.True(world.RunUntil(() => world.ServerDoc("buildings").AsArray().Any(b => (string)b["building"] == "LIGHTHOUSE" && (int)b["level"] >= 2), 10));
			ReturnHome.Close();
			Assert.True(world.RunUntil(() => world.AtHome() && BuffManager.Instance.StaticBuffListReceived && BlockerManager.Instance.freeAreasInitialized
				&& !GUIManager.Instance.loadingSreenIsOn, 30), "the boosts are not offered");
		}
		Building shop = Building.GetAllBuildingsByType(eBuildingType.BUFF_SHOP).FirstOrDefault(b => b != null && b.Level > 0 && !b.Upgrading);
		if (shop == null)
		{
			// Laid out on the free ground nearest the middle of the screen: far from the other buildings.
			RtsCamera.instance.JumpTo(new Vector3(-20f, 12.05f, 28f), true);
			RtsCamera.instance.ForcedUpdate();
			GameManager.Instance.AddGold(BuildingManager.Instance.GetPriceForLevel(eBuildingType.BUFF_SHOP, 1, true).Get(InGameCurrency.GOLD), false);
			BuildingMenu menu = Store.Open(world, "ConstructionButton");
			Store.Category(world, menu, eBuildingShopCategory.PRODUCTION);
			ShopItem card = null;
			Assert.True(world.RunUntil(() => (card = menu._buildingListGrid.GetComponentsInChildren<ShopItem>()
				.FirstOrDefault(i => i._buildButton.GetComponent<BuildBuildingButton>()?.buildingType == eBuildingType.BUFF_SHOP)) != null, 10));
			world.Tap(card._buildButton);
			Assert.True(world.RunUntil(() => BuildingManager.Instance.IsBuildingBeingMoved(), 5));
			shop = BuildingManager.Instance.MovedBuildings.Single();
			world.Tap(HUDPanel.instance.transform.Find("Placement/Place").gameObject);
			Assert.True(world.RunUntil(() => shop.Level > 0 && !shop.Upgrading, 30), "the buff shop was not built");
		}
		RtsCamera.instance.JumpTo(shop.position, true);
		RtsCamera.instance.ForcedUpdate();
		world.Tap(shop.gameObject);
		Assert.True(world.RunUntil(() => RadialMenu.current != null && RadialMenu.current.SelectedBuilding == shop, 5), "no ring menu");
		world.Tap(RadialMenu.current.veteranHallButton);
		BuffShopItem row = null;
		StaticBuff boost = default(StaticBuff);
		Assert.True(world.RunUntil(() => (row = Object.FindObjectsOfType<BuffShopItem>().FirstOrDefault(r => BuffManager.Instance.GetStaticBuffByID(r._buffID, ref boost)
			&& boost.resourceType == currency && r._buttonScript._available.activeSelf)) != null, 10), "no " + currency + " boost on sale");
		return row;
	}

	/// <summary>The building window of the buff shop, closed with its button.</summary>
	void CloseBuffShop()
	{
		world.Tap(GUIManager.Instance.GetCurrentInGameWindow().transform.Find("CloseButton").gameObject);
		Assert.True(world.RunUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE, 5));
	}

	/// <summary>
	/// A boost the player is short of gold for offers the missing gold for skulls; once paid, the
	/// purchase goes on.
	/// </summary>
	[Fact]
	public void AGoldShortfallIsPaidInSkullsAndThePurchaseGoesOn()
	{
		BuffShopItem row = BuffShopRow(InGameCurrency.GOLD);
		int cost = int.Parse(row._buttonScript._currencyLabel.text);
		Wallet.EmptyStorages(world);
		int skulls = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.GOLD, cost) + 10;
		Wallet.SetSkulls(world, skulls);
		world.Tap(row._buttonScript.gameObject);
		UseSkullsDialog dialog = SceneUi.Dialog<UseSkullsDialog>();
		Assert.Equal(cost, dialog.GoldNeeded);
		Assert.Equal(skulls - 10, dialog.SkullsNeeded);
		Assert.Equal((skulls - 10).ToString(), dialog.buttonLabel.text);
		world.Tap(dialog.transform.Find("ApplyButton").gameObject);
		Assert.Equal(10, Wallet.Skulls);
		// The gold bought paid for the boost.
		Assert.True(world.RunUntil(() => BuffManager.Instance.GetIsBuffActive(true, row._buffID), 5), "the boost was not bought");
		Assert.Equal(0, Wallet.Gold);
		Assert.True(row._buttonScript._bought.activeSelf);
		CloseBuffShop();
		world.AssertNoExceptions();
	}

	/// <summary>Gold and rum missing together are priced together and paid once.</summary>
	[Fact]
	public void AShortfallOfGoldAndRumIsPaidOnce()
	{
		Wallet.EmptyStorages(world);
		Wallet.SetSkulls(world, 50);
		UseSkullsDialog dialog = GUIManager.Instance.ShowNotEnoughResourcesDialog(50, 50).GetComponent<UseSkullsDialog>();
		int price = dialog.SkullsNeeded;
		Assert.True(price > 0 && price <= 50);
		world.Tap(dialog.transform.Find("ApplyButton").gameObject);
		Assert.Equal(50 - price, Wallet.Skulls);
		Assert.Equal(50, Wallet.Gold);
		Assert.Equal(50, Wallet.Rum);
		Assert.False(GUIManager.Instance.NotEnoughDialogOpen);
		world.AssertNoExceptions();
	}

	/// <summary>Without the skulls for the shortfall, the buy-skulls dialog follows and nothing is bought.</summary>
	[Fact]
	public void AShortfallThatCostsMoreSkullsThanHeldIsRefused()
	{
		BuffShopItem row = BuffShopRow(InGameCurrency.RUM);
		Wallet.EmptyStorages(world);
		Wallet.SetSkulls(world, 0);
		world.Tap(row._buttonScript.gameObject);
		world.Tap(SceneUi.Dialog<UseSkullsDialog>().transform.Find("ApplyButton").gameObject);
		BuySkullsDialog more = SceneUi.Dialog<BuySkullsDialog>();
		Assert.True(more.SkullsNeeded > 0);
		world.Tap(more.transform.Find("CloseButton").gameObject);
		Assert.False(GUIManager.Instance.NotEnoughDialogOpen);
		Assert.Equal(0, Wallet.Rum);
		Assert.False(row._buttonScript._bought.activeSelf);
		Assert.False(BuffManager.Instance.GetIsBuffActive(true, row._buffID));
		CloseBuffShop();
		world.AssertNoExceptions();
	}
}

/// <summary>Store &amp; economy: an immunity shield bought in the store.</summary>
[Collection("Game")]
public class StoreShieldJobsTests : IDisposable
{
	readonly GameWorld world;
	readonly int lighthouse;

	public StoreShieldJobsTests(GameWorld world)
	{
		this.world = world;
		SceneUi.Ready(world);
		lighthouse = GameManager.Instance.GetLighthouseLevel();
	}

	public void Dispose()
	{
		GameManager.Instance.SetLighthouseLevel(lighthouse);
		Wallet.CloseDialogs(world);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		// The shield bought here ends, so later attacks are not asked to break it.
		string file = System.IO.Path.Combine(world.ServerData, "players", world.PlayerId, "profile.json");
		JsonObject profile = JsonNode.Parse(System.IO.File.ReadAllText(file)).AsObject();
		profile.Remove("shield");
		System.IO.File.WriteAllText(file, profile.ToJsonString());
		GameManager.Instance.LocalPlayerData.SetShieldEndTimeSeconds(NetworkManager.GetCurrentUTCTime());
	}

	[Fact]
	public void AShieldBoughtWithSkullsProtectsThePlayerAndItsPackCoolsDown()
	{
		// A repaired lighthouse opens the immunity store.
		GameManager.Instance.SetLighthouseLevel(2);
		Wallet.SetSkulls(world, 150);
		DateTime before = NetworkManager.GetCurrentUTCTime();
		BuildingMenu store = Store.Open(world, "TopRight/Immunity/BuyShield");
		ShopItem pack = Store.Item(world, store, "shield_2d");
		Assert.Equal(100, (int)pack.GetDiscountedPrice());
		world.Tap(pack._buildButton);
		Assert.Equal(50, Wallet.Skulls);
		Assert.True(world.RunUntil(() => GameManager.Instance.LocalPlayerData.GetShieldEndTimeSeconds() > before.AddDays(1), 5), "no shield");
		Wallet.CloseDialogs(world);
		Store.Close(world, store);
		DateTime end = GameManager.Instance.LocalPlayerData.GetShieldEndTimeSeconds();
		Assert.InRange((end - before).TotalHours, 47.9, 48.1);
		// The server refuses attacks on the player while the shield holds.
		JsonNode shield = JsonNode.Parse(new System.Net.Http.HttpClient().GetStringAsync(world.Server.Url + "/shield/" + world.PlayerId).Result);
		Assert.True((bool)shield["active"]);
		Assert.True(world.RunUntil(() => Wallet.ServerSkulls(world) == 50, 5));

		// The pack cools down: the store offers it again only when its cooldown is over.
		store = Store.Open(world, "TopRight/Immunity/BuyShield");
		pack = Store.Item(world, store, "shield_2d");
		Assert.False(NGUITools.GetActive(pack._buildButton));
		Assert.True(NGUITools.GetActive(pack.ImmunityContainer));
		Assert.True(NGUITools.GetActive(Store.Item(world, store, "shield_7d")._buildButton));
		Store.Close(world, store);
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheImmunityStoreIsClosedUntilTheLighthouseIsRepaired()
	{
		GameManager.Instance.SetLighthouseLevel(1);
		ImportantMessage shown = Object.FindObjectOfType<ImportantMessage>();
		if (shown != null)
			shown.textLabel.text = string.Empty;
		BuildingMenu store = Store.Open(world, "TopRight/Immunity/BuyShield");
		world.Frames(4);
		Assert.Empty(store._buildingListGrid.GetComponentsInChildren<ShopItem>());
		Assert.Equal("REPAIR_LIGHTHOUSE", Object.FindObjectOfType<ImportantMessage>().textLabel.text);
		Store.Close(world, store);
		world.AssertNoExceptions();
	}
}

/// <summary>Store &amp; economy: the pearl shop, from the HUD's pearl shop button.</summary>
[Collection("Game")]
public class PearlShopJobsTests : IDisposable
{
	readonly GameWorld world;

	public PearlShopJobsTests(GameWorld world)
	{
		this.world = world;
		SceneUi.Ready(world);
	}

	public void Dispose()
	{
		Wallet.CloseDialogs(world);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
	}

	PearlPanel Open()
	{
		PearlPanel window = Hud.Open(world, "PearlShopButton").GetComponent<PearlPanel>();
		Assert.Equal(PanelContainer.ContainerID.PEARL_SHOP, GUIManager.Instance.CurrentInGamePanelID);
		return window;
	}

	static PearlShopItem Item(PearlPanel window, string productId)
	{
		return window.GetComponentsInChildren<PearlShopItem>().FirstOrDefault(i => i.productId == productId);
	}

	[Fact]
	public void AGoldBoostBoughtWithPearlsRunsItsTimerAndIsShownInUse()
	{
		GameManager.Instance.LocalPlayerData.SetPearlCoinBoostEndTime(NetworkManager.GetCurrentUTCTime());
		Wallet.SetPearls(12);
		DateTime before = NetworkManager.GetCurrentUTCTime();
		PearlPanel window = Open();
		Assert.Equal("12", window.currencyAmountLabel.text);
		PearlShopItem boost = Item(window, "pearl_gold");
		Assert.NotNull(boost);
		Assert.True(NGUITools.GetActive(boost._buildButton));
		world.Tap(boost._buildButton);
		Assert.Equal(7, Wallet.Pearls);
		Assert.True(SceneUi.Dialog<PurchaseResultsDialog>().isSuccessFull);
		Assert.False(NGUITools.GetActive(boost._buildButton));
		DateTime end = GameManager.Instance.LocalPlayerData.GetPearlCoinBoostEndTime();
		Assert.InRange((end - before).TotalMinutes, 59, 61);
		Assert.Equal(0.25f, GameManager.Instance.LocalPlayerData.GetPearlCoinBoostAmount());
		Assert.True(world.RunUntil(() => (int)world.ServerDoc("profile")["pearls"] == 7, 5));
		Wallet.CloseDialogs(world);
		world.Tap(window.transform.Find("CloseButton").gameObject);
		Assert.True(world.RunUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE, 2));

		// Opened again while the boost runs, the shop shows it in use instead of selling it.
		boost = Item(Open(), "pearl_gold");
		Assert.False(NGUITools.GetActive(boost._buildButton));
		Assert.True(NGUITools.GetActive(boost._durationContainer));
		GameManager.Instance.LocalPlayerData.SetPearlCoinBoostEndTime(NetworkManager.GetCurrentUTCTime());
		world.AssertNoExceptions();
	}

	[Fact]
	public void ABoostThatCostsMorePearlsThanHeldIsRefused()
	{
		GameManager.Instance.LocalPlayerData.SetPearlCoinBoostEndTime(NetworkManager.GetCurrentUTCTime());
		Wallet.SetPearls(2);
		world.Tap(Item(Open(), "pearl_gold")._buildButton);
		Assert.NotNull(SceneUi.Dialog<OkDialog>());
		Assert.Null(SceneUi.Dialog<PurchaseResultsDialog>());
		Assert.Equal(2, Wallet.Pearls);
		Assert.True(GameManager.Instance.LocalPlayerData.GetPearlCoinBoostEndTime() <= NetworkManager.GetCurrentUTCTime());
		world.AssertNoExceptions();
	}

	/// <summary>The ad network has no video: watching one for pearls tells so and gives nothing.</summary>
	[Fact]
	public void PearlsForAVideoAreNotGivenWhenNoVideoIsAvailable()
	{
		Assert.True(Adverts.Initialized, "the ad services did not start");
		Wallet.SetPearls(3);
		WatchAdButton watch = Open().GetComponentInChildren<WatchAdButton>();
		Assert.NotNull(watch);
		world.Tap(watch.gameObject);
		Assert.NotNull(SceneUi.Dialog<OkDialog>());
		world.Frames(4);
		Assert.Equal(3, Wallet.Pearls);
		world.AssertNoExceptions();
	}
}

/// <summary>Store &amp; economy: the special offers window, from the HUD's offers button.</summary>
[Collection("Game")]
public class SpecialOfferJobsTests : IDisposable
{
	readonly GameWorld world;

	public SpecialOfferJobsTests(GameWorld world)
	{
		this.world = world;
		SceneUi.Ready(world);
	}

	public void Dispose()
	{
		Wallet.CloseDialogs(world);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
	}

	/// <summary>The offers window, paged to the offer with this id.</summary>
	OffersWindow Open(string offerId)
	{
		Assert.True(world.RunUntil(() => OffersManager.Instance.HasOffers(), 10), "no offers");
		OffersWindow window = Hud.Open(world, "OffersButton").GetComponent<OffersWindow>();
		Assert.Equal(PanelContainer.ContainerID.OFFER, GUIManager.Instance.CurrentInGamePanelID);
		for (int i = 0; i < 10 && OffersManager.Instance.GetOfferAt(Index(window)).Id != offerId; i++)
			world.Tap(window.NextButton);
		Assert.Equal(offerId, OffersManager.Instance.GetOfferAt(Index(window)).Id);
		return window;
	}

	static bool Offered(string offerId)
	{
		return Enumerable.Range(0, OffersManager.Instance.GetNumberOfOffers()).Any(i => OffersManager.Instance.GetOfferAt(i).Id == offerId);
	}

	static int Index(OffersWindow window)
	{
		return (int)typeof(OffersWindow).GetField("offerIndex", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
	}

	[Fact]
	public void AnOfferBoughtWithSkullsGivesItsRewardsAndIsNotOfferedAgain()
	{
		Wallet.SetSkulls(world, 50);
		Chest chest = null;
		Action<Chest> received = c => chest = c;
		ChestManager.onChestReceived += received;
		OffersWindow window = Open("offer_1");
		Assert.Equal("20", window.PriceLabel.text);
		Assert.Equal(OffersManager.Instance.GetOfferAt(Index(window)).Rewards.Count, window._buildingGrid.GetComponentsInChildren<OfferItem>().Length);
		world.Tap(window.BuyButton);
		// 20 skulls paid, 10 given back with a chest.
		Assert.Equal(40, Wallet.Skulls);
		bool got = world.RunUntil(() => chest != null, 5);
		ChestManager.onChestReceived -= received;
		Assert.True(got, "no chest");
		Assert.True(world.RunUntil(() => world.ServerDoc("offers_bought").AsArray().Any(o => (string)o == "offer_1"), 5));
		Assert.True(world.RunUntil(() => !Offered("offer_1"), 5), "the offer is still offered");
		Assert.True(world.RunUntil(() => Wallet.ServerSkulls(world) == 40, 5));
		world.AssertNoExceptions();
	}

	[Fact]
	public void AnOfferThatCostsMoreThanHeldIsNotSold()
	{
		Wallet.EmptyStorages(world);
		int skulls = Wallet.Skulls;
		world.Tap(Open("offer_2").BuyButton);
		world.Frames(10);
		Assert.Equal(skulls, Wallet.Skulls);
		Assert.DoesNotContain(world.ServerDoc("offers_bought").AsArray(), o => (string)o == "offer_2");
		world.AssertNoExceptions();
	}
}

/// <summary>
/// The language data (&lt;CODE&gt;_&lt;Sheet&gt;.xml of the resources' Languages folder) as this test
/// wants it, for as long as this is held: entries of its own, or a language's data taken away. The
/// game reads it as at a start; the data the game ships comes back after.
/// </summary>
sealed class LanguageResources : IDisposable
{
	static string Folder
	{
		get { return System.IO.Path.Combine(EngineHost.ResourcesPath, "Languages"); }
	}

	readonly Dictionary<string, string> shipped = new Dictionary<string, string>();

	public LanguageResources(params (string code, string sheet, string key, string text)[] entries)
	{
		foreach (var file in entries.GroupBy(e => e.code + "_" + e.sheet))
			Write(file.Key, "<entries>" + string.Concat(file.Select(e => "<entry name=\"" + e.key + "\">" + e.text + "</entry>")) + "</entries>");
		Language.LoadLanguageData(Language.CurrentLanguage(), false);
	}

	/// <summary>The game holds no text of this language.</summary>
	public static LanguageResources Without(string code)
	{
		LanguageResources held = new LanguageResources();
		foreach (string file in System.IO.Directory.GetFiles(Folder, code + "_*.xml"))
			held.Write(System.IO.Path.GetFileNameWithoutExtension(file), null);
		Language.LoadLanguageData(Language.CurrentLanguage(), false);
		return held;
	}

	/// <summary>The data file of this name written (or deleted when text is null), the engine's copy of it forgotten.</summary>
	void Write(string name, string text)
	{
		string file = System.IO.Path.Combine(Folder, name + ".xml");
		if (!shipped.ContainsKey(file))
			shipped[file] = System.IO.File.Exists(file) ? System.IO.File.ReadAllText(file) : null;
		UnityEngine.Resources.UnloadAsset(UnityEngine.Resources.Load<TextAsset>("Languages/" + name));
		if (text == null)
			System.IO.File.Delete(file);
		else
			System.IO.File.WriteAllText(file, text);
	}

	public void Dispose()
	{
		foreach (KeyValuePair<string, string> file in shipped)
			Write(System.IO.Path.GetFileNameWithoutExtension(file.Key), file.Value);
		Language.LoadLanguageData(LanguageCode.EN, true);
	}
}

/// <summary>
/// Settings &amp; help: language, graphics, support, legal pages, credits, back button, rating; from
/// the HUD's settings button.
/// </summary>
[Collection("Game")]
public class SettingsJobsTests : IDisposable
{
	readonly GameWorld world;

	public SettingsJobsTests(GameWorld world)
	{
		this.world = world;
		SceneUi.Ready(world);
	}

	public void Dispose()
	{
		Wallet.CloseDialogs(world);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
	}

	TabbedPanel Open()
	{
		TabbedPanel window = Hud.Open(world, "SettingsButton").GetComponent<TabbedPanel>();
		Assert.Equal(PanelContainer.ContainerID.SETTINGS, GUIManager.Instance.CurrentInGamePanelID);
		return window;
	}

	/// <summary>The content of the window's tab, chosen by its header.</summary>
	T Tab<T>(UITab tab) where T : Component
	{
		world.Tap(tab.Button.gameObject);
		Assert.True(tab.Button.Window.activeSelf);
		return tab.GetComponentInChildren<T>();
	}

	[Fact]
	public void ChoosingALanguageRelabelsTheGameAndIsKept()
	{
		using (new LanguageResources(("EN", "Text", "SETTINGS", "en settings"), ("DE", "Text", "SETTINGS", "de settings"),
			("EN", "Buildings", "TAB_LANGUAGE", "en languages"), ("DE", "Buildings", "TAB_LANGUAGE", "de languages")))
		{
			TabbedPanel window = Open();
			UILabel title = window.transform.Find("Title Label").GetComponent<UILabel>();
			UILabel header = window.Tab3.Button.transform.Find("Button_Label").GetComponent<UILabel>();
			Assert.Equal("EN SETTINGS", title.text);
			Assert.Equal("en languages", header.text);
			LanguagePanel panel = Tab<LanguagePanel>(window.Tab3);
			LanguageButton english = panel.languageButtons.Single(b => b.language == "EN");
			LanguageButton german = panel.languageButtons.Single(b => b.language == "DE");
			Assert.Same(english, panel.currentSelection);

			world.Tap(german.gameObject);
			Assert.Equal(LanguageCode.DE, Language.CurrentLanguage());
			Assert.Equal("DE SETTINGS", title.text);
			Assert.Equal("de languages", header.text);
			Assert.Same(german, panel.currentSelection);
			Assert.False(english.selected);
			Assert.Equal("DE", PlayerPrefs.GetString("language"));
			Assert.True(world.RunUntil(() => (string)world.ServerDoc("profile")["lang"] == "DE", 5), "the choice is not saved");
			world.Tap(english.gameObject);
			Assert.Equal(LanguageCode.EN, Language.CurrentLanguage());
		}
		world.AssertNoExceptions();
	}

	/// <summary>A language the game holds no text for is not offered, however often its tab is shown.</summary>
	[Fact]
	public void ALanguageWithoutTextIsNotOffered()
	{
		using (LanguageResources.Without("RU"))
		{
			TabbedPanel window = Open();
			LanguagePanel panel = Tab<LanguagePanel>(window.Tab3);
			Tab<SettingsScreen>(window.Tab2);
			Tab<LanguagePanel>(window.Tab3);
			Assert.True(panel.languageButtons.Single(b => b.language == "DE").gameObject.activeSelf);
			Assert.False(panel.languageButtons.Single(b => b.language == "RU").gameObject.activeSelf);
		}
		world.AssertNoExceptions();
	}

	/// <summary>
	/// Graphics settings: the pending choice (quality, UI size, shadows, power saving, shader
	/// quality) is shown and Apply turns on, while the game keeps its settings until Apply, which
	/// stores them and restarts the game: it comes back with them.
	/// </summary>
	[Fact]
	public void AGraphicsChoiceIsAppliedByARestartAndKept()
	{
		int quality = QualitySettings.GetQualityLevel();
		QualitySetter.DeviceScreenSize size = QualitySetter.Instance.GetDeviceScreenSize();
		bool shadows = QualitySetter.Instance.DynamicShadows, powerSaving = Application.targetFrameRate == 30;
		int shaders = QualitySetter.Instance.GetShaderQuality();
		int wanted = quality > 0 ? quality - 1 : quality + 1;
		QualitySetter.DeviceScreenSize wantedSize = size > QualitySetter.DeviceScreenSize.SMALL ? size - 1 : size + 1;
		GraphicsSettingsPanel panel = Open().Tab2.GetComponentInChildren<SettingsScreen>().graphicsPanel;
		world.Tap(panel.openButton);
		Assert.True(panel.guiContainer.activeSelf);
		Assert.False(panel.Changed());
		Assert.Equal(Color.grey, panel.applyButton.button.color);
		// Apply with nothing changed does nothing.
		world.Tap(panel.applyButton.gameObject);
		Assert.False(GameManager.ApplicationIsRestarting);

		world.Tap(wanted < quality ? panel.decreaseQualityButton.gameObject : panel.increaseQualityButton.gameObject);
		world.Tap(wantedSize < size ? panel.decreaseUiSizeButton.gameObject : panel.increaseUiSizeButton.gameObject);
		// The toggles show the game's settings, then the pending choice: each flipped.
		Assert.Equal(powerSaving ? "SETTINGS_POWERSAVING_ON" : "SETTINGS_POWERSAVING_OFF", panel.powerConsumptionButton.label.text);
		Assert.Equal(shaders == QualitySetter.ShaderLODLowest ? "SETTINGS_SHADERS_LOW" : "SETTINGS_SHADERS_HIGH", panel.shaderQualityButton.label.text);
		world.Tap(panel.dynamicShadowsButton.gameObject);
		world.Tap(panel.powerConsumptionButton.gameObject);
		world.Tap(panel.shaderQualityButton.gameObject);
		Assert.Equal(shadows ? "SETTINGS_SHADOWS_OFF" : "SETTINGS_SHADOWS_ON", panel.dynamicShadowsButton.label.text);
		Assert.Equal(powerSaving ? "SETTINGS_POWERSAVING_OFF" : "SETTINGS_POWERSAVING_ON", panel.powerConsumptionButton.label.text);
		Assert.Equal(shaders == QualitySetter.ShaderLODLowest ? "SETTINGS_SHADERS_HIGH" : "SETTINGS_SHADERS_LOW", panel.shaderQualityButton.label.text);
		Assert.True(panel.DynamicShadowsChanged() && panel.PowerConsumptionChanged() && panel.ShaderQualityChanged());
		Assert.True(panel.Changed());
		Assert.Equal(Color.white, panel.applyButton.button.color);
		Assert.Equal("SETTINGS_QUALITY_" + QualitySetter.Instance.SettingsName[wanted], panel.qualityLabel.text);
		Assert.Equal(quality, QualitySettings.GetQualityLevel());
		Assert.Equal(size, QualitySetter.Instance.GetDeviceScreenSize());
		Assert.Equal(shadows, QualitySetter.Instance.DynamicShadows);
		Assert.Equal(shaders, QualitySetter.Instance.GetShaderQuality());
		Building mansion = Building.GetBuilding(eBuildingType.MANSION);
		try
		{
			world.Tap(panel.applyButton.gameObject);
			Assert.True(world.RunUntil(() => mansion == null && world.AtHome() && Building.AllInstances.Count > 0 && !GUIManager.Instance.loadingSreenIsOn
				&& TutorialsManager.Instance != null && TutorialsManager.Instance.m_ProgressLoaded, 60), "the restart did not reach the stronghold");
			Assert.Equal(wanted, QualitySettings.GetQualityLevel());
			Assert.Equal(wantedSize, QualitySetter.Instance.GetDeviceScreenSize());
			Assert.Equal(!shadows, QualitySetter.Instance.DynamicShadows);
			Assert.Equal(!powerSaving, Application.targetFrameRate == 30);
			Assert.NotEqual(shaders, QualitySetter.Instance.GetShaderQuality());
			Assert.Equal(!shadows, PlayerPrefs.GetInt("DynamicShadows") == 1);
			Assert.Equal(QualitySetter.Instance.GetShaderQuality(), PlayerPrefs.GetInt("ShaderQuality"));
		}
		finally
		{
			QualitySetter.Instance.SetQuality(quality);
			QualitySetter.Instance.SetUISize(size);
			if (QualitySetter.Instance.DynamicShadows != shadows)
				QualitySetter.Instance.ToggleDynamicShadows();
			if ((Application.targetFrameRate == 30) != powerSaving)
				QualitySetter.Instance.TogglePowerConsumption();
			if (QualitySetter.Instance.GetShaderQuality() != shaders)
				QualitySetter.Instance.ToggleShaderQuality();
		}
		world.AssertNoExceptions();
	}

	[Fact]
	public void ContactSupportOpensAMailWithThePlayersReport()
	{
		int opened = EngineHost.OpenedUrls.Count;
		world.Tap(Open().Tab2.GetComponentInChildren<ContactSupport>().gameObject);
		Assert.Equal(PanelContainer.ContainerID.NONE, GUIManager.Instance.CurrentInGamePanelID);
		string mail = EngineHost.OpenedUrls.Skip(opened).Single();
		Assert.StartsWith("mailto:", mail);
		string body = Uri.UnescapeDataString(mail.Substring(mail.IndexOf("&body=", StringComparison.Ordinal) + 6));
		Assert.Contains(GameManager.Instance.GetPlayerName(), body);
		Assert.Contains(Application.bundleIdentifier, body);
		world.AssertNoExceptions();
	}

	/// <summary>
	/// The settings tab's help pages turn both ways (round from the last to the first) with their
	/// titles, and its forum button opens the forum in the browser.
	/// </summary>
	[Fact]
	public void TheHelpPagesTurnAndTheForumOpens()
	{
		int opened = EngineHost.OpenedUrls.Count;
		HalpScreen help = Open().Tab2.GetComponentInChildren<HalpScreen>();
		Assert.Equal("HELPSCREEN_TITLE_UNITS", help.Title.text);
		Assert.Same(help.pages[0], help.currentPage.mainTexture);
		world.Tap(help.transform.Find("Next").gameObject);
		Assert.Equal("HELPSCREEN_TITLE_TOWERS", help.Title.text);
		Assert.Same(help.pages[1], help.currentPage.mainTexture);
		world.Tap(help.transform.Find("Previous").gameObject);
		world.Tap(help.transform.Find("Previous").gameObject);
		Assert.Equal("HELPSCREEN_TITLE_BUILDINGS", help.Title.text);
		Assert.Same(help.pages[2], help.currentPage.mainTexture);
		world.Tap(help.transform.parent.Find("ForumButton").gameObject);
		Assert.Equal(help.transform.parent.GetComponentInChildren<OpenLink>().url, EngineHost.OpenedUrls.Skip(opened).Single());
		world.AssertNoExceptions();
	}

	/// <summary>The about tab opens the licence, terms and privacy pages in the browser, and shows the player's support id.</summary>
	[Fact]
	public void TheAboutTabOpensTheLegalPages()
	{
		int opened = EngineHost.OpenedUrls.Count;
		AboutScreen about = Tab<AboutScreen>(Open().Tab1);
		Assert.Contains(GameManager.Instance.LocalPlayerData.GetSupportId(), about.supportIdLabel.text);
		world.Tap(about.EULAButton);
		world.Tap(about.TOSButton);
		world.Tap(about.PPButton);
		world.RunUntil(() => EngineHost.OpenedUrls.Count >= opened + 3, 3);
		string[] pages = EngineHost.OpenedUrls.Skip(opened).ToArray();
		Assert.Equal(3, pages.Length);
		Assert.EndsWith("-eula/", pages[0]);
		Assert.EndsWith("-tos/", pages[1]);
		Assert.EndsWith("-pacp/", pages[2]);
		world.AssertNoExceptions();
	}

	/// <summary>
	/// The settings tab's popups (credits, account linking) open from their buttons with their
	/// text; choosing a tab hides them.
	/// </summary>
	[Fact]
	public void TheSettingsPopupsOpenFromTheirButtonsAndATabHidesThem()
	{
		TabbedPanel window = Open();
		SettingsScreen screen = window.Tab2.GetComponentInChildren<SettingsScreen>();
		Assert.False(screen.creditsPanel.guiContainer.activeSelf);
		world.Tap(screen.creditsPanel.openButton);
		Assert.True(screen.creditsPanel.guiContainer.activeSelf);
		Assert.Equal("GAME_CREDITS", screen.creditsPanel.creditsLabel.text);
		world.Tap(screen.linkingPanel.openButton);
		Assert.True(screen.linkingPanel.guiContainer.activeSelf);
		Assert.Equal("LINKING_INFO", screen.linkingPanel.linkingLabel.text);

		Tab<SettingsScreen>(window.Tab2);
		Assert.False(screen.creditsPanel.guiContainer.activeSelf);
		Assert.False(screen.linkingPanel.guiContainer.activeSelf);
		world.AssertNoExceptions();
	}

	/// <summary>
	/// The back button closes the top window first; on the stronghold itself it asks whether to
	/// quit, and cancelling (the dialog's cancel button, or the back key again) keeps the game
	/// running. (Confirming quits the player, which would end the shared game, so it is not pressed here.)
	/// </summary>
	[Fact]
	public void TheBackButtonClosesTheTopWindowThenAsksToQuit()
	{
		Open();
		world.Back();
		Assert.Equal(PanelContainer.ContainerID.NONE, GUIManager.Instance.CurrentInGamePanelID);
		Assert.Null(SceneUi.Dialog<OkCancelDialog>());

		// Asked on each press, and cancelled.
		for (int i = 0; i < 2; i++)
		{
			world.Back();
			OkCancelDialog ask = SceneUi.Dialog<OkCancelDialog>();
			Assert.NotNull(ask);
			if (i == 0)
				world.Tap(ask.transform.Find("CancelButton").gameObject);
			else
				world.Back();
			Assert.Null(SceneUi.Dialog<OkCancelDialog>());
			Assert.False(EngineHost.QuitRequested);
			Assert.False(GUIManager.Instance.dialogOpen);
		}
		world.AssertNoExceptions();
	}

	/// <summary>The rating prompt, from the settings tab's rate button.</summary>
	RateGamePrompt OpenRatingPrompt()
	{
		world.Tap(Open().Tab2.GetComponentInChildren<SettingsScreen>().transform.Find("RateButton").gameObject);
		Assert.Equal(PanelContainer.ContainerID.RATE_GAME_PROMPT, GUIManager.Instance.CurrentInGamePanelID);
		return GUIManager.Instance.GetCurrentInGameWindow().GetComponent<RateGamePrompt>();
	}

	[Fact]
	public void TheRatingPromptAnswersAndOpensTheRatePage()
	{
		UniRate.Instance.Reset();
		RateGamePrompt prompt = OpenRatingPrompt();
		Assert.Equal("RATE_ME_FIRST_WINDOW_HEADER", prompt._title.text);
		Assert.False(prompt._positiveFeedback.activeSelf);
		world.Tap(prompt._initialPrompt.transform.Find("No").gameObject);
		Assert.True(prompt._negativeFeedback.activeSelf);
		Assert.False(prompt._initialPrompt.activeSelf);
		Assert.Equal("RATE_ME_NOENJOY_WINDOW_HEADER", prompt._title.text);
		world.Tap(prompt.transform.Find("CloseButton").gameObject);

		prompt = OpenRatingPrompt();
		world.Tap(prompt._initialPrompt.transform.Find("Yes").gameObject);
		Assert.True(prompt._positiveFeedback.activeSelf);
		Assert.Equal("RATE_ME_ENJOY_WINDOW_HEADER", prompt._title.text);
		world.Tap(prompt._positiveFeedback.transform.Find("Rate").gameObject);
		Assert.True(UniRate.Instance.ratedThisVersion);
		Assert.Equal(PanelContainer.ContainerID.NONE, GUIManager.Instance.CurrentInGamePanelID);
		world.AssertNoExceptions();
	}
}

/// <summary>Non-player jobs: the support SDK and the ad services, set up from the start.</summary>
[Collection("Game")]
public class ServicesJobsTests
{
	readonly GameWorld world;

	public ServicesJobsTests(GameWorld world)
	{
		this.world = world;
		SceneUi.Ready(world);
	}

	[Fact]
	public void TheSupportSdkIsInstalledWhenTheServerTurnsItOn()
	{
		Assert.True(NetworkManager.HelpshiftEnabled);
		Assert.True(GameManager.Instance.HelpshiftInstalled);
		Assert.True(Helpshift.HelpshiftSdk.getInstance().Installed);
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheAdServicesStartAndAskTheServerForTheirZones()
	{
		Assert.True(NetworkManager.AdvertsEnabled);
		Assert.True(Adverts.Initialized);
		Assert.False(Adverts.RewardVideoAvailable);
		Assert.True(world.Server.Log.Contains("/misc/PEARL_AD_REWARD"));
		world.AssertNoExceptions();
	}
}

/// <summary>Store &amp; economy: the seasonal event (the server runs an Easter event).</summary>
[Collection("Game")]
public class SeasonalEventJobsTests : IDisposable
{
	readonly GameWorld world;

	public SeasonalEventJobsTests(GameWorld world)
	{
		this.world = world;
		SceneUi.Ready(world);
	}

	public void Dispose()
	{
		Wallet.CloseDialogs(world);
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
	}

	static int Tokens
	{
		get { return GameManager.Instance.LocalPlayerData.GetTokens(); }
		set { GameManager.Instance.LocalPlayerData.SetTokens(value); }
	}

	/// <summary>
	/// The event shop from the event's building, which the stronghold holds once the tutorial is
	/// done (loaded again if it was not then): its ring menu's shop button; its store tab.
	/// </summary>
	SpecialStoreTab EventShop()
	{
		StrongholdScene.AfterTutorial();
		Building shop = Building.GetBuilding(eBuildingType.SPECIAL_SHOP);
		if (shop == null)
		{
			ReturnHome.Close();
			Assert.True(world.RunUntil(() => world.AtHome() && !GUIManager.Instance.loadingSreenIsOn
				&& (shop = Building.GetBuilding(eBuildingType.SPECIAL_SHOP)) != null, 30), "no event shop");
		}
		RtsCamera.instance.JumpTo(shop.position, true);
		RtsCamera.instance.ForcedUpdate();
		world.Tap(shop.gameObject);
		Assert.True(world.RunUntil(() => RadialMenu.current != null && RadialMenu.current.SelectedBuilding == shop, 5), "no ring menu");
		world.Tap(RadialMenu.current.specialShopButton);
		Assert.Equal(PanelContainer.ContainerID.SPECIAL_SHOP, GUIManager.Instance.CurrentInGamePanelID);
		return GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<SpecialStoreTab>();
	}

	static ShopItem Item(SpecialStoreTab store, string productId)
	{
		return store._buildingGrid.GetComponentsInChildren<ShopItem>().FirstOrDefault(i => i.productId == productId);
	}

	string TutorialProgressFile
	{
		get { return System.IO.Path.Combine(world.ServerData, "players", world.PlayerId, "tutorialprogress.json"); }
	}

	/// <summary>The server holds the given tutorial progress (none when null) and the game starts again, back at the stronghold with it loaded.</summary>
	void RestartWithTutorialProgress(string progress)
	{
		if (progress != null)
			System.IO.File.WriteAllText(TutorialProgressFile, progress);
		else
			System.IO.File.Delete(TutorialProgressFile);
		GameManager.Instance.Restart();
		world.Frames(5);
		Assert.True(world.RunUntil(() => world.AtHome() && Building.AllInstances.Count > 0 && !GUIManager.Instance.loadingSreenIsOn
			&& TutorialsManager.Instance != null && TutorialsManager.Instance.m_ProgressLoaded, 60), "the restart did not reach the stronghold");
	}

	[Fact]
	public void CatchingAnEventCreatureRaisesTheEventCurrency()
	{
		Assert.True(GameManager.Instance.eventActive);
		Assert.Equal(eEventType.EASTER, GameManager.Instance.specialEventType);
		// A player past the main tutorial.
		Assert.False(TutorialsManager.Instance.AnyMainTutorialsLeftToDo());
		CatchOne();

		// A new player meets no creature while the main tutorial is not done (the server holds
		// none of it done; the progress held before is given back after).
		string held = System.IO.File.Exists(TutorialProgressFile) ? System.IO.File.ReadAllText(TutorialProgressFile) : null;
		RestartWithTutorialProgress("{\"tutorial\":[],\"rewards\":[]}");
		try
		{
			Assert.True(TutorialsManager.Instance.AnyMainTutorialsLeftToDo());
			Assert.True(Object.FindObjectOfType<EventAI>() == null, "a creature stays during the tutorial");
		}
		finally
		{
			RestartWithTutorialProgress(held);
		}
	}

	void CatchOne()
	{
		int tokens = Tokens;
		// The island's creature (there once the island is loaded after the tutorial) wakes beside a
		// building and runs off; a finger catches it in the open.
		EventAI creature = Object.FindObjectOfType<EventAI>();
		if (creature == null)
		{
			ReturnHome.Close();
			Assert.True(world.RunUntil(() => world.AtHome() && !GUIManager.Instance.loadingSreenIsOn
				&& (creature = Object.FindObjectOfType<EventAI>()) != null, 30), "the creature left the stronghold");
		}
		GameObject go = creature.gameObject;
		Func<bool> clear = () =>
		{
			Bounds around = creature.cachedCollider.bounds;
			around.Expand(2f);
			return !Building.AllInstances.Any(b => b != null && b.cachedCollider != null && b.cachedCollider.bounds.Intersects(around));
		};
		Assert.True(world.RunUntil(() => !creature.Sleeping && creature.cachedRenderer.enabled && clear(), 10), "the creature does not wake");
		float speed = creature.Speed;
		creature.Speed = 0f;
		RtsCamera.instance.JumpTo(go.transform.position, true);
		RtsCamera.instance.ForcedUpdate();
		world.Tap(go);
		int reward = GameManager.Instance.EasterCurrencyRewardCount;
		Assert.True(reward > 0);
		Assert.Equal(tokens + reward, Tokens);
		Assert.Contains(Object.FindObjectsOfType<CollectMessage>(), m => m.textLabel.text == "+" + reward);
		// Caught, it sleeps again: a second tap at once catches nothing.
		Assert.True(creature.Sleeping);
		world.Tap(go);
		Assert.Equal(tokens + reward, Tokens);
		creature.Speed = speed;
		// The catch is kept with the player's data, saved as the game goes to the background.
		EngineHost.SendApplicationPause(true);
		world.Frames(2);
		EngineHost.SendApplicationPause(false);
		Assert.True(world.RunUntil(() => (int)world.ServerDoc("profile")["special_event_valentine"] == tokens + reward, 5), "the catch is not saved");
		world.AssertNoExceptions();
	}

	[Fact]
	public void AnEventBoostIsBoughtWithEventCurrencyAndShownRunning()
	{
		GameManager.Instance.LocalPlayerData.SetSpecialCoinBoostEndTime(NetworkManager.GetCurrentUTCTime());
		Tokens = 25;
		DateTime before = NetworkManager.GetCurrentUTCTime();
		SpecialStoreTab store = EventShop();
		SpecialShopWindow window = store.GetComponentInParent<SpecialShopWindow>();
		Assert.Equal("25", window.currencyAmountLabel.text);
		ShopItem boost = Item(store, "easter_gold_boost");
		Assert.NotNull(boost);
		world.Tap(boost._buildButton);
		Assert.Equal(15, Tokens);
		Assert.True(SceneUi.Dialog<PurchaseResultsDialog>().isSuccessFull);
		Assert.InRange((GameManager.Instance.LocalPlayerData.GetSpecialCoinBoostEndTime() - before).TotalMinutes, 59, 61);
		Assert.Equal(0.5f, GameManager.Instance.LocalPlayerData.GetSpecialCoinBoostAmount());
		Assert.True(world.RunUntil(() => (int)world.ServerDoc("profile")["special_event_valentine"] == 15, 5));
		Wallet.CloseDialogs(world);
		world.Tap(window.transform.Find("CloseButton").gameObject);
		Assert.True(world.RunUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE, 2));

		// While it runs, the shop shows its time left instead of selling it again.
		boost = Item(EventShop(), "easter_gold_boost");
		Assert.False(NGUITools.GetActive(boost._buildButton));
		Assert.True(NGUITools.GetActive(boost._durationContainer));
		GameManager.Instance.LocalPlayerData.SetSpecialCoinBoostEndTime(NetworkManager.GetCurrentUTCTime());
		world.AssertNoExceptions();
	}

	[Fact]
	public void AnEventItemThatCostsMoreThanHeldIsRefused()
	{
		GameManager.Instance.LocalPlayerData.SetSpecialCoinBoostEndTime(NetworkManager.GetCurrentUTCTime());
		Tokens = 3;
		world.Tap(Item(EventShop(), "easter_gold_boost")._buildButton);
		Assert.Equal(3, Tokens);
		Assert.NotNull(SceneUi.Dialog<OkDialog>());
		Assert.Null(SceneUi.Dialog<PurchaseResultsDialog>());
		Assert.True(GameManager.Instance.LocalPlayerData.GetSpecialCoinBoostEndTime() <= NetworkManager.GetCurrentUTCTime());
		world.AssertNoExceptions();
	}
}
