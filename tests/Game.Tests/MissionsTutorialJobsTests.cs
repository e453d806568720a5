using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// The missions jobs (achievements, daily missions, 'show me how') and the tutorial jobs, run on
/// the shared started game from the controls the player touches: the mission marker over the
/// mansion, the HUD's buttons and the panels and dialogs they open.
/// </summary>
[Collection("Game")]
public class MissionsJobsTests : IDisposable
{
	readonly GameWorld world;

	public MissionsJobsTests(GameWorld world)
	{
		this.world = world;
	}

	public void Dispose()
	{
		Gui.ClosePanel(world);
	}

	[Fact]
	public void AchievementClaimedFromTheMansionMarkerPaysItsTierAndMovesToTheNext()
	{
		Gui.CloseCardGame(world);
		// The stronghold's mansion is level 1 or more: the first tier of the mansion achievement is reached,
		// so the marker over the mansion appears (at the next missions update).
		Assert.True(world.RunUntil(() => Gui.Marker() != null, 10), "no mission marker over the mansion");
		BaseAchievement mansion = MissionManager.Instance.Achievements.First(a => a.Id == "A1");
		Assert.True(mansion.Completed);
		int skulls = GameManager.Instance.GetSkullAmount();
		int xp = GameManager.Instance.LocalPlayerData.GetExperience();

		world.Tap(Gui.Marker());
		Assert.Equal(PanelContainer.ContainerID.MISSIONS_PANEL, GUIManager.Instance.CurrentInGamePanelID);
		Transform panel = GUIManager.Instance.GetCurrentInGameWindow().transform;
		// The achievements tab's header tells of a reward to collect; the tab lists one row per
		// achievement, named by its priority, each time it is chosen.
		Assert.True(world.RunUntil(() => panel.Find("Tabs/Tab2/Buttons/AchievementIndicator").gameObject.activeSelf, 5));
		world.Tap(panel.Find("Tabs/Tab2/Buttons").gameObject);
		world.Tap(panel.Find("Tabs/Tab1/Buttons").gameObject);
		world.Tap(panel.Find("Tabs/Tab2/Buttons").gameObject);
		AchievementPanel tab = panel.GetComponentInChildren<AchievementPanel>();
		Assert.Equal(MissionManager.Instance.Achievements.Count, tab._grid.transform.childCount);
		// Only the reached one offers its reward.
		GameObject collect = tab._grid.transform.Find("0001").GetComponent<AchievementItem>()._collectButton.gameObject;
		Assert.True(collect.activeInHierarchy);
		Assert.False(tab._grid.transform.Find("0002").GetComponent<AchievementItem>()._collectButton.gameObject.activeSelf);

		world.Tap(collect);
		Assert.Equal(skulls + 5, GameManager.Instance.GetSkullAmount());
		Assert.Equal(xp + 10, GameManager.Instance.LocalPlayerData.GetExperience());
		Assert.Equal(2, mansion.CurrentLevel);
		// The button stays only when the next tier is reached too (other tests may have raised the mansion).
		Assert.Equal(mansion.Completed, collect.activeSelf);
		// The new tier and the skulls are saved on the server.
		Assert.True(world.RunUntil(() => SavedLevel("A1") == 2 && (int)world.ServerDoc("profile")["skulls"] == skulls + 5, 5));
		world.Tap(panel.Find("CloseButton").gameObject);
		Assert.True(world.RunUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE, 2));
		world.AssertNoExceptions();
	}

	[Fact]
	public void DailyMissionClaimedPaysItsRewardAndASwapForSkullsBringsNewMissions()
	{
		Gui.CloseCardGame(world);
		// The first daily mission handed out (the mansion at level 1) is completed from the start.
		Assert.True(world.RunUntil(() => Gui.Marker() != null, 10), "no mission marker over the mansion");
		world.Tap(Gui.Marker());
		DailyMissionItem card = Gui.MissionCard(MissionManager.QuestCategory.TIMED);
		// The panel opens on the missions tab.
		Assert.True(world.RunUntil(() => card._claim.activeInHierarchy, 5), "the daily mission card offers no claim");
		BaseQuest claimed = MissionManager.Instance.CurrentActiveTimedQuest;
		Assert.Equal(MissionManager.QuestTypes.UPGRADE_BUILDING, claimed.QuestType);
		Assert.Contains(claimed.ID, HeldDailyMissions());
		int skulls = GameManager.Instance.GetSkullAmount();
		int xp = GameManager.Instance.LocalPlayerData.GetExperience();

		world.Tap(card._claim);
		Assert.Equal(skulls + 5, GameManager.Instance.GetSkullAmount());
		Assert.Equal(xp + 10, GameManager.Instance.LocalPlayerData.GetExperience());
		// The server is done with it and hands out the next; the card shows the next, not completed.
		Assert.True(world.RunUntil(() => !HeldDailyMissions().Contains(claimed.ID) && HeldDailyMissions().Count == 3
			&& MissionManager.Instance.CurrentTimedQuests.Select(q => q.ID).SequenceEqual(HeldDailyMissions())
			&& card._skipWithSkulls.activeSelf, 5), "the claimed mission was not replaced");
		Assert.False(card._claim.activeSelf);
		// A swap for a video is not offered (the card keeps that button hidden).
		Assert.False(card._skipWithAds.activeSelf);
		skulls += 5;
		string[] before = HeldDailyMissions().ToArray();

		// A swap that the skulls can't pay is refused: nothing is spent and nothing is swapped.
		int cost = MissionManager.Instance.SWAP_SKULL_COST;
		Assert.Equal(cost.ToString(), card._swapPriceLabel.text);
		GameManager.Instance.SetSkullAmount(cost - 1);
		world.Tap(card._skipWithSkulls);
		world.Tap(Gui.DialogButton<UseSkullsDialog>("ApplyButton"));
		world.Frames(10);
		Assert.Equal(cost - 1, GameManager.Instance.GetSkullAmount());
		Assert.Equal(before, HeldDailyMissions());
		world.Tap(Gui.DialogButton<BuySkullsDialog>("CloseButton"));
		Assert.Null(GUIManager.Instance.uiAnchor.GetComponentInChildren<BuySkullsDialog>());

		// Paid: the skulls go and the server hands out other missions in place of the held ones.
		// (The player holds at least the price: other tests may have spent his skulls.)
		skulls = Math.Max(skulls, cost);
		GameManager.Instance.SetSkullAmount(skulls);
		world.Tap(card._skipWithSkulls);
		world.Tap(Gui.DialogButton<UseSkullsDialog>("ApplyButton"));
		Assert.Equal(skulls - cost, GameManager.Instance.GetSkullAmount());
		Assert.True(world.RunUntil(() => HeldDailyMissions().Count == 3 && !HeldDailyMissions().Intersect(before).Any()
			&& MissionManager.Instance.CurrentTimedQuests.Select(q => q.ID).SequenceEqual(HeldDailyMissions()), 5), "the missions were not swapped");
		Assert.True(world.RunUntil(() => (int)world.ServerDoc("profile")["skulls"] == skulls - cost, 5));
		world.AssertNoExceptions();
	}

	[Fact]
	public void ShowMeHowOfAnUpgradeMissionPointsAtTheBuildingToUpgrade()
	{
		world.Tap(Hud.Button("ShowMeHowButton"));
		Assert.Equal(PanelContainer.ContainerID.SHOW_ME_HOW, GUIManager.Instance.CurrentInGamePanelID);
		// The general mission on show: the mansion (level 1) to level 4.
		DailyMissionItem card = Gui.MissionCard(MissionManager.QuestCategory.GENERAL);
		Assert.True(world.RunUntil(() => card._showMe.activeInHierarchy, 5), "the general mission card offers no guide");
		Building mansion = Building.GetBuilding(eBuildingType.MANSION);

		world.Tap(card._showMe);
		// The panel makes way and the guide puts the highlight on the mansion.
		Assert.True(world.RunUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE
			&& mansion.transform.Find("CFXM3_BuildingHighlight(Clone)") != null, 5), "the mansion was not highlighted");
		world.AssertNoExceptions();
		TutorialsManager.Instance.ClearHighlights();
		world.Frames(2);
		Assert.Null(mansion.transform.Find("CFXM3_BuildingHighlight(Clone)"));
	}

	/// <summary>The ids of the daily missions the server holds for the player.</summary>
	System.Collections.Generic.List<string> HeldDailyMissions()
	{
		JsonArray held = (world.ServerDoc("daily_missions") as JsonObject)?["missions"] as JsonArray;
		return held == null ? new System.Collections.Generic.List<string>() : held.Select(m => (string)m["_id"]).ToList();
	}

	int SavedLevel(string id)
	{
		JsonArray saved = (world.ServerDoc("missions") as JsonObject)?["achievements"] as JsonArray;
		JsonNode entry = saved?.FirstOrDefault(a => (string)a["id"] == id);
		return entry == null ? 0 : (int)entry["currentlevel"];
	}
}

