// Stands in for the Unity player's build: the table of scenes (build settings order) and, for
// each scene, its root objects with the project's own components that the code expects there.
// Only the start path's scenes, the intro and the battle's levels (map, camps) are here, holding
// the level objects that the code finds, casts touches against or raids (ground, camera input,
// landing and land areas, creatures, a camp's buildings) in their plainest form: art is left out,
// and the panels that the Loader scene references are the placeholder prefabs of the game's
// resources folder.
using System;
using System.Linq;
using UnityEngine;

namespace PlayerStandIn
{
	public static class Scenes
	{
		public const string Loader = "Loader";
		public const string Management = "Management";
		public const string Stronghold = "Stronghold_Var_01";
		public const string Intro = "Intro";
		public const string Map = "Map";
		public const string Camp = "Camp_01";
		public const string CampContent = "Camp_01_Content";

		/// <summary>The middle of the island, on the ground the buildings stand on.</summary>
		static readonly Vector3 IslandCentre = new Vector3(3f, 12.05f, 15f);

		/// <summary>Fills the engine's table of scenes; the first one is the one the player starts.</summary>
		public static void Register()
		{
			EngineHost.RegisterScene(Loader, Logged(Loader, BuildLoader));
			EngineHost.RegisterScene(Management, Logged(Management, BuildManagement));
			EngineHost.RegisterScene(Stronghold, Logged(Stronghold, BuildStronghold));
			EngineHost.RegisterScene(Intro, Logged(Intro, BuildIntro));
			EngineHost.RegisterScene(Map, Logged(Map, BuildMap));
			EngineHost.RegisterScene(Camp, Logged(Camp, BuildCamp));
			EngineHost.RegisterScene(CampContent, Logged(CampContent, BuildCampContent));
		}

		/// <summary>The scene's build, saying in the log that the player loads it.</summary>
		static Action Logged(string name, Action build)
		{
			return () =>
			{
				Debug.Log("[player] loading scene " + name);
				build();
			};
		}

		/// <summary>
		/// The first scene. GUIManager wakes first: Loader's routine shows the loading screen
		/// through it at once (the scene's reference to it: hidden, the screen shows the level's
		/// HUD layer). LoadingScreen lives on the GUI object, which GUIManager keeps
		/// across scene loads, as it keeps the scene's UI root and the anchor it puts its panels,
		/// dialogs and indicator panel under.
		/// </summary>
		static void BuildLoader()
		{
			GameObject root = new GameObject("UI Root");
			root.AddComponent<UIRoot>();
			GameObject anchor = new GameObject("Anchor");
			anchor.transform.parent = root.transform;
			// The panel the GUI manager finds by name and hangs the bars and icons over the world on.
			new GameObject("IndicatorPanel").AddComponent<UIPanel>().transform.parent = anchor.transform;
			GameObject gui = new GameObject("GUIManager");
			GUIManager manager = gui.AddComponent<GUIManager>();
			manager.uiRoot = root.GetComponent<UIRoot>();
			manager.uiAnchor = anchor;
			// A building is upgraded in its ring menu (the upgrade button asks to confirm there).
			manager.UseRadialMenuUpgrade = true;
			// The panel prefabs that the scene references (the others the game loads by path): the
			// HUD first, and the in-game panels that have no path, the building's window and the map.
			manager.panels = new[] { Panel(PanelContainer.ContainerID.HUD, "GUI/Panels/HUD") };
			manager.ingamepanels = new[]
			{
				Panel(PanelContainer.ContainerID.BUILDING_INFO_WINDOW, "GUI/Panels/BuildingInfoWindow"),
				Panel(PanelContainer.ContainerID.MAP, "GUI/Panels/Map"),
			};
			manager.loadingScreen = gui.AddComponent<LoadingScreen>();
			new GameObject("Loader").AddComponent<Loader>();
		}

		/// <summary>A panel prefab of the resources folder, as the scene's reference to it.</summary>
		static PanelContainer Panel(PanelContainer.ContainerID id, string path)
		{
			return new PanelContainer { ID = id, panel = ((GameObject)Resources.Load(path)).GetComponent<UIPanel>() };
		}

