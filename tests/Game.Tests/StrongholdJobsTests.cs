using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// What the stronghold's scene (and the Loader scene's GUI) hold for the building jobs, built as
/// the scenes hold it: the main camera (RtsCamera with its touch input) over the island's ground,
/// the NGUI root with the GUI manager's anchor and indicator panel, and the panels and bars the
/// game loads from its resources, handed to the game's resource cache.
/// </summary>
static class StrongholdScene
{
	static readonly Vector3 IslandCentre = new Vector3(3f, 12.05f, 15f);

	/// <summary>The stronghold's main camera, looking down on the island.</summary>
	public static Camera MainCamera()
	{
		if (Camera.main != null)
			return Camera.main;
		GameObject ground = new GameObject("Island");
		BoxCollider groundCollider = ground.AddComponent<BoxCollider>();
		groundCollider.center = new Vector3(0f, -0.5f, 0f);
		groundCollider.size = new Vector3(200f, 1f, 200f);
		ground.transform.position = new Vector3(IslandCentre.x, IslandCentre.y, IslandCentre.z);
		GameObject go = new GameObject("Main Camera");
		go.tag = "MainCamera";
		Camera camera = go.AddComponent<Camera>();
		RtsCamera rts = go.AddComponent<RtsCamera>();
		RtsCameraTouch touch = go.AddComponent<RtsCameraTouch>();
		touch.AllowPan = true;
		touch.PanSpeed = 50f;
		touch.AllowZoom = true;
		touch.ZoomSpeed = 500f;
		touch.OneFingerPan = true;
		touch.MinimumCoefficient = 1f;
		touch.MaximumCoefficient = 1f;
		rts.Smoothing = false;
		rts.MinDistance = 10f;
		rts.MaxDistance = 60f;
		rts.Distance = 40f;
		rts.Tilt = 60f;
		rts.LookAt = IslandCentre;
		rts.ForcedUpdate();
		return camera;
	}

	/// <summary>The NGUI root of the Loader scene with the GUI manager's anchor and indicator panel.</summary>
	public static Transform UiAnchor()
	{
		GUIManager gui = GUIManager.Instance;
		if (gui.uiAnchor != null)
			return gui.uiAnchor.transform;
		int layer = LayerMask.NameToLayer("NGUI");
		GameObject root = new GameObject("UI Root");
		root.layer = layer;
		root.transform.position = new Vector3(0f, -1000f, 0f);
		root.AddComponent<UIRoot>();
		UnityEngine.Object.DontDestroyOnLoad(root);
		GameObject cameraGo = Child(root.transform, "Camera");
		Camera camera = cameraGo.AddComponent<Camera>();
		camera.cullingMask = 1 << layer;
		camera.orthographic = true;
		cameraGo.AddComponent<UICamera>();
		GameObject anchor = Child(cameraGo.transform, "Anchor");
		gui.uiAnchor = anchor;
		GameObject indicators = Child(anchor.transform, "IndicatorPanel");
		gui.indicatorPanel = indicators.AddComponent<UIPanel>();
		return anchor.transform;
	}

