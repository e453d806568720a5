using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Area730.Notifications;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Helpers of the system job tests: the game back at home after a restart, a free port, the server's profile.</summary>
static class SystemWorld
{
	/// <summary>The game is at the player's stronghold with the player loaded and the buildings spawned.</summary>
	public static bool Home(GameWorld world)
	{
		return !GameManager.ApplicationIsRestarting && world.AtHome() && GameManager.PlayerLoaded
			&& NetworkManager.m_Initialized && Building.AllInstances.Count > 0;
	}

	/// <summary>A local port that nothing listens on.</summary>
	public static int ClosedPort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	public static int Sessions(GameWorld world)
	{
		return (int)world.ServerDoc("profile")["_session_count"];
	}
}

/// <summary>
/// A server in front of the game-server stand-in that passes every request on, except those a rule
/// answers itself with a fault (a status, headers, a body): how a real server's error replies reach
/// the game.
/// </summary>
sealed class FaultyServer : IDisposable
{
	public sealed class Fault
	{
		public int Status = 500;
		public string Body = "{}";
		public Dictionary<string, string> Headers = new Dictionary<string, string>();
	}

	readonly HttpListener listener = new HttpListener();
	readonly HttpClient client = new HttpClient();
	readonly string target;
	readonly Func<string, string, Fault> rule;
	/// <summary>Every request that came in: method and path.</summary>
	public readonly List<string> Seen = new List<string>();
	public readonly string Url;

	/// <summary>rule(method, path) gives the fault to answer with, or null to pass the request on to target.</summary>
	public FaultyServer(string target, Func<string, string, Fault> rule)
	{
		this.target = target;
		this.rule = rule;
		Url = "http://127.0.0.1:" + SystemWorld.ClosedPort();
		listener.Prefixes.Add(Url + "/");
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			ThreadPool.QueueUserWorkItem(_ => Answer(context));
		}
	}

	void Answer(HttpListenerContext context)
	{
		try
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			lock (Seen) Seen.Add(request.HttpMethod + " " + path);
			Fault fault = rule(request.HttpMethod, path);
			int status;
			byte[] body;
			Dictionary<string, string> headers = new Dictionary<string, string>();
			if (fault != null)
			{
				status = fault.Status;
				body = Encoding.UTF8.GetBytes(fault.Body);
				headers = fault.Headers;
			}
			else
			{
				HttpRequestMessage pass = new HttpRequestMessage(new HttpMethod(request.HttpMethod), target + request.Url.PathAndQuery);
				foreach (string name in new[] { "X-CS-Auth", "Authorization", "Cookie" })
					if (request.Headers[name] != null)
						pass.Headers.TryAddWithoutValidation(name, request.Headers[name]);
				if (request.HasEntityBody)
				{
					using MemoryStream copy = new MemoryStream();
					request.InputStream.CopyTo(copy);
					pass.Content = new ByteArrayContent(copy.ToArray());
					pass.Content.Headers.TryAddWithoutValidation("Content-Type", request.ContentType);
				}
				using HttpResponseMessage reply = client.Send(pass);
				status = (int)reply.StatusCode;
				body = reply.Content.ReadAsByteArrayAsync().Result;
				foreach (var h in reply.Headers)
					headers[h.Key] = string.Join(", ", h.Value);
			}
			context.Response.StatusCode = status;
			foreach (var h in headers)
				context.Response.Headers[h.Key] = h.Value;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
		catch (Exception)
		{
			try { context.Response.Abort(); } catch (Exception) { }
		}
	}

	public int Count(string methodAndPath)
	{
		lock (Seen) return Seen.Count(s => s == methodAndPath);
	}

	public void Dispose()
	{
		listener.Close();
		client.Dispose();
	}
}

/// <summary>Start-up, server selection and the connection-error dialog.</summary>
[Collection("Game")]
public class StartUpJobsTests
{
	readonly GameWorld world;

	public StartUpJobsTests(GameWorld world)
	{
		this.world = world;
	}

