/*
 * Runs the client side of a networked match on fixed ticks. Each Update drains the server's side
 * channels and then its full states. It reassembles fragmented, compressed diffs into
 * version-keyed histories and stores each received game state in a 64-slot ring keyed by tick. The
 * local avatar is predicted netLeadTime ticks ahead of an estimated server clock: a per-tick
 * snapshot is compared with each confirmed state, and a mismatch triggers a copy of that state and
 * a re-simulation up to the current tick. Everything else is shown netLerpTime ticks behind that
 * clock, from an exact, interpolated or held state, with the local avatar's predicted components
 * put back afterwards. ProcessNetStats retunes lead, lerp and the clock estimate from rolling
 * samples. StartMatch must run before Update, since it builds the tables, histories and delegates
 * the rest relies on.
 */
using System;
using System.Diagnostics;
using Common;
using Common.Debug;
using BEPUutilities;
using Common.Game;

namespace Common.Game
{
    /// <summary>
    /// Subclasses supply physics updates, controller setup, profiling hooks, memory figures,
    /// timeout and missing-match handling, and the proxy step that opens each Update; the base
    /// holds all prediction, history and network bookkeeping.
    /// </summary>
    public abstract class GameMatchBase : IGameMatchWorker
    {
        #region Internals

        /// <summary>
        /// Shared by every HistoryTableSet built in StartMatch; its columnPatcher is pointed at the
        /// newest profiles, items and cards as they arrive, so later diffs that refer to them can
        /// be unpacked.
        /// </summary>
        public ES.TablePacker tablePacker;
        
        /// <summary>
        /// Version-keyed histories that serve as bases for incoming diffs and receive a copy of
        /// each accepted version; capacities are set in StartMatch (32 for match state, 8 for
        /// items, cards and physics, 16 for profiles and achievements, 64 for game states).
        /// </summary>
        protected HistoryTableSet<MatchStateTables> historyMatchStateTables;
        protected HistoryTableSet<ItemTables> historyItemTables;
        protected HistoryTableSet<CardTables> historyCardTables;
        protected HistoryTableSet<Common.Game.Physics.PhyDescTables> historyPhyDescTables;
        protected HistoryTableSet<UserTables> historyProfiles;
        protected HistoryTableSet<GameStateTables> historyGameStateTables;
        protected HistoryTableSet<AchievementTables> historyAchievementTables;

        /// <summary>
        /// Source of the logger, told the state time whenever received tables replace the live
        /// ones, and given localTime on every Tick.
        /// </summary>
        protected MatchMonitor monitor;

        /// <summary>
        /// Mirrors the flag of the latest complete full state; while set, ProcessGameState zeroes
        /// the accumulated lag so no tick passes run.
        /// </summary>
        private bool debugPause = false;
        
        /// <summary>
        /// totalTickCount grows on every Tick, replays included; totalFrameCount grows once per
        /// Update and indexes the performance sample ring.
        /// </summary>
        protected uint totalTickCount;
        protected uint totalFrameCount;
        /// <summary>
        /// Real milliseconds not yet turned into ticks; ProcessGameState adds elapsed time and
        /// takes off 33.333 per tick pass, so it can go negative and carry a small credit into the
        /// next call.
        /// </summary>
        private float UpdateLag = 0;
        /// <summary>
        /// Timer reading at the previous ProcessGameState call, used to measure elapsed time
        /// between calls.
        /// </summary>
        private long LastTickTime = 0;

        /// <summary>
        /// Update compares it in milliseconds against the silence of the game stream; past 15000 ms
        /// ProcessGSTimeout runs on every Update until a full state or match result arrives.
        /// </summary>
        protected const long GSConnectionTimeoutSeconds = 15;

        /// <summary>
        /// Its incoming array is indexed by channel: 5 carries full states and the others are
        /// mapped to handlers in MakePumpIncomingQueues.
        /// </summary>
        public Net net;
        /// <summary>
        /// Raised by received table messages and by Hello; Update sends a single Acknowledge with
        /// all current table versions and lowers it, so many messages in one frame cost one ack.
        /// </summary>
        private bool sendAck = false;
        /// <summary>
        /// Timer reading of the last Hello, used to throttle Hello to one per 50 ms while no tick
        /// has been predicted yet.
        /// </summary>
        private long lastHello = 0;
        
        /// <summary>
        /// Only full states and match results refresh the first value, so it measures silence of
        /// the game stream; the second is also refreshed by profile, table and match-state
        /// fragments.
        /// </summary>
        protected long gsLastDataRecievedTime = 0;
        protected long lastDataRecievedTime = 0;

        /// <summary>
        /// Limits in ticks used by ProcessNetStats and AdvanceOneTick: the server's command buffer
        /// is steered toward 2, the apply delay toward 0, lead stays at least 3, lerp between 3 and
        /// 15, lead moves at most 5 per adjustment.
        /// </summary>
        protected const float netConstraintsServerPredictedTimeThreshold = 1.0f;
        protected const int netConstraintsServerCommandsBufferThreshold = 2;
        protected const int netConstraintsServerApplyDelayThreshold = 0;
        protected const int netConstraintsMinLeadTime = 3;
        /// <summary>
        /// Prediction more than 47 ticks past the newest received state stops advancing, and a
        /// received state that far behind localTime forces a full re-prediction in AcceptFullState.
        /// </summary>
        protected const int netConstraintsMaxLeadTime = 47;
        protected const int netConstraintsLeadCap = 7;
        protected const int netConstraintsMinLerpTime = 3;
        protected const int netConstraintsMaxLerpTime = 15;
        /// <summary>
        /// Remote state is held past the newest received tick for fewer than 9 ticks; beyond that
        /// AdvanceOneTick only counts an idle tick.
        /// </summary>
        protected const int netConstraintsMaxExtrapolationTime = 9;
        protected const int netConstraintsMaxLeadTimeCorrectionSpeed = 5;

        public const int idleTicksTime = 12;
        
        /// <summary>
        /// SendCommands keeps the localTime of its last three sends in a ring indexed by send count
        /// % 3 and starts each packet at the send two back, so each command goes out up to three
        /// times unless acknowledged first.
        /// </summary>
        private const int netCommandDuplicateCount = 3;
        private int netCommandSentCount = 0;
        private int[] netCommandSentTime = new int[netCommandDuplicateCount];
        /// <summary>
        /// Counts full states newer than the last one that report a nonzero accepted command time;
        /// statistics are recorded only after the first 10, and ProcessGameState uses simple
        /// catch-up ticks until this passes 10.
        /// </summary>
        private int netServerReceivedPacketCount = 0;
        private const int netStatisticsStartFill = 10;
        /// <summary>
        /// ProcessNetStats applies its adjustments whenever its ring index is a multiple of 12;
        /// AdvanceOneTick allows skipping a tick for excess lead only on frames whose number is a
        /// multiple of 12.
        /// </summary>
        private const int netStatisticsChangeInterval = 12;
        /// <summary>
        /// Three rings of 64 samples: commands the server held beyond its state tick, how far the
        /// server's state tick ran from the local clock estimate, and how far the newest state lay
        /// beyond the display point.
        /// </summary>
        private const int netStatisticsBufferSize = 64;
        private int[] netServerBufferedCommands = new int[netStatisticsBufferSize];
        private int[] netServerPredicionTimeDelta = new int[netStatisticsBufferSize];
        private int[] netServerApplyDelayTime = new int[netStatisticsBufferSize];
        private int netServerReceivedPacketIndex = 0;
        /// <summary>
        /// Written by RecvFullStates and consumed by ProcessNetStats in the same Update, which then
        /// zeroes the count; the state time is only the latest one, so several queued samples share
        /// it.
        /// </summary>
        private int queuedNetServerStateTime;
        private int queuedNetServerReceivedPacketCount;
        
        /// <summary>
        /// Local estimate of the server's current tick: one added per tick pass, raised to
        /// lastReceivedTime during warm-up, and shifted by the mean prediction error in
        /// ProcessNetStats.
        /// </summary>
        public int netServerTime;
        /// <summary>
        /// Ticks behind netServerTime at which remote state is displayed; moved by one step at a
        /// time between 3 and 15.
        /// </summary>
        public int netLerpTime = 8;
        /// <summary>
        /// Ticks ahead of netServerTime at which the local avatar is simulated; moved by up to 5
        /// per step and kept between 3 and 40.
        /// </summary>
        public int netLeadTime = 30;
        /// <summary>
        /// False on the first tick pass of each ProcessGameState call and true on the rest, so an
        /// excess-lead skip can only happen on the first pass.
        /// </summary>
        public bool isExtraTick;
        /// <summary>
        /// Raised whenever PredictFromFS re-simulates, and lowered with each measurement window in
        /// TakeProfilingMeasures.
        /// </summary>
        public bool prokrutka;
        /// <summary>
        /// The shift last applied to netServerTime by ProcessNetStats; zeroed with each measurement
        /// window.
        /// </summary>
        public int podkrutka;
        /// <summary>
        /// Both are recomputed at every ProcessNetStats adjustment from the sample minima and the
        /// new lead or lerp values.
        /// </summary>
        public bool isPacketLoss;
        public bool isHighPing;
        /// <summary>
        /// Milliseconds since the last game-stream data and since any data, recomputed each Update.
        /// </summary>
        public long GSCurrentTimeout = 0;
        public long DataCurrentTimeout = 0;
        
        /// <summary>
        /// 1 MB output of every Decompress call; each handler reads it right after decompressing,
        /// before another message overwrites it.
        /// </summary>
        protected byte[] compressionBuffer;
        protected Compressor.RLE0 compressor;

        /// <summary>
        /// The server's own sent and received totals are copied from every incoming message header;
        /// TakeProfilingMeasures compares their growth with the local counters to estimate loss
        /// each way.
        /// </summary>
        protected uint packetsSentToServer = 0;
        protected uint packetsReceivedFromServer = 0;
        protected uint packetsSentByServer = 0;
        protected uint packetsReceivedByServer = 0;

        /// <summary>
        /// Fractions of packets lost per direction over the last measurement window, 0 when nothing
        /// was sent in it.
        /// </summary>
        public float packetsSentLost = 0;
        public float packetsRecvLost = 0;

        /// <summary>
        /// Published rates, computed over measurement windows of at least four seconds.
        /// </summary>
        public int totalIncomingBytesPerSecGamestate = 0;
        public int totalIncomingBytesPerSecMatchstate = 0;
        public int totalIncomingBytesPerSecAchievements = 0;
        public int totalOutgoingBytesPerSecCmd = 0;
        public int totalOutgoingCountCommand = 0;
        public int totalOutgoingCountCommandSelf = 0;
        public int totalCommandSize = 0;
        protected int lastSentPacketSizeCommand = 0;
        /// <summary>
        /// Accumulate over a whole measurement window, not a single frame, and are zeroed when
        /// TakeProfilingMeasures publishes.
        /// </summary>
        private int frameSentPacketSizeCommand = 0;
        private int frameSentCountCommandSelf = 0;
        private int frameSentCountCommand = 0;

        /// <summary>
        /// Filled from the second table packed into a match result, right after the match state.
        /// </summary>
        public ES.Table<PossessionHealth> possessionHealthUpdate = new ES.Table<PossessionHealth>();
        
        #endregion

        #region Abstract

        /// <summary>
        /// Calls in this class nest, and each early return closes the sections it opened, so
        /// implementations may keep a stack of names.
        /// </summary>
        protected abstract void ProfileBegin(string name);
        protected abstract void ProfileEnd();

        /// <summary>
        /// Reported in KB; TakeProfilingMeasures shifts each right by 10 to store whole MB.
        /// </summary>
        protected abstract uint UsedMemoryKB { get; }
        protected abstract uint UnusedMemoryKB { get; }
        protected abstract uint ReservedMemoryKB { get; }
        /// <summary>
        /// Started in StartMatch; every millisecond timestamp in this class is read from it.
        /// </summary>
        protected Stopwatch timer = new Stopwatch();

        public abstract void Start();
        public abstract void ProcessMatch();
        public abstract bool gsTimeout { get; protected set; }
        public abstract ulong matchId { get; protected set; }
        public abstract object LockObject { get; protected set; }
        public abstract bool forceStop { get; set; }
        public abstract float cameraYOffset { get; set; }
        public abstract float fallSpeed { get; set; }
        public abstract bool hideLoadingScreen { get; set; }
        /// <summary>
        /// Explicit IGameMatchWorker members expose the fields below; only localInput, deathTime
        /// and matchResultRecieved also accept writes through the interface.
        /// </summary>
        ES.IdTables IGameMatchWorker.helperIdList { get { return helperIdList; } }
        GameState IGameMatchWorker.gamestate { get { return gamestate; } }
        GameMatchBase.LocalInput IGameMatchWorker.localInput { get { return localInput; } set { localInput = value; } }
        int IGameMatchWorker.deathTime { get { return deathTime; } set { deathTime = value; } }
        bool IGameMatchWorker.matchResultRecieved { get { return matchResultRecieved; } set { matchResultRecieved = value; } }
        ulong IGameMatchWorker.localUserID { get { return localUserID; } }
        ulong IGameMatchWorker.localClientID { get { return localClientID; } }
        ulong IGameMatchWorker.localAvatarID { get { return localAvatarID; } }
        bool IGameMatchWorker.replayMode { get { return replayMode; } }
        int IGameMatchWorker.localTime { get { return localTime; } }
        int IGameMatchWorker.lastReceivedTime { get { return lastReceivedTime; } }
        int IGameMatchWorker.respawnCount { get { return respawnCount; } }
        long IGameMatchWorker.GSCurrentTimeout { get { return GSCurrentTimeout; } }
        long IGameMatchWorker.DataCurrentTimeout { get { return DataCurrentTimeout; } }
        bool IGameMatchWorker.isPacketLoss { get { return isPacketLoss; } }
        bool IGameMatchWorker.isHighPing { get { return isHighPing; } }
        int IGameMatchWorker.podkrutka { get { return podkrutka; } }
        int IGameMatchWorker.netLerpTime { get { return netLerpTime; } }
        int IGameMatchWorker.netServerTime { get { return netServerTime; } }
        int IGameMatchWorker.idleTickCount { get { return idleTickCount; } }
        int IGameMatchWorker.extrapolatedTickCount { get { return extrapolatedTickCount; } }
        int IGameMatchWorker.serverCommandLoss { get { return serverCommandLoss; } }
        bool IGameMatchWorker.applyTimeout { get { return applyTimeout; } }
        int IGameMatchWorker.applyLagMin { get { return applyLagMin; } }
        int IGameMatchWorker.applyLagMax { get { return applyLagMax; } }
        int IGameMatchWorker.debugShowLead { get { return debugShowLead; } }
        int IGameMatchWorker.debugShowTicksPerFrame { get { return debugShowTicksPerFrame; } }
        int IGameMatchWorker.debugShowRawTicksPerFrame { get { return debugShowRawTicksPerFrame; } }
        float IGameMatchWorker.packetsSentLost { get { return packetsSentLost; } }
        float IGameMatchWorker.packetsRecvLost { get { return packetsRecvLost; } }
        int IGameMatchWorker.totalIncomingBytesPerSecGamestate { get { return totalIncomingBytesPerSecGamestate; } }
        int IGameMatchWorker.totalIncomingBytesPerSecMatchstate { get { return totalIncomingBytesPerSecMatchstate; } }
        int IGameMatchWorker.totalIncomingBytesPerSecAchievements { get { return totalIncomingBytesPerSecAchievements; } }
        int IGameMatchWorker.totalOutgoingBytesPerSecCmd { get { return totalOutgoingBytesPerSecCmd; } }
        int IGameMatchWorker.totalOutgoingCountCommand { get { return totalOutgoingCountCommand; } }
        int IGameMatchWorker.totalOutgoingCountCommandSelf { get { return totalOutgoingCountCommandSelf; } }
        int IGameMatchWorker.totalCommandSize { get { return totalCommandSize; } }
        ES.Table<PossessionHealth> IGameMatchWorker.possessionHealthUpdate { get { return possessionHealthUpdate; } }
        
