using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using PlayerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The start path, as ./start.sh runs it: the player stand-in (in this process) starts the game
/// from its first scene against the game-server stand-in (a child process on a free local port).
/// </summary>
public class StartPathTests
{
	const double StartSeconds = 120;
	/// <summary>What the game logs when the spawn pass asks for a building whose prefab (art) the stand-ins lack.</summary>
	const string NoPrefab = "Can't find resource for type ";

	/// <summary>What one start got to.</summary>
	sealed class StartRun
	{
		public string PlayerId;
		public List<string> Exceptions = new List<string>();
		/// <summary>Building types the spawn pass asked a building object for, in order.</summary>
		public List<string> Spawned = new List<string>();
		/// <summary>The buildings the server holds for the player: id, type name, level.</summary>
		public List<(string Id, string Type, int Level)> ServerBuildings = new List<(string, string, int)>();
		/// <summary>The buildings of the stronghold level (BuildingManager's data): id, type name, level.</summary>
		public List<(string Id, string Type, int Level)> LevelBuildings = new List<(string, string, int)>();
		public bool Reached;
		public bool Quit;
	}

	[Fact]
	public void StartReachesTheStrongholdAndSpawnsTheBuildingsTheServerHolds()
	{
		string root = Path.Combine(Path.GetTempPath(), "start-path-" + Guid.NewGuid().ToString("N"));
		string serverData = Path.Combine(root, "server-data");
		string runDir = Path.Combine(root, "player");
		try
		{
			using (GameServerProcess server = GameServerProcess.Start(serverData))
			{
				Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);

				StartRun first = Start(runDir, serverData);
				Assert.True(first.Exceptions.Count == 0, string.Join("\n", first.Exceptions));
				Assert.False(first.Quit, "the game quit");
				Assert.True(first.Reached, "the stronghold with its buildings was not reached within " + StartSeconds + " s:\n" + server.Log);
				Assert.NotEmpty(first.ServerBuildings);
				// The stronghold holds the server's buildings, and the spawn pass asked for each one.
				Assert.Equal(Sorted(first.ServerBuildings), Sorted(first.LevelBuildings));
				Assert.Equal(first.ServerBuildings.Select(b => b.Type).OrderBy(t => t), first.Spawned.OrderBy(t => t));
				// The player id is kept on the device.
				Assert.Contains(first.PlayerId, File.ReadAllText(Path.Combine(runDir, "persistentData", "playerId.json")));

				// A second start (a new player process on the same device) finds the same player and buildings.
				using (ChildProcess player = ChildProcess.Start("Player.dll", null, server.Url, StartSeconds.ToString(), runDir))
				{
					List<string> types = first.ServerBuildings.Select(b => b.Type).ToList();
					bool reached = player.WaitFor(log => log.Contains("[Exception]")
						|| (log.Contains("[player] loading scene " + Scenes.Stronghold) && types.All(t => log.Contains(NoPrefab + t))), StartSeconds + 30);
					Assert.True(reached && !player.Log.Contains("[Exception]"), "the second start did not reach the stronghold's buildings:\n" + player.Log);
				}
				Assert.Single(Directory.GetDirectories(Path.Combine(serverData, "players")));
				Assert.Equal(first.PlayerId, Path.GetFileName(Directory.GetDirectories(Path.Combine(serverData, "players"))[0]));
				JsonNode profile = JsonNode.Parse(File.ReadAllText(Path.Combine(serverData, "players", first.PlayerId, "profile.json")));
				Assert.Equal(2, (int)profile["_session_count"]);
				Assert.Equal(Sorted(first.ServerBuildings), Sorted(ServerBuildings(serverData, first.PlayerId)));
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
			EngineHost.Reset();
			try { Directory.Delete(root, true); } catch (IOException) { }
		}
	}

	static List<(string, string, int)> Sorted(List<(string Id, string Type, int Level)> list)
	{
		return list.OrderBy(b => b.Id, StringComparer.Ordinal).Select(b => (b.Id, b.Type, b.Level)).ToList();
	}