		/// <summary>Loaded additively by Loader: the singletons, each registering itself in Awake.</summary>
		static void BuildManagement()
		{
			One(typeof(NetworkManager));
			One(typeof(GameManager));
			One(typeof(GameDataManager));
			One(typeof(TutorialsManager));
			One(typeof(BuildingManager));
			One(typeof(UnitManager));
			One(typeof(LeaderManager));
			One(typeof(BlockerManager));
			One(typeof(BuffManager));
			One(typeof(MusicManager), typeof(AudioSource));
			One(typeof(QualitySetter));
			One(typeof(ReplayManager));
			One(typeof(RaidManager));
			One(typeof(SquadManager));
			One(typeof(ParticleManager));
			One(typeof(NotificationManager));
			One(typeof(OffersManager));
			One(typeof(PurchaseManager));
			One(typeof(GameErrors));
			One(typeof(PirateEventCreator));
			One(typeof(MissionManager));
			One(typeof(ShowMeHowManager));
			// The build's scene list, which the game looks level names up in.
			GameObject scenes = new GameObject("BuildScenes");
			scenes.AddComponent<BuildScenes>().scenes = EngineHost.SceneNames.ToArray();
		}

		/// <summary>
		/// The stronghold level (the player's own, and another player's for a visit or a raid): its
		/// SceneScript (scene id 0), the main camera that world touches are cast from, the touch
		/// input of the level with the spawner that lands squads in a raid, and the spot where the
		/// league's mermaid statue and the seasonal event's shop stand (DefaultBuildingLocation, which
		/// the game puts them on), the island's land areas and its creatures: a rat, a bird and the
		/// seasonal event's creature (the rat and the event's creature leave another's island).
		/// </summary>
		static void BuildStronghold()
		{
			BuildLevel();
			GameObject mermaid = new GameObject("MermaidLocation");
			mermaid.transform.position = new Vector3(-8f, 12.05f, 15f);
			mermaid.AddComponent<DefaultBuildingLocation>().BuildingType = eBuildingType.BRAWL_MERMAID;
			GameObject shop = new GameObject("SpecialShopLocation");
			shop.transform.position = new Vector3(-8f, 12.05f, 21f);
			shop.AddComponent<DefaultBuildingLocation>().BuildingType = eBuildingType.SPECIAL_SHOP;
			LandArea("home", 10, 2, 2, 2);
			LandArea("east", 2, 2, 4, 4, "home");
			Creature<RatAI>("Rat", new Vector3(-6f, 12.05f, 4f)).StatType = MissionManager.StatsTypes.RATS_POPPED;
			Creature<TappableAnimal>("Bird", new Vector3(14f, 12.05f, 4f)).StatType = MissionManager.StatsTypes.BIRDS_POPPED;
			Creature<EventAI>("EventCreature", new Vector3(-6f, 12.05f, 26f));
		}

		/// <summary>
		/// A creature of the island that a finger catches (T says how it behaves): its body, a
		/// collider on the units' layer (not ground), and its model's renderer, which it hides while
		/// it sleeps.
		/// </summary>
		static T Creature<T>(string name, Vector3 position) where T : TappableAnimal
		{
			GameObject go = new GameObject(name);
			go.layer = LayerMask.NameToLayer("Units");
			go.transform.position = position;
			go.AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
			GameObject model = new GameObject("Model");
			model.transform.parent = go.transform;
			model.transform.localPosition = Vector3.zero;
			model.AddComponent<MeshRenderer>();
			return go.AddComponent<T>();
		}

		/// <summary>
		/// A land area of the island: a blocker over the building grid's cells (origin and size in
		/// cells) that a tap offers to unlock once any of the areas named in after is unlocked; one
		/// after none unlocks by itself.
		/// </summary>
		static void LandArea(string id, int x, int z, int width, int height, params string[] after)
		{
			GameObject go = new GameObject("LandArea_" + id);
			go.transform.position = BlockerManager.grid.origin + new Vector3(x + width * 0.5f, 12.2f, z + height * 0.5f);
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
			GridBlocker blocker = go.AddComponent<GridBlocker>();
			blocker.UniqueID = id;
			blocker.subGrids = new[] { new AreaSubGrid(new Vector2(x, z), width, height) };
			blocker.UnlockDependancyALL = new string[0];
			blocker.UnlockDependancyANY = after;
			blocker.autoUnlock = after.Length == 0;
			// Unlocked, it stays, so that a tap can lock it again (the server's LOCK_AREAS).
			blocker.disableWhenUnlocking = false;
		}

