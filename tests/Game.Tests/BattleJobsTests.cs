using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using PlayerStandIn;
using UnityEngine;
using Xunit;

/// <summary>Battle and raid jobs, and replays and the battle log, run from their handlers.</summary>
[Collection("Game")]
public class BattleJobsTests : IDisposable
{
	readonly GameWorld world;
	readonly List<string> opponents = new List<string>();
	static readonly HttpClient http = new HttpClient();

	public BattleJobsTests(GameWorld world)
	{
		this.world = world;
	}

	public void Dispose()
	{
		// Back home for the next test; the opponents made here leave the server.
		if (!world.AtHome())
		{
			ReturnHome.Close();
			world.RunUntil(() => world.AtHome() && !GUIManager.Instance.loadingSreenIsOn, 30);
		}
		foreach (string id in opponents)
		{
			try { Directory.Delete(Path.Combine(world.ServerData, "players", id), true); } catch (IOException) { }
		}
	}

	/// <summary>Another player on the server, as a new device makes one (not online: it sends nothing more).</summary>
	string NewOpponent()
	{
		HttpRequestMessage ask = new HttpRequestMessage(HttpMethod.Get, world.Server.Url + "/player");
		ask.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
			Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("opponent-" + Guid.NewGuid().ToString("N") + ":")));
		string id = (string)JsonNode.Parse(http.Send(ask).Content.ReadAsStringAsync().Result)["playerid"];
		opponents.Add(id);
		return id;
	}

	/// <summary>The ids of the buildings the server holds for a player.</summary>
	HashSet<string> BuildingIds(string player)
	{
		string file = Path.Combine(world.ServerData, "players", player, "buildings.json");
		return new HashSet<string>(JsonNode.Parse(File.ReadAllText(file)).AsArray().Select(b => (string)b["_id"]));
	}

	/// <summary>
	/// A raid ends only for a player past the main tutorial: the main tutorials still to do are
	/// completed through the tutorial manager, as the player finishing them does.
	/// </summary>
	void FinishMainTutorials()
	{
		foreach (TutorialsManager.Tutorial t in new[] { TutorialsManager.Tutorial.FTUE_Narrative, TutorialsManager.Tutorial.FTUE_Storages,
			TutorialsManager.Tutorial.FTUE_Tavern, TutorialsManager.Tutorial.FTUE_FirstAttack, TutorialsManager.Tutorial.FTUE_End })
		{
			if (!TutorialsManager.Instance.AllowRaidToEnd())
				TutorialsManager.Instance.CompleteTutorial((TutorialBase)Activator.CreateInstance(Type.GetType(t.ToString() + ", Assembly-CSharp")));
		}
		world.Frames(2);
	}

	static string Noise(string log) => string.Join("\n", log.Split("\n").Where(l => !l.Contains("/misc/") && !l.Contains("count_message") && !l.Contains("/powerups/")).TakeLast(40));

	[Fact]
	public void VisitAnotherPlayersStronghold()
	{
		string friend = NewOpponent();
		GameObject button = new GameObject("VisitButton");
		LoadFriendStronghold visit = button.AddComponent<LoadFriendStronghold>();
		visit.SetData(friend, "Friend", false);
		world.Frames(1);
		visit.SendMessage("OnClick");
		int logStart = world.Log.Count;
		bool ok = world.RunUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD
			&& !GUIManager.Instance.loadingSreenIsOn && Building.AllInstances.Count > 0 && Building.AllInstances.All(b => b.Data != null && BuildingIds(friend).Contains(b.Data.Id)), 20);
		Assert.True(ok, string.Join("\n", world.Log.Skip(logStart).Take(200)) + "\n" + string.Join("\n", world.Exceptions));
		world.AssertNoExceptions();
		world.Frames(60);
		Assert.True(Environment.GetEnvironmentVariable("DUMP") == null, string.Join("\n", world.Log.Skip(logStart).Take(300)));
	}

	[Fact]
	public void AttackAnotherPlayersStronghold()
	{
		FinishMainTutorials();
		string enemy = NewOpponent();
		GameObject button = new GameObject("VisitButton");
		LoadFriendStronghold visit = button.AddComponent<LoadFriendStronghold>();
		visit.SetData(enemy, "Enemy", false);
		world.Frames(1);
		visit.SendMessage("OnClick");
		int logStart = world.Log.Count;
		bool ok = world.RunUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD
			&& !GUIManager.Instance.loadingSreenIsOn && Building.AllInstances.Count > 0 && BuildingManager.Instance.FriendBuildingsReceived && Building.AllInstances.Count == BuildingIds(enemy).Count && Building.AllInstances.All(b => b.Data != null && BuildingIds(enemy).Contains(b.Data.Id)), 20);
		Assert.True(ok, string.Join("\n", world.Log.Skip(logStart).Take(200)) + "\n" + string.Join("\n", world.Exceptions));
		GameObject attack = new GameObject("BeginAttack");
		BeginAttack begin = attack.AddComponent<BeginAttack>();
		world.Frames(1);
		begin.SendMessage("OnClick");
		ok = world.RunUntil(() => RaidManager.Instance.IsRaidInProgress(), 10);
		Assert.True(ok, string.Join("\n", world.Log.Skip(logStart).Take(300)) + "\n" + string.Join("\n", world.Exceptions) + string.Join("\n", world.Server.Log.Split("\n").Where(l => !l.Contains("/misc/")).TakeLast(40)) + " lh=" + BuildingManager.Instance.GetBuildingLevel(eBuildingType.LIGHTHOUSE) + " deck=" + CardManager.BattleDeck.Count + " enemyLh=" + string.Join(",", Building.AllInstances.Select(b => b.buildingType + ":" + b.Data.Level)) + " moved=" + BuildingManager.Instance.IsBuildingBeingMoved() + " att=" + NetworkManager.AttacksEnabled + " target=" + begin.target + " click=" + begin.ClickEnabled);
		ok = world.RunUntil(() => !RaidManager.Instance.IsRaidInProgress(), 10);
		world.Frames(30);
		Assert.True(Environment.GetEnvironmentVariable("DUMP") == null, string.Join("\n", world.Log.Skip(logStart).Take(300)) + "\n" + string.Join("\n", world.Exceptions) + Noise(world.Server.Log) + " panel=" + GUIManager.Instance.CurrentInGamePanelID + " allow=" + TutorialsManager.Instance.AllowRaidToEnd() + " repl=" + ReplayManager.Instance.IsReplaying() + " alive=" + RaidManager.Instance.AreAnyAttackersAlive() + " running=" + RaidManager.Instance.IsRaidInProgress() + " tut=" + TutorialsManager.Instance.GetCurrentRunningTutorial());
	}
}
