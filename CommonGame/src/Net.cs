/*
 * Client-side UDP transport to a game server, with optional simulated lag, jitter and loss. Each
 * datagram begins with a 64-bit session key: key 0 marks a ping, the current SessionKey marks
 * server traffic, and any other key is dropped. Update drains the socket, sorts server packets by
 * their 8-bit type into the incoming stacks and flushes delayed packets, while Send prefixes the
 * session key and sends or queues a packet. Start must run before Update or Send, and SetServer
 * before Send. The packer comments and the lock on the delayed send list show Send running on a
 * match thread while Update and SendPing run on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Common.Debug;

namespace Common.Game
{

    public class Net
    {
        /// <summary>
        /// A packet held back by fake lag: its due time in stopwatch milliseconds, a pooled buffer,
        /// and its byte length.
        /// </summary>
        private struct DelayedPacket
        {
            public long time;
            public byte[] data;
            public int size;
        }



        public static int fakeLag = 0;
        public static int fakeJitter = 0;
        /// <summary>
        /// fakeLoss is a percentage chance per packet of starting a burst of 1 to
        /// fakeLossMaxSequence dropped packets; e.g. a maximum of 3 drops 1, 2 or 3 in a row, and a
        /// maximum of 1 always drops exactly one.
        /// </summary>
        public static int fakeLoss = 0;
        public static int fakeLossMaxSequence = 1;
        /// <summary>
        /// Packets left to drop in the current burst; it is static and shared by the send and
        /// receive paths, so a burst started on one side also drops packets on the other.
        /// </summary>
        private static int fakeLossCurrentSequenceLeft = 0;

        private Random rng = new Random();

        protected System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();

        public static Net instance;
        public ILogger log;

        public IPEndPoint ServerAddress { get; private set; }
        public ulong UserID { get; private set; }
        public ulong MatchID { get; private set; }
        public ulong SessionKey { get; private set; }
        /// <summary>
        /// Set after a SecurityException while sending; while it is true, Send, SendPing and
        /// delayed sends do nothing, until SetServer or ResetServer clears it.
        /// </summary>
        public bool Failed { get; private set; }

        public void SetServer(string address, ulong sessionKey, ulong userID, ulong matchID)
        {
            UserID = userID;
            MatchID = matchID;
            SessionKey = sessionKey;

            // address has the form host:port; the host's first IPv4 address is used, and First
            // throws if there is none.
            string[] strParts = address.Split(':');
            IPAddress a = Dns.GetHostAddresses(strParts[0]).First(x => x.AddressFamily == AddressFamily.InterNetwork);
            ServerAddress = new IPEndPoint(a, int.Parse(strParts[1]));

            Failed = false;

            log.Trace(LogTag.Main, "GameServer address set to " + address, 0);

            // Starts the stopwatch that fake-lag due times are measured against.
            timer.Start();
            
            // Drops packets still queued from any earlier server.
            incoming[(int)PacketType.StateDiff].Clear();
            incoming[(int)PacketType.Command].Clear();
            incoming[(int)PacketType.ScoreDiff].Clear();
            incoming[(int)PacketType.ClientMetaData].Clear();
            incoming[(int)PacketType.MatchState].Clear();
            incoming[(int)PacketType.MatchScore].Clear();
            incoming[(int)PacketType.PlayerStats].Clear();
            incoming[(int)PacketType.UpdateTotalAndBestScore].Clear();
            incoming[(int)PacketType.CardStore].Clear();
            incoming[(int)PacketType.CardStoreDiff].Clear();
        }

        public void ResetServer()
        {
            UserID = 0;
            MatchID = 0;
            SessionKey = 0;
            // With SessionKey 0, server packets no longer match and are dropped, and only key-0
            // ping packets are still handled.
            ServerAddress = new IPEndPoint(IPAddress.Any, 0);
            Failed = false;
            lock (DelayedLockObject)
            {
                delayedSentPackets.Clear();
                delayedRecvPackets.Clear();
            }
        }


        /// <summary>
        /// One stack of received buffers per packet type, indexed by the type byte; unlisted types
        /// stay null, and their packets are dropped.
        /// </summary>
        public NetBufferPoolStack[] incoming;
        private Socket socket;
        /// <summary>
        /// Reused as the ref argument of ReceiveFrom, so after each receive it holds the sender of
        /// that datagram.
        /// </summary>
        private EndPoint recvFromAddr;

        private List<DelayedPacket> delayedRecvPackets;
        private List<DelayedPacket> delayedSentPackets;
        private Protocol.C2GS.Ping pingPacket = new Protocol.C2GS.Ping();

        // Used In main thread
        private BitPacker mainThreadPacker = BitPacker.EmptyPacker;
        // Used in match thread
        private BitPacker matchThreadPacker = BitPacker.EmptyPacker;
        /// <summary>
        /// Guards delayedSentPackets, which Send adds to and Update drains; ResetServer also clears
        /// both delay lists under it.
        /// </summary>
        private object DelayedLockObject = new object();

        public Action<IPEndPoint, Protocol.GS2C.Ping> pingHandler;

        private NetBufferPool bufferPool;


        public Net()
        {
            bufferPool = new NetBufferPool();
            // All stacks share one buffer pool, so a buffer goes back to the same pool wherever
            // its use ends.
            incoming = new NetBufferPoolStack[(int)PacketType.Count];

            // Yeah, I know this is ugly
            incoming[(int)PacketType.StateDiff] = new NetBufferPoolStack(bufferPool);
            incoming[(int)PacketType.Command] = new NetBufferPoolStack(bufferPool);
            incoming[(int)PacketType.ScoreDiff] = new NetBufferPoolStack(bufferPool);
            incoming[(int)PacketType.ClientMetaData] = new NetBufferPoolStack(bufferPool);
            incoming[(int)PacketType.MatchState] = new NetBufferPoolStack(bufferPool);
            incoming[(int)PacketType.MatchScore] = new NetBufferPoolStack(bufferPool);
            incoming[(int)PacketType.PlayerStats] = new NetBufferPoolStack(bufferPool);
            incoming[(int)PacketType.UpdateTotalAndBestScore] = new NetBufferPoolStack(bufferPool);
            incoming[(int)PacketType.CardStore] = new NetBufferPoolStack(bufferPool);
            incoming[(int)PacketType.CardStoreDiff] = new NetBufferPoolStack(bufferPool);

            delayedRecvPackets = new List<DelayedPacket>();
            delayedSentPackets = new List<DelayedPacket>();
        }
        public void Kill()
        {
            if (socket != null)
            {
                socket.Close();
            }
        }

        public void Start()
        {
            ServerAddress = new IPEndPoint(IPAddress.Any, 0);

            recvFromAddr = new IPEndPoint(IPAddress.Any, 0);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            // Non-blocking so that ReceiveFrom never waits; Update only reads while Available is
            // above 0.
            socket.Blocking = false;
            IPEndPoint localAddress = new IPEndPoint(IPAddress.Any, 5056);
            // Tries ports from 5056 upward, up to 1000 of them (5056 to 6055), and keeps the first
            // one that binds.
            for (int p = 0; p < 1000; p++)
            {
                try
                {
                    socket.Bind(localAddress);
                }
                catch
                {
                    localAddress.Port += 1;
                    continue;
                }
                break;
            }
            
            log.Log(LogTag.Main, "UDP socket bound to " + localAddress.ToString(), 0);
        }

        private void ReceiveIncomingPacket()
        {
            int bytes;
            // On the ping, wrong-key, loss and unknown-type paths the buffer goes back to the
            // pool; once pushed or queued, it belongs to the stack or the delay list.
            byte[] inputBuffer = bufferPool.Take();
            try
            {
                bytes = socket.ReceiveFrom(inputBuffer, ref recvFromAddr);
                try
                {
                    // Limits the first read to 9 bytes, enough for the 64-bit key and the 8-bit
                    // type.
                    mainThreadPacker.Reset(inputBuffer, 0, 9);
                    ulong sessionKey = mainThreadPacker.UnpackUInt64(64);

                    if (sessionKey == 0)
                    {
                        mainThreadPacker.Reset(inputBuffer, 0, bytes);
                        if (pingHandler != null)
                        {
                            pingHandler((IPEndPoint)recvFromAddr, Protocol.GS2C.Unpack<Protocol.GS2C.Ping>(mainThreadPacker));
                        }
                        bufferPool.Put(inputBuffer);
                    }
                    else if (sessionKey != SessionKey)
                    {
                        bufferPool.Put(inputBuffer);
                    }
                    else
                    {
                        //Since genuine traffic (i.e. ping) is by definition broken - do delays and loss only for packets from the server
                        if (fakeLoss > 0)
                        {
                            // A new burst can only start once the previous one is used up; with
                            // fakeLoss 10, about one packet in ten starts one.
                            if (fakeLossCurrentSequenceLeft == 0 && rng.NextDouble() * 100 < fakeLoss)
                            {
                                fakeLossCurrentSequenceLeft = 1 + (int)(fakeLossMaxSequence * rng.NextDouble());
                            }
                            if (fakeLossCurrentSequenceLeft > 0)
                            {
                                bufferPool.Put(inputBuffer);
                                fakeLossCurrentSequenceLeft--;
                                return;
                            }
                        }
                        // The type byte follows the session key and indexes incoming.
                        byte type = mainThreadPacker.UnpackByte(8);
                        if (type >= incoming.Length || incoming[type] == null)
                        {
                            log.Warning(LogTag.Main, "Dropping packet with unknown type=" + type + " from=" + (IPEndPoint)recvFromAddr + ", size=" + bytes, 0);
                            bufferPool.Put(inputBuffer);
                            return;
                        }
                        if (fakeLag + fakeJitter == 0)
                        {
                            incoming[type].Push(inputBuffer);
                        }
                        else
                        {
                            // The due time is fakeLag plus up to fakeJitter either way; e.g. lag
                            // 100 and jitter 20 give 80 to 120 ms from now.
                            delayedRecvPackets.Add(new DelayedPacket
                            {
                                time = timer.ElapsedMilliseconds + (int)(fakeLag + fakeJitter * (1.0 - 2.0 * rng.NextDouble())),
                                size = bytes,
                                data = inputBuffer
                            });
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error(LogTag.Main, "Exception when parsing incoming packet from=" + (IPEndPoint)recvFromAddr + ", size=" + bytes + ", exception=" + e, 0);
                }

            }
            catch (SocketException e)
            {
                log.Error(LogTag.Main, "Network socket error: " + e, 0);
                return;
            }
        }

        private void ProcessDelayedPackets(List<DelayedPacket> list, Action<DelayedPacket> f)
        {
            if (list.Count == 0)
            {
                return;
            }
                
            var currentTime = timer.ElapsedMilliseconds;
            // Walks backwards so that RemoveAt does not shift entries not yet visited, and checks
            // every entry because jitter leaves the list unordered by due time.
            for (int i = list.Count - 1; i >= 0; --i)
            {
                if (currentTime >= list[i].time)
                {
                    f(list[i]);

                    list.RemoveAt(i);
                }//don't break!
            }
        }

        public void Update()
        {
            // Drains every datagram already waiting before handling the delayed ones.
            while (socket.Available > 0)
            {
                ReceiveIncomingPacket();
            }

            ProcessDelayedPackets(delayedRecvPackets, delayed =>
            {
                mainThreadPacker.Reset(delayed.data, 0, delayed.size);
                // Skips the 64-bit session key, already checked on arrival, to reach the type
                // byte.
                mainThreadPacker.Skip(64);
                byte type = mainThreadPacker.UnpackByte(8);
                incoming[type].Push(delayed.data);
            });

            // The lock is held while sending because Send may add to this list from another
            // thread.
            lock (DelayedLockObject)
            {
                ProcessDelayedPackets(delayedSentPackets, delayed =>
                {
                    if (Failed)
                        return;
                    try
                    {
                        socket.SendTo(delayed.data, delayed.size, SocketFlags.None, ServerAddress);
                    }
                    catch (System.Security.SecurityException e)
                    {
                        log.Error(LogTag.Main, "sending to " + ServerAddress + " security fail: " + e, 0);
                        Failed = true;
                    }
                    catch (Exception e)
                    {
                        log.Warning(LogTag.Main, "sending " + delayed.size + " bytes to " + ServerAddress + " failed: " + e, 0);
                    }
                    // The buffer returns to the pool whether the send succeeded or threw.
                    bufferPool.Put(delayed.data);
                });
            }
        }

        public void SendPing(IPEndPoint addr, long ts)
        {
            if (Failed)
                return;
            pingPacket.timestamp = ts;
            var buffer = bufferPool.Take();
            try
            {
                mainThreadPacker.Reset(buffer);
                // A zero key in place of the session key marks the datagram as a ping.
                mainThreadPacker.PackUInt64(0, 64);
                pingPacket.Pack(mainThreadPacker);
                // SendTo completes before finally runs, so the buffer can go back to the pool
                // right away.
                socket.SendTo(buffer, mainThreadPacker.Length, SocketFlags.None, addr);
            }
            catch (System.Security.SecurityException e)
            {
                log.Warning(LogTag.Main, "sending ping to " + addr + " security fail: " + e, 0);
            }
            catch (Exception e)
            {
                log.Warning(LogTag.Main, "sending ping to " + addr + " failed: " + e, 0);
            }
            finally
            {
                bufferPool.Put(buffer);
            }
        }

        /// <summary>
        /// Writes the session key, lets pack write the payload, then sends or delays the packet and
        /// returns the packed length in bytes. The length is returned even when fake loss drops the
        /// packet, and 0 only when Failed is set.
        /// </summary>
        public int Send(Action<BitPacker> pack)
        {
            if (Failed)
                return 0;
            var buffer = bufferPool.Take();
            matchThreadPacker.Reset(buffer);

            matchThreadPacker.PackUInt64(SessionKey, 64);
            pack(matchThreadPacker);

            if (fakeLoss > 0)
            {
                if (fakeLossCurrentSequenceLeft == 0 && rng.NextDouble() * 100 < fakeLoss)
                {
                    fakeLossCurrentSequenceLeft = 1 + (int)(fakeLossMaxSequence * rng.NextDouble());
                }
                if (fakeLossCurrentSequenceLeft > 0)
                {
                    fakeLossCurrentSequenceLeft--;
                    return matchThreadPacker.Length;
                }
            }

            if (fakeLag + fakeJitter == 0)
            {
                try
                {
                    socket.SendTo(buffer, matchThreadPacker.Length, SocketFlags.None, ServerAddress);
                }
                catch (System.Security.SecurityException e)
                {
                    log.Error(LogTag.Main, "sending to " + ServerAddress + " security fail: " + e, 0);
                    // A security failure stops all later sends until the server is set or reset;
                    // other errors are only logged.
                    Failed = true;
                }
                catch (Exception e)
                {
                    log.Warning(LogTag.Main, "sending " + matchThreadPacker.Length + " bytes to " + ServerAddress + " failed: " + e, 0);
                }
                bufferPool.Put(buffer);
            }
            else
            {
                // The buffer now belongs to the delay list, and Update sends it once it is due.
                lock (DelayedLockObject)
                {
                    delayedSentPackets.Add(new DelayedPacket
                    {
                        time = timer.ElapsedMilliseconds + (int)(fakeLag + fakeJitter * (1.0 - 2.0 * rng.NextDouble())),
                        size = matchThreadPacker.Length,
                        data = buffer
                    });
                }
            }

            return matchThreadPacker.Length;
        }


        public int Send(Protocol.C2GS.Message msg)
        {
            return Send(msg.Pack);
        }

    }

}