[Collection("Game")]
public class TutorialJobsTests
{
	readonly GameWorld world;

	public TutorialJobsTests(GameWorld world)
	{
		this.world = world;
	}

	[Fact]
	public void IntroReplayedFromTheSettingsPlaysAndASkipReturnsToTheStronghold()
	{
		world.Tap(Hud.Button("SettingsButton"));
		world.Tap(GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<PlayIntro>().gameObject);
		Assert.True(world.RunUntil(() => Application.loadedLevelName == PlayerStandIn.Scenes.Intro && IntroScreen() != null
			&& !GUIManager.Instance.loadingSreenIsOn, 20), "the intro did not load");
		IntroScreen intro = IntroScreen();
		Assert.Equal(PanelContainer.ContainerID.INTRO, GUIManager.Instance.CurrentInGamePanelID);
		// A first tap offers the skip, a second one skips: the stronghold loads again.
		world.Tap(intro.gameObject);
		world.Tap(intro.gameObject);
		Assert.True(world.RunUntil(() => world.AtHome() && Building.AllInstances.Count > 0 && !GUIManager.Instance.loadingSreenIsOn, 30), "the stronghold did not load after the intro");
		world.AssertNoExceptions();
	}

	[Fact]
	public void FirstTimeTutorialChapterEndsSavedAndTheNextGuidesThePlayer()
	{
		// A player who has not done the first-time tutorial (the server holds no progress).
		Tutorial.Restart(world, new string[0], new string[0]);
		try
		{
			TutorialsManager tutorials = TutorialsManager.Instance;
			Assert.True(tutorials.AnyMainTutorialsLeftToDo());
			Assert.True(tutorials.FreshBeginning);
			Assert.False(HUDElement.IsUnlocked(eHUDElement.GOLD));
			// The HUD's track of the chapters, a marker per chapter reward.
			TutorialProgress track = HUDPanel.instance.transform.Find("Stronghold_Layer/TutorialProgress").GetComponent<TutorialProgress>();

			// The stronghold is past the opening story (its gold store stands): the story ends at
			// once, saved with its reward, and the storages chapter speaks from the distillery part.
			Assert.True(world.RunUntil(() => tutorials.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.FTUE_Storages
				&& tutorials.GuideScreen != null, 10), "the storages chapter did not start");
			Assert.False(tutorials.FreshBeginning);
			Assert.True(world.RunUntil(() => Tutorial.ServerProgress(world, "tutorial").Contains("FTUE_Narrative")
				&& Tutorial.ServerProgress(world, "rewards").Contains("0"), 5), "the story's end was not saved");
			Assert.True(track.rewardMarkers[0].activeSelf);
			Assert.False(track.rewardMarkers[1].activeSelf);
			Assert.True(HUDElement.IsUnlocked(eHUDElement.GOLD));
			Assert.False(HUDElement.IsUnlocked(eHUDElement.CONSTRUCTION));
			Building distillery = Building.GetBuilding(eBuildingType.DISTILLERY);
			Assert.NotNull(distillery.transform.Find("CFXM3_BuildingHighlight(Clone)"));
			TutorialElementDescriptor rum = new TutorialElementDescriptor { element = eHLElement.CURRENCY_RUM };
			Assert.NotNull(tutorials.ShouldHighlight(ref rum));

			// The player taps the guide: it goes, and the chapter opens the distillery's ring menu and
			// points at its upgrade.
			world.Tap(tutorials.GuideScreen.gameObject);
			TutorialElementDescriptor upgrade = new TutorialElementDescriptor { element = eHLElement.UPGRADE_BUILDING_BUTTON };
			Assert.True(world.RunUntil(() => tutorials.GuideScreen == null && tutorials.ShouldHighlight(ref rum) == null
				&& RadialMenu.current != null && RadialMenu.current.IsBuildingOfType(eBuildingType.DISTILLERY)
				&& tutorials.ShouldHighlight(ref upgrade) != null, 5), "the guide did not move on");
			Assert.Equal(TutorialsManager.Tutorial.FTUE_Storages, tutorials.GetCurrentRunningTutorial());
			world.AssertNoExceptions();
		}
		finally
		{
			Tutorial.Restart(world, Tutorial.FirstTimeChapters, Tutorial.ChapterRewards);
		}
		Assert.False(TutorialsManager.Instance.AnyMainTutorialsLeftToDo());
	}

