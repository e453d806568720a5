using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using PlayerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// Battle and raid jobs, and replays and the battle log, run from the HUD's buttons and the panels
/// they open (the game's own prefabs): a chosen player's island is reached from the social hub (his
/// profile's visit button, found by the search; revenge from the defence log on its log tab).
/// </summary>
[Collection("Game")]
public class BattleJobsTests : IDisposable
{
	readonly GameWorld world;
	readonly List<string> opponents = new List<string>();
	readonly List<GameObject> made = new List<GameObject>();
	static readonly HttpClient http = new HttpClient();

	public BattleJobsTests(GameWorld world)
	{
		this.world = world;
		// The player is past the tutorials (his HUD is whole) and has seen the tips that his raids
		// start at home (about his immunity, on his second visit to another island; about his
		// attacks, after a lost raid), which hold back the HUD's buttons until tapped away; he is
		// at home once the loading screen is gone.
		StrongholdScene.AfterTutorial();
		foreach (TutorialsManager.Tutorial tip in new[] { TutorialsManager.Tutorial.TipImmunity, TutorialsManager.Tutorial.TipBadAttacker,
			TutorialsManager.Tutorial.TipWorseAttacker, TutorialsManager.Tutorial.TipWorstAttacker })
			TutorialsManager.Instance.InsertNewTutorialAsDone(tip);
		Assert.True(world.RunUntil(() => world.AtHome() && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn, 30));
		// A tip that an earlier test's visits or raids started is tapped away, as the player does.
		TutorialsManager tutorials = TutorialsManager.Instance;
		for (int i = 0; i < 3 && tutorials.GetCurrentRunningTutorial() != TutorialsManager.Tutorial.NONE; i++)
		{
			// (The one that his second land area brings shows once he taps an unlocked area, which
			// lets the forest grow back.)
			if (tutorials.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipRegrowForest)
			{
				LookDownOn(GameObject.Find("LandArea_home"));
				world.Tap(GameObject.Find("LandArea_home"));
			}
			world.RunUntil(() => tutorials.GuideScreen != null, 5);
			if (tutorials.GuideScreen != null)
				world.Tap(tutorials.GuideScreen.gameObject);
			world.RunUntil(() => tutorials.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.NONE, 5);
		}
		// A window that an earlier test left open is closed.
		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
			GUIManager.Instance.CloseRadialMenu();
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		world.Frames(2);
	}

	public void Dispose()
	{
		// A panel left open closes; a raid still running ends (its results are posted), then back
		// home for the next test; the objects and the opponents made here go.
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		if (RaidManager.Instance.IsRaidInProgress())
		{
			RaidManager.Instance.EndRaid(false);
			world.RunUntil(() => !RaidManager.Instance.IsRaidInProgress(), 10);
		}
		if (!world.AtHome() || GameManager.isLoadingLevel)
		{
			if (!GameManager.isLoadingLevel)
				ReturnHome.Close();
			world.RunUntil(() => world.AtHome() && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn, 30);
		}
		// The squads' wounds of this test's raids are healed, as the barracks heals them in time.
		foreach (Tuple<eCardName, int> card in CardManager.BattleDeck.ToList())
			CardManager.HealCard(card.First);
		// The stronghold's buildings all stand again.
		world.RunUntil(() => BuildingManager.Instance.PlayerBuildingsReceived && Building.AllInstances.Count(b => b != null && !b.enemyBuilding && !b.friendBuilding) >= world.ServerDoc("buildings").AsArray().Count, 30);
		foreach (GameObject go in made)
			if (go != null)
				UnityEngine.Object.Destroy(go);
		world.Frames(2);
		foreach (string id in opponents)
		{
			try { Directory.Delete(Path.Combine(world.ServerData, "players", id), true); } catch (IOException) { }
		}
	}

	// ------------------------------------------------------------------ helpers