	/// <summary>
	/// Starts the player and runs frames until the stronghold is loaded and every building the
	/// server holds for the player went through the spawn pass, or the game quits, or time is up.
	/// </summary>
	static StartRun Start(string runDir, string serverData)
	{
		StartRun run = new StartRun();
		PlayerHost.Start(runDir, (condition, stackTrace, type) =>
		{
			if (type == LogType.Exception)
				run.Exceptions.Add(condition + "\n" + stackTrace);
			else if (condition.StartsWith(NoPrefab, StringComparison.Ordinal))
				run.Spawned.Add(condition.Substring(NoPrefab.Length).Trim());
		});
		run.Reached = PlayerHost.RunUntil(() =>
		{
			if (run.Exceptions.Count > 0 || GameManager.Instance == null || BuildingManager.Instance == null)
				return run.Exceptions.Count > 0;
			if (Application.loadedLevelName != Scenes.Stronghold || GameManager.Instance.CurrentLevel == null
				|| GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
				return false;
			run.PlayerId = GameManager.Instance.CurrentLevel.PlayerId;
			run.ServerBuildings = ServerBuildings(serverData, run.PlayerId);
			return run.ServerBuildings.Count > 0 && run.Spawned.Count >= run.ServerBuildings.Count;
		}, StartSeconds) && run.Exceptions.Count == 0;
		run.Quit = EngineHost.QuitRequested;
		if (BuildingManager.Instance != null)
		{
			foreach (BuildingData data in BuildingManager.Instance.dataList)
				run.LevelBuildings.Add((data.Id, data.Type.ToString(), data.Level));
		}
		PlayerHost.Stop();
		return run;
	}

	/// <summary>The player's buildings as the server keeps them (players/&lt;id&gt;/buildings.json).</summary>
	static List<(string, string, int)> ServerBuildings(string serverData, string playerId)
	{
		List<(string, string, int)> list = new List<(string, string, int)>();
		string file = Path.Combine(serverData, "players", playerId ?? string.Empty, "buildings.json");
		if (string.IsNullOrEmpty(playerId) || !File.Exists(file))
			return list;
		JsonArray buildings = JsonNode.Parse(File.ReadAllText(file)) as JsonArray;
		foreach (JsonNode b in buildings ?? new JsonArray())
			list.Add(((string)b["_id"], (string)b["building"], (int)b["level"]));
		return list;
	}

	/// <summary>A stand-in program of the test's folder (GameServer.dll, Player.dll) run as a child process, its output kept.</summary>
	sealed class ChildProcess : IDisposable
	{
		readonly Process process;
		readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

		public string Log { get { lock (log) return log.ToString(); } }

		ChildProcess(Process process) { this.process = process; }

		public static ChildProcess Start(string dll, string workingDirectory, string serverUrl, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet");
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
			foreach (string a in args)
				info.ArgumentList.Add(a);
			info.WorkingDirectory = workingDirectory ?? AppContext.BaseDirectory;
			if (serverUrl != null)
				info.Environment["GAME_SERVER_URL"] = serverUrl;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.UseShellExecute = false;
			ChildProcess child = new ChildProcess(new Process { StartInfo = info });
			DataReceivedEventHandler keep = (sender, e) =>
			{
				if (e.Data != null)
					lock (child.log) child.log.AppendLine(e.Data);
			};
			child.process.OutputDataReceived += keep;
			child.process.ErrorDataReceived += keep;
			child.process.Start();
			child.process.BeginOutputReadLine();
			child.process.BeginErrorReadLine();
			return child;
		}

		/// <summary>Waits until the output so far satisfies done, the process ends or seconds pass.</summary>
		public bool WaitFor(Func<string, bool> done, double seconds)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (clock.Elapsed.TotalSeconds < seconds)
			{
				if (done(Log))
					return true;
				if (process.HasExited)
					return done(Log);
				Thread.Sleep(100);
			}
			return done(Log);
		}

		public void Dispose()
		{
			try
			{
				if (!process.HasExited)
				{
					process.Kill();
					process.WaitForExit(10000);
				}
			}
			catch (InvalidOperationException)
			{
			}
			process.Dispose();
		}
	}

	/// <summary>The game-server stand-in on a free port of 127.0.0.1, keeping its data in dataDir.</summary>
	sealed class GameServerProcess : IDisposable
	{
		ChildProcess child;
		public string Url { get; private set; }
		public string Log { get { return child.Log; } }

		public static GameServerProcess Start(string dataDir)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			GameServerProcess server = new GameServerProcess();
			server.child = ChildProcess.Start("GameServer.dll", null, null, port.ToString(), dataDir);
			if (!server.child.WaitFor(log => log.Contains("listening"), 30))
			{
				string log = server.Log;
				server.Dispose();
				throw new InvalidOperationException("the game server did not start:\n" + log);
			}
			server.Url = "http://127.0.0.1:" + port;
			return server;
		}

		public void Dispose()
		{
			child.Dispose();
		}
	}
}
