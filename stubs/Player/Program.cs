// Stands in for the Unity player: the program that starts the game.
//
//   Player [seconds] [runDir]
//
// Loads the first scene and runs frames at a steady rate until the game quits, or for the given
// seconds (none or 0: until it quits). The player's folders are under runDir (default .run/player
// under the current folder). Each line on standard input is input for the game ("tap Name", "drag Name dx dz", "back").
// The game server is the one NetworkManager picks (GAME_SERVER_URL when set).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace PlayerStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			double seconds = 0;
			if (args.Length > 0 && (!double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0))
			{
				Console.Error.WriteLine("usage: Player [seconds] [runDir]");
				return 2;
			}
			string runDir = args.Length > 1 ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), ".run", "player");

			ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null)
					lines.Enqueue(line);
			});
			reader.IsBackground = true;
			reader.Start();

			PlayerHost.Start(runDir);
			double limit = seconds > 0 ? seconds : double.PositiveInfinity;
			// Before each frame, the input lines that came since the last one.
			PlayerHost.RunUntil(() =>
			{
				while (lines.TryDequeue(out string line))
					PlayerHost.Input(line);
				return false;
			}, limit);
			bool quitByGame = EngineHost.QuitRequested;
			PlayerHost.Stop();
			Console.WriteLine(quitByGame ? "[player] the game quit" : "[player] closed after " + seconds.ToString(CultureInfo.InvariantCulture) + " s");
			return 0;
		}
	}
}
