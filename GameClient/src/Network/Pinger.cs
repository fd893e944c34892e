/*
 * Measures round-trip times to the game servers the lobby lists and reports them with a battle
 * request. Start hooks into the lobby and game network and asks for the server list.
 * ReceiveGameServers builds the targets and starts the clock, Update pings each target every five
 * seconds, the handler records the replies, and AddPings averages them. Send timestamps and reply
 * times share one Stopwatch, so the two can be subtracted.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Linq;

using Common.Debug;
using static Common.Game.Protocol.GS2C;
using static Common.Lobby.Protocol.C2L;
using static Common.Lobby.Protocol.L2C;

using GameClient;

namespace GameClient.Network
{
public class Pinger : UnityEngine.MonoBehaviour
{
    private class Pingee
    {
        public IPEndPoint address;
        public ulong longAddr;

        public int sent;

        public List<int> pings = new List<int>();
    }

    private List<Pingee> pingees;

    private Stopwatch timer;

    private long nextPingTime;

    public void ReceiveGameServers(GetGameServersResult result)
    {
        pingees = new List<Pingee>();

        for (int i = 0; i < result.ips.Length; ++i)
        {
            // In each packed value the address sits above the low 16 bits and the port in them;
            // the raw value is kept so it can be reported back unchanged.
            pingees.Add(new Pingee
            {
                address = new IPEndPoint((long)(result.ips[i] >> 16), (int)(result.ips[i] & 0xffff)),
                longAddr = result.ips[i]
            });
        }

        timer.Start();
    }

    public void AddPings(ToBattle request)
    {
        var pingAddr = new List<ulong>();
        var pingMs = new List<int>();

        if (pingees != null)
        foreach (var p in pingees)
        {
            // The first sample is dropped, so two are needed; samples 120, 40, 50 give (40 + 50) /
            // 2 = 45 ms, using integer division.
            if (p.pings.Count < 2)
                continue;

            var avgPing = p.pings.Skip(1).Sum() / (p.pings.Count - 1);

            pingAddr.Add(p.longAddr);
            pingMs.Add(avgPing);
        }

        request.pingAddr = pingAddr.ToArray();
        request.pingMs = pingMs.ToArray();
    }

    void Start()
    {
        timer = new Stopwatch();

        LobbyNet.instance.pinger = this;

        Common.Game.Net.instance.pingHandler = (addr, ping) =>
        {
            var p = pingees.Find(i => i.address.Equals(addr));

            if (p == null)
                return;

            // Round trip is the clock now minus the timestamp sent with the ping; replies from
            // addresses not in the list are ignored.
            p.pings.Add((int)(timer.ElapsedMilliseconds - ping.timestamp));
        };

        ClientMonitor.logger.Log(LogTag.NETWORK, "request game servers");
        LobbyNet.instance.GetGameServers();
    }

    void OnDestroy()
    {
        LobbyNet.instance.pinger = null;
        Common.Game.Net.instance.pingHandler = null;
    }

    void Update()
    {
        if (pingees == null)
            return;

        if (timer.ElapsedMilliseconds > nextPingTime)
        {
            foreach (var p in pingees)
            {
                // sent counts 0 through 10 before this check skips, so each server gets at most 11
                // pings.
                if (p.sent > 10)
                    continue;

                Common.Game.Net.instance.SendPing(p.address, timer.ElapsedMilliseconds);
                ++p.sent;
            }

            nextPingTime = timer.ElapsedMilliseconds + 5000;
        }
    }
}
}