        #endregion

        #region EntityTables and Processors

        /// <summary>
        /// Passed to the queries prepared by the Make* calls in StartMatch and to the game mode.
        /// </summary>
        protected ES.QueryExecutor queryExecutor = new ES.QueryExecutor(null);

        // history of received gamestate prev data
        public int MaxHistoryCount = 64;
        /// <summary>
        /// Ring slots are found with time &amp; mask, which equals time modulo the count only while
        /// the count is a power of two; example: tick 130 goes to slot 130 &amp; 63 = 2. Change
        /// both values together.
        /// </summary>
        public int MaxHistoryMask = 64 - 1;

        // history of commands to resend on missing gamestate
        public int MaxCommandsCount = 64;
        /// <summary>
        /// Same power-of-two rule as the history mask; the mask is also sent in every Command
        /// packet for indexing the commands array.
        /// </summary>
        public int MaxCommandsMask = 64 - 1;

        // maximum number of commands per packet to send
        public int MaxSendCount = 16;

        // fragment collectors
        public class FragmentCollector
        {
            // buffer to hold whole fragmented packet
            public byte[] buffer;
            // version of the recieved packed (interlocks with other packets)
            public int version;
            // total number of fragments
            public int totalFragments;
            // size of the whole package if it is already recieved
            public int fullSize;
            // which fragments are recieved
            public bool[] received;
            // incoming bytes count evaluation
            public int incomingCounter;

            /// <summary>
            /// Room for 50 fragments of 1300 bytes; version starts at -1, so the first message with
            /// any other version resets totalFragments and the received flags.
            /// </summary>
            public FragmentCollector()
            {
                int N = 50;
                buffer = new byte[N * 1300];
                received = new bool[N];
                version = -1;
            }

            /// <summary>
            /// Counts and indices out of range are dropped before any state changes. A version
            /// change starts a new packet and forgets fragments of the old one. Every fragment but
            /// the last carries exactly 1300 bytes, and the last is preceded by its 16-bit length.
            /// Example: 3 fragments with a last length of 200 give fullSize 2 * 1300 + 200 = 2800.
            /// </summary>
            public void Add(Protocol.GS2C.Message msg, BitPacker packer)
            {
                if (msg.totalFragments <= 0 || msg.totalFragments > received.Length ||
                    msg.fragment < 0 || msg.fragment >= msg.totalFragments)
                {
                    return;
                }
                // Any mismatch resets, so a late fragment of an older version also discards a
                // newer packet in progress.
                if (version != msg.tablesVersion)
                {
                    // clear it's old fragment collector fragments
                    version = msg.tablesVersion;
                    totalFragments = msg.totalFragments;
                    System.Array.Clear(received, 0, received.Length);
                }
                int fragmentSize = 1300;
                // Only the last fragment carries a length prefix, and its length must fit in the
                // 1300-byte slot it is copied into.
                if (msg.fragment == msg.totalFragments - 1)
                {
                    // calculate exact size of specific fragment (each one has full length, except for the last one)
                    fragmentSize = (int)packer.UnpackUInt32(16);
                    if (fragmentSize > 1300)
                    {
                        return;
                    }
                    fullSize = (msg.totalFragments - 1) * 1300 + fragmentSize;
                }
                // A repeated fragment is not copied again, yet its size still adds to
                // incomingCounter, so the byte rates count everything that arrived.
                if (!received[msg.fragment])
                {
                    // copy fragment bytes to big buffer
                    packer.UnpackBlock(buffer, msg.fragment * 1300, fragmentSize);
                    received[msg.fragment] = true;
                }
                // count its size
                incomingCounter += fragmentSize;
            }

            /// <summary>
            /// True once every index below totalFragments has arrived for the current version, with
            /// the whole compressed payload starting at offset 0 of buffer. It stays true until
            /// another version resets the flags, so callers check the version before decompressing.
            /// </summary>
            public bool IsComplete()
            {
                bool isComplete = true;
                for (int i = 0; i < totalFragments; i++)
                {
                    isComplete &= received[i];
                }
                return isComplete;
            }
        }

        // fragments collectors
        protected FragmentCollector stateFragments = new FragmentCollector();
        /// <summary>
        /// One collector per stream so each reassembles its own version; matchFragments is shared
        /// by match-state and match-result messages, so a version change in one resets the other.
        /// </summary>
        protected FragmentCollector profileFragments = new FragmentCollector();
        protected FragmentCollector itemFragments = new FragmentCollector();
        protected FragmentCollector cardFragments = new FragmentCollector();
        protected FragmentCollector physicsFragments = new FragmentCollector();
        protected FragmentCollector matchFragments = new FragmentCollector();
        protected FragmentCollector achievementFragments = new FragmentCollector();

        #endregion

        /// <summary>
        /// Only allocates helpers; tables, histories and processors come later in StartMatch. The
        /// static Log is taken from this monitor, so with several instances the last one
        /// constructed sets it.
        /// </summary>
        protected GameMatchBase(Net net, MatchMonitor monitor)
        {
            this.net = net;
            this.localUserID = net.UserID;
            this.monitor = monitor;
            Log = monitor.Log;

            localInput = new LocalInput();
            tablePacker = new ES.TablePacker();

            // Scratch space for one decompressed payload of up to 1 MB.
            compressionBuffer = new byte[1024 * 1024];

            compressor = new Compressor.RLE0();
            
        }
        
        /// <summary>
        /// Resets times and counters, with -1 meaning nothing received, sent or applied yet. Gives
        /// every history slot its own tables, creates the game state and builds the processor
        /// delegates. It starts the timer and stamps both last-received times, so the timeout clock
        /// begins here.
        /// </summary>
        public void StartMatch()
        {
            totalTickCount = 0;
            totalFrameCount = 0;
            lastHello = 0;
            localClientID = 0;
            localAvatarID = 0;
            localTime = 0;
            // -1 keeps ProcessGameState waiting, because the first state is applied only once
            // lastReceivedTime is above 0.
            lastReceivedTime = -1;
            lastCommandSentTime = -1;
            lastAppliedTime = -1;
            replayDelay = 0;
            observedTime = 0;

            deathTime = 0;
            respawnCount = 0;
            lastConfirmedTime = -1;

            serverCommandLateCount = 0;
            lastInputTime = 0;

            // Slots are structs, so assigning through the index writes the array element itself;
            // each slot owns tables that later diffs are applied into.
            for (int i = 0; i < MaxHistoryCount; ++i)
            {
                history[i].tables = new GameStateTables();
                history[i].profiles = new UserTables();
            }
            // Indexed by localTime & MaxCommandsMask, so a snapshot lasts 64 ticks before its slot
            // is reused.
            avatarStateHistory = new SavedAvatarState[MaxCommandsCount];

            // Each history shares the logger and tablePacker; capacities bound how old a version
            // may be and still serve as a diff base.
            historyMatchStateTables = new HistoryTableSet<MatchStateTables>(32, monitor.Log, tablePacker);
            historyItemTables = new HistoryTableSet<ItemTables>(8, monitor.Log, tablePacker);
            historyCardTables = new HistoryTableSet<CardTables>(8, monitor.Log, tablePacker);
            historyPhyDescTables = new HistoryTableSet<Common.Game.Physics.PhyDescTables>(8, monitor.Log, tablePacker);
            historyProfiles = new HistoryTableSet<UserTables>(16, monitor.Log, tablePacker);
            historyGameStateTables = new HistoryTableSet<GameStateTables>(64, monitor.Log, tablePacker);
            historyAchievementTables = new HistoryTableSet<AchievementTables>(16, monitor.Log, tablePacker);

            comparer = new ES.TableComparer();

            gamestate = new GameState(monitor, comparer, phyBoss.tables,
                new UserTables(), new ItemTables(),new CardTables(), new MatchStateTables(),
                new InputActionTables(), new NavAgentTables(), new AchievementTables(), null);

            // keep locally created entity ids away from the server ones
            gamestate.tables.gameEntity.nextID += 10000000;

            // Only IsFrozen is called on it in this class; a frozen match stops both processor
            // runs and re-prediction.
            gameMode = new GameModeTDM(gamestate, queryExecutor, null);

            gamestate.MakeProcessorProduceCardsActions(queryExecutor);
            
            // These builders capture gamestate's tables and prepared queries, so they must run
            // after GameState is created above.
            MakeFillFullStateProcessor();
            MakeRestoreLocalAvatar();
            MakeCheckLocalCommandsNoMisprediction();
            MakeFixupReceivedCharsheets(queryExecutor);

            // Built last because it captures the live item, card, physics and achievement table
            // sets of the new gamestate.
            MakePumpIncomingQueues();

            net.log = monitor.Log;

            // Both last-received stamps start at the current time so the 15-second timeout counts
            // from the start of the match.
            timer.Start();
            gsLastDataRecievedTime = timer.ElapsedMilliseconds;
            lastDataRecievedTime = timer.ElapsedMilliseconds;
            
            
        }

        /// <summary>
        /// Static and shared by all instances; Kill sets it to null.
        /// </summary>
        public static Common.Debug.ILogger Log { get; private set; }

        /// <summary>
        /// Only clears the shared static logger.
        /// </summary>
        public virtual void Kill()
        {
            Log = null;
        }

        /// <summary>
        /// Called when the first full state is applied and local time starts moving; the base does
        /// nothing.
        /// </summary>
        protected virtual void HideLoadingScreen()
        {
        }

        #region Game State Saving and Restoring

        /// <summary>
        /// Builds a per-tick processor that snapshots the local avatar into avatarStateHistory, so
        /// CheckLocalCommandsNoMisprediction can compare it with the server's state for the same
        /// tick. Nothing is saved without an avatar or in replay mode.
        /// </summary>
        [ProcessorMaker(ProcessorName.SaveLocalAvatar)]
        public Action<GameState> MakeSaveLocalAvatar(ES.QueryExecutor queryExecutor)
        {
            // Starts from the one id placed in helperIdList, joins the avatar's components, then
            // follows currentWeapon.weapon to read that weapon's ChangingWeapon.
            var localQuery = new ES.Query()
                .Join<ES.IdTables>()
                    .Components<ES.EmptyIdComponent>(
                        ts => ts.ids
                    )
                .Join<GameStateTables>()
                    .Components<CharacterState, Hands, KnifeState, Transformation, CurrentWeapon>(
                        ts => ts.characterState,
                        ts => ts.hands,
                        ts => ts.knifeState,
                        ts => ts.transformation,
                        ts => ts.currentWeapon
                    )
                .Join<GameStateTables>(
                    ts => ts.currentWeapon, c => c.weapon)
                    .Components<ChangingWeapon>(
                        ts => ts.changingWeapon
                    )
                .Prepare(queryExecutor);

            // Limited to weapons owned by the local avatar and to the one id placed in
            // helperIdList.
            var ammoQuery = new  ES.Query()
                .Join<ES.IdTables>()
                .Components<ES.EmptyIdComponent>(
                    ts => ts.ids
                )
                .Join<GameStateTables>()
                .Components<Weapon, WeaponAmmo>(
                    ts => ts.weapon,
                    c => c.owner == localAvatarID,
                    ts => ts.weaponAmmo
                )
                .Prepare(queryExecutor);

            
            return gs => {
                // No snapshot is written here; the check later finds a slot whose time or id does
                // not match and treats it as a misprediction.
                if (localAvatarID == 0 || replayMode)
                    return;
                
                // helperIdList is shared scratch with other delegates, so it is cleared and
                // refilled before each query.
                helperIdList.ids.Clear();
                helperIdList.ids.Add(localAvatarID);
                
                // If the avatar lacks any joined component the callback never runs and the
                // snapshot keeps default fields, including currentWeapon 0.
                var avatarState = new SavedAvatarState() {
                    id = localAvatarID,
                    time = localTime
                };

                localQuery.Exec(helperIdList, gs.tables, gs.tables,
                    (ulong tmpId, ref ES.EmptyIdComponent tmp,
                        ulong avatarID, ref CharacterState state, ref Hands hands, ref KnifeState knifeState, ref Transformation trans, ref CurrentWeapon currentWeapon, 
                        ulong weaponID, ref ChangingWeapon changingWeapon) => {
                        avatarState.pos = trans.position;
                        avatarState.currentWeapon = weaponID;
                        avatarState.characterState = state;
                        avatarState.changingWeaponState = changingWeapon.state;
                        avatarState.handsState = hands.state;
                        avatarState.knifeState = knifeState.state;
                    });

                helperIdList.ids.Clear();
                helperIdList.ids.Add(avatarState.currentWeapon);

                ammoQuery.Exec(helperIdList, gs.tables, (ulong tmpId, ref ES.EmptyIdComponent tmp,
                    ulong id,
                    ref Weapon weapon,
                    ref WeaponAmmo ammo) => {
                    avatarState.ammoInClip = ammo.ammoInClip;
                    avatarState.ammoInInventory = ammo.ammoInInventory;
                });

                // The slot stores its own tick, so the check only accepts it when that tick equals
                // the server tick being compared.
                avatarStateHistory[localTime & MaxCommandsMask] = avatarState;
                
            };
        }
        
