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

		int logged = world.Log.Count;
		world.Tap(RestartDialog.instance.RestartButton);
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		Assert.Null(RestartDialog.instance);
		Assert.Equal(sessions + 1, SystemWorld.Sessions(world));
		// The managers wait for the new start's player, as on the first start.
		Assert.DoesNotContain(world.Log.Skip(logged), l => l.StartsWith("Error") && l.Contains("No player id"));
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
		// A player still in the first tutorials: the server holds none as done, and the game starts again.
		string file = Path.Combine(world.ServerData, "players", world.PlayerId, "tutorialprogress.json");
		string saved = File.Exists(file) ? File.ReadAllText(file) : null;
		File.WriteAllText(file, "{\"tutorial\":[],\"rewards\":[]}");
		try
		{
			GameManager.Instance.Restart();
			Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
			Assert.True(TutorialsManager.Instance.AnyMainTutorialsLeftToDo());
			List<Notification> before = AndroidNotifications.ScheduledNotifications.ToList();
			EngineHost.SendApplicationPause(true);
			world.Frames(10);
			Assert.Equal(before, AndroidNotifications.ScheduledNotifications);
			EngineHost.SendApplicationPause(false);
			world.AssertNoExceptions();
		}
		finally
		{
			if (saved != null)
				File.WriteAllText(file, saved);
			else
				File.Delete(file);
			GameManager.Instance.Restart();
			world.RunUntil(() => SystemWorld.Home(world), 60);
		}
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

/// <summary>Level loading and the content catalog.</summary>
[Collection("Game")]
public class LevelJobsTests
{
	readonly GameWorld world;

	public LevelJobsTests(GameWorld world)
	{
		this.world = world;
	}

	[Fact]
	public void TheOwnBaseButtonLoadsThePlayersOwnLayoutAsAnEnemyStronghold()
	{
		StrongholdScene.AfterTutorial();
		Assert.True(world.RunUntil(() => SystemWorld.Home(world) && !GUIManager.Instance.loadingSreenIsOn, 30));
		// The content catalog came from the content host the server named (it lists no packs here).
		Assert.Equal(world.Server.Url + "/content/", NetworkManager.generalURL);
		Assert.True(BuildScenes.HasLoadedCatalog);
		Assert.DoesNotContain(world.Log, l => l.Contains("Failed to load catalog"));
		// The seasonal event's shop stands at home only.
		List<string> home = Building.AllInstances.Where(b => b.buildingType != eBuildingType.SPECIAL_SHOP).Select(b => b.buildingType.ToString()).OrderBy(t => t).ToList();
		// The random battle panel of the HUD's battle menu holds the button that attacks the player's own base.
		world.Tap(HUDPanel.instance.transform.Find("Stronghold_Layer/BattleButton").gameObject);
		world.Tap(Object.FindObjectOfType<BattleAhoiMenu>().transform.Find("PvpButton").gameObject);
		Assert.True(world.RunUntil(() => Object.FindObjectOfType<RandomBattleMenu>() != null, 10));
		world.Tap(Object.FindObjectOfType<RandomBattleMenu>().transform.Find("OwnBase").gameObject);
		Assert.True(world.RunUntil(() => GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD
			&& Building.AllInstances.Count >= home.Count && !GameManager.isLoadingLevel, 30), string.Join("\n", world.Exceptions));
		Assert.Equal(home, Building.AllInstances.Select(b => b.buildingType.ToString()).OrderBy(t => t).ToList());
		Assert.Equal(world.PlayerId, GameManager.Instance.CurrentLevel.PlayerId);

		GameManager.Instance.LoadLevel("Stronghold_Var_01", LevelType.PLAYER_STRONGHOLD);
		Assert.True(world.RunUntil(() => SystemWorld.Home(world) && !GameManager.isLoadingLevel, 30), string.Join("\n", world.Exceptions));
		world.AssertNoExceptions();
	}
}