		/// <summary>
		/// What a level of the island holds: SceneScript, the main camera, the touch input and the
		/// spawner, the island's ground (its top at the height the buildings stand on) and the
		/// landing area of a raid (its corners, on the layer the spawner casts a tap against).
		/// </summary>
		static void BuildLevel()
		{
			One(typeof(SceneScript));
			MainCamera();
			One(typeof(TouchManager), typeof(Spawner));
			// The ground's point (where a finger on "Island" presses) is open ground behind the
			// buildings; its collider spreads around the middle of the island.
			GameObject ground = new GameObject("Island");
			ground.transform.position = IslandCentre + new Vector3(0f, 0f, 13f);
			BoxCollider groundCollider = ground.AddComponent<BoxCollider>();
			groundCollider.center = new Vector3(0f, -0.5f, -13f);
			groundCollider.size = new Vector3(200f, 1f, 200f);
			GameObject zone = new GameObject("SpawnZone");
			zone.layer = LayerMask.NameToLayer("SpawnZone");
			zone.transform.position = new Vector3(4f, 12f, 3f);
			zone.AddComponent<BoxCollider>().size = new Vector3(6f, 0.2f, 3f);
			zone.AddComponent<MeshRenderer>();
			int i = 0;
			foreach (Vector3 corner in new[] { new Vector3(-3f, 0f, -1.5f), new Vector3(-3f, 0f, 1.5f), new Vector3(3f, 0f, 1.5f), new Vector3(3f, 0f, -1.5f) })
			{
				GameObject c = new GameObject("Corner" + i++);
				c.transform.parent = zone.transform;
				c.transform.localPosition = corner;
			}
			zone.AddComponent<SpawnZone>();
		}

		/// <summary>
		/// The world map: the level's camera. The map itself (regions, camps, their icons) is the MAP
		/// panel the GUI manager shows when the level has loaded.
		/// </summary>
		static void BuildMap()
		{
			MainCamera();
		}

		/// <summary>
		/// A pirate camp of the world map, raided from its map popup: as the stronghold level, its
		/// SceneScript, camera and touch input with the spawner, ground and landing area, and the
		/// LevelLoader that loads the camp's content scene (its buildings) and then hides the loading
		/// screen.
		/// </summary>
		static void BuildCamp()
		{
			BuildLevel();
			GameObject loader = new GameObject("LevelLoader");
			loader.SetActive(false);
			loader.AddComponent<LevelLoader>().level = CampContent;
			loader.SetActive(true);
		}

		/// <summary>
		/// The camp's content scene, which its LevelLoader loads: the camp's buildings where the scene
		/// places them (the building prefabs of the game's resources, each of its level), which the
		/// game replaces with the camp's own once the scene is in: a mansion, which holds the camp's
		/// loot, a gold storage beside it and an archer tower further back.
		/// </summary>
		static void BuildCampContent()
		{
			CampBuilding("Slots/Mansion", 4f, 9f);
			CampBuilding("Slots/GoldStorage", 9f, 9f);
			CampBuilding("Slots/PistolTower", 4f, 23f);
		}

		static void CampBuilding(string prefab, float x, float z)
		{
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab));
			go.transform.position = new Vector3(x, 12.05f, z);
			go.GetComponent<Building>().InitLevel = 1;
		}

		/// <summary>
		/// The level's main camera, an RTS camera looking down on the middle of the island, with its
		/// touch input: one finger drags it around, two pinch it nearer or farther.
		/// </summary>
		static GameObject MainCamera()
		{
			GameObject go = new GameObject("Main Camera");
			go.SetActive(false);
			go.tag = "MainCamera";
			go.AddComponent<Camera>();
			RtsCamera rts = go.AddComponent<RtsCamera>();
			rts.Smoothing = false;
			rts.MinDistance = 10f;
			rts.MaxDistance = 60f;
			rts.Distance = 40f;
			rts.Tilt = 85f;
			rts.LookAt = IslandCentre;
			RtsCameraTouch touch = go.AddComponent<RtsCameraTouch>();
			touch.AllowPan = true;
			touch.PanSpeed = 50f;
			touch.AllowZoom = true;
			touch.ZoomSpeed = 500f;
			go.SetActive(true);
			return go;
		}

		/// <summary>The intro cinematic (replayed from the settings): its IntroScreen with the music's AudioSource.</summary>
		static void BuildIntro()
		{
			GameObject intro = One(typeof(IntroScreen), typeof(AudioSource));
			intro.GetComponent<IntroScreen>().IntroMusic = intro.GetComponent<AudioSource>();
		}

		/// <summary>A root object named after the component, holding it (and the engine components it reads beside it).</summary>
		static GameObject One(Type component, params Type[] beside)
		{
			GameObject go = new GameObject(component.Name);
			foreach (Type t in beside)
				go.AddComponent(t);
			go.AddComponent(component);
			return go;
		}
	}
}