        #endregion

        #region Restore Local Avatar Query

        /// <summary>
        /// Builds the check that returns true when the server's state for serverTime agrees with
        /// the local snapshot of that tick, so no re-simulation is needed. It returns false when
        /// the slot holds another tick or avatar, the saved weapon has no ammo entry, or any
        /// compared field differs.
        /// </summary>
        private void MakeCheckLocalCommandsNoMisprediction()
        {
            
            // Same join shape as the snapshot query, but reads CharacterController instead of
            // Transformation, so the server's controller position is compared with the saved
            // transform position.
            var localQuery = new ES.Query()
                .Join<ES.IdTables>()
                .Components<ES.EmptyIdComponent>(
                    ts => ts.ids
                )
                .Join<GameStateTables>()
                .Components<CharacterState, Hands, KnifeState, CharacterController, CurrentWeapon>(
                    ts => ts.characterState,
                    ts => ts.hands,
                    ts => ts.knifeState,
                    ts => ts.characterController,
                    ts => ts.currentWeapon
                )
                .Join<GameStateTables>(
                    ts => ts.currentWeapon, c => c.weapon)
                .Components<ChangingWeapon>(
                    ts => ts.changingWeapon
                )
                .Prepare(queryExecutor);

            CheckLocalCommandsNoMisprediction = (int serverTime, GameStateTables tables) => {
                ProfileBegin("CheckLocalCommandsNoMisprediction");
                bool restore = false;
                SavedAvatarState oldAvatar = avatarStateHistory[serverTime & MaxCommandsMask];
                // A slot counts only if it was written for this exact tick and the current avatar
                // id.
                if (oldAvatar.time == serverTime && localAvatarID == oldAvatar.id)
                {
                    // Set before the query, so if the avatar lacks a joined component the callback
                    // never runs and the result stays true.
                    restore = true;
                           
                    helperIdList.ids.Clear();
                    helperIdList.ids.Add(localAvatarID, default(ES.EmptyIdComponent));

                    localQuery.Exec(helperIdList, tables, tables,
                        (ulong tmpId, ref ES.EmptyIdComponent tmp,
                            ulong avatarID, ref CharacterState state, ref Hands hands, ref KnifeState knifeState,
                            ref CharacterController gsCtrl, ref CurrentWeapon currentWeapon,
                            ulong weaponID, ref ChangingWeapon changingWeapon) => {
                            // Position must differ by less than 0.05 (squared length below
                            // 0.0025). Example: an offset of (0.03, 0.04, 0) gives 0.0009 + 0.0016
                            // = 0.0025, not below the limit, so it counts as a misprediction.
                            restore = (gsCtrl.position - oldAvatar.pos).LengthSquared() < 0.0025f;
                            if (!tables.weaponAmmo.Exists(oldAvatar.currentWeapon))
                            {
                                restore = false;
                                return;
                            }

                            // Ammo is read for the weapon held in the snapshot; the weaponID
                            // comparison below catches a weapon switch.
                            WeaponAmmo ammo = tables.weaponAmmo.GetCopy(oldAvatar.currentWeapon);
                            restore = restore && (ammo.ammoInClip == oldAvatar.ammoInClip);
                            restore = restore && (ammo.ammoInInventory == oldAvatar.ammoInInventory);
                            restore = restore && (weaponID == oldAvatar.currentWeapon); 
                            restore = restore && (state.body == oldAvatar.characterState.body); 
                            restore = restore && (state.move == oldAvatar.characterState.move); 
                            restore = restore && (state.aim == oldAvatar.characterState.aim); 
                            restore = restore && (hands.state == oldAvatar.handsState); 
                            restore = restore && (knifeState.state == oldAvatar.knifeState); 
                            restore = restore && (state.ground == oldAvatar.characterState.ground);
                            restore = restore && (changingWeapon.state == oldAvatar.changingWeaponState);
                            // Each differing field is appended to one trace line, so a single
                            // misprediction shows every cause at once.
                            if (!restore)
                            {
                                this.mispredicted = true;
                                string s = ""; 
                                if ((ammo.ammoInClip != oldAvatar.ammoInClip) ||
                                    (ammo.ammoInInventory != oldAvatar.ammoInInventory))
                                {
                                    s += "ammo " + ammo.ammoInClip + "/" + ammo.ammoInInventory + " != " + oldAvatar.ammoInClip + "/" + oldAvatar.ammoInInventory + "\n";
                                }
                                if (weaponID != oldAvatar.currentWeapon)
                                {
                                    s += "currentWeapon " + weaponID + " != " + oldAvatar.currentWeapon + "\n";
                                }
                                if (state.body != oldAvatar.characterState.body) 
                                {
                                    s += "state.body " + state.body + " != " + oldAvatar.characterState.body + "\n"; 
                                }
                                if (state.move != oldAvatar.characterState.move) 
                                {
                                    s += "state.move " + state.move + " != " + oldAvatar.characterState.move + "\n"; 
                                }
                                if (state.aim != oldAvatar.characterState.aim)
                                {
                                    s += "state.aim " + state.aim + " != " + oldAvatar.characterState.aim + "\n";
                                }
                                if (state.ground != oldAvatar.characterState.ground)
                                {
                                    s += "state.ground " + state.ground + " != " + oldAvatar.characterState.ground + "\n";
                                }
                                if (hands.state != oldAvatar.handsState)
                                {
                                    s += "hands " + hands.state + " != " + oldAvatar.handsState + "\n";
                                } 
                                if (knifeState.state != oldAvatar.knifeState)
                                {
                                    s += "knifeState " + knifeState.state + " != " + oldAvatar.knifeState + "\n";
                                }
                                if (changingWeapon.state != oldAvatar.changingWeaponState)
                                {
                                    s += "changingWeaponState " + changingWeapon.state + " != " + oldAvatar.changingWeaponState + "\n";
                                }
                                gamestate.Log.Trace(LogTag.Misprediction, "avatar serverTime=" + serverTime + "\nlocalTime=" + localTime + "\n" + s + "pos=" + gsCtrl.position + " saved=" + oldAvatar.pos + " err=" + (gsCtrl.position - oldAvatar.pos).Length() + localAvatarID);
                            }
                        });

                }
                ProfileEnd();
                return restore;
            };
        }

        #endregion

        /// <summary>
        /// Copies the component only when src has it; when src lacks it, dst keeps whatever it had,
        /// so nothing is removed.
        /// </summary>
        private void CloneLocalComponent<T>(ulong localID, ES.Table<T> collectionDst, ES.Table<T> collectionSrc) where T: ES.IComponent, new()
        {
            T component = new T();
            if (collectionSrc.TryGetCopy (localID, ref component))
            {
                collectionDst.AddReplace (localID, ref component);
            }
        }

        #region Restore Local Avatar

        /// <summary>
        /// Builds the step that runs after server state replaces the live tables: it puts back the
        /// local avatar's predicted components, its owned weapons' state, its cards in use and its
        /// own shot and hit effects from the copy taken just before, so the player sees its own
        /// prediction while other entities follow the server.
        /// </summary>
        private void MakeRestoreLocalAvatar()
        {
            // The filter lambdas read localAvatarID whenever they are evaluated, so these queries
            // follow avatar changes without being rebuilt.
            var weaponQuery = new ES.Query()
                .Join<GameStateTables>()
                .Components<Weapon>(
                    ts => ts.weapon,
                    c => c.owner == localAvatarID)
                .Prepare(queryExecutor);

            var shotQuery = new ES.Query()
                .Join<GameStateTables>()
                .Components<WeaponShotEffect>(
                    ts => ts.weaponShotEffect,
                    c => c.shooter == localAvatarID
                )
                .Prepare(queryExecutor);
            
            var hitQuery = new ES.Query()
                .Join<GameStateTables>()
                .Components<WeaponHitEffect>(
                    ts => ts.weaponHitEffect,
                    c => c.shooter == localAvatarID
                )
                .Prepare(queryExecutor);
            
            RestoreLocalAvatar = (GameStateTables savedGS) => {
                // With no such avatar in the saved tables, for example just after a respawn, the
                // server's values are kept.
                if (!savedGS.avatar.Exists(localAvatarID))
                    return;

                // Movement, stamina, cooldowns, aim, hands, knife and recoil components are each
                // copied only where the saved tables have them.
                CloneLocalComponent (localAvatarID, gamestate.tables.transformation, savedGS.transformation);
                CloneLocalComponent (localAvatarID, gamestate.tables.characterController, savedGS.characterController);
                CloneLocalComponent (localAvatarID, gamestate.tables.bodyVelocity, savedGS.bodyVelocity);
                CloneLocalComponent (localAvatarID, gamestate.tables.endurance, savedGS.endurance);
                CloneLocalComponent (localAvatarID, gamestate.tables.jumpCooldown, savedGS.jumpCooldown);
                CloneLocalComponent (localAvatarID, gamestate.tables.shootCooldown, savedGS.shootCooldown);
                CloneLocalComponent (localAvatarID, gamestate.tables.aiming, savedGS.aiming);
                CloneLocalComponent (localAvatarID, gamestate.tables.look, savedGS.look);
                CloneLocalComponent (localAvatarID, gamestate.tables.hands, savedGS.hands);
                CloneLocalComponent (localAvatarID, gamestate.tables.knifeState, savedGS.knifeState);
                CloneLocalComponent (localAvatarID, gamestate.tables.currentWeapon, savedGS.currentWeapon);
                CloneLocalComponent (localAvatarID, gamestate.tables.barrelDirection, savedGS.barrelDirection);
                CloneLocalComponent (localAvatarID, gamestate.tables.spreadState, savedGS.spreadState);
                CloneLocalComponent (localAvatarID, gamestate.tables.viewKickState, savedGS.viewKickState);
                CloneLocalComponent (localAvatarID, gamestate.tables.gunKickState, savedGS.gunKickState);

                // Covers only weapons owned by the current avatar id in the saved tables.
                weaponQuery.Exec(savedGS,
                    (ulong weaponID, ref Weapon weapon) => {
                        CloneLocalComponent (weaponID, gamestate.tables.weapon, savedGS.weapon);
                        CloneLocalComponent (weaponID, gamestate.tables.weaponTrigger, savedGS.weaponTrigger);
                        CloneLocalComponent (weaponID, gamestate.tables.reloading, savedGS.reloading);
                        CloneLocalComponent (weaponID, gamestate.tables.weaponAmmo, savedGS.weaponAmmo);
                        CloneLocalComponent(weaponID, gamestate.tables.changingWeapon, savedGS.changingWeapon);
                    });

                CloneLocalComponent(localAvatarID, gamestate.tables.characterSheetParams, savedGS.characterSheetParams);
                CloneLocalComponent(localAvatarID, gamestate.tables.characterState, savedGS.characterState);
                CloneLocalComponent(localAvatarID, gamestate.tables.characterStateCards, savedGS.characterStateCards);

                {ulong cardID = savedGS.currentWeaponCard.GetCopy(localAvatarID).weaponCardInUse;
                // The weapon card and move card in use are looked up in the saved tables, and
                // their cardsToUse entries are copied.
                CloneLocalComponent (cardID, gamestate.tables.cardsToUse, savedGS.cardsToUse);}
                {ulong cardID = savedGS.characterStateCards.GetCopy(localAvatarID).moveCardInUse;
                    CloneLocalComponent (cardID, gamestate.tables.cardsToUse, savedGS.cardsToUse);}
                    
                // remove and readd from other place in array
                // (generic AddReplace does not do it and does not fire an event)
                gamestate.tables.weaponShotEffect.RemoveAll(x => x.shooter == localAvatarID);
                gamestate.tables.weaponHitEffect.RemoveAll(x => x.shooter == localAvatarID);
                
                // The saved shot and hit effects of the local shooter replace the server's, so the
                // player's own effects stay on the predicted timeline.
                shotQuery.Exec(savedGS, (ulong weaponID, ref WeaponShotEffect shotComp) => {
                    gamestate.tables.weaponShotEffect.AddReplace(weaponID, ref shotComp);
                });
                
                hitQuery.Exec(savedGS, (ulong weaponID, ref WeaponHitEffect shotComp) => {
                    gamestate.tables.weaponHitEffect.AddReplace(weaponID, ref shotComp);
                });

                // Unlike the effect tables, the shot table is not filtered by shooter.
                gamestate.tables.shot.Copy(savedGS.shot);
            };
        }
        #endregion

        /// <summary>
        /// Reads the ring slot for time without checking its stored tick; callers pass a tick they
        /// have found in the ring or the newest received one.
        /// </summary>
        private void RestoreServerHits(int time)
        {
            gamestate.tables.hitIndicator.Copy(history[time & MaxHistoryMask].tables.hitIndicator);
            gamestate.tables.damageMarker.Copy(history[time & MaxHistoryMask].tables.damageMarker);
        }
        
        public GameState gamestate;

        protected GameModeTDM gameMode;
        protected Common.Game.Physics.PhyBoss phyBoss;
        public Common.Game.Physics.PhyBepuScene phyScene;
        /// <summary>
        /// Ring of received server states indexed by tick &amp; MaxHistoryMask; a slot is valid for
        /// tick t only while its time equals t.
        /// </summary>
        protected History[] history;
        /// <summary>
        /// Highest running total of late commands reported by the server; RecvFullStates compares
        /// each new total against it to count fresh losses.
        /// </summary>
        protected int serverCommandLateCount;