/// <summary>Analytics, device quality, text filtering, and music and sound.</summary>
[Collection("Game")]
public class DeviceJobsTests
{
	readonly GameWorld world;

	public DeviceJobsTests(GameWorld world)
	{
		this.world = world;
	}

	[Fact]
	public void TheGamesEventsAndSessionReachTheAnalyticsServerWithTheirChecksum()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		string session = Object.FindObjectOfType<NGAnalyticsSender>().m_Session;
		// The login of this session, and the session itself with the player's retention id.
		Assert.True(world.RunUntil(() => world.ServerDoc("analytics_events").AsArray().Any(e => (string)e["_s"] == session && (string)e["event"] == "Login"), 20),
			world.ServerDoc("analytics_events").ToJsonString());
		JsonNode sent = world.ServerDoc("analytics_sessions").AsArray().Last(s => (string)s["_s"] == session);
		Assert.Equal(world.PlayerId, (string)sent["pid"]);
		Assert.Equal((string)world.ServerDoc("profile")["retention_id"], (string)sent["rid"]);
		Assert.Equal(GameManager.Instance.LocalPlayerData.GetRetentionReward(), (string)sent["rid"]);
	}

	[Fact]
	public void TheQualityChosenIsKeptOverARestartAndOneLeftHalfChangedFallsBackToTheLowest()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		// This device (no Android API level) starts at the lowest quality at 30 frames a second.
		Assert.Equal(QualitySetter.iPhone4, QualitySetter.Instance.GetQualityLevel());
		Assert.Equal(30, Application.targetFrameRate);
		QualitySetter.Instance.SetQuality(QualitySetter.iPad4);
		GameManager.Instance.Restart();
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		Assert.Equal(QualitySetter.iPad4, QualitySetter.Instance.GetQualityLevel());

		// The game was killed in the middle of a change: the next start takes the lowest settings.
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		GameManager.Instance.Restart();
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		Assert.Equal(QualitySetter.iPhone4, QualitySetter.Instance.GetQualityLevel());
		Assert.Equal(0, PlayerPrefs.GetInt("SafeMode"));
		world.AssertNoExceptions();
	}

	[Fact]
	public void AMessageStartingWithAListedWordIsRefusedAndALaterOneIsMaskedBeforeItIsSent()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		// Another player to write to: a second device.
		string other;
		using (HttpClient http = new HttpClient())
		{
			FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "d", Guid.NewGuid().ToString("N") } });
			other = (string)JsonNode.Parse(http.PostAsync(world.Server.Url + "/auth", form).Result.Content.ReadAsStringAsync().Result)["playerId"];
		}
		PlayerChatHandler chat = new GameObject("PlayerChat").AddComponent<PlayerChatHandler>();
		chat.OtherPlayer = other;
		string file = Path.Combine(world.ServerData, "shared", "private_messages.json");
		Func<List<string>> sent = () => File.Exists(file)
			? JsonNode.Parse(File.ReadAllText(file))["lines"].AsArray().Where(l => (string)l["receiver"] == other).Select(l => (string)l["message"]).ToList()
			: new List<string>();

		chat.SubmitMessage("BASTARD, give back my gold");
		world.Frames(30);
		Assert.Empty(sent());

		chat.SubmitMessage("Give back my gold, you bastard");
		Assert.True(world.RunUntil(() => sent().Count == 1, 10));
		Assert.Equal("Give back my gold, you *******", sent().Single());
		Object.Destroy(chat.gameObject);
		world.AssertNoExceptions();
	}

	[Fact]
	public void APhoneCallSilencesTheMusicAndTheSoundsUntilItEnds()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		AudioSource music = MusicManager.sharedInstance.GetComponent<AudioSource>();
		Assert.Equal(MusicManager.MAX_MUSIC_VOLUME, music.volume);
		// The phone's call state, as the device plug-in sends it to the game's manager object.
		GameManager.Instance.gameObject.SendMessage("OnCallStateChange", "RINGING");
		world.Frames(2);
		Assert.Equal(0f, music.volume);
		Assert.True(AudioManager.sharedInstance.muteAllSound);
		Assert.True(AudioListener.pause);

		GameManager.Instance.gameObject.SendMessage("OnCallStateChange", "IDLE");
		world.Frames(2);
		Assert.Equal(MusicManager.MAX_MUSIC_VOLUME, music.volume);
		Assert.False(AudioManager.sharedInstance.muteAllSound);
		Assert.False(AudioListener.pause);
		world.AssertNoExceptions();
	}
}

