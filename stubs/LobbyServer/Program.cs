// Stand-in for the game's lobby server: `dotnet run --project stubs/LobbyServer [port]` serves the client on
// 127.0.0.1 (port 4000, the client's Config lobbyPort, unless given) until it is stopped.
using System;
using System.IO;
using System.Threading;

namespace LobbyServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4000;
            var server = new Server(port);
            string resources = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(resources, "GameClient", "Resources")))
                resources = Path.GetDirectoryName(resources.TrimEnd(Path.DirectorySeparatorChar));
            // The game server it hosts plays the map the client's data and the server's data describe.
            server.HostGames(new GameServer.Server(server.GameServerPort, GameServer.MapData.Load(Path.Combine(resources, "GameClient", "Resources"), AppContext.BaseDirectory, "factory")));
            server.Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