	[Fact]
	public void AServerThatDoesNotAnswerThePingGetsTheConnectionErrorWhoseButtonStartsTheGameAgain()
	{
		int sessions = SystemWorld.Sessions(world);
		// GAME_SERVER_URL picks the server the game starts against: here one where nothing listens.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + SystemWorld.ClosedPort());
		try
		{
			GameManager.Instance.Restart();
			Assert.True(world.RunUntil(() => RestartDialog.instance != null, 30), string.Join("\n", world.Exceptions));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", world.Server.Url);
		}
		world.Frames(10);
		Assert.Single(Object.FindObjectsOfType<RestartDialog>());
		Assert.Equal(Language.Get("CONNECTION_ERROR_TITLE", "Backend"), RestartDialog.instance.m_Title.text);
		Assert.False(NetworkManager.m_Initialized);
		Assert.Equal(sessions, SystemWorld.Sessions(world));

		world.Tap(RestartDialog.instance.RestartButton);
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		Assert.Null(RestartDialog.instance);
		Assert.Equal(sessions + 1, SystemWorld.Sessions(world));
		world.AssertNoExceptions();
	}
}

/// <summary>Authentication, the network queue's retries and the server's error replies.</summary>
[Collection("Game")]
public class NetworkJobsTests
{
	readonly GameWorld world;

	public NetworkJobsTests(GameWorld world)
	{
		this.world = world;
	}

	[Fact]
	public void AnAuthenticationRefusedAsOutdatedSendsThePlayerToTheStoreInsteadOfRestarting()
	{
		const string store = "https://store.example/update";
		FaultyServer.Fault outdated = new FaultyServer.Fault { Status = 426 };
		outdated.Headers["UPDATE-URL"] = store;
		using (FaultyServer server = new FaultyServer(world.Server.Url, (method, path) => path == "/auth" ? outdated : null))
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
			try
			{
				GameManager.Instance.Restart();
				Assert.True(world.RunUntil(() => RestartDialog.instance != null, 30), string.Join("\n", world.Exceptions));
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_SERVER_URL", world.Server.Url);
			}
			Assert.Equal(1, server.Count("POST /auth"));
		}
		Assert.Equal(Language.Get("UPDATE_AVAILABLE_TITLE", "Backend"), RestartDialog.instance.m_Title.text);
		Assert.False(NetworkManager.m_Initialized);

		world.Tap(RestartDialog.instance.RestartButton);
		Assert.Contains(store, EngineHost.OpenedUrls);
		Assert.False(GameManager.ApplicationIsRestarting);
		Assert.NotNull(RestartDialog.instance);

		// The player comes back with an up-to-date game.
		GameManager.Instance.Restart();
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		world.AssertNoExceptions();
	}

	[Fact]
	public void AFailedRequestIsSentAgainUntilMaxErrorsFailuresThenTheConnectionErrorStopsTheQueue()
	{
		// A key that only this test asks the server for.
		const string key = "NETWORK_RETRY_PROBE";
		const string path = "/misc/" + key;
		int failures = 2;
		using FaultyServer server = new FaultyServer(world.Server.Url, (method, p) =>
			p == path && Interlocked.Decrement(ref failures) >= 0 ? new FaultyServer.Fault { Status = 500 } : null);
		string serverUrl = NetworkManager.ServerURL;
		NetworkManager.ServerURL = server.Url;
		try
		{
			// Two failures: the request goes out again, and its callback gets the third reply.
			string reply = null;
			NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest(key, r => reply = r, false));
			Assert.True(world.RunUntil(() => reply != null, 10));
			Assert.Equal(3, server.Count("GET " + path));
			Assert.Equal(key, new JSONObject(reply).GetString("key", string.Empty));
			Assert.Null(RestartDialog.instance);

			// Failing every time: after MaxErrors failures the connection error shows, the callback never runs.
			failures = int.MaxValue;
			reply = null;
			NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest(key, r => reply = r, false));
			Assert.True(world.RunUntil(() => RestartDialog.instance != null, 20));
			Assert.Equal(3 + NetworkManager.MaxErrors, server.Count("GET " + path));
			Assert.Null(reply);
			Assert.Equal(Language.Get("CONNECTION_ERROR_TITLE", "Backend"), RestartDialog.instance.m_Title.text);
			Assert.False(NetworkManager.Instance.NetworkWorking());
			Assert.Equal(-1, NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest(key, r => reply = r, false)));
		}
		finally
		{
			NetworkManager.ServerURL = serverUrl;
		}
		world.Tap(RestartDialog.instance.RestartButton);
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		world.AssertNoExceptions();
	}
}