	[Fact]
	public void TavernChapterLetsThePlayerBuyTheBlacksmithItAsksFor()
	{
		// A player past the first attack who has no blacksmith yet (one that another job built is
		// taken off the server's save for this and put back after).
		JsonNode smithy = world.ServerDoc("buildings").AsArray().FirstOrDefault(b => (string)b["building"] == "BLACKSMITH");
		if (smithy != null)
			Tutorial.RemoveServerBuilding(world, (string)smithy["_id"]);
		Tutorial.Restart(world, new[] { "FTUE_Narrative", "FTUE_Storages", "FTUE_FirstAttack" }, new[] { "0", "1", "2" });
		try
		{
			TutorialsManager tutorials = TutorialsManager.Instance;
			Assert.True(world.RunUntil(() => tutorials.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.FTUE_Tavern
				&& tutorials.GuideScreen != null, 15), "the tavern chapter did not start");
			Assert.Null(Building.GetBuilding(eBuildingType.BLACKSMITH));
			GameManager.Instance.AddGold(BuildingManager.Instance.GetPriceForLevel(eBuildingType.BLACKSMITH, 1).Get(InGameCurrency.GOLD), false);

			// The guide asks for a blacksmith: the player taps it away and opens the construction
			// menu's attack category, where the blacksmith is offered and a tap sets one down to place.
			world.Tap(tutorials.GuideScreen.gameObject);
			world.Tap(HUDPanel.instance.transform.Find("Stronghold_Layer/ConstructionButton").gameObject);
			BuildingMenu menu = null;
			Assert.True(world.RunUntil(() => (menu = UnityEngine.Object.FindObjectOfType<BuildingMenu>()) != null, 5), "no construction menu");
			world.Tap(menu._attack.gameObject);
			ShopItem card = null;
			Assert.True(world.RunUntil(() => (card = menu._buildingListGrid.GetComponentsInChildren<ShopItem>()
				.FirstOrDefault(i => i._buildButton.GetComponent<BuildBuildingButton>()?.buildingType == eBuildingType.BLACKSMITH)) != null, 5), "no blacksmith in the menu");
			Assert.True(card._buildButton.activeInHierarchy, "the blacksmith is not offered");
			world.Tap(card._buildButton);
			Assert.True(world.RunUntil(() => BuildingManager.Instance.IsBuildingBeingMoved()
				&& BuildingManager.Instance.MovedBuildings.Single().buildingType == eBuildingType.BLACKSMITH, 5), "the blacksmith cannot be bought");
			world.AssertNoExceptions();
		}
		finally
		{
			if (smithy != null)
				Tutorial.PutServerBuilding(world, smithy.AsObject());
			Tutorial.Restart(world, Tutorial.FirstTimeChapters, Tutorial.ChapterRewards);
		}
	}

