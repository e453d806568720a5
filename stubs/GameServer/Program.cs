// Stand-in for the game's server: a plain HTTP server on 127.0.0.1 that answers the paths the
// client's NetworkManager sends, keeps what players save in files under a data folder, and serves
// the dataset tables from the JSON files under Data/.
//
// Start: dotnet run --project stubs/GameServer -- <port> [dataDir]
// dataDir defaults to ./.server-data under the current directory.
using System.Net;

namespace GameServer;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port) || port <= 0 || port > 65535)
        {
            Console.Error.WriteLine("usage: GameServer <port> [dataDir]");
            return 2;
        }
        string dataDir = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), ".server-data"));

        GameData data = GameData.Load(Path.Combine(AppContext.BaseDirectory, "Data"));
        Store store = new Store(dataDir);
        Server server = new Server(data, store);

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("game server stand-in listening on http://127.0.0.1:" + port + "/ (data: " + dataDir + ")");

        using CancellationTokenSource stop = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Cancel();
        stop.Token.Register(() => { try { listener.Stop(); } catch (ObjectDisposedException) { } });

        while (!stop.IsCancellationRequested)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (HttpListenerException) when (stop.IsCancellationRequested)
            {
                break;
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            ThreadPool.QueueUserWorkItem(_ => server.Handle(context));
        }
        listener.Close();
        return 0;
    }
}
