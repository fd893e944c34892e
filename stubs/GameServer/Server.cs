// Stands in for the game's match server: sessions by the key the lobby gave, UDP on 127.0.0.1,
// the project's own protocol, packing and match simulation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common;
using Common.Game;

namespace GameServer
{
    /// <summary>The end of a match as the lobby takes it: every player's score and team, and the team scores.</summary>
    public class MatchResult
    {
        public ulong matchId;
        public int score1;
        public int score2;
        public Dictionary<ulong, (ulong team, ClientScore score)> users = new Dictionary<ulong, (ulong, ClientScore)>();
    }

    /// <summary>
    /// The game server: one UDP socket, the matches by id and their sessions by key. A thread reads the
    /// socket and ticks every match 30 times a second; a finished match goes to MatchFinished.
    /// </summary>
    public class Server : IDisposable
    {
        public int Port { get { return ((IPEndPoint)socket.LocalEndPoint).Port; } }
        public event Action<MatchResult> MatchFinished;

        readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        readonly MapData map;
        readonly Dictionary<ulong, Match> matches = new Dictionary<ulong, Match>();
        readonly Dictionary<ulong, Session> sessions = new Dictionary<ulong, Session>();
        readonly Thread thread;
        readonly byte[] buffer = new byte[2048];
        volatile bool stop;

        public Server(int port, MapData map)
        {
            Protocol.Init(false);
            Protocol.LoadProtocolVersion();
            this.map = map;
            socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
            thread = new Thread(Run) { IsBackground = true, Name = "GameServer" };
            thread.Start();
        }

        /// <summary>
        /// Lets the user in with the key the lobby gave (again on a reconnect); the first session of a
        /// match id makes the match, from the lobby's catalogues and this user's profile.
        /// </summary>
        public void AddSession(ulong matchId, ulong sessionKey, ulong userId, UserTables profile, ItemTables items, CardTables cards)
        {
            lock (matches)
            {
                Match match;
                if (!matches.TryGetValue(matchId, out match))
                    matches[matchId] = match = new Match(matchId, map, items, cards);
                ulong client = match.AddClient(userId, profile);
                if (!sessions.ContainsKey(sessionKey))
                    sessions[sessionKey] = new Session { key = sessionKey, match = match, client = client };
            }
        }

        public void Dispose()
        {
            stop = true;
            thread.Join();
            socket.Close();
        }

        void Run()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            long next = 0;
            while (!stop)
            {
                if (socket.Poll(1000, SelectMode.SelectRead))
                    Receive();
                if (clock.ElapsedMilliseconds < next)
                    continue;
                next = Math.Max(next + 33, clock.ElapsedMilliseconds - 100);
                var results = new List<MatchResult>();
                lock (matches)
                {
                    foreach (var match in matches.Values.ToArray())
                    {
                        // A tick that throws is logged and the match goes on, as the client's match thread does.
                        try
                        {
                            var result = match.Tick(this);
                            if (result != null)
                                results.Add(result);
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("game server: match " + match.id + " tick failed: " + e);
                        }
                        if (match.Over)
                        {
                            matches.Remove(match.id);
                            foreach (var s in sessions.Values.Where(s => s.match == match).ToArray())
                                sessions.Remove(s.key);
                        }
                    }
                }
                // Handed on outside the lock: the host takes its own lock, under which it adds sessions.
                foreach (var result in results)
                    MatchFinished?.Invoke(result);
            }
        }

        void Receive()
        {
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            int n;
            try
            {
                n = socket.ReceiveFrom(buffer, ref from);
            }
            catch (SocketException)
            {
                return;
            }
            try
            {
                var packer = new BitPacker(buffer, 0, n);
                ulong key = packer.UnpackUInt64(64);
                var msg = Protocol.C2GS.Unpack(packer);
                if (key == 0)
                {
                    var ping = msg as Protocol.C2GS.Ping;
                    if (ping != null)
                        Send((IPEndPoint)from, 0, new Protocol.GS2C.Ping { timestamp = ping.timestamp, totalFragments = 1 }, null, 0);
                    return;
                }
                lock (matches)
                {
                    Session session;
                    if (!sessions.TryGetValue(key, out session))
                    {
                        Send((IPEndPoint)from, key, new Protocol.GS2C.MatchDoesNotExist { totalFragments = 1 }, null, 0);
                        return;
                    }
                    session.address = (IPEndPoint)from;
                    session.packetsReceived++;
                    session.match.Receive(session, msg);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("game server: bad packet of " + n + " bytes: " + e.Message);
            }
        }

        /// <summary>Sends one message whose payload (if any) is the fragment of data at its fragment index.</summary>
        internal void Send(IPEndPoint to, ulong key, Protocol.GS2C.Message msg, byte[] data, int length)
        {
            var packet = new byte[1400];
            var packer = new BitPacker(packet);
            packer.PackUInt64(key, 64);
            msg.Pack(packer);
            if (data != null)
            {
                int start = msg.fragment * Fragment, size = Math.Min(Fragment, length - start);
                if (msg.fragment == msg.totalFragments - 1)
                    packer.PackUInt32((uint)size, 16);
                for (int i = 0; i < size; i++)
                    packer.PackByte(data[start + i], 8);
            }
            socket.SendTo(packet, packer.Length, SocketFlags.None, to);
        }

        internal const int Fragment = 1300;
    }

    /// <summary>One user's connection: where it sends from, the versions it holds and its commands by time.</summary>
    class Session
    {
        public ulong key;
        public Match match;
        public ulong client;
        public IPEndPoint address;
        public bool hello;
        public uint packetsSent;
        public uint packetsReceived;
        public int ackState = -1;
        public int ackProfiles = -1;
        public int ackPhysics = -1;
        public int ackItems = -1;
        public int ackCards = -1;
        public int firstCommandTime;
        public int lastCommandTime;
        public int lateCommands;
        public float lerpTime;
        public Commands.Command[] commands = new Commands.Command[64];
        public Commands.Command command;
        public Common.Game.Input.Buttons prevButtons;
    }
}