	[Fact]
	public void PirateNamedInTheTutorialIsSetOnTheServerAndTheTutorialGoesOn()
	{
		Tutorial.Restart(world, new string[0], new string[0]);
		try
		{
			Assert.Equal(string.Empty, GameManager.Instance.GetPlayerName());
			// A pirate with no name upgrades the lighthouse from its window (its ring menu's info
			// button, the info tab's upgrade button tapped and confirmed): he is asked for his name first.
			Building lighthouse = Building.GetBuilding(eBuildingType.LIGHTHOUSE);
			RtsCamera.instance.JumpTo(lighthouse.position, true);
			RtsCamera.instance.ForcedUpdate();
			world.Tap(lighthouse.gameObject);
			Assert.True(world.RunUntil(() => RadialMenu.current != null && RadialMenu.current.SelectedBuilding == lighthouse, 5), "no ring menu");
			world.Tap(RadialMenu.current.infoButton);
			Assert.True(world.RunUntil(() => BuildingInfoPanel.instance != null && BuildingInfoPanel.instance.ParentBuilding == lighthouse, 5), "no building window");
			GameObject upgrade = BuildingInfoPanel.instance.upgradeButton.gameObject;
			world.Tap(upgrade);
			world.Tap(upgrade);
			PlayerNaming naming = null;
			Assert.True(world.RunUntil(() => (naming = UnityEngine.Object.FindObjectOfType<PlayerNaming>()) != null, 5), "no naming screen");
			world.Frames(2);
			GameObject ok = naming.transform.Find("InTutorial/OkButton").gameObject;
			Assert.True(ok.activeInHierarchy);
			Assert.False(naming._outOfTutorial.activeSelf);
			TutorialElementDescriptor named = new TutorialElementDescriptor { element = eHLElement.NAME_STRONGHOLD_BUTTON };

			// Refused at once, with nothing sent: an empty name, and one taken for the staff's.
			foreach (string refused in new[] { "  ", "Admin Jack" })
			{
				naming.InputScript.value = refused;
				world.Tap(ok);
				world.Frames(10);
				Assert.Equal(string.Empty, GameManager.Instance.GetPlayerName());
				Assert.Equal(string.Empty, (string)world.ServerDoc("profile")["name"] ?? string.Empty);
				Assert.False(TutorialsManager.Instance.IsElementClicked(ref named));
			}

			naming.InputScript.value = " Jolly Roger ";
			world.Tap(ok);
			Assert.True(world.RunUntil(() => naming == null, 5), "the naming screen did not close");
			Assert.Equal("Jolly Roger", GameManager.Instance.GetPlayerName());
			Assert.Equal("Jolly Roger", (string)world.ServerDoc("profile")["name"]);
			// The tutorial step waiting for the name goes on, and so does the upgrade: its window closes.
			Assert.True(TutorialsManager.Instance.IsElementClicked(ref named));
			Assert.True(world.RunUntil(() => BuildingInfoPanel.instance == null, 5), "the upgrade stopped at the name");
			world.AssertNoExceptions();
		}
		finally
		{
			// The game's own profile saves go out first; then the pirate has no name again.
			world.Frames(60);
			Tutorial.SetServerProfile(world, "name", string.Empty);
			Tutorial.Restart(world, Tutorial.FirstTimeChapters, Tutorial.ChapterRewards);
		}
		Assert.Equal(string.Empty, GameManager.Instance.GetPlayerName());
	}

