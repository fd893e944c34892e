// Stands in for the game server's match: GameState with the match processors and GameModeTDM,
// state sent to each session as diffs against what it acknowledged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Common.Game;
using Common.Game.Input;
using Common.Game.Physics;
using ES;
using Command = Common.Game.Commands.Command;

namespace GameServer
{
    /// <summary>
    /// A map as the server plays it: the scene's physics (format of PhyBepu.WriteBepuDesc), the common
    /// physics and hit box descriptions, the map points (spawn zones and points, zombie points and
    /// commander) and the match settings the mode starts from.
    /// </summary>
    public class MapData
    {
        public PhyBepuDesc[] scene;
        public PhyDescTables physics = new PhyDescTables();
        public GameStateTables points = new GameStateTables();
        public MatchStateTables settings = new MatchStateTables();

        /// <summary>
        /// Reads the map's files: the scene physics (gameserver/maps/MAP), the common physics and hit box
        /// descriptions (gameserver/phy_common_data, hit_boxes) from the client's resources, the map points
        /// (MAP_mappoints) and the match settings (match) from the server's data, each as Common.Debug.Editor saves.
        /// </summary>
        public static MapData Load(string clientResources, string serverData, string map)
        {
            var data = new MapData();
            string gameserver = Path.Combine(clientResources, "gameserver");
            PhyBepu.ReadBepuDescFile(Directory.GetFiles(Path.Combine(gameserver, "maps"), map + ".*").Single(), out data.scene);
            foreach (var name in new[] { "phy_common_data", "hit_boxes" })
            {
                var part = new PhyDescTables();
                part.UnpackJSON(File.ReadAllLines(Directory.GetFiles(gameserver, name + ".*").Single()));
                data.physics.Merge(part);
            }
            Common.Debug.Editor.Load(data.points, Path.Combine(serverData, MapUtility.AddMapPointsNameExtension(map) + ".json"));
            Common.Debug.Editor.Load(data.settings, Path.Combine(serverData, "match.json"));
            return data;
        }
    }

    class Match
    {
        public readonly ulong id;
        public bool Over { get; private set; }

        const int ResultTicks = 60;

        readonly MatchMonitor monitor = new MatchMonitor();
        readonly QueryExecutor queryExecutor = new QueryExecutor();
        readonly GameState gs;
        readonly GameModeTDM mode;
        readonly PhyBepuScene scene;
        readonly Processors<GameState> processors;
        readonly TablePacker tablePacker = new TablePacker();
        readonly HistoryTableSet<GameStateTables> history;
        readonly Compressor.RLE0 compressor = new Compressor.RLE0();
        readonly byte[] raw = new byte[1 << 20];
        readonly byte[] compressed = new byte[1 << 20];
        readonly List<Session> sessions = new List<Session>();
        byte[] lastMatchState = new byte[0];
        int resultVersion;
        int resultTicks;

        public Match(ulong id, MapData map, ItemTables items, CardTables cards)
        {
            this.id = id;
            var boss = new PhyBoss(monitor);
            boss.SetBackend(b => new PhyBepuBackend(b));
            scene = boss.backend.CreateScene(map.scene);
            scene.GeneratePhysicsProcessors(queryExecutor);
            scene.logger = monitor.Log;
            gs = new GameState(monitor, new TableComparer(), boss.tables, new UserTables(), new ItemTables(), new CardTables(), new MatchStateTables(),
                new InputActionTables(), new NavAgentTables(), new AchievementTables(), null);
            gs.items.Copy(items);
            gs.cards.Copy(cards);
            gs.items.Version = gs.cards.Version = 1;
            gs.phyDescTables.Merge(map.physics);
            gs.phyDescTables.Version = 1;
            scene.CreateShootSpace(map.scene, gs.phyDescTables, queryExecutor);
            gs.tables.Merge(map.points);
            gs.MakeProcessorProduceCardsActions(queryExecutor);
            mode = new GameModeTDM(gs, queryExecutor, Restart);
            mode.InitMatchState(gs.matchState);
            gs.matchState.Merge(map.settings);
            gs.ProduceCardsActions();
            processors = new Processors<GameState>(new[] { typeof(GameState) }, new object[] { this, scene }, queryExecutor, ProcessorFlags.Match);
            history = new HistoryTableSet<GameStateTables>(64, monitor.Log, tablePacker);
            tablePacker.columnPatcher.items = gs.items;
            tablePacker.columnPatcher.cards = gs.cards;
            tablePacker.columnPatcher.users = gs.profiles;
        }

