/*
 * Runs the client's Net against a loopback UDP socket and checks the traffic in both directions
 * with the same Protocol pack and unpack code. The client sends through net.Send or SendPing, the
 * test reads the datagram with Receive and answers with Reply, and Pump calls net.Update until the
 * answer turns up in net.incoming, in the log or at the ping handler. Every datagram begins with a
 * 64-bit key: the one given to SetServer for game messages, and zero for pings. Protocol is
 * initialised before the Net is created and pointed at the socket's port.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common;
using Common.Debug;
using Common.Game;
using Common.Game.Input;
using Common.Game.Physics;
using Xunit;

// The client's Net on loopback against a socket that plays the game server with the same Protocol.
public class GameProtocolTests : IDisposable
{
    const ulong Key = 0xABCDEF0123456789UL;
    readonly Logger log = new Logger(100);
    readonly Net net;
    readonly Socket server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
    /// <summary>
    /// Receive buffer sized to the same 1400 bytes that Reply packs into.
    /// </summary>
    readonly byte[] buf = new byte[1400];
    /// <summary>
    /// ReceiveFrom fills this in with the client's address, so Reply can only answer after at least
    /// one Receive.
    /// </summary>
    EndPoint client = new IPEndPoint(IPAddress.Any, 0);

    public GameProtocolTests()
    {
        Protocol.Init(false);
        Protocol.LoadProtocolVersion();
        server.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        // A lost datagram makes ReceiveFrom throw after 2 seconds instead of blocking the test
        // run.
        server.ReceiveTimeout = 2000;
        net = new Net { log = log };
        net.Start();
        net.SetServer("127.0.0.1:" + ((IPEndPoint)server.LocalEndPoint).Port, Key, 7, 9);
    }

    public void Dispose() { net.Kill(); server.Close(); }

    /// <summary>
    /// Reads one datagram, asserts that its first 64 bits are the expected key, and returns the
    /// packer positioned just after the key, ready for Unpack.
    /// </summary>
    BitPacker Receive(ulong expectedKey)
    {
        int n = server.ReceiveFrom(buf, ref client);
        var packer = new BitPacker(buf, 0, n);
        Assert.Equal(expectedKey, packer.UnpackUInt64(64));
        return packer;
    }

    /// <summary>
    /// cut drops that many bytes from the end of the packed data, which lets a test send a
    /// truncated packet.
    /// </summary>
    void Reply(Action<BitPacker> pack, int cut = 0)
    {
        var data = new byte[1400];
        var packer = new BitPacker(data);
        pack(packer);
        server.SendTo(data, packer.Length - cut, SocketFlags.None, client);
    }

    static void Pump(Net net, Func<bool> done)
    {
        // Runs at most 400 Update calls 5 ms apart, about two seconds, and stops early once done
        // is true; it never fails on its own, so the asserts that follow report the timeout.
        for (int i = 0; i < 400 && !done(); i++) { net.Update(); Thread.Sleep(5); }
    }

    [Fact]
    public void CommandsSentByTheClientUnpackOnTheServerSide()
    {
        // 64 slots with mask 63; index 8 and length 3 send slots 8, 9 and 10, which the server
        // side unpacks as commands[0] to commands[2].
        var ring = new Commands.Command[64];
        for (int t = 8; t <= 10; t++)
            ring[t] = new Commands.Command { time = t, observeTime = t - 4, alive = true, yaw = t * 1.5f, pitch = -t, buttons = t == 10 ? Buttons.Shoot | Buttons.Aim : Buttons.Forward, hitMannequinID = t == 9 ? 77UL : 0, hitBoxType = HitBoxType.Head };
        net.Send(new Protocol.C2GS.Command { commands = ring, mask = 63, localTime = 10, lastStateTime = -1, leadTime = -2, lerpTime = 63, index = 8, length = 3 });

        var cmd = Assert.IsType<Protocol.C2GS.Command>(Protocol.C2GS.Unpack(Receive(Key)));
        Assert.Equal((10, -1, -2, 63u, 3u), (cmd.localTime, cmd.lastStateTime, cmd.leadTime, cmd.lerpTime, cmd.length));
        for (int p = 0; p < 3; p++)
        {
            var sent = ring[8 + p];
            var got = cmd.commands[p];
            Assert.Equal((sent.time, sent.observeTime, sent.yaw, sent.pitch, sent.buttons, sent.hitMannequinID), (got.time, got.observeTime, got.yaw, got.pitch, got.buttons, got.hitMannequinID));
        }
        Assert.Equal(HitBoxType.Head, cmd.commands[1].hitBoxType);
    }

    [Fact]
    public void FullStateFragmentReachesItsIncomingSlotAfterHello()
    {
        // The Hello goes out first, and its datagram also gives the test the client's address to
        // answer to.
        net.Send(new Protocol.C2GS.Hello());
        Assert.IsType<Protocol.C2GS.Hello>(Protocol.C2GS.Unpack(Receive(Key)));

        var blob = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
        // Reply layout: key, FullState header, a 16-bit byte count, then the bytes themselves, 8
        // bits each.
        Reply(p => {
            p.PackUInt64(Key, 64);
            new Protocol.GS2C.FullState { fragment = 0, totalFragments = 1, tablesVersion = 42, ackVersion = -1, packetsSent = 5, packetsReceived = 4, gameTime = 1234, lateCommandsCount = 2, profilesVersion = 3, lastAcceptedCommandTime = 1230, debugPause = true }.Pack(p);
            p.PackUInt32((uint)blob.Length, 16);
            foreach (var b in blob) p.PackByte(b, 8);
        });
        // Incoming messages are queued per message kind; Peek leaves the message in the queue.
        var slot = net.incoming[(int)Protocol.GS2C.MessageKind.FullState];
        Pump(net, () => slot.Count > 0);

        // The stored message is read back in the same order it was packed: header first, then the
        // counted block.
        var packer = new BitPacker(slot.Peek());
        var fs = Protocol.GS2C.Unpack<Protocol.GS2C.FullState>(packer);
        Assert.Equal((0, 1, 42, -1, 5u, 4u), (fs.fragment, fs.totalFragments, fs.tablesVersion, fs.ackVersion, fs.packetsSent, fs.packetsReceived));
        Assert.Equal((1234, 2, 3, 1230, true), (fs.gameTime, fs.lateCommandsCount, fs.profilesVersion, fs.lastAcceptedCommandTime, fs.debugPause));
        var got = new byte[packer.UnpackUInt32(16)];
        packer.UnpackBlock(got, 0, got.Length);
        Assert.Equal(blob, got);
    }

    [Fact]
    public void TruncatedPingReplyIsLoggedAndAWholeOneReachesThePingHandler()
    {
        long? answered = null;
        net.pingHandler = (addr, ping) => answered = ping.timestamp;
        net.SendPing((IPEndPoint)server.LocalEndPoint, 123456789L);
        // Pings are sent with key 0, not the game key.
        var ping = Assert.IsType<Protocol.C2GS.Ping>(Protocol.C2GS.Unpack(Receive(0)));

        Action<BitPacker> reply = p => { p.PackUInt64(0, 64); new Protocol.GS2C.Ping { timestamp = ping.timestamp }.Pack(p); };
        // With 4 bytes missing the Ping cannot be fully read; Net logs the exception and the
        // handler is not called.
        Reply(reply, 4);
        Pump(net, () => log.recent.Any(l => l.Contains("Exception when parsing incoming packet")));
        Assert.Contains(log.recent, l => l.Contains("IndexOutOfRangeException"));
        Assert.Null(answered);

        // The same reply sent whole reaches the handler, echoing the timestamp the client sent.
        Reply(reply);
        Pump(net, () => answered != null);
        Assert.Equal(123456789L, answered);
    }
}