	[Fact]
	public void TipsAfterLostDefencesComeByPriorityAndHintsEndWithATap()
	{
		// The server's record of a pirate whose last five defences were lost (and who has seen the
		// tip about his immunity, which his second visit to another island starts).
		Tutorial.SetServerProfile(world, "failed_defences_in_row", 5);
		Tutorial.Restart(world, Tutorial.FirstTimeChapters.Append("TipImmunity").ToArray(), Tutorial.ChapterRewards);
		try
		{
			TutorialsManager tutorials = TutorialsManager.Instance;
			// Both the tip for two lost defences and the one for five are ready: the first comes first.
			foreach (TutorialsManager.Tutorial tip in new[] { TutorialsManager.Tutorial.TipBadDefender, TutorialsManager.Tutorial.TipWorseDefender })
			{
				Assert.True(world.RunUntil(() => tutorials.GetCurrentRunningTutorial() == tip && tutorials.GuideScreen != null, 10), "no " + tip);
				world.Tap(tutorials.GuideScreen.gameObject);
				Assert.True(world.RunUntil(() => tutorials.IsTutorialCompelete(tip) && Tutorial.ServerProgress(world, "tutorial").Contains(tip.ToString()), 5), tip + " was not done");
			}
			Assert.False(tutorials.TodoContains(TutorialsManager.Tutorial.TipBadDefender));

			// The hint to collect rum, on the rum icon over the distillery (once it has rum to collect, with
			// room for it in the storages): a hand points at it until it is tapped.
			Wallet.EmptyStorages(world);
			Building distillery = Building.GetBuilding(eBuildingType.DISTILLERY);
			CollectResource icon = null;
			Assert.True(world.RunUntil(() => (icon = UnityEngine.Object.FindObjectsOfType<CollectResource>().FirstOrDefault(c => c.OwnerBuilding == distillery)) != null, 60), "no rum to collect");
			GameObject rumIcon = icon.gameObject;
			Assert.True(tutorials.ShouldHighlight(TutorialsManager.Hint.CollectRum));
			TutorialHint hand = UnityEngine.Object.FindObjectsOfType<TutorialHint>().Single(h => h.ToHighlight == rumIcon);
			world.Tap(rumIcon);
			Assert.True(world.RunUntil(() => hand == null && Tutorial.ServerProgress(world, "tutorial").Contains("CollectRum"), 5), "the hint did not end");
			Assert.False(tutorials.ShouldHighlight(TutorialsManager.Hint.CollectRum));
			world.AssertNoExceptions();
		}
		finally
		{
			Tutorial.SetServerProfile(world, "failed_defences_in_row", 0);
		}
	}

