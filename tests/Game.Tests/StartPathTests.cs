using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using PlayerStandIn;
using Xunit;

/// <summary>
/// The start path, as ./start.sh runs it: the player stand-in starts the game from its first scene
/// against the game-server stand-in, and reaches the player's stronghold with the buildings that
/// the server holds for the player.
/// </summary>
[Collection("Game")]
public class StartPathTests
{
	readonly GameWorld world;

	public StartPathTests(GameWorld world)
	{
		this.world = world;
	}

	[Fact]
	public void StartReachesTheStrongholdAndSpawnsTheBuildingsTheServerHolds()
	{
		world.AssertNoExceptions();
		Assert.True(world.AtHome());
		List<(string, string, int)> held = ServerBuildings(world.ServerDoc("buildings"));
		Assert.NotEmpty(held);
		// The league's statue and the event's shop stand where the scene puts them, made anew on each
		// load: the server holds them not.
		List<(string, string, int)> spawned = Building.AllInstances.Where(b => b.buildingType != eBuildingType.BRAWL_MERMAID && b.buildingType != eBuildingType.SPECIAL_SHOP)
			.Select(b => (b.Data.Id, b.buildingType.ToString(), b.Data.Level)).OrderBy(b => b.Id, StringComparer.Ordinal).ToList();
		Assert.Equal(held, spawned);
		// The player id is kept on the device.
		Assert.Contains(world.PlayerId, File.ReadAllText(Path.Combine(world.RunDir, "persistentData", "playerId.json")));

		// A second start (a new player process on the same device) finds the same player and buildings.
		int sessions = (int)world.ServerDoc("profile")["_session_count"];
		using (ChildProcess player = ChildProcess.Start("Player.dll", world.Server.Url, GameWorld.StartSeconds.ToString(), world.RunDir))
		{
			string expected = "[player] buildings in " + Scenes.Stronghold + ": ";
			bool reached = player.WaitFor(log => log.Contains("[Exception]") || log.Contains(expected), GameWorld.StartSeconds + 30);
			Assert.True(reached && !player.Log.Contains("[Exception]"), "the second start did not reach the stronghold's buildings:\n" + player.Log);
			string said = player.Log.Split('\n').First(l => l.StartsWith(expected, StringComparison.Ordinal)).Substring(expected.Length).Trim();
			Assert.Equal(held.Select(b => b.Item2).OrderBy(t => t), said.Split(", ").OrderBy(t => t));
		}
		Assert.Equal(sessions + 1, (int)world.ServerDoc("profile")["_session_count"]);
		Assert.Equal(held, ServerBuildings(world.ServerDoc("buildings")));
	}

	/// <summary>The player's buildings as the server keeps them: id, type name, level.</summary>
	static List<(string, string, int)> ServerBuildings(JsonNode buildings)
	{
		return buildings.AsArray().Select(b => ((string)b["_id"], (string)b["building"], (int)b["level"]))
			.OrderBy(b => b.Item1, StringComparer.Ordinal).ToList();
	}
}