	/// <summary>Another player on the server, as a new device makes one (not online: it sends nothing more).</summary>
	string NewOpponent()
	{
		HttpRequestMessage ask = new HttpRequestMessage(HttpMethod.Get, world.Server.Url + "/player");
		ask.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
			Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("opponent-" + Guid.NewGuid().ToString("N") + ":")));
		string id = (string)JsonNode.Parse(http.Send(ask).Content.ReadAsStringAsync().Result)["playerid"];
		opponents.Add(id);
		Post("/playeridentity/" + id, ("data", new JsonObject { ["name"] = "Pirate" + id.Substring(16) }.ToJsonString()));
		return id;
	}

	JsonNode PlayerDoc(string player, string doc)
	{
		string file = Path.Combine(world.ServerData, "players", player, doc + ".json");
		return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
	}

	JsonNode SharedDoc(string doc)
	{
		string file = Path.Combine(world.ServerData, "shared", doc + ".json");
		return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : new JsonObject();
	}

	string Post(string path, params (string, string)[] form)
	{
		FormUrlEncodedContent content = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));
		return http.PostAsync(world.Server.Url + path, content).Result.Content.ReadAsStringAsync().Result;
	}

	/// <summary>
	/// The player's base as he built it: his buildings on the server replaced by these (type,
	/// level, spot on the ground, hit points left), saved through the server's building paths.
	/// </summary>
	void BuildBase(string player, params (string type, int level, float x, float z, int hp, int gold)[] buildings)
	{
		foreach (string id in BuildingIds(player))
			Post("/removebuilding/" + player, ("id", id));
		foreach (var b in buildings)
		{
			JsonObject data = new JsonObject
			{
				["building"] = b.type, ["level"] = b.level, ["playerid"] = player, ["forceToGrid"] = false, ["hitpoints"] = b.hp, ["goldamount"] = b.gold,
				["position"] = new JsonObject { ["x"] = b.x, ["y"] = 12.05, ["z"] = b.z },
				["rotation"] = new JsonObject { ["x"] = 0, ["y"] = 0, ["z"] = 0, ["w"] = 1 },
			};
			Post("/buildings", ("data", data.ToJsonString()));
		}
	}

	/// <summary>The attacks the server keeps.</summary>
	List<JsonNode> Attacks() => (SharedDoc("attacks")["attacks"] as JsonArray ?? new JsonArray()).ToList();

	/// <summary>The ids of the buildings the server holds for a player.</summary>
	HashSet<string> BuildingIds(string player)
	{
		return new HashSet<string>(PlayerDoc(player, "buildings").AsArray().Select(b => (string)b["_id"]));
	}

	/// <summary>The game's log since a point, the exceptions and the server's recent requests, for a failure message.</summary>
	string Why(int from = 0)
	{
		IEnumerable<string> log = world.Log.Skip(from).Where(l => !l.Contains("DDNA")).TakeLast(60);
		IEnumerable<string> server = world.Server.Log.Split('\n').Where(l => !l.Contains("/misc/") && !l.Contains("count_message")).TakeLast(40)
			.Concat(world.Server.Log.Split('\n').Where(l => l.Contains("attack")));
		string units = string.Join("; ", BaseSoldierAI.PlayerInstances.Where(u => u != null).Select(u => u.name + " " + u.transform.position + " " + ((SquadMemberAI)u).GetCurrentState() + " hp" + u.m_iHitpoints));
		string buildings = string.Join("; ", Building.AllInstances.Where(b => b != null).Select(b => b.buildingType + " " + b.transform.position + " hp" + b.Hitpoints));
		return string.Join("\n", log) + "\n" + string.Join("\n", world.Exceptions) + "\n" + string.Join("\n", server) + "\nunits: " + units + "\nbuildings: " + buildings;
	}

	/// <summary>
	/// The opponent's raid on the player, as the opponent's client reports it: the attack (loot,
	/// stars) and its recording (an empty one, or the given one made his), which the server
	/// attaches to the attack.
	/// </summary>
	string OpponentRaidsMe(string opponent, string name, int gold, int rum, int stars, JsonObject recording = null)
	{
		Post("/playeridentity/" + opponent, ("data", new JsonObject { ["name"] = name }.ToJsonString()));
		JsonObject attack = new JsonObject { ["attacker"] = opponent, ["defender"] = world.PlayerId, ["gold"] = gold, ["rum"] = rum,
			["stars"] = stars, ["percent"] = stars * 40, ["notoriety"] = stars * 10 };
		string attackId = (string)JsonNode.Parse(Post("/attack", ("data", attack.ToJsonString())))["insertId"];
		if (recording == null)
		{
			ReplayRecord record = new ReplayRecord();
			record.m_AttackerId = record.m_AttackerName = record.m_VictimId = record.m_VictimName = string.Empty;
			record.m_SceneName = Scenes.Stronghold;
			record.m_LevelType = LevelType.ENEMY_STRONGHOLD;
			record.RecordEvent(new EndEvent());
			recording = JsonNode.Parse(record.Save().Print()).AsObject();
		}
		recording.Remove("_id");
		recording["AttackerId"] = opponent;
		recording["AttackerName"] = name;
		recording["VictimId"] = world.PlayerId;
		recording["VictimName"] = GameManager.Instance.GetPlayerName() ?? string.Empty;
		recording["AttackId"] = attackId;
		return (string)JsonNode.Parse(Post("/replay/" + opponent, ("data", recording.ToJsonString())))["insertId"];
	}

	/// <summary>
	/// The defence log, opened from the HUD's battle log button (the social hub on its log tab),
	/// until it lists the raid of the raider named name: his row.
	/// </summary>
	BattleLogItem LogRow(string name)
	{
		// The HUD's home layer shows a frame after the loading screen has gone.
		Assert.True(world.RunUntil(() => Hud("Stronghold_Layer/BattleLogButton").activeInHierarchy, 10), Why());
		world.Tap(Hud("Stronghold_Layer/BattleLogButton"));
		Assert.Equal(PanelContainer.ContainerID.SOCIAL_HUB, GUIManager.Instance.CurrentInGamePanelID);
		BattleLogItem row = null;
		Assert.True(world.RunUntil(() => (row = UnityEngine.Object.FindObjectsOfType<BattleLogItem>().FirstOrDefault(i => i._name.text == name)) != null, 10), Why());
		return row;
	}

	/// <summary>
	/// Revenge from the row: its revenge button opens the squad selection, whose apply button (the
	/// revenge's now) goes for the raider.
	/// </summary>
	void Revenge(BattleLogItem row)
	{
		world.Tap(row._attackButton);
		Assert.Equal(PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN, GUIManager.Instance.CurrentInGamePanelID);
		world.Tap(SquadSelectionScreen.instance.applyButton);
	}

	/// <summary>The HUD's object at path (its layers and their buttons).</summary>
	static GameObject Hud(string path) => HUDPanel.instance.transform.Find(path).gameObject;

	/// <summary>
	/// The buildings that the server holds for player's island all stand (the league's statue stands
	/// beside them, where the scene puts it).
	/// </summary>
	bool IslandStands(string player)
	{
		HashSet<string> ids = BuildingIds(player);
		List<Building> held = Building.AllInstances.Where(b => b != null && b.buildingType != eBuildingType.BRAWL_MERMAID).ToList();
		return held.Count == ids.Count && held.All(b => ids.Contains(b.Data.Id));
	}

	/// <summary>
	/// A new opponent's island (built by build), ready to attack: he raided the player, who takes
	/// revenge from the defence log (the raid is read there: it is not announced on the next return
	/// home).
	/// </summary>
	string AttackOpponent(Action<string> build)
	{
		string enemy = NewOpponent();
		build(enemy);
		string name = "Raider" + enemy.Substring(16);
		OpponentRaidsMe(enemy, name, 0, 0, 0);
		Revenge(LogRow(name));
		Post("/attack/" + world.PlayerId, ("data", "{}"));
		Assert.True(world.RunUntil(() => OnIslandToAttack(enemy), 20), Why());
		return enemy;
	}

	/// <summary>The HUD's attack button on the island, tapped: the visit turns into a raid, and the raid layer shows the cards of the battle deck.</summary>
	BattleControl BeginRaid()
	{
		Assert.True(world.RunUntil(() => Hud("Friend_Layer/AttackButton").activeInHierarchy, 10), Why());
		world.Tap(Hud("Friend_Layer/AttackButton"));
		return RaidLayer();
	}

	/// <summary>The raid layer of the HUD once the raid runs, with the cards of the battle deck.</summary>
	BattleControl RaidLayer()
	{
		Assert.True(world.RunUntil(() => RaidManager.Instance.IsRaidInProgress() && BattleControl.Instance != null && BattleControl.Instance.gameObject.activeInHierarchy
			&& BattleControl.Instance.unitGrid.GetComponentsInChildren<BattleCardButton>().Any(), 10), Why());
		return BattleControl.Instance;
	}

	/// <summary>A squad of the first card lands on the spawn zone.</summary>
	void LandSquad(BattleControl hud, SpawnZone zone)
	{
		world.Tap(hud.unitGrid.GetComponentsInChildren<BattleCardButton>().First().gameObject);
		world.Tap(zone.gameObject);
		Assert.True(world.RunUntil(() => SquadManager.Instance.GetSquadCount() > 0, 5), Why());
	}

	/// <summary>The player turns the camera to look down on go.</summary>
	void LookDownOn(GameObject go)
	{
		RtsCamera.instance.Tilt = RtsCamera.instance.MaxTilt;
		RtsCamera.instance.JumpTo(go.transform.position, true);
		world.Frames(2);
	}

	// ------------------------------------------------------------------ jobs

	[Fact]
	public void VisitAnotherPlayersStronghold()
	{
		string other = NewOpponent();
		string name = "Pirate" + other.Substring(16);
		// The social hub's search finds him by name; his row opens his profile, whose visit button
		// takes the player to his island.
		world.Tap(Hud("Stronghold_Layer/SocialHubButton"));
		MenuWindow hub = UnityEngine.Object.FindObjectOfType<MenuWindow>();
		world.Tap(hub._tabGroup.Tabs[2].Button.gameObject);
		SearchPanel search = hub.GetComponentInChildren<SearchPanel>();
		world.Tap(search._playerButton);
		search._searchNameInput.value = name;
		world.Tap(search._searchButton);
		SearchItem row = null;
		Assert.True(world.RunUntil(() => (row = search._resultList.GetComponentsInChildren<SearchItem>().FirstOrDefault(r => r.GetComponent<TopListItem>().PlayerId == other)) != null, 10), Why());
		world.Tap(row.gameObject);
		PlayerProfile profile = UnityEngine.Object.FindObjectOfType<PlayerProfile>();
		Assert.True(world.RunUntil(() => profile.playerText.text == name && profile.enterButton.GetComponent<UIButton>().isEnabled, 10), Why());
		world.Tap(profile.enterButton);
		Assert.True(world.RunUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == other
			&& BuildingManager.Instance.FriendBuildingsReceived && !GUIManager.Instance.loadingSreenIsOn && IslandStands(other)
			&& UnityEngine.Object.FindObjectOfType<BuildingBrawlMermaid>() != null && Hud("Friend_Layer").activeInHierarchy, 20), Why());
		// A visit only: his buildings (and the league's statue, which does not take a tap) are his,
		// and the HUD's friend layer offers no attack.
		Assert.Equal(ViewMode.VISIT, GameManager.Instance.CurrentLevel.ViewMode);
		Assert.All(Building.AllInstances, b => Assert.True(b.friendBuilding));
		Assert.False(UnityEngine.Object.FindObjectOfType<BuildingBrawlMermaid>().cachedCollider.enabled);
		Assert.True(Hud("Friend_Layer/HomeButton").activeInHierarchy);
		Assert.False(Hud("Friend_Layer/AttackButton").activeInHierarchy);
		world.AssertNoExceptions();
	}

	[Fact]
	public void SquadLandsFromItsCardAndTakesTheTappedTarget()
	{
		AttackOpponent(SmallBase);
		SpawnZone zone = SpawnZone.instance;
		BattleControl hud = BeginRaid();
		int logStart = world.Log.Count;
		BattleCardButton card = hud.unitGrid.GetComponentsInChildren<BattleCardButton>().First();
		world.Tap(card.gameObject);
		world.Tap(zone.gameObject);
		Assert.True(world.RunUntil(() => SquadManager.Instance.GetSquadCount() > 0, 5), Why(logStart));
		Squad squad = SquadManager.Instance.GetSquadAt(0);
		// The card's four scallywags stand on the landing area, and the card is spent.
		Assert.Equal(4, squad.GetMemberCount());
		Assert.All(squad.GetComponentsInChildren<SquadMemberAI>(), u => Assert.True(zone.IsPointInside(u.transform.position) || Vector3.Distance(u.transform.position, zone.transform.position) < 4f));
		Assert.Same(squad, card.squadButton.m_Squad);
		// A tap on a building sends the selected squad against it.
		Building store = Building.AllInstances.First(b => b.buildingType == eBuildingType.GOLD_STORAGE);
		LookDownOn(store.gameObject);
		world.Tap(store.gameObject);
		Assert.Same(store.gameObject, squad.GetTarget().TargetGameObject);
		Assert.True(world.RunUntil(() => store.Hitpoints < 40, 10), Why(logStart));
		world.AssertNoExceptions();
	}

	/// <summary>
	/// A small base: mansion, lighthouse and gold storage nearly broken, and an archer tower that
	/// guards them, a few steps from the landing area.
	/// </summary>
	void SmallBase(string enemy)
	{
		// The mansion is of the player's level: a lower one would cut the loot.
		BuildBase(enemy, ("MANSION", BuildingManager.Instance.GetMansionLevel(), 4, 9, 40, 300), ("LIGHTHOUSE", 2, 0, 9, 40, 0), ("GOLD_STORAGE", 1, 8, 9, 40, 0), ("ARCHER_TOWER", 1, 4, 13, 60, 0));
	}

	[Fact]
	public void SquadsFightTheBaseUntilItFalls()
	{
		string enemy = AttackOpponent(SmallBase);
		SpawnZone zone = SpawnZone.instance;
		BattleControl hud = BeginRaid();
		int logStart = world.Log.Count;
		LandSquad(hud, zone);
		Building tower = Building.AllInstances.First(b => b.buildingType == eBuildingType.ARCHER_TOWER);
		LookDownOn(tower.gameObject);
		world.Tap(tower.gameObject);
		Assert.True(world.RunUntil(() => !RaidManager.Instance.IsRaidInProgress(), 30), Why(logStart));
		Assert.Equal(3, RaidManager.Instance.GetDestroyedBuildings());
		Assert.Equal(3, RaidManager.Instance.GetEarnedStars());
		// The tower shot back, the mansion's gold was looted and the destroyed buildings gave XP.
		Assert.NotEmpty(RaidManager.Instance.LostUnits);
		Assert.Equal(300, RaidManager.Instance.GetGoldCount());
		Assert.True(RaidManager.Instance.GetEarnedXp() > 0);
		Assert.True(world.RunUntil(() => Attacks().Any(a => (string)a["defender"] == enemy), 10), Why(logStart));
		JsonNode attack = Attacks().Last(a => (string)a["defender"] == enemy);
		Assert.Equal(world.PlayerId, (string)attack["attacker"]);
		Assert.Equal(3, (int)attack["stars"]);
		Assert.Equal(300, (int)attack["gold"]);
		// The loot left the defender's saved buildings, which his next start shows.
		Assert.True(world.RunUntil(() => PlayerDoc(enemy, "buildings").AsArray().Sum(b => (int?)b["goldamount"] ?? 0) == 0, 5), Why(logStart));
		world.AssertNoExceptions();
	}

	[Fact]
	public void RetreatShowsTheResultsAndReturnsHome()
	{
		string enemy = AttackOpponent(SmallBase);
		SpawnZone zone = SpawnZone.instance;
		LandSquad(BeginRaid(), zone);
		int logStart = world.Log.Count;
		// The raid layer's retreat button asks to be tapped again before the squads leave.
		GameObject retreat = EnemyStronghold.instance.transform.Find("Retreat").gameObject;
		world.Tap(retreat);
		Assert.False(SquadManager.Instance.RetreatOrderGiven);
		world.Tap(retreat);
		Assert.True(SquadManager.Instance.RetreatOrderGiven);
		Assert.True(world.RunUntil(() => PanelConquered.instance != null, 25), Why(logStart));
		Assert.Equal(PanelContainer.ContainerID.COLONY_CONQUERED, GUIManager.Instance.CurrentInGamePanelID);
		Assert.True(RaidManager.Instance.ShouldOpeningReport());
		Assert.True(world.RunUntil(() => Attacks().Any(a => (string)a["defender"] == enemy), 10), Why(logStart));
		Assert.Equal(0, (int)Attacks().Last(a => (string)a["defender"] == enemy)["stars"]);
		GameObject home = PanelConquered.instance.GetComponentInChildren<ReturnHome>(true).gameObject;
		Assert.True(world.RunUntil(() => home.activeInHierarchy, 5), Why(logStart));
		world.Tap(home);
		Assert.True(world.RunUntil(() => world.AtHome() && !GameManager.isLoadingLevel && BuildingManager.Instance.PlayerBuildingsReceived
			&& Building.AllInstances.Count > 0 && Building.AllInstances.All(b => !b.enemyBuilding && !b.friendBuilding), 20), Why(logStart));
		world.AssertNoExceptions();
	}

	/// <summary>Fights the small base until it falls (the squad is sent at its tower); the raid's results are posted.</summary>
	void WinAgainst(string enemy, SpawnZone zone)
	{
		LandSquad(BeginRaid(), zone);
		Building tower = Building.AllInstances.First(b => b.buildingType == eBuildingType.ARCHER_TOWER);
		LookDownOn(tower.gameObject);
		world.Tap(tower.gameObject);
		Assert.True(world.RunUntil(() => !RaidManager.Instance.IsRaidInProgress(), 30), Why());
		Assert.True(world.RunUntil(() => Attacks().Any(a => (string)a["defender"] == enemy), 10), Why());
	}

	[Fact]
	public void WatchTheReplayOfARaid()
	{
		// A raid's recording: the player's own on a small base, which the server attached to the
		// attack; the results panel's button takes him home. An opponent reports that recording as
		// his raid on the player.
		string enemy = AttackOpponent(SmallBase);
		WinAgainst(enemy, SpawnZone.instance);
		// The tower's arrows killed some of the squad and wounded others: the health they end with.
		List<int> health = BaseSoldierAI.PlayerInstances.Select(u => u.m_iHitpoints).OrderBy(h => h).ToList();
		Assert.True(world.RunUntil(() => !string.IsNullOrEmpty((string)Attacks().Last(a => (string)a["defender"] == enemy)["replayId"]), 10), Why());
		string recorded = (string)Attacks().Last(a => (string)a["defender"] == enemy)["replayId"];
		Assert.True(world.RunUntil(() => PanelConquered.instance != null && PanelConquered.instance.GetComponentInChildren<ReturnHome>() != null, 10), Why());
		world.Tap(PanelConquered.instance.GetComponentInChildren<ReturnHome>().gameObject);
		Assert.True(world.RunUntil(() => world.AtHome() && !GameManager.isLoadingLevel && !GUIManager.Instance.loadingSreenIsOn, 20), Why());
		string raider = NewOpponent(), name = "Raider" + raider.Substring(16);
		JsonObject recording = JsonNode.Parse(http.GetStringAsync(world.Server.Url + "/replaydata/" + recorded).Result).AsObject();
		string replayId = OpponentRaidsMe(raider, name, 0, 0, 3, recording);
		Post("/attack/" + world.PlayerId, ("data", "{}"));
		int logStart = world.Log.Count;

		// The replay button of the raid's row in the defence log, then the replay's own controls on
		// the HUD's replay layer.
		BattleLogItem row = LogRow(name);
		Assert.True(world.RunUntil(() => row._replayButton.activeSelf, 5), Why());
		world.Tap(row._replayButton);
		Assert.True(world.RunUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.REPLAY && ReplayManager.Instance.GetReplayableTimeRemaining() > 0
			&& BaseSoldierAI.PlayerInstances.Count > 0 && Hud("Replay_Layer/PlayButton").activeInHierarchy, 20), Why(logStart));
		Assert.True(ReplayManager.Instance.HasReplayFor(replayId));
		// The island holds the defender's buildings, as the raid's recording began with them.
		Assert.Equal(new[] { eBuildingType.MANSION, eBuildingType.LIGHTHOUSE, eBuildingType.GOLD_STORAGE, eBuildingType.ARCHER_TOWER }.OrderBy(t => t),
			Building.AllInstances.Where(b => b != null && b.buildingType != eBuildingType.BRAWL_MERMAID).Select(b => b.buildingType).OrderBy(t => t));
		UILabel speedLabel = Hud("Replay_Layer/SpeedButton/Label").GetComponent<UILabel>();
		world.Tap(Hud("Replay_Layer/SpeedButton"));
		Assert.Equal(2, GameManager.Instance.GetTimeScale());
		Assert.Equal("X2", speedLabel.text);
		world.Tap(Hud("Replay_Layer/PlayButton"));
		Assert.Equal(0, GameManager.Instance.GetTimeScale());
		Assert.True(Hud("Replay_Layer/PlayButton/Play").GetComponent<UISprite>().enabled);
		int paused = ReplayManager.Instance.GetReplayableTimeRemaining();
		world.Frames(15);
		Assert.Equal(paused, ReplayManager.Instance.GetReplayableTimeRemaining());
		world.Tap(Hud("Replay_Layer/PlayButton"));
		Assert.Equal(2, GameManager.Instance.GetTimeScale());
		Assert.True(world.RunUntil(() => ReplayManager.Instance.GetReplayableTimeRemaining() < paused, 5), Why(logStart));
		Assert.Matches("^\\d\\d:\\d\\d$", Hud("Replay_Layer/TimeLeft").GetComponent<UILabel>().text);
		// The replay plays to its end, and the game runs at its own speed again; the recorded hits
		// left the squad as the raid did. Its home button takes the player home.
		Assert.True(world.RunUntil(() => GameManager.Instance.GetTimeScale() == 1, 20), Why(logStart));
		Assert.Equal(0, ReplayManager.Instance.GetReplayableTimeRemaining());
		Assert.Equal(health, BaseSoldierAI.PlayerInstances.Select(u => u.m_iHitpoints).OrderBy(h => h));
		world.Tap(Hud("Replay_Layer/HomeButton"));
		Assert.True(world.RunUntil(() => world.AtHome() && !GameManager.isLoadingLevel, 20), Why(logStart));
		world.AssertNoExceptions();
	}

	[Fact]
	public void DefenceLogListsTheRaidsOnThePlayerAndRevengeTakesHimToTheRaider()
	{
		string raider = NewOpponent(), name = "Raider" + raider.Substring(16);
		string replayId = OpponentRaidsMe(raider, name, 120, 80, 2);
		BattleLogItem row = LogRow(name);
		Assert.Equal("-120", row._goldAmount.text);
		Assert.Equal("-80", row._rumAmount.text);
		Assert.Equal(Language.Get("UI_YOU_LOST", "Text"), row._result.text);
		Assert.Equal(raider, row._attackButton.GetComponent<RevengeDataContainer>().GetTarget());
		Assert.True(world.RunUntil(() => row._replayButton.activeSelf, 5), Why());
		Assert.Equal(replayId, row._replayButton.GetComponent<LoadReplay>().ReplayId);
		// The raid was read in the log: it is not announced on the next return home. Revenge takes
		// the player to the raider's island, ready to attack.
		Post("/attack/" + world.PlayerId, ("data", "{}"));
		Revenge(row);
		Assert.True(world.RunUntil(() => OnIslandToAttack(raider), 20), Why());
		world.AssertNoExceptions();
	}

	[Fact]
	public void RaidsMadeWhileAwayAreShownOnReturn()
	{
		string raider = NewOpponent(), sneak = NewOpponent();
		string replayId = OpponentRaidsMe(raider, "Raider", 150, 60, 1);
		OpponentRaidsMe(sneak, "Sneak", 0, 0, 0);
		List<JsonNode> unseen = JsonNode.Parse(http.GetStringAsync(world.Server.Url + "/attack/" + world.PlayerId).Result)["attacks"].AsArray().ToList();
		// The player leaves the game in the background for more than a minute and comes back: the
		// game starts again and shows what happened meanwhile.
		EngineHost.SendApplicationPause(true);
		EngineHost.Step(61f);
		EngineHost.SendApplicationPause(false);
		Assert.True(GameManager.ApplicationIsRestarting);
		Assert.True(world.RunUntil(() => !GameManager.ApplicationIsRestarting && world.AtHome()
			&& GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.ATTACK_NOTICE, 60), Why());
		WelcomeScreen welcome = UnityEngine.Object.FindObjectOfType<WelcomeScreen>();
		Assert.Equal("-" + unseen.Sum(a => (int)a["gold"]), welcome.lostGold.text);
		Assert.Equal("-" + unseen.Sum(a => (int)a["rum"]), welcome.lostRum.text);
		List<Transform> rows = welcome.GetComponent<AttackNoticeWindow>().grid.transform.Cast<Transform>().ToList();
		Assert.Equal(unseen.Count, rows.Count);
		Transform raid = rows.Single(r => r.FindChild("Name").GetComponent<UILabel>().text == "Raider");
		Assert.Equal("150", raid.FindChild("Loot/GoldAmount").GetComponent<UILabel>().text);
		Assert.Equal(Language.Get("UI_YOU_LOST", "Text"), raid.FindChild("ResultText").GetComponent<UILabel>().text);
		Assert.True(raid.FindChild("Result/Stars/One").gameObject.activeSelf && !raid.FindChild("Result/Stars/Two").gameObject.activeSelf);
		Transform defended = rows.Single(r => r.FindChild("Name").GetComponent<UILabel>().text == "Sneak");
		Assert.Equal(Language.Get("UI_YOU_WON", "Text"), defended.FindChild("ResultText").GetComponent<UILabel>().text);
		GameObject replay = raid.FindChild("ReplayButton").gameObject;
		Assert.True(world.RunUntil(() => replay.activeSelf, 5), Why());
		Assert.Equal(replayId, replay.GetComponent<LoadReplay>().ReplayId);
		// Closing the screen tells the server the raids were seen: they are not shown again.
		world.Tap(welcome._closeButton);
		Assert.Equal(PanelContainer.ContainerID.NONE, GUIManager.Instance.CurrentInGamePanelID);
		Assert.True(world.RunUntil(() => Attacks().Where(a => (string)a["defender"] == world.PlayerId).All(a => (bool)a["seen"]), 5), Why());
		world.AssertNoExceptions();
	}

	/// <summary>The HUD's battle button, then the battle menu's random battle button: the random battle panel.</summary>
	RandomBattleMenu OpenBattlePanel()
	{
		world.Tap(Hud("Stronghold_Layer/BattleButton"));
		Assert.Equal(PanelContainer.ContainerID.BATTLE_MENU, GUIManager.Instance.CurrentInGamePanelID);
		world.Tap(UnityEngine.Object.FindObjectOfType<BattleAhoiMenu>().transform.Find("PvpButton").gameObject);
		RandomBattleMenu menu = null;
		Assert.True(world.RunUntil(() => (menu = UnityEngine.Object.FindObjectOfType<RandomBattleMenu>()) != null, 10), Why());
		return menu;
	}

	/// <summary>The island of player, ready to attack: its buildings stand and the HUD's next and attack buttons show.</summary>
	bool OnIslandToAttack(string player)
	{
		return GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == player
			&& Application.loadedLevelName == Scenes.Stronghold && GameManager.Instance.CurrentLevel.ViewMode == ViewMode.PREPARE_ATTACK
			&& BuildingManager.Instance.FriendBuildingsReceived && !GUIManager.Instance.loadingSreenIsOn && IslandStands(player)
			&& Hud("Friend_Layer/AttackButton").activeInHierarchy && Hud("Friend_Layer/NextButton").activeInHierarchy;
	}

	/// <summary>The player on the server whose name the label shows.</summary>
	string PlayerNamed(UILabel label)
	{
		return Directory.GetDirectories(Path.Combine(world.ServerData, "players")).Select(Path.GetFileName)
			.Single(id => (string)PlayerDoc(id, "profile")?["name"] == label.text);
	}

	[Fact]
	public void RandomBattleFindsAnOfflineOpponentShowsItsLootAndTakesThePlayerThere()
	{
		NewOpponent();
		NewOpponent();
		// Players other tests left unnamed get a name, so the name shown tells which one was found.
		foreach (string id in Directory.GetDirectories(Path.Combine(world.ServerData, "players")).Select(Path.GetFileName))
			if (id != world.PlayerId && string.IsNullOrEmpty((string)PlayerDoc(id, "profile")?["name"]))
				Post("/playeridentity/" + id, ("data", new JsonObject { ["name"] = "Pirate" + id.Substring(16) }.ToJsonString()));
		RandomBattleMenu menu = OpenBattlePanel();
		Assert.True(world.RunUntil(() => menu._opponentInfo.activeSelf && menu._attackButton.activeSelf && !string.IsNullOrEmpty(menu._opponentNameLabel.text), 10), Why());
		// The opponent's name and the loot the server says a win takes (a fifth of the gold and rum his buildings hold).
		string first = PlayerNamed(menu._opponentNameLabel);
		JsonArray buildings = PlayerDoc(first, "buildings").AsArray();
		Assert.NotEqual(world.PlayerId, first);
		Assert.Equal((buildings.Sum(b => (int?)b["goldamount"] ?? 0) / 5).ToString(), menu._opponentLootGoldLabel.text);
		Assert.Equal((buildings.Sum(b => (int?)b["rumamount"] ?? 0) / 5).ToString(), menu._opponentLootRumLabel.text);
		// Next shows another opponent.
		string firstName = menu._opponentNameLabel.text;
		world.Tap(menu._nextButton);
		Assert.True(world.RunUntil(() => menu._opponentInfo.activeSelf && menu._attackButton.activeSelf && menu._opponentNameLabel.text != firstName, 10), Why());
		string shown = PlayerNamed(menu._opponentNameLabel);
		Assert.NotEqual(world.PlayerId, shown);
		// Attack takes the player to his island, ready to attack; there the HUD's next button takes
		// him to another opponent's island.
		world.Tap(menu._attackButton);
		Assert.True(world.RunUntil(() => OnIslandToAttack(shown), 20), Why());
		world.Tap(Hud("Friend_Layer/NextButton"));
		string next = null;
		Assert.True(world.RunUntil(() => (next = GameManager.Instance.CurrentLevel.PlayerId) != shown && next != world.PlayerId && OnIslandToAttack(next), 20), Why());
		// With every other player shielded the server finds no one: the player stays, and next and
		// attack can be pressed again.
		Dictionary<string, JsonNode> shields = Directory.GetDirectories(Path.Combine(world.ServerData, "players")).Select(Path.GetFileName)
			.Where(id => id != world.PlayerId).ToDictionary(id => id, id => PlayerDoc(id, "profile")?["shield"]?.DeepClone());
		try
		{
			foreach (string id in shields.Keys)
				Post("/player/" + id, ("data", new JsonObject { ["shield"] = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds().ToString() }.ToJsonString()));
			int asked = world.Server.Log.Split("/target/" + world.PlayerId).Length;
			world.Tap(Hud("Friend_Layer/NextButton"));
			Assert.True(world.RunUntil(() => world.Server.Log.Split("/target/" + world.PlayerId).Length > asked
				&& Hud("Friend_Layer/NextButton").GetComponent<UIButton>().isEnabled && Hud("Friend_Layer/AttackButton").GetComponent<UIButton>().isEnabled, 10), Why());
			Assert.True(OnIslandToAttack(next));
		}
		finally
		{
			foreach (KeyValuePair<string, JsonNode> shield in shields)
				Post("/player/" + shield.Key, ("data", new JsonObject { ["shield"] = shield.Value ?? "0" }.ToJsonString()));
		}
		world.AssertNoExceptions();
	}

	[Fact]
	public void QuickBattleTakesThePlayerStraightToAnOpponentsIsland()
	{
		NewOpponent();
		int logStart = world.Log.Count;
		// The player has no shield to lose, so no warning holds the search back.
		Assert.True(GameManager.Instance.LocalPlayerData.GetShieldEndTimeSeconds() <= NetworkManager.GetCurrentUTCTime());
		RandomBattleMenu menu = OpenBattlePanel();
		world.Tap(menu.transform.Find("QuickBattle").gameObject);
		Assert.Null(UnityEngine.Object.FindObjectOfType<OkDialog>());
		Assert.True(world.RunUntil(() => GameManager.Instance.CurrentLevel.PlayerId != world.PlayerId && OnIslandToAttack(GameManager.Instance.CurrentLevel.PlayerId), 20), Why(logStart));
		Assert.DoesNotContain(world.Log.Skip(logStart), l => l.Contains("could not be found"));
		world.AssertNoExceptions();
	}

	[Fact]
	public void ABrawlMatchFindsALeagueOpponentAndItsWinAddsBrawlPoints()
	{
		PlayerData me = GameManager.Instance.LocalPlayerData;
		try
		{
			// The league's statue stands on the player's island: its ring menu's brawl button opens the
			// league menu, whose group tab joins him to a league group (listing him); an opponent is in
			// that group too.
			BuildingBrawlMermaid statue = null;
			Assert.True(world.RunUntil(() => (statue = UnityEngine.Object.FindObjectOfType<BuildingBrawlMermaid>()) != null, 10), Why());
			LookDownOn(statue.gameObject);
			world.Tap(statue.gameObject);
			Assert.True(world.RunUntil(() => RadialMenu.current != null && RadialMenu.current.SelectedBuilding == statue, 5), Why());
			world.Tap(RadialMenu.current.brawlButton);
			ShowMyLeagueGroup group = null;
			Assert.True(world.RunUntil(() => (group = UnityEngine.Object.FindObjectOfType<ShowMyLeagueGroup>()) != null && me.GetBrawlNr() >= 0
				&& group._myBrawlPlayersData.Any(p => p.playerID == world.PlayerId), 10), Why());
			Assert.Equal(PanelContainer.ContainerID.LEAGUE_MENU, GUIManager.Instance.CurrentInGamePanelID);
			string enemy = NewOpponent();
			SmallBase(enemy);
			Post("/player/" + enemy, ("data", new JsonObject { ["brawl_lvl"] = me.GetBrawlLvl(), ["brawl_nr"] = me.GetBrawlNr() }.ToJsonString()));
			int pointsBefore = me.GetBrawlPoolPoints();
			// The group's fight button opens the ranked battle panel, which searches the group (Next
			// again while it shows another member).
			world.Tap(group.transform.parent.Find("Fight").gameObject);
			RandomBattleMenu menu = null;
			Assert.True(world.RunUntil(() => (menu = UnityEngine.Object.FindObjectOfType<RandomBattleMenu>()) != null, 10), Why());
			for (int i = 0; i < 20; i++)
			{
				Assert.True(world.RunUntil(() => menu._opponentInfo.activeSelf && menu._nextButton.activeSelf, 10), Why());
				if (menu._opponentNameLabel.text == "Pirate" + enemy.Substring(16))
					break;
				world.Tap(menu._nextButton);
			}
			Assert.Equal("Pirate" + enemy.Substring(16), menu._opponentNameLabel.text);
			Assert.Equal("30", menu._opponentLoot3StarLabel.text);
			Assert.False(menu._opponentLootGold.activeSelf);
			world.Tap(menu._attackButton);
			Assert.True(world.RunUntil(() => OnIslandToAttack(enemy), 20), Why());
			Assert.Equal(RaidManager.AttackType.BRAWL_MATCH, RaidManager.Instance._attackType);
			// The raid is fought to a three-star win: its brawl points are the player's, saved and shown.
			SpawnZone zone = SpawnZone.instance;
			WinAgainst(enemy, zone);
			Assert.Equal(3, RaidManager.Instance.GetEarnedStars());
			Assert.True(world.RunUntil(() => (int?)world.ServerDoc("profile")["brawl_pts"] == pointsBefore + 30, 10), Why());
			Assert.Equal(pointsBefore + 30, me.GetBrawlPoolPoints());
			Assert.True(world.RunUntil(() => PanelConquered.instance != null, 10), Why());
			Assert.True(PanelConquered.instance._brawlPoints.gameObject.activeSelf);
			Assert.Equal("+30", PanelConquered.instance._brawlPointsLabel.text);
			world.AssertNoExceptions();
		}
		finally
		{
			// The player leaves the league as he came: no group on the server, none loaded.
			string file = Path.Combine(world.ServerData, "players", world.PlayerId, "profile.json");
			JsonObject profile = JsonNode.Parse(File.ReadAllText(file)).AsObject();
			foreach (string key in new[] { "brawl_lvl", "brawl_nr", "brawl_pts" })
				profile.Remove(key);
			File.WriteAllText(file, profile.ToJsonString());
			me.SetBrawlLvl(-1);
			me.SetBrawlNr(-1);
			me.SetBrawlPoolPoints(0);
			RaidManager.Instance._attackType = RaidManager.AttackType.REGULAR_PVP_BATTLE;
		}
	}

	/// <summary>A player playing right now: his device signs in and his game talks to the server.</summary>
	string OnlinePlayer()
	{
		HttpResponseMessage auth = http.PostAsync(world.Server.Url + "/auth", new FormUrlEncodedContent(new Dictionary<string, string> { { "d", "device-" + Guid.NewGuid().ToString("N") } })).Result;
		string id = (string)JsonNode.Parse(auth.Content.ReadAsStringAsync().Result)["playerId"];
		opponents.Add(id);
		HttpRequestMessage ping = new HttpRequestMessage(HttpMethod.Get, world.Server.Url + "/player/" + id);
		ping.Headers.Add("X-CS-Auth", auth.Headers.GetValues("X-CS-AUTH").First());
		http.Send(ping);
		return id;
	}

	[Fact]
	public void AnAttackOnAPlayerWhoIsOnlineOrShieldedIsRefused()
	{
		string online = OnlinePlayer();
		string shielded = NewOpponent();
		Post("/activate_shield/" + shielded, ("days", "1"));
		foreach (string target in new[] { online, shielded })
		{
			// The player takes revenge on a raider who is playing or under a shield.
			string name = "Raider" + target.Substring(16);
			OpponentRaidsMe(target, name, 0, 0, 0);
			Post("/attack/" + world.PlayerId, ("data", "{}"));
			Revenge(LogRow(name));
			// The refusal comes as a dialog, and the player stays home; he taps its button and
			// closes the squad selection.
			OkDialog refused = null;
			Assert.True(world.RunUntil(() => (refused = UnityEngine.Object.FindObjectOfType<OkDialog>()) != null, 5), Why());
			world.Frames(30);
			Assert.True(world.AtHome());
			Assert.False(GameManager.isLoadingLevel);
			world.Tap(refused.transform.Find("OkButton").gameObject);
			Assert.Null(UnityEngine.Object.FindObjectOfType<OkDialog>());
			world.Tap(SquadSelectionScreen.instance.transform.Find("CloseButton").gameObject);
			Assert.Equal(PanelContainer.ContainerID.NONE, GUIManager.Instance.CurrentInGamePanelID);
		}
		world.AssertNoExceptions();
	}

	/// <summary>
	/// Opens the world map from the HUD's map button, taps its region and then the icon of the
	/// first camp (open from the start): the camp's popup.
	/// </summary>
	MapRadialMenu OpenCampPopup()
	{
		world.Tap(Hud("Stronghold_Layer/MapButton"));
		Assert.True(world.RunUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.MAP && Application.loadedLevelName == Scenes.Map
			&& !GameManager.isLoadingLevel && GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.MAP, 20), Why());
		MapMenu menu = UnityEngine.Object.FindObjectOfType<MapMenu>();
		world.Tap(menu.GetComponentInChildren<MapMenuButton>().gameObject);
		// The region opens with its first camp, whose record the server now keeps; the camps after
		// it are still hidden.
		OpenMapMenu icon = UnityEngine.Object.FindObjectOfType<OpenMapMenu>();
		Assert.Equal("camp_1", icon.colonyID);
		Assert.True(menu.BackButton.activeSelf);
		Assert.True(world.RunUntil(() => (world.ServerDoc("colonies") as JsonObject)?["colonies"]?.AsArray().Any(c => (string)c["id"] == "camp_1") == true, 5), Why());
		world.Tap(icon.gameObject);
		MapRadialMenu popup = UnityEngine.Object.FindObjectOfType<MapRadialMenu>();
		Assert.NotNull(popup);
		Assert.Equal(PanelContainer.ContainerID.MAP_MENU, GUIManager.Instance.CurrentInGamePanelID);
		return popup;
	}

	[Fact]
	public void WorldMapOpensAndShowsACampsLoot()
	{
		MapRadialMenu popup = OpenCampPopup();
		// The camp's loot from the level data less what was taken from it, its stars so far, and
		// the attack button set for the camp.
		JsonNode camp = world.ServerDoc("colonies")["colonies"].AsArray().Single(c => (string)c["id"] == "camp_1");
		Assert.Equal((400 - (int)camp["gold_looted"]).ToString(), popup.GoldLabel.text);
		Assert.Equal((400 - (int)camp["rum_looted"]).ToString(), popup.RumLabel.text);
		Assert.Equal((int)camp["percentage"] + "%", popup.StarPercentageLabel.text);
		LoadColony attack = popup.AttackButton.GetComponent<LoadColony>();
		Assert.Equal("camp_1", attack.colonyID);
		Assert.Equal(Scenes.Camp, attack.m_MVS.levelName);
		world.AssertNoExceptions();
	}

	[Fact]
	public void ARaidOnAPveCampIsFoughtToItsResultAndItsLootCounted()
	{
		MapRadialMenu popup = OpenCampPopup();
		// The gold the player holds and the room his storages have, and the camp's saves so far.
		int gold = Math.Min(GameManager.Instance.LocalPlayerGoldAmount() + 400, GameManager.Instance.GetFreeGoldSpace());
		Func<int> campSaves = () => world.Server.Log.Split('\n').Count(l => l.StartsWith("POST /colonies/camp_1 "));
		int saves = campSaves();
		world.Tap(popup.AttackButton);
		Assert.True(world.RunUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP && Application.loadedLevelName == Scenes.Camp
			&& !GameManager.isLoadingLevel, 20), Why());
		// The raid starts on the camp's buildings once they stand: its mansion, which holds the camp's
		// loot (the level's 400 gold and rum), and its storage (the tower further back does not count).
		BattleControl hud = RaidLayer();
		Building mansion = Building.GetBuilding(eBuildingType.MANSION);
		Assert.True(mansion.enemyBuilding && mansion.HasData);
		Assert.Equal(400, mansion.RaidableGold);
		// The squads of the deck's cards are sent at the mansion: each lands on the landing area's
		// edge nearest it and takes it, then the storage.
		BattleCardButton[] cards = hud.unitGrid.GetComponentsInChildren<BattleCardButton>();
		LookDownOn(mansion.gameObject);
		foreach (BattleCardButton card in cards)
		{
			world.Tap(card.gameObject);
			world.Tap(mansion.gameObject);
		}
		Assert.True(world.RunUntil(() => SquadManager.Instance.GetSquadCount() == cards.Length, 5), Why());
		Assert.True(world.RunUntil(() => !RaidManager.Instance.IsRaidInProgress(), 120), Why());
		Assert.Equal(2, RaidManager.Instance.GetDestroyedBuildings());
		Assert.Equal(3, RaidManager.Instance.GetEarnedStars());
		Assert.Equal(400, RaidManager.Instance.GetGoldCount());
		Assert.Equal(400, RaidManager.Instance.GetRumCount());
		// The camp is saved conquered, with its stars and the loot taken, and the camp after it on
		// the map is open now; the loot is in the player's storages on the server.
		Assert.True(world.RunUntil(() => campSaves() == saves + 1, 10), Why());
		JsonNode camp = world.ServerDoc("colonies")["colonies"].AsArray().Single(c => (string)c["id"] == "camp_1");
		Assert.True((bool)camp["conquered"]);
		Assert.Equal(3, (int)camp["stars"]);
		Assert.Equal(400, (int)camp["gold_looted"]);
		Assert.Equal(400, (int)camp["rum_looted"]);
		Assert.True((bool)world.ServerDoc("colonies")["colonies"].AsArray().Single(c => (string)c["id"] == "camp_2")["unlocked"]);
		Assert.True(world.RunUntil(() => world.ServerDoc("buildings").AsArray().Sum(b => (int?)b["goldamount"] ?? 0) == gold, 10), Why());
		world.AssertNoExceptions();
	}

	[Fact]
	public void AConsumableCardIsDroppedOnTheBattlefield()
	{
		AttackOpponent(SmallBase);
		SpawnZone zone = SpawnZone.instance;
		BattleControl hud = BeginRaid();
		LandSquad(hud, zone);
		int logStart = world.Log.Count;
		BattleCardButton card = hud.powerupGrid.GetComponentsInChildren<BattleCardButton>().Single();
		Assert.Equal(PowerupType.BottleOfGrog, card.GetPowerupType());
		int charges = card.GetPowerupQuantity();
		Assert.True(charges > 0);
		// The card is chosen, then the finger lands where the grog goes: on the squad.
		world.Tap(card.gameObject);
		Assert.Same(card.itemButton, Item.ActiveItem);
		Squad squad = SquadManager.Instance.GetSquadAt(0);
		world.Tap(squad.GetComponentInChildren<SquadMemberAI>().gameObject);
		Assert.Null(Item.ActiveItem);
		Assert.Equal(charges - 1, card.GetPowerupQuantity());
		Assert.True(world.RunUntil(() => world.Server.Log.Contains("POST /powerups/used/" + world.PlayerId), 5), Why(logStart));
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheLeadersActiveSkillIsUsedInBattle()
	{
		// The player's leader card (Walker le Planc) goes into the deck for this raid; the leader,
		// the card and the deck are put back afterwards.
		UnitTypes leaderBefore = LeaderManager.Instance.Leader;
		bool hadCard = CardManager.GetPlayerCardWithName(eCardName.LEADER1) != null;
		bool inDeck = CardManager.IsInBattleDeck(eCardName.LEADER1);
		int pointsBefore = -1;
		try
		{
			AttackOpponent(SmallBase);
			SpawnZone zone = SpawnZone.instance;
			if (!hadCard)
				CardManager.AddCardToPlayer(eCardName.LEADER1, 1);
			if (!inDeck)
				CardManager.SetSlot(eCardName.LEADER1, 3);
			BattleControl hud = BeginRaid();
			LandSquad(hud, zone);
			int logStart = world.Log.Count;
			// The raid layer's skill button shows once the leader has landed from his card.
			GameObject skill = EnemyStronghold.instance.leaderSkill;
			Assert.False(skill.activeSelf);
			world.Tap(hud.leaderGrid.GetComponentsInChildren<BattleCardButton>().Single().gameObject);
			world.Tap(zone.gameObject);
			Assert.True(world.RunUntil(() => SquadManager.Instance.GetLeader() != null && skill.activeInHierarchy, 5), Why(logStart));
			// A talent without points is not usable: the leader has learnt his first active one.
			pointsBefore = LeaderManager.Instance.Leader_Points_Active1;
			if (pointsBefore == 0)
				LeaderManager.Instance.Leader_Points_Active1 = 1;

			// The button holds the leader's active talent.
			LeaderSkillUseButton button = skill.GetComponent<LeaderSkillUseButton>();
			Assert.Equal(TalentTypes.BUCKSHOT, button.m_ActiveTalent);

			// The button is tapped, then the finger lands on the gold storage, far from the squads:
			// the buckshot hits it for the talent's damage, and the button cools down.
			world.Tap(skill);
			Assert.Same(button, Item.ActiveItem);
			Building store = Building.AllInstances.First(b => b.buildingType == eBuildingType.GOLD_STORAGE);
			LookDownOn(store.gameObject);
			int hitpoints = store.Hitpoints;
			int damage = (int)LeaderManager.Instance.GetTalentModifier(UnitTypes.LEADER_WALKER_LE_PLANC, LeaderManager.SkillModifierCategorys.DAMAGE, true);
			Assert.True(damage > 0);
			world.Tap(store.gameObject);
			Assert.Null(Item.ActiveItem);
			Assert.True(button.m_CoolDownSprite.fillAmount > 0f);
			Assert.True(world.RunUntil(() => store.Hitpoints < hitpoints, 3), Why(logStart));
			Assert.Equal(hitpoints - damage, store.Hitpoints);
			// Cooling down, the button does not arm again; the cast is in the raid's recording.
			world.Tap(skill);
			Assert.Null(Item.ActiveItem);
			ReplayRecord record = ReplayManager.Instance.GetReplayRecord();
			Assert.Contains(Enumerable.Range(0, record.GetEventCount()), i => record.GetEvent(i) is LeaderSpecialAttackEvent);
			world.AssertNoExceptions();
		}
		finally
		{
			SquadManager.Instance.m_LeaderUseSkill = false;
			if (pointsBefore == 0)
				LeaderManager.Instance.Leader_Points_Active1 = 0;
			if (!inDeck)
				CardManager.BattleDeck.RemoveAll(c => c.First == eCardName.LEADER1);
			if (!hadCard)
				CardManager.PlayersCards.RemoveAll(c => c.Name == eCardName.LEADER1);
			if (LeaderManager.Instance.Leader != leaderBefore)
				LeaderManager.Instance.Leader = leaderBefore;
		}
	}
}