	/// <summary>
	/// Once the camp whose conquest the Facebook tip waits for is conquered (as the server keeps it),
	/// the tip asks the player to log in with Facebook; his yes meets Facebook's refusal, and the tip
	/// goes on through its failure path (the hint of the settings) to its end.
	/// </summary>
	[Fact]
	public void AfterTheNamedCampIsConqueredTheFacebookTipAsksAndARefusedLoginEndsIt()
	{
		const string camp = "87407497-3755-4106-9763-90dc6b671820";
		Tutorial.SetServerColony(world, new JsonObject { ["id"] = camp, ["conquered"] = true, ["stars"] = 3 });
		// (He has seen the tip that his second land area brings, which would come first.)
		Tutorial.Restart(world, Tutorial.FirstTimeChapters.Append("TipRegrowForest").ToArray(), Tutorial.ChapterRewards);
		try
		{
			TutorialsManager tutorials = TutorialsManager.Instance;
			Assert.True(world.RunUntil(() => tutorials.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipFacebook && tutorials.GuideScreen != null, 10), "no Facebook tip");
			world.Tap(tutorials.GuideScreen.gameObject);
			TutorialFacebook ask = null;
			Assert.True(world.RunUntil(() => (ask = UnityEngine.Object.FindObjectOfType<TutorialFacebook>()) != null, 5), "the tip does not ask");
			Assert.Equal(PanelContainer.ContainerID.FACEBOOKLOGIN, GUIManager.Instance.CurrentInGamePanelID);
			Assert.Equal("TIP_FACEBOOK_LOGIN_TITLE", ask.titleTextLabel.text);
			int logStart = world.Log.Count;
			world.Tap(ask.transform.Find("Yes").gameObject);
			Assert.True(world.RunUntil(() => tutorials.GuideScreen != null, 5), "the tip does not go on after the refusal");
			Assert.Contains(world.Log.Skip(logStart), l => l.Contains("[Facebook] login"));
			Assert.False(Prime31.FacebookCombo.isSessionValid());
			TutorialGuideBase second = tutorials.GuideScreen;
			world.Tap(second.gameObject);
			// The hint of the settings: their button, unlocked, is highlighted; in the settings the
			// last guide speaks.
			TutorialElementDescriptor settings = new TutorialElementDescriptor { element = eHLElement.SETTINGS_BUTTON };
			Assert.True(world.RunUntil(() => HUDElement.IsUnlocked(eHUDElement.SETTINGS) && tutorials.ShouldHighlight(ref settings) != null, 5), "the settings are not shown");
			world.Tap(HUDPanel.instance.transform.Find("Stronghold_Layer/SettingsButton").gameObject);
			Assert.True(world.RunUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SETTINGS
				&& tutorials.GuideScreen != null && tutorials.GuideScreen != second, 5), "no guide in the settings");
			world.Tap(tutorials.GuideScreen.gameObject);
			Assert.True(world.RunUntil(() => tutorials.IsTutorialCompelete(TutorialsManager.Tutorial.TipFacebook)
				&& Tutorial.ServerProgress(world, "tutorial").Contains("TipFacebook"), 5), "the tip did not end");
			world.AssertNoExceptions();
		}
		finally
		{
			Tutorial.SetServerColony(world, new JsonObject { ["id"] = camp, ["conquered"] = false });
		}
	}

	static IntroScreen IntroScreen()
	{
		return UnityEngine.Object.FindObjectOfType<IntroScreen>();
	}
}

