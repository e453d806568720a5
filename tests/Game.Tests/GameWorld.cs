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

// The game keeps its state in statics, as Unity games do: the tests share one started game and
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameWorld>
{
}

/// <summary>
/// One started game for the whole test run, as ./start.sh starts it: the game-server stand-in as a
/// child process on a free local port, and the player stand-in in this process, from the first
/// scene (Loader) to the player's own stronghold with its buildings spawned.
/// </summary>
public sealed class GameWorld : IDisposable
{
	public const double StartSeconds = 120;

	public readonly string Root;
	public readonly string ServerData;
	public readonly string RunDir;
	public readonly GameServerProcess Server;
	public readonly string PlayerId;
	/// <summary>Every exception the game logged, with its stack trace.</summary>
	public readonly List<string> Exceptions = new List<string>();
	/// <summary>Every line the game logged.</summary>
	public readonly List<string> Log = new List<string>();

	public GameWorld()
	{
		Root = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		ServerData = Path.Combine(Root, "server-data");
		RunDir = Path.Combine(Root, "player");
		Server = GameServerProcess.Start(ServerData);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.Url);
		PlayerHost.Start(RunDir, (condition, stackTrace, type) =>
		{
			lock (Log)
			{
				Log.Add(type + " " + condition);
				if (type == LogType.Exception)
					Exceptions.Add(condition + "\n" + stackTrace);
			}
		});
		bool reached = RunUntil(() => AtHome() && Building.AllInstances.Count > 0
			&& Building.AllInstances.Count >= ServerDoc("buildings").AsArray().Count, StartSeconds);
		if (!reached)
			throw new InvalidOperationException("the start did not reach the stronghold's buildings:\n" + string.Join("\n", Exceptions) + "\n" + Server.Log);
		PlayerId = GameManager.Instance.GetPlayerId();
		// The player has seen the tip to buy skulls, which the HUD starts once the tests have spent
		// them (it holds back every other window until the construction menu is opened).
		TutorialsManager.Instance.InsertNewTutorialAsDone(TutorialsManager.Tutorial.TipBuyMoreSkulls);
	}

	/// <summary>The player's own stronghold is the loaded level.</summary>
	public bool AtHome()
	{
		return GameManager.Instance != null && BuildingManager.Instance != null
			&& Application.loadedLevelName == Scenes.Stronghold && GameManager.Instance.CurrentLevel != null
			&& GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD;
	}

	/// <summary>Frames at the player's steady rate until until() holds, an exception is logged, or the time is up.</summary>
	public bool RunUntil(Func<bool> until, double seconds = 30)
	{
		return PlayerHost.RunUntil(() => Exceptions.Count > 0 || until(), seconds) && Exceptions.Count == 0 && until();
	}

	/// <summary>Runs the given number of frames at the player's steady rate.</summary>
	public void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			PlayerHost.Frame();
	}

	/// <summary>A finger taps go (over the next frames), as the player stand-in delivers a tap.</summary>
	public void Tap(GameObject go)
	{
		PlayerHost.Tap(go);
		Frames(4);
	}

	/// <summary>The device's back key, as the player stand-in's "back" line presses it (over the next frames).</summary>
	public void Back()
	{
		PlayerHost.Input("back");
		Frames(4);
	}

	/// <summary>A document the server keeps for the player (players/&lt;id&gt;/&lt;doc&gt;.json), or null.</summary>
	public JsonNode ServerDoc(string doc)
	{
		string id = PlayerId ?? GameManager.Instance?.GetPlayerId();
		string file = Path.Combine(ServerData, "players", id ?? string.Empty, doc + ".json");
		if (string.IsNullOrEmpty(id) || !File.Exists(file))
			return new JsonArray();
		return JsonNode.Parse(File.ReadAllText(file));
	}

	/// <summary>Fails the test with the game's exceptions, if it logged any.</summary>
	public void AssertNoExceptions()
	{
		Assert.True(Exceptions.Count == 0, string.Join("\n", Exceptions));
	}

	public void Dispose()
	{
		PlayerHost.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		EngineHost.Reset();
		Server.Dispose();
		try { Directory.Delete(Root, true); } catch (IOException) { }
	}
}

/// <summary>A stand-in program of the test's folder (GameServer.dll, Player.dll) run as a child process, its output kept.</summary>
public sealed class ChildProcess : IDisposable
{
	readonly Process process;
	readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

	public string Log { get { lock (log) return log.ToString(); } }

	ChildProcess(Process process) { this.process = process; }

	public static ChildProcess Start(string dll, string serverUrl, params string[] args)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet");
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
		foreach (string a in args)
			info.ArgumentList.Add(a);
		info.WorkingDirectory = AppContext.BaseDirectory;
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
public sealed class GameServerProcess : IDisposable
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
		server.child = ChildProcess.Start("GameServer.dll", null, port.ToString(), dataDir);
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