        /// <summary>
        /// Built once in StartMatch by the Make* methods and holding their prepared queries.
        /// </summary>
        private Func<int, GameStateTables, bool> CheckLocalCommandsNoMisprediction;
        private Action<GameStateTables> RestoreLocalAvatar;
        private Action<GameStateTables, CardTables, UserTables> fixupRecievedCharSheets;
        private Action<GameStateTables> fillFullStateComponents;

        #region Fixup Received CharSheets
        /// <summary>
        /// Completes received tables: each character gets the base parameters of its base sheet
        /// from the card tables, then the card, sheet and ammo processors are run on the received
        /// tables instead of the live ones.
        /// </summary>
        private void MakeFixupReceivedCharsheets(ES.QueryExecutor queryExecutor)
        {
            // Joins each CharacterSheet to the CardTables entry it names as baseCharacterSheet to
            // read that entry's parameters.
            var query = new ES.Query() 
                .Join<GameStateTables>()
                .Components<CharacterSheet>(
                    ts => ts.characterSheet)
                .Join<CardTables>(
                    ts => ts.characterSheet, c => c.baseCharacterSheet)
                .Components<CharacterSheetParams>(
                    ts => ts.baseCharacterSheetParams)
                .Prepare(queryExecutor);

            fixupRecievedCharSheets = (GameStateTables tables, CardTables cards, UserTables profiles) => {
                query.Exec(tables, cards, (ulong charID, ref CharacterSheet charSheet,
                    ulong baseCharSheetID, ref CharacterSheetParams baseCharacterSheetParams) => {
                    tables.characterSheetParams.AddReplace(charID, ref baseCharacterSheetParams);
                });
                // The processors work on gamestate.tables and gamestate.profiles, so the received
                // set is swapped in for the run and the live set put back afterwards.
                var gstables = gamestate.tables;
                var gsuserprofiles = gamestate.profiles;
                gamestate.tables = tables;
                gamestate.profiles = profiles;
                // the weapons' mega cards are forged before the sheets that use them are computed
                processors.actions[(int)ProcessorName.UpdateLocalMegaCards](gamestate);
                processors.actions[(int)ProcessorName.AllWeaponUpgrades](gamestate);
                processors.actions[(int)ProcessorName.UpdateMegaCards](gamestate);
                processors.actions[(int)ProcessorName.ComputeCharacterSheet](gamestate);
                processors.actions[(int)ProcessorName.UpdateReloadingMaxAmmo](gamestate);
                processors.actions[(int)ProcessorName.AllWeaponUpgrades](gamestate);
                processors.actions[(int)ProcessorName.UpdateMegaCards](gamestate);
                gamestate.tables = gstables;
                gamestate.profiles = gsuserprofiles;
            };
        }

        #endregion
        
        #region Full State insertion

        /// <summary>
        /// Indexed by ProcessorName; Tick runs the whole list, while single entries such as EndTick
        /// are also called on their own.
        /// </summary>
        protected Processors<GameState> processors;

        /// <summary>
        /// Builds the step that adds client-side components to a received state. Remote avatars get
        /// controller, card and stamina components; the local avatar gets fresh RNG, spread and
        /// kick states with identity rotations. Look directions and transform rotations are rebuilt
        /// from their stored angles.
        /// </summary>
        private void MakeFillFullStateProcessor()
        {
            var queryCharacter = new ES.Query()
                .Join<GameStateTables>()
                .Components<Avatar, CharacterControllerDesc, Look>(
                    ts => ts.avatar, ts => ts.characterControllerDesc, ts => ts.look)
                .Prepare(queryExecutor);

            var queryTransform = new ES.Query()
                .Join<GameStateTables>()
                .Components<Transformation>(
                    ts => ts.transformation)
                .Prepare(queryExecutor);
            
            fillFullStateComponents = (GameStateTables tables) => {
                queryCharacter.Exec(tables, (ulong charId, ref Avatar avatar, ref CharacterControllerDesc desc, ref Look look) => {
                    // In replay mode every avatar, the followed one included, is treated as
                    // remote.
                    if (replayMode || charId != localAvatarID)
                    {
                        tables.currentWeaponCard.AddReplace(charId);
                        tables.characterController.AddReplace(charId);
                        tables.characterStateCards.AddReplace(charId);
                        tables.endurance.AddReplace(charId);
                    } else
                    {
                        tables.rngState.AddReplace(charId);
                        tables.spreadState.AddReplace(charId, new SpreadState() {rotation = BEPUutilities.Quaternion.Identity});
                        tables.viewKickState.AddReplace(charId, new ViewKickState(){rotation = BEPUutilities.Quaternion.Identity});
                        tables.gunKickState.AddReplace(charId, new GunKickState(){rotation = BEPUutilities.Quaternion.Identity});
                    }
                    tables.barrelDirection.AddReplace(charId);
                    // The direction uses pitch and yaw with zero roll; the transform query below
                    // gives each entity a yaw-only rotation from rotationAngle.
                    look.dir = Quaternion.FromEuler(new Vector3(look.pitch, look.yaw, 0));
                });
                queryTransform.Exec(tables, (ulong charId, ref Transformation transform) => {
                    transform.rotation = Quaternion.FromEuler(new Vector3(0, transform.rotationAngle, 0));
                });
            };
        }
        #endregion
        
        #region Accepting gamestate decompression
        
        /// <summary>
        /// Holds the live tables copied just before ApplyFullState overwrites them, the source
        /// RestoreLocalAvatar reads from; in replay mode it is reused for an interpolated view of
        /// the followed avatar.
        /// </summary>
        private GameStateTables tmpGSTables = new GameStateTables();
        /// <summary>
        /// Scratch slot for interpolated or held states in AdvanceOneTick; its time of -1 never
        /// matches a real tick.
        /// </summary>
        private History tmpHistory = new History() {
            time = -1,
            tables = new GameStateTables(),
            profiles = new UserTables()
        };
        
        /// <summary>
        /// The input starts with a 16-bit original length followed by RLE0 data, so one payload is
        /// at most 65535 bytes, well inside the 1 MB buffer.
        /// </summary>
        protected void Decompress(byte[] compressed, byte[] decompressed)
        {
            BitPacker packer = new BitPacker(compressed);
            int originalLength = (int)packer.UnpackUInt32(16);
            compressor.Decompress(decompressed, originalLength, packer);
        }

        /// <summary>
        /// Handles buffered packets of one channel until its queue is empty. Each header refreshes
        /// the server's sent and received totals, the handler keeps reading its payload from the
        /// same packer, and the buffer is popped only after the handler returns.
        /// </summary>
        private void PumpIncoming<P>(NetBufferPoolStack stack, Action<P, BitPacker> f) where P : Protocol.GS2C.Message, new()
        {
            while (stack.Count > 0)
            {
                BitPacker packer = new BitPacker(stack.Peek());
                P msg = Protocol.GS2C.Unpack<P>(packer);
                // Counted before the handler runs, so dropped or stale messages still count as
                // received for loss estimates.
                packetsReceivedFromServer++;
                packetsSentByServer = msg.packetsSent;
                packetsReceivedByServer = msg.packetsReceived;
                f(msg, packer);
                // Popped after handling, so the buffer stays in place while the handler reads from
                // it.
                stack.Pop();
            }
        }

        /// <summary>
        /// Reassembles full-state fragments. Once a state is complete it is decompressed, checked,
        /// and diff-applied onto its acknowledged base into the ring slot for its tick. It is then
        /// completed, fed into the network statistics, and accepted if it is newer than every
        /// earlier one.
        /// </summary>
        private void RecvFullStates()
        {
            PumpIncoming<Protocol.GS2C.FullState>(net.incoming[5], (fs, packer) => {
                ProfileBegin("PumpIncomingFullState"); 
                
                lastDataRecievedTime = timer.ElapsedMilliseconds;
                gsLastDataRecievedTime = timer.ElapsedMilliseconds;
                
                // Refreshes both timestamps even for partial or rejected states, so any
                // game-stream traffic keeps the timeout away.
                stateFragments.Add(fs, packer);
                if (stateFragments.IsComplete())
                {
                    ProfileBegin("decompress");
                    Decompress(stateFragments.buffer, compressionBuffer);
                    ProfileEnd();

                    // lateCommandsCount is a running total, so only its increase counts. Example:
                    // stored 5, new 8 gives 3 lost commands; a smaller total adds 0 and leaves the
                    // stored maximum alone.
                    int gsLastLateCount = Math.Max(0, fs.lateCommandsCount - serverCommandLateCount);
                    serverCommandLateCount = Math.Max(fs.lateCommandsCount, serverCommandLateCount);
                    serverCommandLoss += gsLastLateCount;

                    if (gsLastLateCount > 0)
                    {
                        gamestate.Log.Warning(LogTag.Prediction, "Server lost " + gsLastLateCount + " commands. gsLeadTime=" + netLeadTime + 
                                                                 " recv.time=" + fs.gameTime);
                    }

                    // Dropped if 64 or more ticks older than the newest state, since its slot now
                    // belongs to a newer tick, or if that tick is already stored.
                    if (lastReceivedTime - fs.gameTime >= MaxHistoryCount || history[fs.gameTime & MaxHistoryMask].time == fs.gameTime)
                    {
                        ProfileEnd();
                        return;
                    }
                    // A nonnegative ackVersion names the base the diff was made against; without
                    // that base locally the diff cannot be applied.
                    if (fs.ackVersion > -1 && !historyGameStateTables.Exists(fs.ackVersion))
                    {
                        gamestate.Log.Warning(LogTag.Prediction, "decline history version: " + fs.tablesVersion + " ack: " + fs.ackVersion + " | local: " + lastReceivedTime);
                        ProfileEnd();
                        return;
                    }

                    // The profiles version the state was packed against must already be held,
                    // because table columns are unpacked against those profiles.
                    var pfs = historyProfiles.Get(fs.profilesVersion);
                    if (pfs == null)
                    {
                        gamestate.Log.Warning(LogTag.Prediction, "GameState version=" + fs.tablesVersion + " requires missing profiles version=" + fs.profilesVersion);
                        ProfileEnd();
                        return;
                    }
                    // Points column unpacking at the profiles this state was made with, which may
                    // be older than the live ones.
                    tablePacker.columnPatcher.users = pfs;
                    
                    ProfileBegin("ApplyDiff");
                    BitPacker diffPacker = new BitPacker(compressionBuffer);
                    // The diff is applied straight into the ring slot's tables; on failure the
                    // slot's time is not set to this tick.
                    GameStateTables h = history[fs.gameTime & MaxHistoryMask].tables;
                    if (!historyGameStateTables.ApplyDiff(fs.ackVersion, diffPacker, h))
                    {
                        ProfileEnd();
                        ProfileEnd();
                        return;
                    }
                    
                    // From here the slot counts as valid for this tick; profiles are stored with
                    // it so applying it later restores matching profiles.
                    history[fs.gameTime & MaxHistoryMask].time = fs.gameTime;
                    history[fs.gameTime & MaxHistoryMask].profiles = pfs;
                    // The tick is written into the tables under entity id 1, so the tables carry
                    // their own time when copied into the live state.
                    h.gameTime.AddReplace(1, new GameTime(){time = fs.gameTime});
                    h.Version = fs.tablesVersion;
                    // Only states newer than the newest so far become diff bases; late
                    // out-of-order states still fill their slot for interpolation.
                    if (fs.gameTime > lastReceivedTime)
                    {
                        ProfileBegin("push record");
                        historyGameStateTables.PushRecordCopy(h);
                        ProfileEnd();
                    }

                    // Both steps change the slot's tables, so later copies of the slot already
                    // carry the completed components.
                    fixupRecievedCharSheets(h, gamestate.cards, pfs);
                    fillFullStateComponents(h);
                    ProfileEnd();

                    if (fs.gameTime > lastReceivedTime && fs.lastAcceptedCommandTime != 0)
                    {
                        // Samples wait until more than 10 qualifying states have arrived.
                        netServerReceivedPacketCount++;
                        if (netServerReceivedPacketCount > netStatisticsStartFill)
                        {
                            // Stored by packet count modulo 64; the value is how many ticks of
                            // commands the server held beyond this state. Example: accepted
                            // command 512, state 510 gives 2, the target.
                            netServerBufferedCommands[netServerReceivedPacketCount % netStatisticsBufferSize] =
                                (fs.lastAcceptedCommandTime - fs.gameTime);
                            queuedNetServerStateTime = fs.gameTime;
                            queuedNetServerReceivedPacketCount++;
                        }
                    }
                    
                    // Only the newest state can trigger re-prediction; older ones just fill
                    // history.
                    if (fs.gameTime > lastReceivedTime)
                    {
                        ProfileBegin("AcceptFullState");
                        lastReceivedTime = fs.gameTime;
                        AcceptFullState(ref history[fs.gameTime & MaxHistoryMask]);
                        ProfileEnd();
                    }
                    // Kept as the highest accepted command tick, so out-of-order states never
                    // lower it.
                    if (fs.lastAcceptedCommandTime > this.lastConfirmedTime)
                        this.lastConfirmedTime = fs.lastAcceptedCommandTime;
                    
                    ApplyDebugPause(fs);
                    ProfileEnd();
                }
                else
                {
                    ProfileEnd();
                }
            });
        }
        #endregion