static class Tutorial
{
	public static readonly string[] FirstTimeChapters = { "FTUE_Narrative", "FTUE_Storages", "FTUE_FirstAttack", "FTUE_Tavern", "FTUE_End" };
	public static readonly string[] ChapterRewards = { "0", "1", "2", "3", "4", "5" };

	/// <summary>
	/// The server holds the given tutorial progress and the game restarts (as after an account
	/// reset), back to the player's stronghold with the progress loaded (and the GUI root rebuilt).
	/// </summary>
	public static void Restart(GameWorld world, string[] done, string[] rewards)
	{
		// The game's own progress saves go out first, so they do not land on the progress set here.
		SceneUi.Ready(world);
		SetServerProgress(world, done, rewards);
		GameManager.Instance.Restart();
		world.Frames(5);
		Assert.True(world.RunUntil(() => world.AtHome() && Building.AllInstances.Count > 0 && !GUIManager.Instance.loadingSreenIsOn
			&& TutorialsManager.Instance != null && TutorialsManager.Instance.m_ProgressLoaded, 60), "the restart did not reach the stronghold");
	}

	/// <summary>A list of the tutorial progress the server holds ("tutorial" or "rewards").</summary>
	public static System.Collections.Generic.List<string> ServerProgress(GameWorld world, string list)
	{
		JsonArray items = (world.ServerDoc("tutorialprogress") as JsonObject)?[list] as JsonArray;
		return items == null ? new System.Collections.Generic.List<string>() : items.Select(i => (string)i).ToList();
	}

	/// <summary>A field of the player's profile as the server keeps it.</summary>
	public static void SetServerProfile(GameWorld world, string field, JsonNode value)
	{
		Post(world, "/player/" + world.PlayerId, new JsonObject { [field] = value });
	}

	/// <summary>A camp of the player's as the server keeps it (its record, by the camp's id).</summary>
	public static void SetServerColony(GameWorld world, JsonObject colony)
	{
		Post(world, "/colonies/" + world.PlayerId, colony);
	}