	/// <summary>A child object on the parent's layer.</summary>
	public static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.layer = parent.gameObject.layer;
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		return go;
	}

	/// <summary>A button of the GUI: a collider that a finger can touch, under parent.</summary>
	public static GameObject Button(Transform parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<BoxCollider>().size = new Vector3(40f, 40f, 1f);
		return go;
	}

	public static UILabel Label(Transform parent, string name)
	{
		return Child(parent, name).AddComponent<UILabel>();
	}

	static GameObject s_PrefabHolder;

	/// <summary>
	/// A prefab that the game loads from its resources by path, built by build under an inactive
	/// holder (so, like an asset, it never wakes) and put into the game's resource cache.
	/// </summary>
	public static void Prefab(string path, Func<Transform, GameObject> build)
	{
		ResourceManager.ObjectData cached;
		if (ResourceManager.GetObject(path, out cached) && cached.obj != null)
			return;
		if (s_PrefabHolder == null)
		{
			s_PrefabHolder = new GameObject("Prefabs");
			s_PrefabHolder.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(s_PrefabHolder);
		}
		if (ResourceManager.HasObject(path))
			ResourceManager.Clear();
		GameObject prefab = build(s_PrefabHolder.transform);
		ResourceManager.AddObject(path, prefab);
	}

	/// <summary>A panel prefab root: the panel on the GUI layer, under the holder.</summary>
	public static GameObject Panel(Transform holder, string name)
	{
		GameObject go = new GameObject(name);
		go.layer = LayerMask.NameToLayer("NGUI");
		go.transform.parent = holder;
		go.AddComponent<UIPanel>();
		return go;
	}

	/// <summary>The bar over a building being built, with its instant finish button.</summary>
	public static void ConstructionBar()
	{
		Prefab("GUI/Bars/ConstructionBar", holder =>
		{
			GameObject bar = Panel(holder, "ConstructionBar");
			ConstructionBar script = bar.AddComponent<ConstructionBar>();
			script.Bar = Child(bar.transform, "Fill").AddComponent<UISprite>();
			script.Label = Label(bar.transform, "Time");
			GameObject finish = Button(bar.transform, "Finish");
			finish.AddComponent<ConstructionBarFinish>();
			Label(finish.transform, "PriceLbl");
			return bar;
		});
	}

	/// <summary>The HUD's confirm and cancel buttons of a building being placed or moved.</summary>
	public static (GameObject place, GameObject cancel) PlacementButtons()
	{
		Transform anchor = UiAnchor();
		Transform existing = anchor.Find("Placement");
		GameObject group = existing != null ? existing.gameObject : Child(anchor, "Placement");
		Transform placeT = group.transform.Find("Place");
		if (placeT != null)
			return (placeT.gameObject, group.transform.Find("Cancel").gameObject);
		GameObject place = Button(group.transform, "Place");
		PlaceBuilding placeScript = place.AddComponent<PlaceBuilding>();
		GameObject cancel = Button(group.transform, "Cancel");
		cancel.AddComponent<DestroyBuilding>().placeButton = placeScript;
		return (place, cancel);
	}

	/// <summary>The entry of a building type in the construction menu, as the menu fills it.</summary>
	public static GameObject BuildMenuEntry(eBuildingType type)
	{
		Transform anchor = UiAnchor();
		GameObject entry = Child(anchor, "ShopItem " + type);
		GameObject build = Button(entry.transform, "Build_Button");
		build.AddComponent<BuildBuildingButton>().buildingType = type;
		return build;
	}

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
		StrongholdScene.MainCamera();
		StrongholdScene.UiAnchor();
		// The stronghold is ready once its buildings hold their cells of the grid.
		Assert.True(world.RunUntil(() => BlockerManager.Instance.freeAreasInitialized, 10));
	}

	/// <summary>Runs frames until until() holds; fails with the game's exceptions and last log lines otherwise.</summary>
	void Until(Func<bool> until, double seconds = 3)
	{
		if (!world.RunUntil(until, seconds))
			Assert.Fail("not reached in " + seconds + " s\n" + string.Join("\n", world.Exceptions) + "\n--- log:\n" + string.Join("\n", world.Log.Where(l => !l.Contains("[DDNA]")).TakeLast(25)));
	}

	/// <summary>The player's buildings as the server keeps them, by id.</summary>
	Dictionary<string, JsonNode> ServerBuildings()
	{
		return world.ServerDoc("buildings").AsArray().ToDictionary(b => (string)b["_id"], b => b);
	}

	/// <summary>Runs frames until the server's copy of the building satisfies holds.</summary>
	bool ServerHas(string id, Func<JsonNode, bool> holds, double seconds = 5)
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

	[Fact]
	public void PlaceANewBuildingFromTheConstructionMenu()
	{
		StrongholdScene.ConstructionBar();
		var (place, _) = StrongholdScene.PlacementButtons();
		GameObject entry = StrongholdScene.BuildMenuEntry(eBuildingType.ARCHER_TOWER);
		HaveGold(400);
		int gold = GameManager.Instance.LocalPlayerGoldAmount();
		int towers = Building.GetAllBuildingsByType(eBuildingType.ARCHER_TOWER).Count;

		world.Tap(entry);
		Until(() => BuildingManager.Instance.IsBuildingBeingMoved());
		Building ghost = BuildingManager.Instance.MovedBuildings.Single();
		Assert.Equal(eBuildingType.ARCHER_TOWER, ghost.buildingType);
		Assert.True(ghost.CanPlace());
		Assert.Equal(gold, GameManager.Instance.LocalPlayerGoldAmount());

		world.Tap(place);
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
		Until(() => !ghost.Upgrading, 10);
		Assert.Equal(1, ghost.Level);
		Assert.Equal(1, BuildingManager.Instance.GetAvailableCarpenters());
		Assert.True(ServerHas(ghost.Data.Id, b => !(bool)b["upgrading"] && (int)b["level"] == 1));
		world.AssertNoExceptions();
	}
}
