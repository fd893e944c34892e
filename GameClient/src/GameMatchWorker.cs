/*
 * Drives a client-side match. Start builds the physics scene from the loaded scene data, creates
 * the processors, starts the match, copies lobby items and cards into the game state, and
 * registers debug web handlers and table editors. ProcessMatch then loops until forceStop is set,
 * running Update under LockObject about 30 times a second and restarting the match in place when
 * forceRestart is raised. Input passes through a 64-slot command ring: one processor writes a
 * command per localTime step from localInput, and the input producer reads back the slot for the
 * game state's current time, paired with the previous slot's buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using AutoServer;
using BEPUutilities;

using ES;

using Common;
using Common.Debug;
using Common.Game;
using Common.Game.Physics;
using Common.Game.Input;
using static Common.Game.Commands;

using GameClient.Network;
using GameClient.UI;
using GameClient.Analytics;


namespace GameClient
{
    public sealed class GameMatchWorker: GameMatchBase
    {
        AutoServerProxy proxy;

        /// <summary>
        /// Memory figures in kilobytes, set from outside this class and handed back through the KB
        /// properties below. timeScale and renderedFrameCount are reported by the /match/info/
        /// handler.
        /// </summary>
        public uint usedMemory;
        public uint unusedMemory;
        public uint reservedMemory;
        public float timeScale;
        public int renderedFrameCount;

        /// <summary>
        /// Set by ProcessGSTimeout and not cleared anywhere in this class.
        /// </summary>
        public override bool gsTimeout
        {
            get;
            protected set;
        }

        protected override void ProfileBegin(string name)
        {
        }

        protected override void ProfileEnd()
        {
        }


        protected override uint UsedMemoryKB { get { return usedMemory; } }
        protected override uint UnusedMemoryKB { get { return unusedMemory; } }
        protected override uint ReservedMemoryKB { get { return reservedMemory; } }


        /// <summary>
        /// Taken from the lobby at the end of Start and zeroed by OnMatchDoesNotExist.
        /// </summary>
        public override UInt64 matchId
        {
            get;
            protected set;
        }

        public override object LockObject
        {
            get;
            protected set;
        }


        /// <summary>
        /// Volatile, so the ProcessMatch loop, which checks it on each pass, sees a value written
        /// from another thread without taking LockObject.
        /// </summary>
        private volatile bool _forceStop;
        public override bool forceStop
        {
            get
            {
                return _forceStop;
            }
            set
            {
                _forceStop = value;
            }
        }

        /// <summary>
        /// Read and cleared by ProcessMatch inside LockObject. Being volatile, a request set from
        /// another thread is seen on the next pass.
        /// </summary>
        public volatile bool forceRestart;

        /// <summary>
        /// Set by the input producer to the time of the command it last applied.
        /// </summary>
        private Int32 lastAppliedCommand;

        /// <summary>
        /// cameraYOffset and fallSpeed are written by the character controller processor further
        /// down.
        /// </summary>
        public override float cameraYOffset
        {
            get;
            set;
        }

        public override float fallSpeed
        {
            get;
            set;
        }

        public override bool hideLoadingScreen
        {
            get;
            set;
        }

        protected int firedBullets;


        public GameMatchWorker(Net net, MatchMonitor monitor): base(net, monitor)
        {
            // Both rings hold 64 entries, so the mask 63 turns any time into a slot with one AND.
            // For example, time 130 gives 130 & 63 = 2, and -1 gives 63. The counts must stay
            // powers of two for these masks to act as a modulo.
            MaxHistoryCount = 64;
            MaxCommandsCount = 64;
            MaxHistoryMask = MaxHistoryCount - 1;
            MaxCommandsMask = MaxCommandsCount - 1;
            history = new History[MaxHistoryCount];
            commands = new Command[MaxCommandsCount];

            // ProcessMatch holds this monitor around each restart and Update.
            LockObject = new object();
        }

        public override void ProcessMatch()
        {
            // Card actions are produced once before the loop, for the cards copied in by Start.
            gamestate.ProduceCardsActions();

            while (!forceStop)
            {
                // Start time of this pass, used below to size the sleep.
                long t = timer.ElapsedMilliseconds;
                try
                {
                    // The restart and the tick run under one lock, so code taking the same lock
                    // never sees the game state between StartMatch and the table copies.
                    lock (LockObject)
                    {
                        if (forceRestart)
                        {
                            // The flag is cleared before restarting, so one request causes one
                            // restart. The steps follow Start's order: reset the match, copy lobby
                            // items and cards, rebuild card actions, then point the column patcher
                            // at the game state's tables.
                            forceRestart = false;
                            StartMatch();
                            gamestate.items.Copy(LobbyNet.instance.Items);
                            gamestate.cards.Copy(LobbyNet.instance.Cards);
                            gamestate.ProduceCardsActions();
                            tablePacker.columnPatcher.items = gamestate.items;
                            tablePacker.columnPatcher.cards = gamestate.cards;
                        }

                        Update();
                    }
                }
                catch (Exception e)
                {
                    // An exception in one pass is logged, with one level of inner exception, and
                    // the loop goes on to the next pass instead of ending.
                    Log.Error(LogTag.GAME, e.Message);
                    Log.Error(LogTag.GAME, e.StackTrace);
                    if (e.InnerException != null)
                    {
                        Log.Error(LogTag.GAME, e.InnerException.Message);
                        Log.Error(LogTag.GAME, e.InnerException.StackTrace);
                    }
                }

                // Sleeps out the rest of a 33.3 ms frame. If the pass took 10 ms, ts is 23.3 and
                // the thread sleeps 23 ms. If it took 33 ms or more, ts is 1 or less and the next
                // pass starts at once.
                float ts = 33.333332f - (timer.ElapsedMilliseconds - t);

                if (ts > 1f)
                {
                    Thread.Sleep((int)ts);
                }
            }

            // Reached only after forceStop ends the loop.
            Kill();
        }

        public override void Start()
        {
            // The physics scene must exist before InitProcessors, which hands phyScene to the
            // processors. The shared scene physics data is set to null once it has been read.
            phyBoss = new PhyBoss(monitor);
            phyBoss.SetBackend((PhyBoss boss) => new PhyBepuBackend(boss));
            Common.Game.Physics.PhyBepu.ReadBepuDescMemory(GameClient.Loaders.SceneLoader.ScenePhysics, out PhyBepuDesc[] descs);
            phyScene = phyBoss.backend.CreateScene(descs);
            phyScene.GeneratePhysicsProcessors(queryExecutor);
            phyScene.logger = Log;
            GameClient.Loaders.SceneLoader.ScenePhysics = null;

            InitProcessors();

            // The session counter is post-incremented, so the event carries the count from before
            // this match and the stored count rises by one.
            ClientAnalytics.instance.SendEvent(new GameEvent("matchStart").
                AddParam("match", LobbyNet.instance.CurrentMatchId).
                AddParam("matchesCountInCurrentSession", ClientAnalytics.instance.Data.matchesCountInCurrentSeesion++));

            net.log.Log(LogTag.GAME, "starting match on server "+net.ServerAddress+" scene "+UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            StartMatch();

            // Items and cards are copied after StartMatch, and the column patcher is repointed
            // afterwards; the restart path in ProcessMatch uses the same order.
            gamestate.items.Copy(LobbyNet.instance.Items);
            gamestate.cards.Copy(LobbyNet.instance.Cards);

            tablePacker.columnPatcher.items = gamestate.items;
            tablePacker.columnPatcher.cards = gamestate.cards;
            
            monitor.RegisterWWW(phyScene.RegisterWWW);

            monitor.RegisterWWW((AutoServer.Server w, Common.Debug.Editor editor) =>
            {
                // Each debug handler takes the request text after its path and returns a string
                // response.
                gamestate.RegisterWWW(www, editor, (string request, Func<string, string> f) => f(request));

                www.AddHandler("/state/advance/", (string req) =>
                {
                    // Runs one tick by hand: begin the tick, sync the monitor's time, run the
                    // action processors, then return the new time.
                    gamestate.StartTick();
                    monitor.time = gamestate.Time;
                    gamestate.RunProcessors(processors.actions);
                    return gamestate.Time.ToString();
                });

                www.AddHandler("/state/history/rollback/", (string req) =>
                {
                    // The request text is a tick time. int.Parse throws on non-numeric text, and
                    // First throws when no history entry has that time. Only the tables are
                    // restored from the entry.
                    int time = int.Parse(req);
                    var h = history.First(a => a.time == time);
                    gamestate.tables.Copy(h.tables);

                    return time.ToString();
                });

                www.AddHandler("/state/history/list/", (string req) =>
                {
                    var sb = new StringBuilder();

                    sb.Append("[");
                    // Writes each stored history time followed by a comma, inside brackets, for
                    // example "[64,65,]".
                    foreach (var a in history)
                        sb.Append(a.time + ",");

                    sb.Append("]");

                    return sb.ToString();
                });                

                www.AddHandler("/match/info/", (string req) =>
                {
                    var sb = new StringBuilder();

                    sb.Append("{\n");
                    sb.AppendFormat("\tServerAddress:'{0}',\n", net.ServerAddress);
                    sb.AppendFormat("\tSessionKey:{0},\n", net.SessionKey);
                    sb.AppendFormat("\tphyDescTables_version:{0},\n", gamestate.phyDescTables.Version);
                    sb.AppendFormat("\tprofiles_version:{0},\n", gamestate.profiles.Version);
                    sb.AppendFormat("\titems_version:{0},\n", gamestate.items.Version);
                    sb.AppendFormat("\tcards_version:{0},\n", gamestate.cards.Version);
                    sb.AppendFormat("\tmatchResult_version:{0},\n", gamestate.matchState.Version);
                    sb.AppendFormat("\tlocalUserID:{0},\n", localUserID);
                    sb.AppendFormat("\tlocalClientID:{0},\n", localClientID);
                    sb.AppendFormat("\tlocalAvatarID:{0},\n", localAvatarID);
                    sb.AppendFormat("\tyaw:{0},\n", localInput.yaw);
                    sb.AppendFormat("\tpitch:{0},\n", localInput.pitch);
                    sb.AppendFormat("\tbuttons:'{0}',\n", localInput.buttons);
                    // Shows how far the applied state trails the newest received time:
                    // lastReceivedTime 120 with gamestate.Time 117 gives 3.
                    sb.AppendFormat("\tGS_apply_lag:{0},\n", lastReceivedTime - gamestate.Time);
                    sb.AppendFormat("\trenderedFrameCount:{0},\n", renderedFrameCount);
                    sb.AppendFormat("\tgamestate_Time:{0},\n", gamestate.Time);
                    sb.AppendFormat("\tunity_timescale:{0},\n", timeScale);
                    sb.AppendFormat("\tlocalTime:{0},\n", localTime);
                    sb.AppendFormat("\ttotalTickCount:{0},\n", totalTickCount);
                    sb.AppendFormat("\tlastReceivedTime:{0},\n", lastReceivedTime);
                    sb.AppendFormat("\tlastAppliedTime:{0},\n", lastAppliedTime);
                    sb.AppendFormat("\tlastConfirmedTime:{0},\n", lastConfirmedTime);
                    sb.AppendFormat("\tcounters_time:{0},\n", displayCounters.measureTime);
                    sb.AppendFormat("\tcounters_frames:{0},\n", displayCounters.frames);
                    sb.AppendFormat("\tcounters_localTime:{0},\n", displayCounters.localTime);
                    sb.AppendFormat("\tUsedMemoryKB:{0},\n", UsedMemoryKB);
                    sb.AppendFormat("\tUnusedMemoryKB:{0},\n", UnusedMemoryKB);
                    sb.AppendFormat("\tReservedMemoryKB:{0},\n", ReservedMemoryKB);
                    sb.AppendFormat("\tpacketsSentToServer:{0},\n", packetsSentToServer);
                    sb.AppendFormat("\tpacketsReceivedFromServer:{0},\n", packetsReceivedFromServer);
                    sb.AppendFormat("\tpacketsSentByServer:{0},\n", packetsSentByServer);
                    sb.AppendFormat("\tpacketsReceivedByServer:{0},\n", packetsReceivedByServer);
                    sb.AppendFormat("\tpacketsSentLost:{0},\n", packetsSentLost);
                    sb.AppendFormat("\tpacketsRecvLost:{0},\n", packetsRecvLost);
                    sb.AppendFormat("\tstateFragments_count:{0},\n\tstateFragments_size:{1},\n", 
                        stateFragments.totalFragments, stateFragments.fullSize);
                    sb.AppendFormat("\tprofileFragments_count:{0},\n\tprofileFragments_size:{1},\n", 
                        profileFragments.totalFragments, profileFragments.fullSize);
                    sb.AppendFormat("\titemFragments_count:{0},\n\titemFragments_size:{1},\n", 
                        itemFragments.totalFragments, itemFragments.fullSize);
                    sb.AppendFormat("\tcardFragments_count:{0},\n\tcardFragments_size:{1},\n", 
                        cardFragments.totalFragments, cardFragments.fullSize);
                    sb.AppendFormat("\tphysicsFragments_count:{0},\n\tphysicsFragments_size:{1},\n", 
                        physicsFragments.totalFragments, physicsFragments.fullSize);
                    sb.AppendFormat("\tmatchFragments_count:{0},\n\tmatchFragments_size:{1},\n", 
                        matchFragments.totalFragments, matchFragments.fullSize);
                    sb.AppendFormat("\tachievementFragments_count:{0},\n\tachievementFragmentss_size:{1},\n", 
                        achievementFragments.totalFragments, achievementFragments.fullSize);
                    sb.AppendFormat("\tinputActions:{0},\n", gamestate.inputActions.inputAction.count);
                    sb.AppendFormat("\tlastSentPacketSizeCommand:{0},\n", lastSentPacketSizeCommand);
                    sb.Append("}");

                    return sb.ToString();
                });

                // Each lambda reads the game state's table set when the editor asks for it, so the
                // editor sees whatever tables the game state holds at that moment.
                editor.AddTableSetEdit("profiles", () => gamestate.profiles);
                editor.AddTableSetEdit("matchstate", () => gamestate.matchState);
                editor.AddTableSetEdit("achievements/pending", () => gamestate.pendingAchievements);
                editor.AddTableSetEdit("input", () => gamestate.inputActions);

                www.AddHandler("/processors/list/", (string req) =>
                {
                    return processors.List();
                });

            });

            // OnMatchDoesNotExist compares against this id.
            matchId = LobbyNet.instance.CurrentMatchId;
        }

        public override void Kill()
        {
        }

        protected override void HideLoadingScreen()
        {
            // Only raises the flag; no hiding is done in this method.
            hideLoadingScreen = true;
        }

        [ProcessorMaker((ProcessorName)6)]
        public Action<GameState> MakeProducerInputActions(QueryExecutor queryExecutor)
        {
            // Both helpers are built once per processor and reused on every tick.
            Action<GameState, Command, Buttons> produceInput = Common.Game.GameState.MakeProducerInputActions(queryExecutor);
            Action<GameState> clearInput = Common.Game.GameState.MakeProcessorClearActions(queryExecutor);

            return (GameState gs) =>
            {
                // This tick's input actions are cleared before new ones are produced, so a
                // replayed tick starts from none.
                clearInput(gs);
                
                // Applies the command made for this tick (also when a received state is replayed),
                // with the buttons of the tick before, so that presses can be told from holds.
                for (int seq = gs.Time; seq == gs.Time; seq++)
                {
                    int s = seq;
                    // For example, gs.Time 70 uses slot 6 and takes buttons from slot 5. At time 0
                    // the previous slot is (-1) & 63 = 63.
                    produceInput(gs, commands[s & MaxCommandsMask], commands[(s - 1) & MaxCommandsMask].buttons);
                    lastAppliedCommand = seq;
                }
            };
        }

        void InitProcessors()
        {
            processors = new Processors<GameState>(
                new [] {typeof(GameState)},
                new object[] {this, phyScene},
                queryExecutor, ProcessorFlags.Update);
        }
        
        protected override void UpdateProxy()
        {
        }

        protected override void ProcessGSTimeout()
        {
            // gsTimeout turns true once, and only while the match is not finished; a finished
            // match never sets it.
            if (!gsTimeout)
            {
                if (!IsFinished())
                {
                    gsTimeout = true;
                }
            }
        }

        protected override void UpdatePhysics()
        {
            phyScene.setControllers(gamestate);
        }

        protected override void SetLocalController()
        {
            // With no avatar of its own (ID 0), or in replay mode, the scene is given a fixed
            // controller ID instead.
            if (replayMode || localAvatarID == 0)
                phyScene.SetLocalController(123);
            else
                phyScene.SetLocalController(localAvatarID);
        }

        protected override void SetControllers()
        {
            phyScene.setControllers(gamestate);
        }

        public override void EnableReplayMode(UInt64 avatarId)
        {
        }

        public override void DisableReplayMode()
        {
        }

        [ProcessorMaker((ProcessorName)74)]
        public Action<GameState> AddCharacterControllerVars(QueryExecutor queryExecutor)
        {
            // Joins the id list against the character controller component. The query is prepared
            // once and run on each tick.
            var localQuery = new Query().
                Join<IdTables>().Components(ts => ts.ids).
                Join<GameStateTables>().Components(ts => ts.characterController).
                Prepare(queryExecutor);
                
            return (GameState gamestate) =>
            {
                // Nothing is tracked until the local avatar exists.
                if (localAvatarID == 0)
                    return;

                // helperIdList is shared, so it is cleared first, leaving the local avatar as the
                // only row the query visits.
                helperIdList.ids.Clear();
                helperIdList.ids.Add(localAvatarID);

                localQuery.Exec(gamestate, helperIdList, gamestate.tables, (GameState gs, UInt64 tmpId, ref EmptyIdComponent tmp, UInt64 avatarID, ref CharacterController ctrl) =>
                {
                    // Each step offset is subtracted and the total is held within [-0.75, 0.75].
                    // For example, from 0.7 a step offset of -0.2 gives 0.9, which is clamped to
                    // 0.75.
                    cameraYOffset -= ctrl.stepOffset; //smoothing
                    cameraYOffset = Math.Max(cameraYOffset, -0.75f); //smoothing threshold
                    cameraYOffset = Math.Min(cameraYOffset, 0.75f);  //smoothing threshold
                    

                    // This processor never lowers fallSpeed; it keeps the largest fall speed it
                    // has seen.
                    fallSpeed = Math.Max(ctrl.fallSpeed, fallSpeed);
                });
            };
        }

        protected override void OnMatchDoesNotExist()
        {
            // Acts only when a match id was set and the missing match is the lobby's current one.
            // Zeroing matchId afterwards makes later reports skip the log and the event.
            if(matchId != 0 && LobbyNet.instance.CurrentMatchId == matchId)
            {
                Log.Warning(LogTag.GAME, "Match does not exist! Loading next match (reconnect)", LobbyNet.instance.CurrentMatchId);
                ClientAnalytics.instance.SendEvent(new GameEvent("matchDoesNotExist").
                    AddParam("match", LobbyNet.instance.CurrentMatchId));
                matchId = 0;
            }
        }

        [ProcessorMaker((ProcessorName)4)]
        public Action<GameState> MakeProcessorAddInputCommands(QueryExecutor queryExecutor)
        {
            return (GameState gamestate) =>
            {
                // lastInputTime is set to localTime below, so a second call within the same step
                // does nothing.
                if (lastInputTime < localTime)
                {
                    // A new command is made at most once per localTime step, stamped with that
                    // tick and kept in its slot of the ring.
                    int seq = localTime;
                    // For example, localTime 130 writes slot 2, overwriting the command stored for
                    // time 66.
                    int i = seq & MaxCommandsMask;

                    commands[i].time = seq;
                    commands[i].observeTime = observedTime;
                    commands[i].client = localClientID;

                    // Live input goes into the command only with an avatar and outside replay.
                    // Otherwise an empty, not-alive command is written.
                    if (localAvatarID != 0 && !replayMode)
                    {
                        commands[i].alive = true;
                        commands[i].buttons = localInput.buttons;

                        // Here localInput belongs to a different avatar than the current one. Aim
                        // is zeroed, yaw is taken from the avatar's transformation when one exists
                        // (which also marks the command not alive), and movement buttons are
                        // masked out while other buttons stay.
                        if (localAvatarID != localInput.localAvatarId)
                        {
                            commands[i].pitch = 0;
                            commands[i].yaw = 0;
                    		var tr = new Transformation();
                            if (localAvatarID != 0 && gamestate.tables.transformation.TryGetCopy(localAvatarID, ref tr))
                            {
                                commands[i].alive = false;
                                commands[i].yaw = tr.rotationAngle;
                            }
                            commands[i].buttons &= ~(Buttons.Forward | Buttons.Backward | Buttons.Left | Buttons.Right);
                        }
                        else
                        {
                            commands[i].pitch = localInput.pitch;
                            commands[i].yaw = localInput.yaw;
                            var tr = new Transformation();
                            gamestate.tables.transformation.TryGetCopy(localAvatarID, ref tr);
                            var bv = new BodyVelocity();
                            gamestate.tables.bodyVelocity.TryGetCopy(localAvatarID, ref bv);
                            var cs = new CharacterState();
                            gamestate.tables.characterState.TryGetCopy(localAvatarID, ref cs);
                            var cw = new CurrentWeapon();
                            gamestate.tables.currentWeapon.TryGetCopy(localAvatarID, ref cw);
                            var rl = new Reloading();
                            gamestate.tables.reloading.TryGetCopy(cw.weapon, ref rl);
                            var cg = new ChangingWeapon();
                            gamestate.tables.changingWeapon.TryGetCopy(cw.weapon, ref cg);
                        }

                        // Hit data is copied whether or not the input matched the avatar.
                        commands[i].hitBoxType = localInput.hitBoxType;
                        commands[i].hitMannequinID = localInput.hitMannequinID;

                        // Adds one for each shot action this tick, so firedBullets is a running
                        // total over the match rather than a per-tick count.
                        for (int k = 0; k < gamestate.inputActions.shotAction.count; k++)
                            firedBullets++;

                        // prevButtons is updated only on this live-input branch.
                        prevButtons = localInput.buttons;
                    }
                    else
                    {
                        commands[i].alive = false;
                        commands[i].buttons = (Buttons)0;
                        commands[i].pitch = 0;
                        commands[i].yaw = 0;
                    }

                    // Respawn is added on both branches and then consumed, so one request marks
                    // one command.
                    if (localInput.respawn)
                    {
                        commands[i].buttons |= Buttons.RESPAWN;
                    }
                    localInput.respawn = false;
                    // Marks this localTime step as done.
                    lastInputTime = localTime;
                }
            };
        }
    }
}