	/// <summary>A building the server keeps of the player taken off his save.</summary>
	public static void RemoveServerBuilding(GameWorld world, string id)
	{
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
		{
			var form = new System.Net.Http.FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("id", id) });
			http.PostAsync(world.Server.Url + "/removebuilding/" + world.PlayerId, form).Result.EnsureSuccessStatusCode();
		}
	}

	/// <summary>A building saved on the server for the player, as the game saves one.</summary>
	public static void PutServerBuilding(GameWorld world, JsonObject building)
	{
		building["playerid"] = world.PlayerId;
		Post(world, "/buildings/" + world.PlayerId, building);
	}

	static void Post(GameWorld world, string path, JsonObject data)
	{
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
		{
			var form = new System.Net.Http.FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("data", data.ToJsonString()) });
			http.PostAsync(world.Server.Url + path, form).Result.EnsureSuccessStatusCode();
		}
	}

	/// <summary>What the server holds of the player's tutorial progress: the tutorials done and the chapter rewards collected.</summary>
	public static void SetServerProgress(GameWorld world, string[] done, string[] rewards)
	{
		JsonObject doc = new JsonObject { ["tutorial"] = new JsonArray(done.Select(d => (JsonNode)d).ToArray()), ["rewards"] = new JsonArray(rewards.Select(d => (JsonNode)d).ToArray()) };
		Post(world, "/tutorialprogress/" + world.PlayerId, doc);
	}
}

/// <summary>The GUI the game puts up: the marker over the mansion, the open panel's parts and dialogs.</summary>
static class Gui
{
	/// <summary>
	/// The day's card game, whose indicator holds the mansion's mission marker back while it is on,
	/// is opened from its indicator (or, once a level load has taken the indicator down, from the
	/// mansion) and closed without a draw (intro, deal, close, goodbye).
	/// </summary>
	public static void CloseCardGame(GameWorld world)
	{
		OpenCardGame indicator = UnityEngine.Object.FindObjectOfType<OpenCardGame>();
		if (indicator != null)
			world.Tap(indicator.gameObject);
		else if (world.AtHome() && GameManager.Instance.IsCardGameAvailable && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			Building mansion = Building.GetBuilding(eBuildingType.MANSION);
			RtsCamera.instance.JumpTo(mansion.position, true);
			RtsCamera.instance.ForcedUpdate();
			world.Tap(mansion.gameObject);
		}
		DailyCardGame game = UnityEngine.Object.FindObjectOfType<DailyCardGame>();
		if (game == null)
			return;
		for (int i = 0; i < 2; i++)
		{
			Assert.True(world.RunUntil(() => game.overlay.activeSelf, 5));
			world.Tap(game.overlay);
		}
		world.Tap(game.transform.Find("CloseButton").gameObject);
		Assert.True(world.RunUntil(() => game.overlay.activeSelf, 5));
		world.Tap(game.overlay);
		Assert.True(world.RunUntil(() => game == null, 5));
	}

	/// <summary>The mission marker over the mansion, once the game has put it up.</summary>
	public static GameObject Marker()
	{
		MissionIndicator marker = GUIManager.Instance.indicatorPanel.GetComponentsInChildren<MissionIndicator>().FirstOrDefault();
		return marker != null ? marker.gameObject : null;
	}

	/// <summary>The mission card (daily or general) of the open panel.</summary>
	public static DailyMissionItem MissionCard(MissionManager.QuestCategory category)
	{
		return GUIManager.Instance.GetCurrentInGameWindow().GetComponentsInChildren<DailyMissionItem>(true).First(c => c.questCategory == category);
	}

	/// <summary>The button of this name of the dialog the game has just opened (T on it).</summary>
	public static GameObject DialogButton<T>(string name) where T : MonoBehaviour
	{
		return GUIManager.Instance.uiAnchor.GetComponentsInChildren<T>().Last().transform.Find(name).gameObject;
	}

	public static void ClosePanel(GameWorld world)
	{
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
	}
}
