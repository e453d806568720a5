using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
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
