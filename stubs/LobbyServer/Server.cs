// Stand-in for the game's lobby server: answers the client's C2L requests over TCP with the L2C replies
// it waits for (same messageId), keeping one profile per signed-in account in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common;
using Common.Lobby;
using Common.Lobby.Protocol;

namespace LobbyServer
{
    /// <summary>
    /// Guest accounts: GuestSignUp {id: device id, key: a secret the client keeps, may be empty} makes an
    /// account whose guest password is the key, or the device id when the key is empty; GuestSignIn {id: the
    /// user id or that device id, key: the password} signs in again. The other authorization types sign in
    /// (and sign up the first time) by their service id, with a non-empty key.
    /// </summary>
    public partial class Server
    {
        public const int ReceiveBufferSize = 128 * 1024;

        /// <summary>The game server that ToBattle sends the client to.</summary>
        public string GameServerAddress = "127.0.0.1";
        public int GameServerPort = 5055;

        public readonly Catalogue catalogue;

        readonly int port;
        Socket listener;
        readonly List<Connection> connections = new List<Connection>();
        readonly object sync = new object();
        readonly Dictionary<ulong, Account> accounts = new Dictionary<ulong, Account>();
        readonly Dictionary<string, ulong> logins = new Dictionary<string, ulong>();
        readonly Random random = new Random();
        ulong nextId = 1;

        class Connection
        {
            public Socket socket;
            public Account account;
            public readonly byte[] sendBuffer = new byte[ReceiveBufferSize];
        }

        class Account
        {
            public ulong id;
            public readonly UserTables users = new UserTables();
            public string guestPassword;
            public long restoreSessionKey;
            public DateTime signupDate;
            public ulong matchId;
            public ulong sessionKey;
            public string map;
        }

        /// <summary>Splits the stream into messages with the protocol's own framing and unpacks each as C2L.</summary>
        class RequestParser : MessageParser
        {
            readonly Server server;

            public RequestParser(Server server)
            {
                this.server = server;
            }

            protected override void ParseMessage(byte kind, BitPacker packer, object userToken)
            {
                var request = C2L.unpackers[kind](packer);
                server.Handle((Connection)userToken, request, packer.Length + MessageHeaderSize);
            }
        }

        public Server(int port) : this(port, Catalogue.Load(Path.Combine(AppContext.BaseDirectory, "catalogue.json")))
        {
        }

        public Server(int port, Catalogue catalogue)
        {
            this.port = port;
            this.catalogue = catalogue;
            L2C.Init(false);
            C2L.Init(false);
        }

        public void Start()
        {
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Bind(new IPEndPoint(IPAddress.Loopback, port));
            listener.Listen(16);
            new Thread(Accept) { IsBackground = true, Name = "lobby accept" }.Start();
            Log("Lobby listening on 127.0.0.1:" + port);
        }

        public void Stop()
        {
            listener.Close();
            DropConnections();
        }

        /// <summary>Closes every client socket; the client then reconnects and restores its session.</summary>
        public void DropConnections()
        {
            Connection[] open;
            lock (connections)
                open = connections.ToArray();
            foreach (var c in open)
                c.socket.Close();
        }

        /// <summary>Forgets every restore key, so a following RestoreSession fails authentication.</summary>
        public void ForgetSessions()
        {
            lock (sync)
            {
                foreach (var account in accounts.Values)
                    account.restoreSessionKey = 0;
            }
        }

        /// <summary>Whether the session key is the one ToBattle gave the user for the match.</summary>
        public bool CheckSessionKey(ulong userId, ulong matchId, ulong sessionKey)
        {
            lock (sync)
            {
                Account account;
                return accounts.TryGetValue(userId, out account) && account.matchId == matchId && account.sessionKey == sessionKey;
            }
        }

        void Accept()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.Accept();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                socket.NoDelay = true;
                var connection = new Connection { socket = socket };
                lock (connections)
                    connections.Add(connection);
                Log("Client connected: " + socket.RemoteEndPoint);
                new Thread(() => Receive(connection)) { IsBackground = true, Name = "lobby client" }.Start();
            }
        }

        /// <summary>Like the client's receive: bytes of a partial message stay at the front of the buffer for the next read.</summary>
        void Receive(Connection connection)
        {
            var parser = new RequestParser(this);
            var buffer = new byte[ReceiveBufferSize];
            int available = 0;
            try
            {
                while (true)
                {
                    int received = connection.socket.Receive(buffer, available, buffer.Length - available, SocketFlags.None);
                    if (received == 0)
                        break;
                    available += received;
                    int before = available;
                    parser.Parse(buffer, 0, buffer.Length, ref available, connection);
                    Array.Copy(buffer, before - available, buffer, 0, available);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Log("Request failed: " + e);
            }
            connection.socket.Close();
            lock (connections)
                connections.Remove(connection);
            Log("Client disconnected");
        }

        void Handle(Connection connection, Message request, int size)
        {
            Log("<- " + request.GetType().Name + " messageId=" + request.messageId + " size=" + size);
            lock (sync)
            {
                if (connection.account == null && !(request is C2L.Authorization || request is C2L.RestoreSession
                    || request is C2L.Ping || request is C2L.GetServerTime))
                {
                    // Nothing but signing in is served before it: the connection is closed.
                    Log("Not signed in: closing the connection");
                    connection.socket.Close();
                    return;
                }
                Dispatch(connection, request);
            }
        }

        /// <summary>Packs the reply with the protocol's packer and header; extra writes what the message's own packing leaves out.</summary>
        void Reply<T>(Connection connection, T reply, Action<BitPacker> extra = null) where T : Message
        {
            int size;
            lock (connection)
            {
                var buffer = connection.sendBuffer;
                var packer = new BitPacker(buffer, MessageParser.MessageHeaderSize, buffer.Length - MessageParser.MessageHeaderSize);
                Common.Lobby.Protocol.Utility.Pack(reply, packer);
                if (extra != null)
                    extra(packer);
                size = packer.Length + MessageParser.MessageHeaderSize;
                Common.Lobby.Protocol.Utility.PackHeader(reply.Kind, (uint)packer.Length, buffer, 0);
                try
                {
                    connection.socket.Send(buffer, 0, size, SocketFlags.None);
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
            Log("-> " + reply.GetType().Name + " messageId=" + reply.messageId + " size=" + size);
        }

        static void Log(string line)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
        }

        ulong NewId()
        {
            return nextId++;
        }
    }
}