        /// <summary>
        /// Moves queued samples into the prediction and apply-delay rings and, each time the ring
        /// index reaches a multiple of 12, steers lead time, lerp time and the server clock
        /// estimate toward their targets.
        /// </summary>
        private void ProcessNetStats()
        {
            ProfileBegin("net stats");
            // all commands we sent are delivered on time
            for (int i = 0; i < queuedNetServerReceivedPacketCount; i++)
            {
                // The index advances once per queued sample, so adjustments happen every 12
                // samples rather than every 12 frames.
                netServerReceivedPacketIndex = (netServerReceivedPacketIndex + 1) % netStatisticsBufferSize;
                
                // compute server prediction delta
                netServerPredicionTimeDelta[netServerReceivedPacketIndex] = queuedNetServerStateTime - netServerTime;
                // compute server stream apply delay deltas
                netServerApplyDelayTime[netServerReceivedPacketIndex] = lastReceivedTime - (netServerTime - netLerpTime);

                // Both flags are recomputed from scratch at each adjustment.
                if (netServerReceivedPacketIndex % netStatisticsChangeInterval == 0)
                {
                    ProfileBegin("net stats apply");
                    
                    // packet loss is not a loss, it's packet crawling sometimes
                    isPacketLoss = false;
                    isHighPing = false;

                    // find maximum amount of commands that was late to the server
                    int maxLate = Int32.MaxValue;
                    for (int j = 0; j < netStatisticsBufferSize; j++)
                    {
                        maxLate = Math.Min(maxLate, netServerBufferedCommands[j]);
                    }

                    // adjust lead
                    int newLead = 0;
                    // The smallest buffered count is steered toward 2, capped at 5 per step.
                    // Example: smallest 0 gives +2 lead; smallest 9 gives 9 - 2 = 7, capped to -5.
                    if (maxLate < netConstraintsServerCommandsBufferThreshold)
                    {
                        newLead = Math.Min(netConstraintsServerCommandsBufferThreshold - maxLate, netConstraintsMaxLeadTimeCorrectionSpeed);
                    }
                    else
                    if (maxLate > netConstraintsServerCommandsBufferThreshold)
                    {
                        newLead = -Math.Min(maxLate - netConstraintsServerCommandsBufferThreshold, netConstraintsMaxLeadTimeCorrectionSpeed);
                    }

                    if (newLead != 0)
                    {
                        int netLeadTime2 = netLeadTime + newLead;
                        // A negative buffered count means a command reached the server after its
                        // tick had been simulated.
                        isPacketLoss = isPacketLoss || maxLate < 0;
                        // High ping is judged on the unclamped lead, before the 3 to 40 clamp
                        // below.
                        isHighPing = isHighPing || netLeadTime2 >= 40;
                        netLeadTime2 = Math.Max(netLeadTime2, netConstraintsMinLeadTime);
                        netLeadTime2 = Math.Min(netLeadTime2, 40);
                        // When the lead really changes, every stored sample is shifted by the same
                        // amount, so past samples match the new lead and the same error is not
                        // corrected again at the next step.
                        if (netLeadTime != netLeadTime2)
                        {
                            // slide all lines out a bit
                            for (int j = 0; j < netStatisticsBufferSize; j++) {
                                netServerBufferedCommands[j] += newLead;
                            }
                        }
                        netLeadTime = netLeadTime2;
                    }

                    // fix the receiving statistics    
                    int minLateApp = Int32.MaxValue;
                    for (int j = 0; j < netStatisticsBufferSize; j++)
                    {
                        minLateApp = Math.Min(minLateApp, netServerApplyDelayTime[j]);
                    }
                    int newApp = 0;
                    // The smallest apply delay is steered toward 0, one tick per step: below 0 the
                    // display falls further behind, above 0 it moves closer.
                    if (minLateApp < netConstraintsServerApplyDelayThreshold)
                        newApp = 1;
                    else 
                    if (minLateApp > netConstraintsServerApplyDelayThreshold)
                        newApp = -1;

                    if (newApp != 0)
                    {
                        int netLerpTime2 = netLerpTime + newApp;
                        // Loss is flagged only when the newest state arrived more than one tick
                        // after it was due for display.
                        isPacketLoss = isPacketLoss || minLateApp < netConstraintsServerApplyDelayThreshold - 1;
                        isHighPing = isHighPing || netLerpTime2 >= netConstraintsMaxLerpTime;
                        netLerpTime2 = Math.Max(netLerpTime2, netConstraintsMinLerpTime);
                        netLerpTime2 = Math.Min(netLerpTime2, netConstraintsMaxLerpTime);
                        if (netLerpTime != netLerpTime2)
                        {
                            // slide all lines out a bit
                            for (int j = 0; j < netStatisticsBufferSize; j++) 
                            {
                                netServerApplyDelayTime[j] += newApp;
                            }
                        }
                        
                        netLerpTime = netLerpTime2;
                    }
                    
                    // fix prediction offset
                    float predictionDelta = 0;
                    for (int j = 0; j < netStatisticsBufferSize; j++)
                        predictionDelta += netServerPredicionTimeDelta[j];
                    // Divides by all 64 slots whether or not they have been filled.
                    predictionDelta /= netStatisticsBufferSize;

                    int predictionShift = 0;
                    
                    // A mean within [-1, 1] causes no shift; otherwise it is rounded half away
                    // from zero. Example: 2.6 gives (int)3.1 = 3, and -1.4 gives (int)-1.9 = -1.
                    if (predictionDelta < -1.0f)
                    {
                        predictionShift = (int)(predictionDelta - 0.5f);
                    } 
                    else if (predictionDelta > 1.0f)
                    {
                        predictionShift = (int)(predictionDelta + 0.5f);
                    }

                    podkrutka = predictionShift;
                    if (predictionShift != 0)
                    {
                        // The stored deltas are reduced by the same shift so the correction is not
                        // applied twice.
                        netServerTime += predictionShift;
                        for (int j = 0; j < netStatisticsBufferSize; j++) 
                            netServerPredicionTimeDelta[j] -= predictionShift;
                    }

                    ProfileEnd();
                }

                
                serverFutureCommandsMinFrame = Math.Min(netServerBufferedCommands[i], serverFutureCommandsMinFrame);
                serverFutureCommandsMaxFrame = Math.Max(netServerBufferedCommands[i], serverFutureCommandsMaxFrame);
            }

            // All queued samples are consumed, so the next Update starts counting afresh.
            queuedNetServerReceivedPacketCount = 0;

            ProfileEnd();
        }

        #region Accepting profiles