/// <summary>The debug tools that work at runtime: the buttons of the debug panel, built as the panel holds them.</summary>
[Collection("Game")]
public class DebugToolJobsTests
{
	readonly GameWorld world;

	public DebugToolJobsTests(GameWorld world)
	{
		this.world = world;
	}

	/// <summary>A button of the debug panel under the scene's UI anchor, holding T.</summary>
	static GameObject Button<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = GUIManager.Instance.uiAnchor.transform;
		go.AddComponent<BoxCollider>();
		go.AddComponent<T>();
		return go;
	}

	[Fact]
	public void TheDevelopmentToolsShowOnlyInADevelopmentBuildAndTheRestartButtonRestarts()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		int sessions = SystemWorld.Sessions(world);
		List<GameObject> release = new List<GameObject> { Button<RestartButton>("Restart"), Button<ClearCacheButton>("ClearCache"), Button<DisableIfNotDevelopment>("DevOnly") };
		Assert.All(release, go => Assert.False(go.activeSelf));
		NetworkManager.UseDevServer = true;
		List<GameObject> development;
		try
		{
			development = new List<GameObject> { Button<RestartButton>("Restart"), Button<ClearCacheButton>("ClearCache"), Button<DisableIfNotDevelopment>("DevOnly") };
		}
		finally
		{
			NetworkManager.UseDevServer = false;
		}
		Assert.All(development, go => Assert.True(go.activeSelf));

		world.Tap(development[0]);
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		Assert.Equal(sessions + 1, SystemWorld.Sessions(world));
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheExperienceButtonAddsItsAmountAndTheServerKeepsIt()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		int before = GameManager.Instance.GetCurrentExperience();
		GameObject button = Button<AddExperience>("AddExperience");
		button.GetComponent<AddExperience>().Amount = 3;
		world.Tap(button);
		Assert.Equal(before + 3, GameManager.Instance.GetCurrentExperience());
		Assert.True(world.RunUntil(() => (int?)world.ServerDoc("profile")["xp"] == before + 3, 10));
		Object.Destroy(button);
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheCheatAddsUnitsOrTopsThemUpToACount()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		int before = UnitManager.Instance.GetUnitCountByType(UnitTypes.SCALLYWAG);
		UnitManager.Instance.CheatUnit(UnitTypes.SCALLYWAG, 2);
		Assert.True(world.RunUntil(() => UnitManager.Instance.GetUnitCountByType(UnitTypes.SCALLYWAG) == before + 2, 10));
		// Keeping a count adds only what is missing, and nothing when there are enough.
		UnitManager.Instance.CheatUnit(UnitTypes.SCALLYWAG, before + 3, true);
		Assert.True(world.RunUntil(() => UnitManager.Instance.GetUnitCountByType(UnitTypes.SCALLYWAG) == before + 3, 10));
		UnitManager.Instance.CheatUnit(UnitTypes.SCALLYWAG, 1, true);
		world.Frames(30);
		Assert.Equal(before + 3, UnitManager.Instance.GetUnitCountByType(UnitTypes.SCALLYWAG));
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheLeaderSwitchTogglesBetweenTheTwoLeadersAndSavesTheChoice()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		UnitTypes first = LeaderManager.Instance.Leader;
		GameObject button = Button<SwitchLeader>("SwitchLeader");
		world.Tap(button);
		UnitTypes other = first == UnitTypes.LEADER_WALKER_LE_PLANC ? UnitTypes.LEADER_CAPTAIN_JACK_BARREL : UnitTypes.LEADER_WALKER_LE_PLANC;
		Assert.Equal(other, LeaderManager.Instance.Leader);
		Assert.True(world.RunUntil(() => world.ServerDoc("leaders").ToJsonString().Contains("\"selected_leader\":\"" + other + "\""), 10), world.ServerDoc("leaders").ToJsonString());
		world.Tap(button);
		Assert.Equal(UnitTypes.LEADER_WALKER_LE_PLANC == other ? UnitTypes.LEADER_CAPTAIN_JACK_BARREL : UnitTypes.LEADER_WALKER_LE_PLANC, LeaderManager.Instance.Leader);
		Object.Destroy(button);
		world.AssertNoExceptions();
		// A player without a leader (whom two switches leave with one never chosen) has none again.
		if (LeaderManager.Instance.Leader != first)
		{
			LeaderManager.Instance.Leader = first;
			Assert.True(world.RunUntil(() => world.ServerDoc("leaders").ToJsonString().Contains("\"selected_leader\":\"" + first + "\""), 10), world.ServerDoc("leaders").ToJsonString());
		}
	}

	[Fact]
	public void TheResetButtonAsksTwiceThenTheServerStartsThePlayerOver()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		GameObject button = Button<ResetButton>("Reset");
		// Cancelled at the second question: nothing happens.
		world.Tap(button);
		world.Tap(Object.FindObjectOfType<OkCancelDialog>().transform.Find("OkButton").gameObject);
		world.Tap(Object.FindObjectOfType<OkCancelDialog>().transform.Find("CancelButton").gameObject);
		world.Frames(10);
		Assert.Null(Object.FindObjectOfType<OkCancelDialog>());
		Assert.False(GameManager.ApplicationIsRestarting);
		Assert.True(SystemWorld.Sessions(world) > 0);

		world.Tap(button);
		world.Tap(Object.FindObjectOfType<OkCancelDialog>().transform.Find("OkButton").gameObject);
		world.Tap(Object.FindObjectOfType<OkCancelDialog>().transform.Find("OkButton").gameObject);
		Assert.True(world.RunUntil(() => GameManager.ApplicationIsRestarting, 10));
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 60), string.Join("\n", world.Exceptions));
		// The same player, started over: its first session.
		Assert.Equal(world.PlayerId, GameManager.Instance.GetPlayerId());
		Assert.Equal(1, SystemWorld.Sessions(world));
		world.AssertNoExceptions();
	}

	[Fact]
	public void TheBroadcastButtonSendsItsMessageOnlyFromADevelopmentBuild()
	{
		Assert.True(world.RunUntil(() => SystemWorld.Home(world), 30));
		string file = Path.Combine(world.ServerData, "shared", "broadcasts.json");
		Func<int> kept = () => File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))["messages"].AsArray().Count : 0;
		int before = kept();
		GameObject button = Button<CreateNewBroadCastMessage>("Broadcast");
		CreateNewBroadCastMessage broadcast = button.GetComponent<CreateNewBroadCastMessage>();
		broadcast._message = new GameObject("Message").AddComponent<UILabel>();
		broadcast._message.transform.parent = button.transform;
		broadcast._message.text = "Storm ahead\r\nStay in port";
		world.Frames(2);
		Assert.False(button.activeSelf);

		NetworkManager.UseDevServer = true;
		try
		{
			button.SetActive(true);
			world.Tap(button);
			Assert.True(world.RunUntil(() => kept() == before + 1, 10));
		}
		finally
		{
			NetworkManager.UseDevServer = false;
		}
		Assert.Contains("Storm ahead/nStay in port", File.ReadAllText(file));
		Object.Destroy(button);
		world.AssertNoExceptions();
	}
}
