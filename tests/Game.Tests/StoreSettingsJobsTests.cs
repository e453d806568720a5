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

/// <summary>
/// The UI that the game's scenes and panel prefabs hold, built as they hold it: the UI root with
/// the anchor that GUIManager puts its panels under, and panels whose widget fields point at
/// child widgets.
/// </summary>
static class SceneUi
{
	/// <summary>The Loader scene's UI root and the anchor GUIManager parents its panels to.</summary>
	public static GameObject Anchor()
	{
		if (GUIManager.Instance.uiAnchor == null)
		{
			GameObject root = new GameObject("UI Root");
			root.AddComponent<UIRoot>();
			Object.DontDestroyOnLoad(root);
			GameObject anchor = new GameObject("Anchor");
			anchor.transform.parent = root.transform;
			GUIManager.Instance.uiAnchor = anchor;
		}
		return GUIManager.Instance.uiAnchor;
	}

	/// <summary>A child object of parent (the anchor when null) named name.</summary>
	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = (parent ?? Anchor()).transform;
		go.transform.localScale = Vector3.one;
		return go;
	}

	/// <summary>A panel object under the anchor holding T, its widgets filled in.</summary>
	public static T Panel<T>(string name) where T : Component
	{
		GameObject go = Child(null, name);
		go.AddComponent<UIPanel>();
		return Widgets(go.AddComponent<T>());
	}

	/// <summary>
	/// Each widget field of c left empty (labels, sprites, grids, scroll panels, plain objects)
	/// points at a child object holding that widget, as the prefab's fields do.
	/// </summary>
	public static T Widgets<T>(T c) where T : Component
	{
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.GetValue(c) is Object existing && existing != null)
					continue;
				if (f.FieldType == typeof(GameObject))
					f.SetValue(c, Child(c.gameObject, f.Name));
				else if (typeof(UIWidget).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(UIGrid) || f.FieldType == typeof(UIDraggablePanel) || f.FieldType == typeof(UITable))
					f.SetValue(c, Child(c.gameObject, f.Name).AddComponent(f.FieldType));
			}
		}
		return c;
	}

	/// <summary>The open dialog holding T, or null.</summary>
	public static T Dialog<T>() where T : Component
	{
		return Object.FindObjectOfType<T>();
	}
}

/// <summary>
/// The construction and store window (GUI/Panels/BuildingMenu) as its prefab holds it: a button
/// per category, in the overview and in the small side bar, the scrolling list and the shop item
/// card that is cloned per offer.
/// </summary>
sealed class StoreMenu : IDisposable
{
	public readonly BuildingMenu Menu;
	readonly GameObject templates;

	public StoreMenu()
	{
		GameObject go = SceneUi.Child(null, "BuildingMenu");
		go.AddComponent<UIPanel>();
		Menu = go.AddComponent<BuildingMenu>();
		Menu._attack = Category("Attack", eBuildingShopCategory.ATTACK);
		Menu._defense = Category("Defense", eBuildingShopCategory.DEFENSE);
		Menu._production = Category("Production", eBuildingShopCategory.PRODUCTION);
		Menu._decorative = Category("Decorative", eBuildingShopCategory.DECORATIVE);
		Menu._currency = Category("Currency", eBuildingShopCategory.CURRENCY);
		Menu._immunity = Category("Immunity", eBuildingShopCategory.IMMUNITY);
		Menu._skulls = Category("Skulls", eBuildingShopCategory.SKULLS);
		Menu._chest = Category("Chest", eBuildingShopCategory.CHEST);
		Menu._attackSmall = Category("AttackSmall", eBuildingShopCategory.ATTACK);
		Menu._defenseSmall = Category("DefenseSmall", eBuildingShopCategory.DEFENSE);
		Menu._productionSmall = Category("ProductionSmall", eBuildingShopCategory.PRODUCTION);
		Menu._decorativeSmall = Category("DecorativeSmall", eBuildingShopCategory.DECORATIVE);
		Menu._currencySmall = Category("CurrencySmall", eBuildingShopCategory.CURRENCY);
		Menu._immunitySmall = Category("ImmunitySmall", eBuildingShopCategory.IMMUNITY);
		Menu._skullsSmall = Category("SkullsSmall", eBuildingShopCategory.SKULLS);
		Menu._chestSmall = Category("ChestSmall", eBuildingShopCategory.CHEST);
		Menu._backButton = Category("Back", eBuildingShopCategory.NONE);
		GameObject scroll = SceneUi.Child(go, "Scroll");
		Menu._buildingScrollPanel = scroll.AddComponent<UIDraggablePanel>();
		Menu._buildingListGrid = SceneUi.Child(scroll, "Grid").AddComponent<UIGrid>();
		// The card prefab: an asset, not a live object; here it waits under an inactive holder.
		templates = SceneUi.Child(go, "Prefabs");
		templates.SetActive(false);
		Menu._shopItemPrefab = SceneUi.Widgets(SceneUi.Child(templates, "ShopItem").AddComponent<ShopItem>()).gameObject;
		Menu._skullItemPrefab = Menu._shopItemPrefab;
		Menu._chestItemPrefab = Menu._shopItemPrefab;
		Menu._immunityItemPrefab = Menu._shopItemPrefab;
		SceneUi.Widgets(Menu);
	}