        /// <summary>
        /// Acks even known versions so the server learns the profiles arrived; a version already
        /// held is skipped. A successful diff becomes both the newest diff base and the live
        /// profiles.
        /// </summary>
        private void RecvProfiles(Protocol.GS2C.Profiles p, BitPacker packer)
        {
            // send ack that profile is received
            sendAck = true;
            if (historyProfiles.Exists(p.tablesVersion)) return;

            profileFragments.Add(p, packer);
            lastDataRecievedTime = timer.ElapsedMilliseconds;
            if (profileFragments.IsComplete()) {
                Decompress(profileFragments.buffer, compressionBuffer);
                // A new object per version, because the history and the ring slots keep references
                // to earlier profile versions.
                var decompressed = new UserTables();
                if (historyProfiles.ApplyDiff(p.ackVersion, new BitPacker(compressionBuffer), decompressed)) {
                    decompressed.Version = p.tablesVersion;
                    historyProfiles.PushRecordCopy(decompressed);
                    
                    gamestate.profiles = decompressed;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds a receiver for one table-set stream. Versions not newer than the live set are
        /// ignored, fragments are reassembled, and the diff is applied in place onto the live set.
        /// A copy is then recorded as the next base and f is called with the updated set.
        /// </summary>
        private System.Action<M, BitPacker> MakeRecvTableSet<M, T>(T ts, HistoryTableSet<T> history, FragmentCollector fragmentCollector, System.Action<T> f)
            where M : Protocol.GS2C.Message
            where T : ES.TableSet<T>, new()
        {
            return (m, packer) => {
                sendAck = true;
                // The ack is raised before the stale check, so repeats of an old version are still
                // acknowledged.
                if (ts.Version >= m.tablesVersion) return;

                lastDataRecievedTime = timer.ElapsedMilliseconds;
                fragmentCollector.Add(m, packer);
                if (fragmentCollector.IsComplete())
                {
                    Decompress(fragmentCollector.buffer, compressionBuffer);
                    // Applied into the live set directly, unlike full states, which go into a ring
                    // slot.
                    if (history.ApplyDiff(m.ackVersion, new BitPacker(compressionBuffer), ts))
                    {
                        ts.Version = m.tablesVersion;
                        history.PushRecordCopy(ts);
                        // f runs only after the version and the history copy are updated, so it
                        // sees the finished set.
                        f(ts);
                    }
                }
            };
        }

        #region Accepting physics

        private System.Action PumpIncomingQueues;
        
        /// <summary>
        /// Logs only when the server's flag changes, not on every state.
        /// </summary>
        private void ApplyDebugPause(Protocol.GS2C.FullState fullState)
        {
            if (fullState.debugPause != debugPause)
            {
                debugPause = fullState.debugPause;
                if (debugPause)
                {
                    Log.Log(LogTag.Game, "paused by server");
                } else
                {
                    Log.Log(LogTag.Game, "unpaused by server");
                }
            }
        }
        
        #endregion
        
        // decide how and in what stream arrows to arriving data
        private void MakePumpIncomingQueues()
        {
            // The live table sets are captured now; if gamestate later received new set objects,
            // these receivers would keep updating the old ones. Each physics update also calls
            // phyBoss.InitCommonData with the set.
            var recvPhysics = MakeRecvTableSet<Protocol.GS2C.PhysicsDesc, Common.Game.Physics.PhyDescTables>(gamestate.phyDescTables, historyPhyDescTables, physicsFragments, phyBoss.InitCommonData);

            var recvAchievements = MakeRecvTableSet<Protocol.GS2C.PendingAchievements, AchievementTables>(gamestate.pendingAchievements, historyAchievementTables, achievementFragments, (ts) => {});
            
            var recvItems = MakeRecvTableSet<Protocol.GS2C.Items, ItemTables>(gamestate.items, historyItemTables, itemFragments, (ts) => {
                // Later diffs whose columns refer to items are unpacked against this newest set.
                tablePacker.columnPatcher.items = ts;
            });
            
            var recvCards = MakeRecvTableSet<Protocol.GS2C.Cards, CardTables>(gamestate.cards, historyCardTables, cardFragments, (ts) => {
                tablePacker.columnPatcher.cards = ts;
                // Card actions are rebuilt from the new cards right after they arrive.
                gamestate.ProduceCardsActions();
            });
            
            // Profiles are pumped first, and Update handles full states only after all of these,
            // so a state needing a just-arrived profile version finds it.
            PumpIncomingQueues = () => {
                ProfileBegin("Pump");
                PumpIncoming<Protocol.GS2C.Profiles>(net.incoming[7], RecvProfiles);
                PumpIncoming<Protocol.GS2C.PhysicsDesc>(net.incoming[6], recvPhysics);
                PumpIncoming<Protocol.GS2C.Items>(net.incoming[8], recvItems);
                PumpIncoming<Protocol.GS2C.Cards>(net.incoming[9], recvCards);
                PumpIncoming<Protocol.GS2C.MatchState>(net.incoming[10], RecvMatchState);
                PumpIncoming<Protocol.GS2C.MatchResult>(net.incoming[11], RecvMatchResult);
                // Channel 1 reports a missing match; its handler acts only before prediction has
                // started.
                PumpIncoming<Protocol.GS2C.MatchDoesNotExist>(net.incoming[1], RecvMatchDoesNotExist);
                PumpIncoming<Protocol.GS2C.PendingAchievements>(net.incoming[12], recvAchievements);
                PumpIncoming<Protocol.GS2C.PerfReport>(net.incoming[13], RecvPerfReport);
                ProfileEnd();
            };
        }
        
        #region Processing received matchstate

        /// <summary>
        /// Before any tick is predicted (localTime 0) each match-state message raises an ack; later
        /// ones do not.
        /// </summary>
        private void RecvMatchState(Protocol.GS2C.MatchState m, BitPacker packer)
        {
            sendAck |= localTime == 0;
            // Versions not newer than the live match state are ignored.
            if (gamestate.matchState.Version >= m.tablesVersion) return;

            // Unlike full states, the receive time is stamped only after the version check passes.
            matchFragments.Add(m, packer);
            
            lastDataRecievedTime = timer.ElapsedMilliseconds;
            if (matchFragments.IsComplete())
            {
                Decompress(matchFragments.buffer, compressionBuffer);
                if (historyMatchStateTables.ApplyDiff(m.ackVersion, new BitPacker(compressionBuffer), gamestate.matchState))
                {
                    gamestate.matchState.Version = m.tablesVersion;
                    historyMatchStateTables.PushRecordCopy(gamestate.matchState);
                }   
            }
        }
        #endregion

        #region Accept MatchResult

        public bool matchResultRecieved = false;
        public GameStateTables matchResultGameStateTables;

        /// <summary>
        /// A match result is a full, non-diff unpack of the match state followed by the possession
        /// health table. Without any full state received yet, the match is treated as missing.
        /// After one result is accepted, later messages still refresh both timeouts and the ack but
        /// change nothing else.
        /// </summary>
        private void RecvMatchResult(Protocol.GS2C.MatchResult m, BitPacker packer)
        {
            lastDataRecievedTime = timer.ElapsedMilliseconds;
            gsLastDataRecievedTime = timer.ElapsedMilliseconds;
            sendAck = true;
            
            if (matchResultRecieved) return;
            // Shares matchFragments with match-state messages, so a differing version from either
            // stream resets it.
            matchFragments.Add(m, packer);

            if (matchFragments.IsComplete()) {
                if (lastReceivedTime > 0)
                {
                    Decompress(matchFragments.buffer, compressionBuffer);
                    BitPacker bp2 = new BitPacker(compressionBuffer);

                    // Unpacked whole over the live match state, with no history record or version
                    // update.
                    ES.TableSetPacker.UnpackFull(gamestate.matchState, bp2);
                    possessionHealthUpdate.Clear();
                    ES.TablePacker.UnpackFull(possessionHealthUpdate, bp2);

                    // keep handling data for scoreboard drawing after death
                    matchResultRecieved = true;
                } else
                {
                    OnMatchDoesNotExist();
                }
            }
        }
        

        #endregion

        protected abstract void UpdatePhysics();
        protected abstract void SetLocalController();
        protected abstract void SetControllers();

        /// <summary>
        /// True while following another avatar after death: Tick skips the processors, and
        /// ApplyFullState points localAvatarID at deathSource.
        /// </summary>
        public bool replayMode = false;
        public ulong localUserID = 0;
        public ulong localClientID = 0;
        public ulong localAvatarID = 0;
        public int localTime = 0;
        /// <summary>
        /// In replay mode AdvanceOneTick shows the state replayDelay ticks behind localTime instead
        /// of netLerpTime behind the server clock.
        /// </summary>
        protected int replayDelay = 0;
        /// <summary>
        /// Set by Tick to the state's own time before localTime is substituted.
        /// </summary>
        protected int observedTime;

        public int deathTime = 0;
        /// <summary>
        /// Killer's avatar id and that client's lerpTime from connectionRating, recorded at death;
        /// replay shows the killer offset by that lead, as its owner saw it.
        /// </summary>
        protected ulong deathSource = 0;
        protected int deathSourceLead = 0;
        /// <summary>
        /// Grows whenever the local avatar id changes to a nonzero value, the first spawn included.
        /// </summary>
        public int respawnCount = 0;

        protected ES.TableComparer comparer;

        /// <summary>
        /// Decides whether a new newest state needs re-simulation. In replay mode, finding an
        /// avatar of this client ends replay. With a live avatar in an unfrozen match, a state less
        /// than 47 ticks behind localTime triggers re-simulation only on misprediction. A state at
        /// or ahead of localTime, or one too far behind, resets localTime to the state's tick plus
        /// lead.
        /// </summary>
        private void AcceptFullState(ref History fs)
        {
            ProfileBegin("AcceptFullState");
            if (replayMode)
            {
                // A nonzero id means this client has an avatar again, so spectating stops and
                // leftover lag is dropped.
                ulong a = fs.tables.avatar.First(av => av.client == localClientID);
                if (a > 0)
                {
                    DisableReplayMode();
                    UpdateLag = 0;
                }
            } else 
            if (localAvatarID != 0 && !gameMode.IsFrozen(gamestate.matchState))
            {
                // Example with lead 30: localTime 100 and state 70 differ by 30, under 47, so the
                // snapshot check decides; localTime 60 and state 70 take the else branch and jump
                // to 70 + 30 = 100.
                if (localTime - fs.time < netConstraintsMaxLeadTime)
                {
                    // Prediction is ahead of the state, so the snapshot for this tick can be
                    // checked.
                    if (localTime > fs.time)
                    {
                        if (fs.tables.avatar.Exists(localAvatarID))
                        {
                            if (!CheckLocalCommandsNoMisprediction(fs.time, fs.tables))
                            {
                                PredictFromFS(ref fs);
                            }
                        }
                    } else 
                    {
                        // Local time has fallen to or behind the confirmed tick, so prediction
                        // restarts from it if the avatar still exists.
                        if (fs.tables.avatar.Exists(localAvatarID))
                        {
                            localTime = fs.time + netLeadTime;
                            PredictFromFS(ref fs);
                        } else
                        {
                            // The avatar is gone from the server state, so local prediction stops
                            // until ApplyFullState finds a new one.
                            localAvatarID = 0;
                        }

                        // Records the reset for the current measurement window.
                        applyTimeout = true;
                    }
                } else 
                {
                    // Prediction ran too far ahead of confirmed data, so it is rebuilt from this
                    // state.
                    localTime = fs.time + netLeadTime;
                    PredictFromFS(ref fs);
                    applyTimeout = true;
                }
            }
            
            ProfileEnd();
        }

        /// <summary>
        /// Copies the received state over the live tables, keeping the local id range, and
        /// re-simulates to the target localTime. Example: state 70, target 100: the loop ticks at
        /// 71 through 99 and the final Tick runs at 100, leaving localTime at 100.
        /// </summary>
        private void PredictFromFS(ref History fs)
        {
            ProfileBegin("Prokrutka");
            prokrutka = true;
            // The live entity id range is kept so ids made locally continue past those already
            // issued.
            ES.EIDRange gameEntity = gamestate.tables.gameEntity;
            ProfileBegin("copy gs");
            gamestate.tables.Copy(fs.tables);
            gamestate.tables.gameEntity = gameEntity;
            int stateTime = gamestate.Time;
            monitor.UpdateTime(stateTime);
            ProfileEnd();

            SetLocalController();
            SetControllers();
            gamestate.Log.Trace(LogTag.Prediction, "replay state " + stateTime + "->" + localTime, localAvatarID);

            // replay local commands from the received state up to the predicted time
            int targetTime = localTime;
            // Tick simulates at localTime, so starting one past the state's tick re-runs the first
            // unconfirmed tick.
            localTime = stateTime + 1;
            while (localTime < targetTime)
            {
                Tick();
                localTime++;
            }
            // The loop stops below the target, so this call simulates the target tick itself.
            Tick();

            // Effects created by the local shooter during re-simulation are removed so they are
            // not shown a second time.
            gamestate.tables.weaponShotEffect.RemoveAll(x => x.shooter == localAvatarID);
            gamestate.tables.weaponHitEffect.RemoveAll(x => x.shooter == localAvatarID);
            ProfileEnd();
        }

        /// <summary>
        /// Replaces the live tables with a server, interpolated or held state for display, then
        /// restores the local avatar's predicted components from the copy taken first. Along the
        /// way it tracks client and avatar ids, counts respawns, records death time and killer, and
        /// in replay mode shows the killer as its owner saw it.
        /// </summary>
        private void ApplyFullState(ref History fs)
        {
            ProfileBegin("ApplyFullState");
            ES.EIDRange gameEntity = gamestate.tables.gameEntity;

            ProfileBegin("copy1");
            // The live tables are saved before being overwritten because RestoreLocalAvatar reads
            // the predicted values from this copy.
            tmpGSTables.Copy(gamestate.tables);
            ProfileEnd();

            ProfileBegin("copy2");
            gamestate.tables.Copy(fs.tables);
            gamestate.tables.gameEntity = gameEntity;
            int stateTime = gamestate.Time;
            monitor.UpdateTime(stateTime);
            ProfileEnd();

            // The client entity belonging to this user, found afresh on each apply.
            localClientID = gamestate.tables.client.First(c => c.user == localUserID);
            if (!replayMode)
            {
                ulong prevAvatarID = localAvatarID;
                localAvatarID = gamestate.tables.avatar.First(av => av.client == localClientID);
                // A change to any nonzero id counts as a respawn, including the first spawn from
                // 0.
                if (localAvatarID != prevAvatarID && localAvatarID > 0)
                {
                    respawnCount++;
                }
                // The avatar vanished, so its death tick is recorded and the killer looked up in
                // the death log.
                if (localAvatarID == 0 && prevAvatarID != 0)
                {
                    deathTime = stateTime;
                    deathSource = 0;
                    ulong deathID = fs.tables.deathLog.First(dl => dl.victimAvatarId == prevAvatarID);
                    if (deathID != 0)
                    {
                        DeathLog death = fs.tables.deathLog.GetCopy(deathID);
                        ConnectionRating rating = default(ConnectionRating);
                        // The killer is recorded only when the killer's client has a connection
                        // rating, whose lerpTime becomes the replay offset.
                        if (fs.tables.connectionRating.TryGetCopy(death.killerClientId, ref rating))
                        {
                            deathSource = death.killerAvatarId;
                            deathSourceLead = (int)rating.lerpTime;
                        }
                    }
                }
            }
            else if (gamestate.tables.avatar.Exists(deathSource))
            {
                // In replay mode the killer is followed while it exists; otherwise no avatar is
                // followed.
                localAvatarID = deathSource;
            }
            else
            {
                localAvatarID = 0;
            }

            // Profiles come from the state being applied, so they match the tables.
            gamestate.profiles = fs.profiles;
            if (localAvatarID != 0)
            {
                if (!replayMode)
                {
                    ProfileBegin("RestoreLocalAvatar");
                    RestoreLocalAvatar(tmpGSTables);
                    RestoreServerHits(lastReceivedTime);
                    ProfileEnd();
                }
                else
                {
                    // show the followed avatar as its owner saw it
                    int sourceTime = gamestate.Time + deathSourceLead;
                    // Example: state tick 200 and killer lead 8 look for a stored state at 208.
                    History exact = history[sourceTime & MaxHistoryMask];
                    if (exact.time == sourceTime)
                    {
                        RestoreLocalAvatar(exact.tables);
                        RestoreServerHits(sourceTime);
                    }
                    else
                    {
                        int before = sourceTime - 1;
                        int after = sourceTime + 1;
                        // Searches at most 64 ticks each way for the nearest stored states around
                        // the wanted tick.
                        while (history[before & MaxHistoryMask].time != before && sourceTime - before < MaxHistoryCount)
                            before--;
                        History prev = history[before & MaxHistoryMask];
                        while (history[after & MaxHistoryMask].time != after && after - sourceTime < MaxHistoryCount)
                            after++;
                        History next = history[after & MaxHistoryMask];

                        // With no stored state on either side, nothing is restored and the killer
                        // is shown as the server state has it.
                        if (prev.time == before && next.time == after)
                        {
                            tmpGSTables.Copy(prev.tables);
                            tmpGSTables.gameTime.AddReplace(1, new GameTime(){time = sourceTime});
                            // Fraction between the neighbours. Example: before 206, after 210 and
                            // wanted 208 give (208 - 206) / (210 - 206) = 0.5.
                            float t = (float) (sourceTime - before) / (float) (after - before);
                            ES.Interpolator.Interpolate(tmpGSTables, next.tables, t);
                            RestoreLocalAvatar(tmpGSTables);
                            RestoreServerHits(before);
                        }
                    }
                }
            }

            // Runs after the tables and any restored local components are final.
            UpdatePhysics();
            // The death log always comes from the newest received state, so kills show without the
            // display delay.
            gamestate.tables.deathLog.Copy(history[lastReceivedTime & MaxHistoryMask].tables.deathLog);
            // Records the tick that was actually displayed.
            lastAppliedTime = gamestate.Time;
            ProfileEnd();
        }

        /// <summary>
        /// Gives each equipped possession without a mega card a named card and a forge request with
        /// its upgrade level from the profiles; possessions that already have one are left alone.
        /// </summary>
        [ProcessorMaker(ProcessorName.UpdateLocalMegaCards)]
        public Action<GameState> MakeUpdateLocalMegaCards(ES.QueryExecutor queryExecutor)
        {
            var weaponQuery = new ES.Query()
                .Join<GameStateTables>()
                .Components<Weapon, EquippedPossesion, EquippedItem>(
                    ts => ts.weapon,
                    ts => ts.equippedPossession,
                    ts => ts.equippedItem)
                .Prepare(queryExecutor);

            return gs => {
                weaponQuery.Exec(gs.tables, (ulong weaponID, ref Weapon weapon, ref EquippedPossesion equippedPossession, ref EquippedItem equippedItem) => {
                    // Keyed by possession id, so the same possession equipped on several weapons
                    // gets one card.
                    if (!gs.megaCards.card.Exists(equippedPossession.possession))
                    {
                        gs.megaCards.card.Add(equippedPossession.possession, new Card() {name = "weapon " + equippedItem.item});
                        int level = gs.profiles.possessionUpgrade.GetCopy(equippedPossession.possession).level;
                        gs.tables.forgeMegaCardWeapon.Add(equippedPossession.possession, new ForgeMegaCardWeapon() {
                            item = equippedItem.item,
                            weapon = weaponID,
                            level = level
                        });
                    }
                });
            };
        }

        /// <summary>
        /// Simulates one tick at localTime. The state's own time is swapped for localTime while the
        /// processors run and put back afterwards, and observedTime keeps the pre-tick value. In
        /// replay or a frozen match the processors are skipped, but the controller and counters
        /// still update.
        /// </summary>
        private void Tick()
        {
            ProfileBegin("Tick");
            debugShowRawTicksPerFrame++;
            gamestate.StartTick();
            // Saved so the state's time is not moved by the tick; the live state keeps showing the
            // displayed server tick.
            int stateTime = gamestate.Time;
            observedTime = stateTime;
            gamestate.Time = localTime;
            monitor.time = localTime;
            SetLocalController();
            totalTickCount++;
            // A frozen match or replay mode stops the processors while the tick is still counted.
            if (!gameMode.IsFrozen(gamestate.matchState) && !replayMode)
            {
                gamestate.RunProcessors(processors.actions);
            }
            // Restores the state time saved before the processors ran.
            gamestate.Time = stateTime;
            ProfileEnd();
        }

        /// <summary>
        /// Hooks with empty bodies here; ProcessGameState calls the enable hook once the avatar is
        /// dead and respawn is allowed, and AcceptFullState calls the disable hook when this client
        /// has an avatar again.
        /// </summary>
        public virtual void EnableReplayMode(ulong avatarId)
        {
        }

        public virtual void DisableReplayMode()
        {
        }

        /// <summary>
        /// Exposed through IGameMatchWorker with write access, so the host can replace the whole
        /// object.
        /// </summary>
        public LocalInput localInput;
        /// <summary>
        /// Ring of per-tick commands indexed by tick &amp; MaxCommandsMask; each Command packet
        /// carries the whole array with a start index and length.
        /// </summary>
        public Commands.Command[] commands;
        protected int lastInputTime;

        protected Input.Buttons prevButtons = 0;

        /// <summary>
        /// Each field holds one input value: buttons, yaw and pitch, the respawn request, the hit
        /// mannequin and hitbox type, and an avatar id.
        /// </summary>
        public class LocalInput
        {
            public Input.Buttons buttons;
            public float yaw;
            public float pitch;
            public bool respawn;
            public ulong hitMannequinID;
            public Common.Game.Physics.HitBoxType hitBoxType;
            public ulong localAvatarId;
        }

        /// <summary>
        /// Two instances alternate: one accumulates the current window while the other holds the
        /// finished window's results and packet snapshot.
        /// </summary>
        protected class Counters
        {
            public long measureTime;
            public int frames;
            public int localTime;
            public uint packetsSentToServer;
            public uint packetsReceivedFromServer;
            public uint packetsSentByServer;
            public uint packetsReceivedByServer;

            /// <summary>
            /// measureTime and localTime start at 0, so the first window runs from timer start.
            /// </summary>
            public Counters()
            {
                measureTime = 0;
                localTime = 0;
                Reset();
            }

            public void Reset()
            {
                frames = 0;
            }
        }

        /// <summary>
        /// SendCommands does nothing while localTime has not moved past this value, so at most one
        /// command packet goes out per predicted tick.
        /// </summary>
        protected int lastCommandSentTime = -1;
        protected int lastAppliedTime = -1;
        /// <summary>
        /// Newest tick received in a full state; it never decreases, and ring slots are valid only
        /// within 64 ticks of it.
        /// </summary>
        public int lastReceivedTime = -1;

        /// <summary>
        /// Swapped with measureCounters at each publish, so subclasses read the last complete
        /// window.
        /// </summary>
        protected Counters displayCounters = new Counters();
        private Counters measureCounters = new Counters();

        protected AutoServer.Server www;

        protected abstract void ProcessGSTimeout();
        protected abstract void OnMatchDoesNotExist();

        /// <summary>
        /// Highest command tick the server reported as accepted.
        /// </summary>
        protected int lastConfirmedTime = -1;

        /// <summary>
        /// Window accumulators; TakeProfilingMeasures copies them to the public fields below and
        /// resets them.
        /// </summary>
        private int serverFutureCommandsMinFrame = Int32.MaxValue;
        private int serverFutureCommandsMaxFrame = 0;
        private int applyLagMinFrame = Int32.MaxValue;
        private int applyLagMaxFrame = 0;
        private int idleTickCountFrame = 0;
        private int extrapolatedTickCountFrame = 0;

        /// <summary>
        /// Published extremes of the last measurement window; Int32.MaxValue and 0 remain when the
        /// window had no samples.
        /// </summary>
        public int serverFutureCommandsMin = Int32.MaxValue;
        public int serverFutureCommandsMax = 0;
        public int applyLagMin = Int32.MaxValue;
        public int idleTickCount = 0;
        public int extrapolatedTickCount = 0;

        /// <summary>
        /// Lost server commands counted since the last publish, then zeroed.
        /// </summary>
        public int serverCommandLoss = 0;
        /// <summary>
        /// Raised on any misprediction and cleared with each window, so it reports whether one
        /// happened recently.
        /// </summary>
        public bool mispredicted = false;
        /// <summary>
        /// Raised when AcceptFullState had to reset local time, cleared with each window.
        /// </summary>
        public bool applyTimeout;
        public int applyLagMax = 0;

        /// <summary>
        /// One client frame: subclass proxy step, side channels, full states, timeouts, apply lag
        /// bounds, tick passes and network statistics, then Hello or commands, an acknowledgement
        /// and the measurements. Full states come before ticking so a new state can be used in the
        /// same frame.
        /// </summary>
        public void Update()
        {
            ProfileBegin("Update");
            debugShowRawTicksPerFrame = 0;

            totalFrameCount++;
            // Runs first so the subclass can prepare input and networking before anything is read.
            UpdateProxy();

            // Side channels come before full states so profile versions needed by new states are
            // already in place.
            PumpIncomingQueues();

            ProfileBegin("RecvFullStates");
            RecvFullStates();
            ProfileEnd();
            GSCurrentTimeout = timer.ElapsedMilliseconds - gsLastDataRecievedTime;
            DataCurrentTimeout = timer.ElapsedMilliseconds - lastDataRecievedTime;

            // Apply lag is how far the newest received state runs ahead of the displayed tick; its
            // window extremes are kept.
            applyLagMaxFrame = Math.Max(lastReceivedTime - gamestate.Time, applyLagMaxFrame);
            applyLagMinFrame = Math.Min(lastReceivedTime - gamestate.Time, applyLagMinFrame);

            // 15 seconds converted to milliseconds, compared with the game stream's silence only.
            if (GSCurrentTimeout > GSConnectionTimeoutSeconds * 1000) // if server stopped sending updates
            {
                ProcessGSTimeout();
            }

            debugShowTicksPerFrame = ProcessGameState();

            ProcessNetStats();
            
            // until the first gamestate is applied, keep greeting the server
            if (localTime == 0)
            {
                // since Hello package is redone constantly, it can also flood channel on bad connection,
                // so let's kill all rabbits with one bullet
                long tm = timer.ElapsedMilliseconds;
                // At most one Hello every 50 ms. Example: after a Hello at 60 ms, none goes out at
                // 110 ms and one goes out at 111 ms.
                if (tm > lastHello + 50)
                {
                    net.Send(new Protocol.C2GS.Hello());
                    packetsSentToServer++;
                    sendAck = true;
                    lastHello = tm;
                }
            } else
            {
                ProfileBegin("SendCommands");
                SendCommands();
                ProfileEnd();
            }

            // Reports the newest received tick and the version of every table set held, so the
            // server can pick diff bases.
            if (sendAck)
            {
                ProfileBegin("SendAck");

                // Versions come from the live sets, which move only after a diff was fully
                // applied.
                var ack = new Protocol.C2GS.Acknowledge {
                    lastStateTime = lastReceivedTime,
                    profileVersion = gamestate.profiles.Version,
                    physicsVersion = gamestate.phyDescTables.Version,
                    itemsVersion = gamestate.items.Version,
                    cardsVersion = gamestate.cards.Version,
                    matchResultVersion = gamestate.matchState.Version,
                    achievementVersion = gamestate.pendingAchievements.Version
                };
                net.Send(ack);
                packetsSentToServer++;
                
                sendAck = false;
                ProfileEnd();
            }

            TakeProfilingMeasures();

            ProfileEnd();
        }

        /// <summary>
        /// Every four seconds or more, swaps the counter pair and publishes rates, loss and window
        /// extremes; each call also writes one sample into the performance ring.
        /// </summary>
        private void TakeProfilingMeasures()
        {
            measureCounters.frames++;
            // Windows close on the first frame after four seconds, so they are slightly longer
            // than that.
            if (timer.ElapsedMilliseconds > measureCounters.measureTime + 4000)
            {
                // Actual window length in seconds, used as the divisor for the byte rates.
                float elapsedTime = (timer.ElapsedMilliseconds - measureCounters.measureTime) * 0.001f;

                // After the swap, measureCounters holds an older window's packet snapshot that
                // serves as the baseline for the loss fractions below.
                Counters swap = measureCounters;
                measureCounters = displayCounters;
                displayCounters = swap;
                measureCounters.Reset();
                measureCounters.measureTime = timer.ElapsedMilliseconds;
                measureCounters.localTime = this.localTime;
                // UPD: protocol is no longer needs delta packing, frame counters now match localTime
                displayCounters.localTime = localTime - displayCounters.localTime;
                displayCounters.measureTime = measureCounters.measureTime - displayCounters.measureTime;

                // Loss is the share of packets sent that the other side did not count. Example:
                // 200 sent and 190 counted by the server give (200 - 190) / 200 = 0.05.
                uint sendc = packetsSentToServer - measureCounters.packetsSentToServer;
                uint recvc = packetsReceivedByServer - measureCounters.packetsReceivedByServer;
                if (sendc == 0)
                    packetsSentLost = 0;
                else
                    packetsSentLost = ((float)sendc - (float)recvc) / (float)(sendc);

                // The same calculation in the other direction, using the server's sent total from
                // message headers.
                uint recvgs = packetsReceivedFromServer - measureCounters.packetsReceivedFromServer;
                uint sendgs = packetsSentByServer - measureCounters.packetsSentByServer;
                if (sendgs == 0)
                    packetsRecvLost = 0;
                else
                    packetsRecvLost = ((float) sendgs - (float) recvgs) / (float) sendgs;

                // Window byte totals divided by seconds; the counters are zeroed below.
                totalIncomingBytesPerSecGamestate = (int)((float) stateFragments.incomingCounter / elapsedTime); 
                totalIncomingBytesPerSecMatchstate = (int)((float) matchFragments.incomingCounter / elapsedTime);
                totalIncomingBytesPerSecAchievements = (int)((float) achievementFragments.incomingCounter / elapsedTime);
                
                totalOutgoingBytesPerSecCmd = (int)((float) frameSentPacketSizeCommand / elapsedTime);
                // Rounded whole seconds. Example: 4.2 s gives 4, so 120 command packets give a
                // rate of 30.
                int elapsedSeconds = (int) (elapsedTime + 0.5f);
                totalOutgoingCountCommand = frameSentCountCommand / elapsedSeconds;
                totalOutgoingCountCommandSelf = frameSentCountCommandSelf / elapsedSeconds;
                // Average bytes per command packet over the window.
                totalCommandSize = (int) ((float) frameSentPacketSizeCommand / (float) frameSentCountCommand);
                
                // The current totals become the baseline for a later loss calculation.
                measureCounters.packetsSentToServer = packetsSentToServer;
                measureCounters.packetsReceivedFromServer = packetsReceivedFromServer;
                measureCounters.packetsSentByServer = packetsSentByServer;
                measureCounters.packetsReceivedByServer = packetsReceivedByServer;

                // Publishes the window's extremes before the accumulators are reset.
                serverFutureCommandsMin = serverFutureCommandsMinFrame;
                serverFutureCommandsMax = serverFutureCommandsMaxFrame;
                applyLagMin = applyLagMinFrame;
                applyLagMax = applyLagMaxFrame;
                idleTickCount = idleTickCountFrame;
                extrapolatedTickCount = extrapolatedTickCountFrame;

                // reset amounts/avarage counters
                serverFutureCommandsMinFrame = Int32.MaxValue;
                // Every window accumulator restarts, including the flags that report
                // mispredictions, resets and clock shifts.
                serverFutureCommandsMaxFrame = 0;
                serverCommandLoss = 0;
                frameSentPacketSizeCommand = 0;
                idleTickCountFrame = 0;
                extrapolatedTickCountFrame = 0;
                frameSentCountCommand = 0;
                frameSentCountCommandSelf = 0;
                stateFragments.incomingCounter = 0;
                matchFragments.incomingCounter = 0;
                achievementFragments.incomingCounter = 0;
                mispredicted = false;
                applyTimeout = false;
                podkrutka = 0;
                prokrutka = false;
                applyLagMinFrame = Int32.MaxValue;
                applyLagMaxFrame = 0;
            }

            // Refreshed every frame, unlike the window values above.
            debugShowLead = netLeadTime;

            // update performance record
            uint ts = totalFrameCount % Performance.HistorySize;
            // One sample per frame, stored at totalFrameCount modulo the ring size.
            perfHistory.samples[ts].time = this.localTime;
            perfHistory.samples[ts].realTime = timer.ElapsedMilliseconds;
            perfHistory.samples[ts].gsLead = (short) netLeadTime;
            perfHistory.samples[ts].lastRecevied = lastReceivedTime;
            // KB shifted right by 10 gives whole MB; example: 5000 KB becomes 4.
            perfHistory.samples[ts].usedMemoryMB = UsedMemoryKB >> 10;
            perfHistory.samples[ts].unusedMemoryMB = UnusedMemoryKB >> 10;
            perfHistory.samples[ts].reservedMemoryMB = ReservedMemoryKB >> 10;
        }

        /// <summary>
        /// Shared scratch id list; each query that uses it clears and refills it first.
        /// </summary>
        public ES.IdTables helperIdList = new ES.IdTables();

        protected abstract void UpdateProxy();

        /// <summary>
        /// Finished once a match result has been accepted.
        /// </summary>
        public bool IsFinished()
        {
            return matchResultRecieved;
        }

        /// <summary>
        /// Ticks until respawn is allowed according to the newest state, 0 once allowed, -1 when
        /// the newest slot was overwritten or this client has no entry. Example: afterTime 520 with
        /// newest tick 500 gives 20.
        /// </summary>
        public int GetRespawnTime() {
            if (history[lastReceivedTime & MaxHistoryMask].time == lastReceivedTime) 
            {
                AllowRespawn allowRespawn = default(AllowRespawn);
                if (history[lastReceivedTime & MaxHistoryMask].tables.allowRespawn.TryGetCopy(localClientID, ref allowRespawn))
                {
                    return Math.Max(0, allowRespawn.afterTime - lastReceivedTime);
                }
            }
            return -1;
        }

        #region Serialized state history
        /// <summary>
        /// Per-tick snapshot of the predicted avatar, holding only the fields that
        /// CheckLocalCommandsNoMisprediction compares.
        /// </summary>
        protected struct SavedAvatarState
        {
            public int time;
            public ulong id;
            public Vector3 pos;
            public uint ammoInClip;
            public uint ammoInInventory;
            public ulong currentWeapon;
            public CharacterState characterState;
            public Hands.State handsState; 
            public KnifeState.State knifeState;
            public ChangingWeapon.State changingWeaponState;
        }

        /// <summary>
        /// Allocated in StartMatch with MaxCommandsCount slots.
        /// </summary>
        protected SavedAvatarState[] avatarStateHistory;

        #endregion
        
        private void SendCommands()
        {
            // packets
            // unackowledged (>=netServerTime && >lastReceivedTime, < localTime)

            // [netServerTime, localTime) - confirmed
            // [localTime-3, localTime) - last sent
            // [lastReceivedTime, localTime) - unackowledged sent
            // if lastRecievedTime < localTime-3:
            //   resend [lastReceivedTime, localTime-3)


            if (localTime <= lastCommandSentTime) return;
            // Example with sends at 100, 101 and 102 (count 3) and lastReceivedTime 90: index = (3
            // - 3 + 1) % 3 = 1, the send at 101; start = max(101, 90) = 101; at localTime 103 the
            // length is 3, covering 101 to 103.
            int C = netCommandDuplicateCount;

            // The slot of the send two back; once lastReceivedTime passes it, ticks the server has
            // already confirmed are not resent.
            int index = Math.Max(netCommandSentCount - C + 1, 0) % C;
            int index2 = Math.Max(netCommandSentTime[index], lastReceivedTime);
            int length = localTime - index2 + 1;
            // Capped so the range fits the command ring, keeping the newest ticks. Example:
            // localTime 200 with start 100 gives length 101, cut to 63, starting at 138.
            if (length >= MaxCommandsCount) {
                length = Math.Min(MaxCommandsCount - 1, localTime);
                index2 = localTime - length + 1;
            }
            // Negative only when lastReceivedTime runs more than one tick past localTime; an empty
            // range is sent then.
            if (length < 0)
            {
                length = 0;
                index2 = 0;
            }

            // Combined lag clamped to 0 to 63 before it is sent unsigned.
            int lag = netLerpTime + netLeadTime;
            lag = Math.Max(lag, 0);
            lag = Math.Min(lag, 63);

            var cmd = new Protocol.C2GS.Command {
                commands = this.commands,
                mask = this.MaxCommandsMask,
                localTime = localTime,
                lastStateTime = this.lastReceivedTime,
                leadTime = this.netLeadTime - 2,
                lerpTime = (uint) lag,
                index = index2,
                length = (uint) length
            };

            // Send returns the packet size, which feeds the window's byte and per-command size
            // figures.
            lastSentPacketSizeCommand = net.Send(cmd);
            frameSentPacketSizeCommand += lastSentPacketSizeCommand;
            frameSentCountCommandSelf += length;
            frameSentCountCommand++;
            packetsSentToServer++;
            
            lastCommandSentTime = localTime;
            int n = netCommandSentCount % C;
            // Records this send's tick in the three-slot ring for the next packet's start.
            netCommandSentTime[n] = lastCommandSentTime;
            netCommandSentCount++;
        }
        
        /// <summary>
        /// One pass of the fixed-step loop. It advances the server clock estimate, keeps localTime
        /// netLeadTime ahead by running extra ticks or skipping one, then displays remote state
        /// netLerpTime behind that clock. That state is an exact stored tick, an interpolation
        /// between neighbours, or the newest state held for a few ticks.
        /// </summary>
        private void AdvanceOneTick()
        {
            netServerTime++;

            // More than 47 ticks past confirmed data, nothing is simulated and the pass counts as
            // idle.
            if (localTime - lastReceivedTime > netConstraintsMaxLeadTime)
            {
                idleTickCountFrame++;
                return;
            }

            ProfileBegin("AdvanceOneTick");

            // Example: server clock 500, localTime 520, lead 30 give lag 20; lag2 = 10, and the
            // pre-decrement loop runs 9 ticks, then the display step below adds one more, ending
            // at 530.
            int lag = localTime - netServerTime;
            if (lag < netLeadTime)
            {
                // Local time has fallen behind the server clock, so the newest state is applied
                // and localTime restarts from its tick before catching up.
                if (lag < 0)
                {
                    localTime = netServerTime + netLeadTime;
                    ApplyFullState(ref history[lastReceivedTime & MaxHistoryMask]);
                    localTime = lastReceivedTime;
                    lag = localTime - netServerTime;
                }
                // Number of ticks still missing to reach the target lead.
                int lag2 = netLeadTime - lag;
                while ((lag2 -= 1) > 0)
                {
                    localTime += 1;
                    if (localAvatarID != 0 && !replayMode)
                        Tick();
                    else
                        processors.actions[(int) ProcessorName.EndTick](gamestate);
                }
            }
            else if (lag > netLeadTime && !isExtraTick &&
                     totalFrameCount % (uint) netStatisticsChangeInterval == 0)
            {
                // Lead exceeds the target, so this pass is skipped; only the first pass of a call,
                // and only on frames that are multiples of 12, can skip.
                idleTickCountFrame++;
                ProfileEnd();
                return;
            }

            // The tick whose server state is displayed now.
            int compareTime = 0;
            if (!replayMode)
                compareTime = netServerTime - netLerpTime;
            else {
                // In replay the command for this tick is cleared, stamped and given a respawn
                // press when requested or once the state time is 90 ticks past deathTime.
                compareTime = localTime - replayDelay;
                commands[(localTime) & MaxCommandsMask] = default(Commands.Command);
                commands[(localTime) & MaxCommandsMask].time = localTime;

                if (localInput.respawn || gamestate.Time >= deathTime + 90)
                {
                    commands[(localTime) & MaxCommandsMask].buttons |= Input.Buttons.Respawn;
                }
                localInput.respawn = false;
            }

            // The exact tick is stored, so it is displayed as received.
            if (history[compareTime & MaxHistoryMask].time == compareTime)
            {
                ProfileBegin("Perfecto");
                localTime += 1;

                if (localAvatarID != 0 && !replayMode)
                    Tick();
                else
                    processors.actions[(int) ProcessorName.EndTick](gamestate);
                // The tick runs first, then the display state replaces everything except the
                // restored local avatar.
                ApplyFullState(ref history[compareTime & MaxHistoryMask]);
                ProfileEnd();
            } else if (compareTime < lastReceivedTime)
            {
                ProfileBegin("Interpolation");
                // Searches back for a stored tick within 64; with none found, the pass counts as
                // idle.
                int tickA = compareTime;
                int tickB = compareTime;
                while (history[tickA & MaxHistoryMask].time != tickA)
                {
                    if (--tickA < compareTime - MaxHistoryCount)
                    {
                        idleTickCountFrame++;
                        ProfileEnd();
                        ProfileEnd();
                        return;
                    }
                }

                // Searches forward for the next stored tick; the wanted tick lies below
                // lastReceivedTime.
                while (history[tickB & MaxHistoryMask].time != tickB)
                    tickB++;

                // The older neighbour's tables are copied into scratch, stamped with the wanted
                // tick and blended toward the newer one.
                localTime += 1;
                tmpHistory.tables.Copy(history[tickA & MaxHistoryMask].tables);
                tmpHistory.tables.gameTime.AddReplace(1, new GameTime(){time = compareTime});
                tmpHistory.profiles = history[tickA & MaxHistoryMask].profiles;
                
                if (tickB > tickA)
                {
                    // Example: neighbours 400 and 404 with wanted tick 401 give t = (401 - 400) /
                    // (404 - 400) = 0.25.
                    float t = (float) (compareTime - tickA) / (float) (tickB - tickA);
                    ES.Interpolator.Interpolate(tmpHistory.tables, history[tickB & MaxHistoryMask].tables, t);
                }

                if (localAvatarID != 0 && !replayMode)
                    Tick();
                else
                    processors.actions[(int) ProcessorName.EndTick](gamestate);
                ApplyFullState(ref tmpHistory);
                ProfileEnd();
            } else if (compareTime - lastReceivedTime < netConstraintsMaxExtrapolationTime)
            {
                // Past the newest state but by fewer than 9 ticks: the newest state is held
                // unchanged and stamped with the wanted tick.
                ProfileBegin("Extrapolation");
                localTime += 1;
                // lag exceeded,
                // we can't compute 'lag behind' properly 
                // copy beyond data as is
                tmpHistory.tables.Copy(history[lastReceivedTime & MaxHistoryMask].tables);
                tmpHistory.tables.gameTime.AddReplace(1, new GameTime(){time = compareTime});
                tmpHistory.profiles = history[lastReceivedTime & MaxHistoryMask].profiles;
                if (localAvatarID != 0 && !replayMode)
                    Tick();
                else
                    processors.actions[(int) ProcessorName.EndTick](gamestate);
                ApplyFullState(ref tmpHistory);
                // Counted so the window reports how often newer data was missing.
                extrapolatedTickCountFrame++;
                ProfileEnd();
            } else
            {
                idleTickCountFrame++;
            }

            ProfileEnd();
        }

        /// <summary>
        /// Turns elapsed real time into tick passes of 33.333 ms, at most 10 per call, and returns
        /// how many ran. Example: 70 ms pending runs passes at 70, 36.7 and 3.3 and leaves -30, a
        /// credit that absorbs the next 30 ms.
        /// </summary>
        private int ProcessGameState()
        {
            int frames = 0;
            long time = timer.ElapsedMilliseconds;
            UpdateLag += time - LastTickTime;
            LastTickTime = time;
            // A gap over 500 ms is dropped entirely instead of being caught up.
            if (UpdateLag > 500) // catch Skip()'s from idlers
            {
                UpdateLag = 0;
                return frames;
            }

            // Pausing discards lag, so no ticks run and none pile up for later.
            if (debugPause) 
                UpdateLag = 0;

            if (UpdateLag <= 0)
                return 0;

            ProfileBegin("ProcessGameState");

            isExtraTick = false;
            // Before the first tick, lag is discarded until a stored state exists; then it is
            // applied, the clock estimate starts at its tick, and localTime starts lead ticks
            // ahead.
            if (localTime == 0)
            {
                UpdateLag = 0;
                if (lastReceivedTime > 0)
                {
                    netServerTime = lastReceivedTime;
                    if (history[lastReceivedTime & MaxHistoryMask].time == lastReceivedTime)
                    {
                        ApplyFullState(ref history[lastReceivedTime & MaxHistoryMask]);
                        localTime = lastReceivedTime + netLeadTime;
                        HideLoadingScreen();
                    }
                }
            }

            // Capped at 10 passes per call, so a long stall is not caught up in one frame.
            while (UpdateLag > 0 && frames < netStatisticsStartFill)
            {
                UpdateLag -= 33.333333f;

                // A dead player whose respawn is allowed now switches to following the killer.
                if (!replayMode && deathSource > 0 && localAvatarID == 0 && GetRespawnTime() == 0)
                {
                    EnableReplayMode(deathSource);
                }

                if (!IsFinished())
                {
                    // Until more than 10 statistics samples exist, a simpler warm-up keeps
                    // localTime at least lead ticks past the newest state and runs only EndTick.
                    if (netServerReceivedPacketCount > netStatisticsStartFill)
                    {
                        AdvanceOneTick();
                    }
                    else
                    {
                        // localTime and the clock estimate never fall behind what has been
                        // received during warm-up.
                        if (lastReceivedTime + netLeadTime > localTime)
                            localTime = lastReceivedTime + netLeadTime;
                        if (lastReceivedTime > netServerTime)
                            netServerTime = lastReceivedTime;
                        netServerTime++;
                        processors.actions[(int) ProcessorName.EndTick](gamestate);
                        localTime++;
                    }
                } else
                {
                    // match finished, reset gameplay state
                    ResetGameState();
                }

                frames++;
                isExtraTick = true;
            }

            ProfileEnd();
            return frames;
        }

        /// <summary>
        /// Once the match is finished, every tick pass stops movement, heals to full, cancels
        /// reloads, zeroes velocities and clears shots and explosions.
        /// </summary>
        private void ResetGameState()
        {
            for (int i = 0; i < gamestate.tables.characterState.count; i++)
            {
                gamestate.tables.characterState.data[i].move = 0;
            }
            for (int i = 0; i < gamestate.tables.health.count; i++)
            {
                gamestate.tables.health.data[i].hp = gamestate.tables.health.data[i].maxHp;
            }
            for (int i = 0; i < gamestate.tables.reloading.count; i++)
            {
                gamestate.tables.reloading.data[i].state = Reloading.State.Inactive;
            }
            for (int i = 0; i < gamestate.tables.bodyVelocity.count; i++)
            {
                gamestate.tables.bodyVelocity.data[i].linearVelocity = BEPUutilities.Vector3.Zero;
            }
            
            // Cleared whole, for every entity.
            gamestate.tables.shot.Clear();
            gamestate.tables.explosion.Clear();
            
        }

        /// <summary>
        /// Acts only before the first tick; once play has started the message is ignored.
        /// </summary>
        private void RecvMatchDoesNotExist(Protocol.GS2C.MatchDoesNotExist m, BitPacker packer)
        {
            if (localTime == 0)
                OnMatchDoesNotExist();
        }

        /// <summary>
        /// Ring of per-frame samples written by TakeProfilingMeasures and read by RecvPerfReport.
        /// </summary>
        private Performance.History<Performance.ClientSample> perfHistory = new Performance.History<Performance.ClientSample>();

        #region Performance History Sending

        /// <summary>
        /// Answers with samples from sinceTime up to the current frame, echoing the ping time. When
        /// the start index is not below the end index the ring wraps and two loops pack its tail
        /// and head; with a ring of 100, start 95 and end 105 pack 95 to 99, then 0 to 4.
        /// </summary>
        private void RecvPerfReport(Protocol.GS2C.PerfReport req, BitPacker packer1)
        {
            uint sinceTime = req.sinceTime;
            // A start older than the ring can hold is moved forward to the oldest sample still
            // kept.
            if (sinceTime <= localTime - Performance.HistorySize)
                sinceTime = totalFrameCount - Performance.HistorySize + 1;

            var resp = new Protocol.C2GS.PerfReport();
            resp.pingTime = req.pingTime;
            resp.startTime = sinceTime;
            resp.endTime = totalFrameCount;
            net.Send((packer2) => {
                resp.Pack(packer2);
                uint i2 = totalFrameCount;
                // Equal indices take the wrapping branch and pack the whole ring.
                if (sinceTime % Performance.HistorySize < totalFrameCount % Performance.HistorySize)
                {
                    for (uint i = sinceTime % Performance.HistorySize; i < i2 % Performance.HistorySize; i++)
                    {
                        ComponentPacker<Performance.ClientSample>.PackComponentData(ref perfHistory.samples[i], packer2);
                    }
                }
                else
                {
                    for (uint i = sinceTime % Performance.HistorySize; i < Performance.HistorySize; i++)
                    {
                        ComponentPacker<Performance.ClientSample>.PackComponentData(ref perfHistory.samples[i], packer2);
                    }
                    for (uint i = 0; i < i2 % Performance.HistorySize; i++)
                    {
                        ComponentPacker<Performance.ClientSample>.PackComponentData(ref perfHistory.samples[i], packer2);
                    }
                }

            });
        }
        #endregion

        /// <summary>
        /// Published for display: lead of the last frame, tick passes of the last ProcessGameState,
        /// and raw Tick calls in the last Update.
        /// </summary>
        public int debugShowLead = 0;
        public int debugShowTicksPerFrame = 0;
        public int debugShowRawTicksPerFrame = 0;

        /// <summary>
        /// A value type: copies such as exact or prev share the tables and profiles objects, and
        /// methods taking it by ref read and write the ring slot itself.
        /// </summary>
        protected struct History
        {
            public int time;
            public GameStateTables tables;
            public UserTables profiles;
        }
    }
}