/// <summary>The app going to the background and back: device notifications, and the restart after a long absence.</summary>
[Collection("Game")]
public class BackgroundJobsTests
{
	readonly GameWorld world;

	public BackgroundJobsTests(GameWorld world)
	{
		this.world = world;
	}

	[Fact]
	public void WhileTheFirstTutorialsRemainPausingSchedulesNoNotifications()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		Assert.True(TutorialsManager.Instance.AnyMainTutorialsLeftToDo());
		List<Notification> before = AndroidNotifications.ScheduledNotifications.ToList();
		EngineHost.SendApplicationPause(true);
		world.Frames(10);
		Assert.Equal(before, AndroidNotifications.ScheduledNotifications);
		EngineHost.SendApplicationPause(false);
		world.AssertNoExceptions();
	}

	[Fact]
	public void PausingSchedulesTheDeviceNotificationsAndResumingSoonCancelsThemWithoutARestart()
	{
		// A player past the first tutorials: the server holds them as done, and the game starts again.
		string file = Path.Combine(world.ServerData, "players", world.PlayerId, "tutorialprogress.json");
		string saved = File.Exists(file) ? File.ReadAllText(file) : null;
		JsonObject progress = (JsonObject)(JsonNode.Parse(saved ?? "{}") ?? new JsonObject());
		progress["tutorial"] = new JsonArray(Enum.GetNames(typeof(TutorialsManager.Tutorial)).Where(t => t.StartsWith("FTUE_")).Select(t => (JsonNode)t).ToArray());
		progress["rewards"] ??= new JsonArray();
		File.WriteAllText(file, progress.ToJsonString());
		try
		{
			GameManager.Instance.Restart();
			Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
			Assert.False(TutorialsManager.Instance.AnyMainTutorialsLeftToDo());

			EngineHost.SendApplicationPause(true);
			// The daily chest's answer schedules its notification too.
			string chestText = Language.Get("NOTIFICATION_DAILYCHEST_AVAILABLE", "Notifications");
			Assert.True(world.RunUntil(() => AndroidNotifications.ScheduledNotifications.Any(n => n.Body == chestText), 10));
			List<Notification> scheduled = AndroidNotifications.ScheduledNotifications.ToList();
			// Come back after one, three and seven days.
			foreach ((int days, string key) in new[] { (1, "NOTIFICATION_COME_BACK_1"), (3, "NOTIFICATION_COME_BACK_2"), (7, "NOTIFICATION_COME_BACK_3") })
				Assert.Contains(scheduled, n => n.Delay == TimeSpan.FromDays(days) && n.Body == Language.Get(key, "Notifications"));
			Assert.Equal(3, scheduled.Count(n => n.Body == Language.Get("NOTIFICATION_DAILYCARDGAME_OLD", "Notifications")));
			// The daily chest comes at the next noon (UTC).
			DateTime noon = DateTime.UtcNow.Date.AddHours(DateTime.Now.Hour < 12 ? 12 : 36);
			Assert.InRange(scheduled.Single(n => n.Body == chestText).DueTime, noon.AddSeconds(-5), noon.AddSeconds(5));

			EngineHost.SendApplicationPause(false);
			Assert.Empty(AndroidNotifications.ScheduledNotifications);
			world.Frames(5);
			Assert.False(GameManager.ApplicationIsRestarting);
			Assert.True(SystemWorld.Home(world));
			world.AssertNoExceptions();
		}
		finally
		{
			if (saved != null)
				File.WriteAllText(file, saved);
			else
				File.Delete(file);
			GameManager.Instance.Restart();
			Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		}
	}

	[Fact]
	public void ComingBackAfterMoreThanAMinuteInTheBackgroundRestartsTheGame()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		int sessions = SystemWorld.Sessions(world);
		EngineHost.SendApplicationPause(true);
		// The device keeps the game in the background for 61 seconds.
		EngineHost.Step(61f);
		EngineHost.SendApplicationPause(false);
		Assert.True(GameManager.ApplicationIsRestarting);
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		Assert.Equal(sessions + 1, SystemWorld.Sessions(world));
		world.AssertNoExceptions();
	}
}

