using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// The missions jobs (achievements, daily missions, 'show me how') and the tutorial jobs, run on
/// the shared started game from their handlers: taps on the objects the game creates, and on the
/// panels' parts that a scene or prefab would hold, built here as they hold them.
/// </summary>
[Collection("Game")]
public class MissionsJobsTests
{
	readonly GameWorld world;

	public MissionsJobsTests(GameWorld world)
	{
		this.world = world;
	}

	[Fact]
	public void AchievementClaimedFromTheMansionMarkerPaysItsTierAndMovesToTheNext()
	{
		Gui.EnsureRoot();
		// The stronghold's mansion is level 1: the first tier of the mansion achievement is reached,
		// so the marker over the mansion appears (at the next missions update).
		Assert.True(world.RunUntil(() => Gui.Marker() != null, 10), "no mission marker over the mansion");
		BaseAchievement mansion = MissionManager.Instance.Achievements.First(a => a.Id == "A1");
		Assert.True(mansion.Completed);
		int skulls = GameManager.Instance.GetSkullAmount();
		int xp = GameManager.Instance.LocalPlayerData.GetExperience();

		world.Tap(Gui.Marker());
		Assert.Equal(PanelContainer.ContainerID.MISSIONS_PANEL, GUIManager.Instance.CurrentInGamePanelID);
		AchievementPanel tab = Gui.AchievementTab(GUIManager.Instance.GetCurrentInGameWindow().transform);
		world.Frames(2);
		// One row per achievement, named by its priority; only the reached one offers its reward.
		Assert.Equal(MissionManager.Instance.Achievements.Count, tab._grid.transform.childCount);
		GameObject row = tab._grid.transform.Find("0001").gameObject;
		GameObject collect = row.GetComponent<AchievementItem>()._collectButton.gameObject;
		Assert.True(collect.activeInHierarchy);
		Assert.False(tab._grid.transform.Find("0002").GetComponent<AchievementItem>()._collectButton.gameObject.activeSelf);

		world.Tap(collect);
		Assert.Equal(skulls + 5, GameManager.Instance.GetSkullAmount());
		Assert.Equal(xp + 10, GameManager.Instance.LocalPlayerData.GetExperience());
		Assert.Equal(2, mansion.CurrentLevel);
		Assert.False(collect.activeSelf);
		// The new tier and the skulls are saved on the server.
		Assert.True(world.RunUntil(() => SavedLevel("A1") == 2 && (int)world.ServerDoc("profile")["skulls"] == skulls + 5, 5));
		world.AssertNoExceptions();
		Gui.ClosePanel(world);
	}

	int SavedLevel(string id)
	{
		JsonArray saved = (world.ServerDoc("missions") as JsonObject)?["achievements"] as JsonArray;
		JsonNode entry = saved?.FirstOrDefault(a => (string)a["id"] == id);
		return entry == null ? 0 : (int)entry["currentlevel"];
	}
}

/// <summary>
/// The parts of the GUI that the game's scenes and panel prefabs hold (with their references), built
/// as they hold them: the UI root under the GUI manager with the anchor for panels and the panel for
/// markers over buildings, and the contents of the missions panel.
/// </summary>
static class Gui
{
	public static void EnsureRoot()
	{
		GUIManager gui = GUIManager.Instance;
		if (gui.uiAnchor != null && gui.indicatorPanel != null)
			return;
		GameObject root = new GameObject("UI Root");
		root.transform.parent = gui.transform;
		root.AddComponent<UIRoot>();
		if (gui.uiAnchor == null)
		{
			gui.uiAnchor = new GameObject("Anchor");
			gui.uiAnchor.transform.parent = root.transform;
		}
		if (gui.indicatorPanel == null)
		{
			GameObject indicators = new GameObject("Indicators");
			indicators.transform.parent = root.transform;
			gui.indicatorPanel = indicators.AddComponent<UIPanel>();
		}
	}

	/// <summary>The mission marker over the mansion, once the game has put it up.</summary>
	public static GameObject Marker()
	{
		MissionIndicator marker = GUIManager.Instance.indicatorPanel.GetComponentsInChildren<MissionIndicator>().FirstOrDefault();
		return marker != null ? marker.gameObject : null;
	}

	/// <summary>A button calling target's method on a click, as NGUI buttons are wired in a prefab.</summary>
	public static GameObject Button(string name, Transform parent, MonoBehaviour target, string method)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.AddComponent<BoxCollider>();
		go.AddComponent<UIWidget>();
		go.AddComponent<UIButton>().onClick.Add(new EventDelegate(target, method));
		return go;
	}

	/// <summary>
	/// The achievements tab of the missions panel: the list (a grid) and the row template: its name,
	/// progress, collect button and three stars.
	/// </summary>
	public static AchievementPanel AchievementTab(Transform panel)
	{
		GameObject tab = new GameObject("Achievements");
		tab.SetActive(false);
		tab.transform.parent = panel;
		AchievementPanel list = tab.AddComponent<AchievementPanel>();
		GameObject grid = new GameObject("Grid");
		grid.transform.parent = tab.transform;
		list._grid = grid.AddComponent<UIGrid>();
		GameObject template = new GameObject("AchievementItem");
		template.transform.parent = tab.transform;
		AchievementItem item = template.AddComponent<AchievementItem>();
		item._name = Child("Name", template.transform).AddComponent<UILabel>();
		item._progressLabel = Child("Progress", template.transform).AddComponent<UILabel>();
		item._collectButton = Button("Collect", template.transform, item, "ClaimAchievementClicked").GetComponent<UIWidget>();
		item.star1 = Child("Star1", template.transform);
		item.star2 = Child("Star2", template.transform);
		item.star3 = Child("Star3", template.transform);
		list._achievementItemPrefab = template;
		tab.SetActive(true);
		return list;
	}

	static GameObject Child(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go;
	}

	public static void ClosePanel(GameWorld world)
	{
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
	}
}