        /// <summary>A client for the user, on the team with fewer players, with the user's profile in the match's.</summary>
        public ulong AddClient(ulong userId, UserTables profile)
        {
            ulong client = gs.tables.client.First(c => c.user == userId);
            if (client != 0)
                return client;
            client = gs.tables.gameEntity.Next();
            ulong team = (ulong)(gs.tables.client.count % 2 + 1);
            int mask = 1 << gs.tables.client.count;
            gs.tables.client.Add(client, new Client { user = userId, team = team, mask = mask });
            var t = gs.matchState.team.GetCopy(team);
            t.mask |= mask;
            gs.matchState.team.AddReplace(team, ref t);
            gs.matchState.liveScore.Add(client);
            gs.matchState.totalScore.Add(client);
            gs.matchState.clientMetaData.Add(client);
            gs.tables.connectionRating.Add(client);
            mode.AddClient(gs.matchState, client);
            gs.profiles.Merge(profile);
            gs.profiles.Version++;
            return client;
        }

        public void Receive(Session s, Protocol.C2GS.Message msg)
        {
            if (!sessions.Contains(s))
                sessions.Add(s);
            var hello = msg as Protocol.C2GS.Hello;
            if (hello != null)
            {
                // A client greets until its first state applies: until then it holds nothing to diff against.
                s.hello = hello.protocolVersion == Protocol.Version;
                s.ackState = s.ackProfiles = s.ackPhysics = s.ackItems = s.ackCards = -1;
            }
            var ack = msg as Protocol.C2GS.Acknowledge;
            if (ack != null)
            {
                s.ackState = Math.Max(s.ackState, ack.lastStateTime);
                s.ackProfiles = ack.profileVersion;
                s.ackPhysics = ack.physicsVersion;
                s.ackItems = ack.itemsVersion;
                s.ackCards = ack.cardsVersion;
            }
            var cmd = msg as Protocol.C2GS.Command;
            if (cmd != null)
            {
                s.ackState = Math.Max(s.ackState, cmd.lastStateTime);
                s.lerpTime = cmd.lerpTime;
                foreach (var c in cmd.commands)
                {
                    if (c.time <= gs.Time)
                        continue;
                    s.commands[c.time & 63] = c;
                    if (s.firstCommandTime == 0)
                        s.firstCommandTime = c.time;
                    s.lastCommandTime = Math.Max(s.lastCommandTime, c.time);
                }
            }
        }

        /// <summary>One tick once a client has said hello; returns the result on the tick the match ends.</summary>
        public MatchResult Tick(Server server)
        {
            if (resultVersion != 0)
            {
                if (resultTicks++ % 5 == 0)
                    SendResult(server);
                Over = resultTicks > ResultTicks;
                return null;
            }
            if (!sessions.Any(s => s.hello))
                return null;

            gs.StartTick();
            monitor.UpdateTime(gs.Time);
            var ms = gs.matchState;
            mode.UpdateMatch(ms);
            if (!mode.IsFrozen(ms))
                gs.RunProcessors(processors.actions);
            foreach (var s in sessions)
                gs.tables.connectionRating.AddReplace(s.client, new ConnectionRating { lerpTime = s.lerpTime });
            gs.tables.Version = gs.Time;
            history.PushRecordCopy(gs.tables);

            if (mode.isMatchOver(gs))
            {
                mode.FinishGameplay(ms);
                resultVersion = gs.Time + 1;
                SendResult(server);
                return Result();
            }

            if (gs.Time % 10 == 1)
            {
                var packer = new BitPacker(raw);
                TableSetPacker.Diff(tablePacker, new MatchStateTables(), ms, packer);
                var packed = raw.Take(packer.Length).ToArray();
                if (!packed.SequenceEqual(lastMatchState))
                {
                    ms.Version = gs.Time;
                    lastMatchState = packed;
                }
            }
            foreach (var s in sessions.Where(s => s.address != null))
            {
                if (s.ackProfiles != gs.profiles.Version)
                    SendFull(server, s, new Protocol.GS2C.Profiles { tablesVersion = gs.profiles.Version, ackVersion = -1 }, p => TableSetPacker.Diff(tablePacker, new UserTables(), gs.profiles, p));
                if (s.ackPhysics != gs.phyDescTables.Version)
                    SendFull(server, s, new Protocol.GS2C.PhysicsDesc { tablesVersion = gs.phyDescTables.Version, ackVersion = -1 }, p => TableSetPacker.Diff(tablePacker, new PhyDescTables(), gs.phyDescTables, p));
                if (s.ackItems != gs.items.Version)
                    SendFull(server, s, new Protocol.GS2C.Items { tablesVersion = gs.items.Version, ackVersion = -1 }, p => TableSetPacker.Diff(tablePacker, new ItemTables(), gs.items, p));
                if (s.ackCards != gs.cards.Version)
                    SendFull(server, s, new Protocol.GS2C.Cards { tablesVersion = gs.cards.Version, ackVersion = -1 }, p => TableSetPacker.Diff(tablePacker, new CardTables(), gs.cards, p));
                if (gs.Time % 10 == 1)
                    SendFull(server, s, new Protocol.GS2C.MatchState { tablesVersion = ms.Version, ackVersion = -1 }, p => TableSetPacker.Diff(tablePacker, new MatchStateTables(), ms, p));
                int from = s.ackState > 1 && gs.Time - s.ackState < history.MaxHistoryCount && history.Exists(s.ackState) ? s.ackState : -1;
                SendFull(server, s, new Protocol.GS2C.FullState {
                    tablesVersion = gs.Time, ackVersion = from, gameTime = gs.Time, lateCommandsCount = s.lateCommands,
                    profilesVersion = gs.profiles.Version, lastAcceptedCommandTime = s.lastCommandTime
                }, p => history.PackDiff(from, gs.Time, p));
            }
            return null;
        }