/// <summary>The dataset and the player's state as the start loads them.</summary>
[Collection("Game")]
public class LoadingJobsTests
{
	readonly GameWorld world;

	public LoadingJobsTests(GameWorld world)
	{
		this.world = world;
	}

	/// <summary>A dataset table as the server stand-in serves it.</summary>
	JsonNode Table(string name)
	{
		using HttpClient http = new HttpClient();
		return JsonNode.Parse(http.GetStringAsync(world.Server.Url + "/" + name).Result);
	}

	[Fact]
	public void TheDatasetTablesTheServerHoldsFillTheGamesTables()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		foreach (JsonNode building in Table("buildings").AsArray())
		{
			eBuildingType type = Enum.Parse<eBuildingType>((string)building["building_type"]);
			foreach (JsonNode row in building["building_levels"].AsArray().Where(l => l["buildingtime"] != null))
			{
				BuildingLevel level = BuildingManager.Instance.GetBuildingLevelDataFor(type, (int)row["level"]);
				Assert.NotNull(level);
				Assert.Equal((float)row["buildingtime"], level.buildingtime);
				Assert.Equal((int?)row["hitpoints"] ?? 0, level.hitpoints);
				Assert.Equal((int?)row["price"]?["GOLD"] ?? 0, level.price.Get(InGameCurrency.GOLD));
			}
		}
		foreach (JsonNode unit in Table("unitstats")["units"].AsArray())
		{
			UnitStat stat = UnitManager.Instance.GetUnitStats(Enum.Parse<UnitTypes>((string)unit["_unit"]));
			Assert.NotNull(stat);
			foreach (JsonNode row in unit["unit_levels"].AsArray().Where(l => l["maxhitpoints"] != null))
				Assert.Equal((int)row["maxhitpoints"], stat.GetLevelStats((int)row["level"]).maxHitpoints);
		}
		Assert.Equal(Table("leaderxplevels")["leaderxplevels"].AsArray().Count, LeaderManager.Instance.leaderXPLevels.Count);
	}

	[Fact]
	public void AnErrorReplyToThePlayersProfileStopsTheLoadingBeforeThePlayerIsLoaded()
	{
		string profile = "/player/" + world.PlayerId;
		using (FaultyServer server = new FaultyServer(world.Server.Url, (method, path) =>
			method == "GET" && path == profile ? new FaultyServer.Fault { Status = 200, Body = "{\"error\":\"player locked\"}" } : null))
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
			try
			{
				GameManager.Instance.Restart();
				Assert.True(world.RunUntil(() => server.Count("GET " + profile) > 0, 30));
				world.Frames(30);
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_SERVER_URL", world.Server.Url);
			}
			Assert.True(NetworkManager.m_Initialized);
			Assert.False(GameManager.PlayerLoaded);
			Assert.True(string.IsNullOrEmpty(GameManager.Instance.LocalPlayerData.GetPlayerId()));
			Assert.Equal("Loader", Application.loadedLevelName);
			Assert.Empty(Building.AllInstances);
			Assert.Contains("Error GameManager.OnPlayerDataReceived: player locked", world.Log);
		}
		GameManager.Instance.Restart();
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		world.AssertNoExceptions();
	}
}