	BuildMenuCategory Category(string name, eBuildingShopCategory category)
	{
		BuildMenuCategory c = SceneUi.Widgets(SceneUi.Child(Menu.gameObject, name).AddComponent<BuildMenuCategory>());
		c._parentPanel = Menu;
		c._category = category;
		return c;
	}

	/// <summary>The offers the window lists now.</summary>
	public List<ShopItem> Items
	{
		get { return Menu._buildingListGrid.GetComponentsInChildren<ShopItem>().ToList(); }
	}

	public ShopItem Item(string productId)
	{
		return Items.FirstOrDefault(i => i.productId == productId);
	}

	public void Dispose()
	{
		if (Menu != null)
			Object.Destroy(Menu.gameObject);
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
		SceneUi.Anchor();
	}

	public void Dispose()
	{
		StoreProducts.Reset();
		foreach (OkDialog d in Object.FindObjectsOfType<OkDialog>())
			d.CloseClicked();
		world.Frames(2);
	}

	int ServerSkulls()
	{
		return (int)world.ServerDoc("profile")["skulls"];
	}

	/// <summary>The skulls category lists the money packs; the store answers unpaid, so nothing is given.</summary>
	[Fact]
	public void BuyingSkullsForMoneyShowsTheStoreFailureAndGivesNothing()
	{
		Assert.True(world.RunUntil(PurchaseManager.IsStoreEnabled, 10), "the store did not start\n" + string.Join("\n", world.Exceptions));
		int skulls = GameManager.Instance.GetSkullAmount();
		using (StoreMenu store = new StoreMenu())
		{
			world.Frames(2);
			world.Tap(store.Menu._skulls.gameObject);
			Assert.True(world.RunUntil(() => store.Item("skulls_small") != null, 5));
			ShopItem pack = store.Item("skulls_small");
			Assert.Equal(StoreCurrency.MONEY, pack.currency);

			world.Tap(pack._buildButton);
			Assert.True(world.RunUntil(() => SceneUi.Dialog<OkDialog>() != null, 5), "no purchase failure shown");
			Assert.Null(GUIManager.purchaseConnectingDialog);
			Assert.False(PurchaseManager.jui);
			SceneUi.Dialog<OkDialog>().OkClicked();
			world.Frames(2);
			Assert.False(PurchaseManager.validateReceiptInProgress);
		}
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
		using (StoreMenu store = new StoreMenu())
		{
			world.Frames(2);
			world.Tap(store.Menu._skulls.gameObject);
			Assert.True(world.RunUntil(() => store.Item("skulls_large") != null, 5));
			world.Tap(store.Item("skulls_large")._buildButton);
			Assert.True(world.RunUntil(() => SceneUi.Dialog<OkDialog>() != null, 5), "no purchase failure shown");
			SceneUi.Dialog<OkDialog>().OkClicked();
			world.Frames(2);
		}
		JsonArray sent = world.ServerDoc("receipts").AsArray();
		Assert.Equal(receipts + 1, sent.Count);
		Assert.Equal("skulls_large", (string)sent[sent.Count - 1]["productid"]);
		world.Frames(30);
		Assert.Equal(skulls, GameManager.Instance.GetSkullAmount());
		Assert.Equal(skulls, ServerSkulls());
		world.AssertNoExceptions();
	}
}