        void SendResult(GameServer.Server server)
        {
            foreach (var s in sessions.Where(s => s.address != null))
                SendFull(server, s, new Protocol.GS2C.MatchResult { tablesVersion = resultVersion, ackVersion = -1 }, p => {
                    TableSetPacker.PackFull(gs.matchState, p);
                    TablePacker.PackFull(gs.profiles.possessionHealth, p);
                });
        }

        /// <summary>Packs the payload, compresses it as [u16 raw length][RLE0] and sends it in fragments.</summary>
        void SendFull(Server server, Session s, Protocol.GS2C.Message msg, Action<BitPacker> pack)
        {
            var packer = new BitPacker(raw);
            pack(packer);
            var zipped = new BitPacker(compressed);
            zipped.PackUInt32((uint)packer.Length, 16);
            compressor.Compress(raw, packer.Length, zipped);
            int length = zipped.Length;
            msg.totalFragments = (length + Server.Fragment - 1) / Server.Fragment;
            for (int f = 0; f < msg.totalFragments; f++)
            {
                msg.fragment = f;
                msg.packetsSent = ++s.packetsSent;
                msg.packetsReceived = s.packetsReceived;
                server.Send(s.address, s.key, msg, compressed, length);
            }
        }

        MatchResult Result()
        {
            var ms = gs.matchState;
            var result = new MatchResult { matchId = id, score1 = ms.teamScore.GetCopy(1).score, score2 = ms.teamScore.GetCopy(2).score };
            gs.tables.client.EachRow((ulong clientId, ref Client client) => {
                var score = ms.totalScore.GetCopy(clientId);
                var live = ms.liveScore.GetCopy(clientId);
                foreach (var f in typeof(ClientScore).GetFields())
                    f.SetValueDirect(__makeref(score), f.FieldType == typeof(int) ? (object)((int)f.GetValue(score) + (int)f.GetValue(live)) : (float)f.GetValue(score) + (float)f.GetValue(live));
                result.users[client.user] = (client.team, score);
            });
            return result;
        }

        /// <summary>Gameplay starts afresh when the freeze ends: the scores of the warm-up are dropped.</summary>
        void Restart()
        {
            foreach (var table in new[] { gs.matchState.liveScore, gs.matchState.totalScore })
                table.EachRow((ulong clientId, ref ClientScore score) => score = new ClientScore());
            gs.matchState.teamScore.EachRow((ulong team, ref TeamScore score) => score = new TeamScore());
        }

        [ProcessorMaker(ProcessorName.ProcessMatchInput)]
        public Action<GameState> MakeProcessMatchInput(QueryExecutor q)
        {
            return g => {
                foreach (var s in sessions)
                {
                    var c = s.commands[g.Time & 63];
                    if (c.time != g.Time)
                    {
                        if (s.firstCommandTime != 0 && g.Time > s.firstCommandTime)
                            s.lateCommands++;
                        c = s.command;
                        c.time = g.Time;
                    }
                    c.client = s.client;
                    s.command = c;
                }
            };
        }

        [ProcessorMaker(ProcessorName.ProduceInputActions)]
        public Action<GameState> MakeProduceInputActions(QueryExecutor q)
        {
            var clear = GameState.MakeProcessorClearActions(q);
            var produce = GameState.MakeProducerInputActions(q);
            var respawn = GameState.MakeProcessorRespawnCommands(q);
            return g => {
                clear(g);
                foreach (var s in sessions)
                {
                    produce(g, s.command, s.prevButtons);
                    respawn(g, s.command);
                    s.prevButtons = s.command.buttons;
                }
            };
        }

        [ProcessorMaker(ProcessorName.ProcessShotRaycasts)]
        public Action<GameState> MakeShotRaycasts(QueryExecutor q)
        {
            var debug = new DebugTables();
            return g => scene.processRaycastQuery(g, g.phyDescTables, debug, t => history.Get(t));
        }

        [ProcessorMaker(ProcessorName.ProduceCards)]
        public Action<GameState> MakeProduceCards(QueryExecutor q)
        {
            return g => { };
        }

        [ProcessorMaker(ProcessorName.CharacterController)]
        public Action<GameState> MakeCharacterController(QueryExecutor q)
        {
            return g => { };
        }
    }
}
