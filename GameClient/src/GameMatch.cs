/*
 * Runs one client-side match by pairing a background worker with per-frame Unity updates. The
 * constructor picks a networked worker when a Net is given and a single-player worker otherwise,
 * and publishes the object as the static instance. Start must run first: it builds the managers,
 * the local game state and the local avatar, then starts the worker. Each Update starts the
 * worker's ProcessMatch thread once the avatar and zombie managers are ready, copies the worker's
 * state in Sync under the worker's lock, then calls FrameUpdate on every manager. Kill clears the
 * instance and joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ES;
using Common;
using Common.Debug;
using Common.Game;
using Common.Game.Physics;
using UnityEngine;
using GameClient.Managers.Game;
using GameClient.Network;
namespace GameClient
{
    public class GameMatch
    {
        /// <summary>
        /// Fields on this worker are written by the worker thread, so they are only read or reset
        /// inside Sync while its LockObject is held.
        /// </summary>
        private Common.Game.IGameMatchWorker worker;
        /// <summary>
        /// Set by the constructor and cleared by Kill; building a second match overwrites it.
        /// </summary>
        public static GameMatch instance { get; private set; }
        /// <summary>
        /// Stays null until Update sees both spawn checks pass; the null check is what keeps the
        /// thread from being started twice.
        /// </summary>
        private Thread workerThread;

        protected Common.Game.MatchMonitor monitor;

        public GameState gamestate;

        /// <summary>
        /// Latches to true the first time Sync sees the worker's result flag and is never cleared
        /// here; IsFinished reads it together with matchResultShowed.
        /// </summary>
        private bool matchResultRecieved;
        public bool matchResultShowed;
        /// <summary>
        /// Sync adds the worker's offset and clamps the sum to plus or minus CameraYMaxOffset, and
        /// CorrectCameraYOffset decays it back toward zero each frame.
        /// </summary>
        public float cameraYOffset;
        /// <summary>
        /// Holds the largest value the worker has reported; Sync never lowers it.
        /// </summary>
        public float fallSpeed;

        /// <summary>
        /// Taken from the lobby in Start and set to zero by Sync once the worker reports no match
        /// id.
        /// </summary>
        public ulong matchId;

        public static Common.Debug.ILogger Log { get; private set; }

        public ulong localUserID;
        public ulong localClientID;
        public ulong localAvatarID;
        public ulong localTeamID;
        public int localTime;
        public CharacterSheetParams localCharSheetParams;
        public bool replayMode;
        public bool pauseMode;
        public int deathTime;
        public int respawnCount;

        public long GSCurrentTimeout;
        public long DataCurrentTimeout;

        /// <summary>
        /// Stays -1 until the first Sync, and is then a tick count used to derive the remaining
        /// match time in the statistics closure.
        /// </summary>
        public int lastReceivedTime = -1;

        public bool GsTimeout { get { return worker.gsTimeout; } }

        public Common.Game.GameMatchBase.LocalInput localInput;

        public bool isPacketLoss;
        public bool isHighPing;

        public int packetLostDisplayCounter;
        public int highPingDisplayCounter;
        public int lowFpsDisplayCounter;
        public int connectionLostDisplayCounter;

        public IdTables helperIdList = new IdTables();

        public int podkrutka;

        public int netLerpTime = 8;

        public int netServerTime;

        public int idleTickCount;

        public int extrapolatedTickCount;

        public int serverCommandLoss;

        public bool mispredicted;

        public bool applyTimeout;

        /// <summary>
        /// Starts at the extremes, MaxValue for the minimum and 0 for the maximum, until Sync
        /// overwrites both with the worker's figures.
        /// </summary>
        public int applyLagMin = Int32.MaxValue;

        public int applyLagMax = 0;

        public int debugShowLead = 0;
        public int debugShowTicksPerFrame = 0;
        public int debugShowRawTicksPerFrame = 0;

        public float packetsSentLost = 0;
        public float packetsRecvLost = 0;
        public int totalIncomingBytesPerSecGamestate = 0;
        public int totalIncomingBytesPerSecMatchstate = 0;
        public int totalIncomingBytesPerSecAchievements = 0;
        public int totalOutgoingBytesPerSecCmd = 0;
        public int totalOutgoingCountCommand = 0;
        public int totalOutgoingCountCommandSelf = 0;
        public int totalCommandSize = 0;
        /// <summary>
        /// Together these delay the loading screen hide: HideLoadingScreen arms a two second timer
        /// and Update hides the screen when it runs out.
        /// </summary>
        bool hideLoadingScreen;
        float hideLoadingScreenTimer;

        /// <summary>
        /// Private latch so that the match finish request is sent once, even though the worker's
        /// flag stays set.
        /// </summary>
        private bool gsTimeout;
        /// <summary>
        /// The monitor is created first because Log comes from it and both worker types are built
        /// with it.
        /// </summary>
        public GameMatch(Common.Game.Net net)
        {
            monitor = new Common.Game.MatchMonitor();
            Log = monitor.Log;

            localUserID = 1;

            if (net != null)
                worker = new GameMatchWorker(net, monitor);
            else
                worker = new GameMatchWorkerSinglePlayer(monitor);

            instance = this;
        }

        /// <summary>
        /// Must be called after construction and before Update, which dereferences avatarManager
        /// and zombieManager. List order is the FrameUpdate order, and the raycast manager is added
        /// last so it runs after all the others.
        /// </summary>
        public void Start()
        {
            localInput = new Common.Game.GameMatchBase.LocalInput();
            comparer = new TableComparer();

            // This changes Unity's global fixed timestep to 30 steps per second, the same rate
            // used when ticks are divided by 30 in the statistics closure.
            FixedDeltaTime = 1.0f / 30.0f;

            UI.HUD.MatchResultScreen.Init(queryExecutor);
            UI.HUD.StatsWindow.Init(queryExecutor);
            UI.HUD.KillerInfo.Init(queryExecutor);

            // The death log and, below, the minimap marker managers are only added for a networked
            // worker, so GetManager returns null for them in single-player.
            if (worker is GameMatchWorker)
            {
                managers.Add(new DeathLogManager(this, queryExecutor));
            }

            managers.Add(new CharacterAnimationManager(this));

            avatarManager = new AvatarManager(this, queryExecutor);
            raycastManager = new Managers.Game.RaycastManager(this);

            managers.Add(avatarManager);
            managers.Add(new ComponentManager(this));
            managers.Add(new WeaponChangeManager(this));
            managers.Add(zombieManager = new ZombieManager(this, queryExecutor));

            if (worker is GameMatchWorker)
            {
                managers.Add(new MiniMapMarkerManager(this, queryExecutor));
            }

            managers.Add(new Managers.Game.EffectManager(this, queryExecutor));

            managers.Add(new PlayerNickManager(this, queryExecutor));
            managers.Add(new DamageMarkerManager(this, queryExecutor));

            managers.Add(new RewardManager(this, queryExecutor));

            managers.Add(new PickupManager(this, queryExecutor));
            managers.Add(new PickupsAnimationManager(this, queryExecutor));
            managers.Add(new GrenadeManager(this, queryExecutor));
            managers.Add(new FlinchManager(this, queryExecutor));

            managers.Add(raycastManager);

            // Prepares the score query once and stores the resulting closure in
            // UpdateClientStatistics, which Update calls later.
            MakeUpdateClientStatistics();
            if (LobbyNet.instance != null)
            {
                matchId = LobbyNet.instance.CurrentMatchId;
            }
            gamestate = new GameState(monitor, comparer, new PhyDescTables(), new UserTables(), new ItemTables(), new CardTables(), new MatchStateTables(), new InputActionTables(), new NavAgentTables(), new AchievementTables(), null);

            // Для исключения повторения id объекта клиента и объекта сервера
            gamestate.tables.gameEntity.nextID += 1000 * 10000;

            // Needs gamestate, so it must come after the tables are created.
            avatarManager.CreateLocalAvatar();

            // Only initialises the worker; ProcessMatch is started on its own thread later, by
            // Update.
            worker.Start();
        }

        /// <summary>
        /// Clears the instance first, resets the shared Net server if there is one, and asks the
        /// worker to stop. Join blocks the caller until ProcessMatch returns; if the thread never
        /// started, nothing waits.
        /// </summary>
        public void Kill()
        {
            instance = null;
            if (Common.Game.Net.instance != null)
                Common.Game.Net.instance.ResetServer();
            worker.forceStop = true;
            if (workerThread != null)
                workerThread.Join();
        }

        private void MakeUpdateClientStatistics()
        {
            // Joins each avatar row with its velocity, follows avatar.client to the client row,
            // and then joins the match-state score tables, so the callback receives one avatar,
            // client and score set per row.
            var queryScore =
                new Query().
                    Join<GameStateTables>().
                        Components(
                            (GameStateTables ts) => ts.bodyVelocity,
                            (GameStateTables ts) => ts.avatar).
                    Join<GameStateTables>(
                        (GameStateTables ts) => ts.avatar,
                        (Common.Game.Avatar c) => c.client).
                        Components(
                            (GameStateTables ts) => ts.client).
                Join<MatchStateTables>().
                    Components(
                        (MatchStateTables ts) => ts.totalScore,
                        (MatchStateTables ts) => ts.liveScore).
                Prepare(queryExecutor);

            // The argument is the interval count, so inMatchSeconds is count times 15; for
            // example, a count of 3 reports 45.
            UpdateClientStatistics = (playerInMatchInterval) =>
            {
                // Nothing is sent once the match result is in or before Sync has supplied a local
                // client id.
                if (IsFinished()) return; // Не обновитьься оффлайн
                if (localClientID == 0) return;

                int localKills = 0;
                int localDeaths = 0;
                Common.MatchesCount matchesCount;
                matchesCount = default(Common.MatchesCount); // Magic to remove "unassigned variable" error
                float localMoveDistance = 0;
                queryScore.Exec(gamestate, gamestate.tables,
                                        gamestate.tables, gamestate.matchState,
                                        (Common.Game.GameState gs,
                                        ulong avatarID, ref BodyVelocity vel, ref Common.Game.Avatar avatar,
                                        ulong clientID, ref Client client,
                                        ulong scoreID, ref ClientScore totalScore, ref ClientScore liveScore) =>
                                        {
                                            // Only the local client's row is kept; kills, deaths
                                            // and distance are the sum of the total and live
                                            // scores. If several rows match, the last one wins.
                                            if (clientID == localClientID)
                                            {
                                                localKills = totalScore.kills + liveScore.kills;
                                                localDeaths = totalScore.deaths + liveScore.deaths;
                                                localMoveDistance =
                                                    totalScore.runDistance + totalScore.walkDistance
                                                    + liveScore.runDistance + liveScore.walkDistance;
                                            }
                                        });

                // matchesCount starts at its default value, which is what gets reported if the
                // copy does not fill it.
                GameClient.Network.LobbyNet.instance.Users.matchesCount.TryGetCopy(GameClient.Network.LobbyNet.instance.CurrentProfile.UserId, ref matchesCount);
                Common.Game.MatchState matchState;
                matchState = default(Common.Game.MatchState); // Magic to remove "unassigned variable" error
                Common.Game.MatchSettings matchSettings;
                matchSettings = default(Common.Game.MatchSettings); // Magic to remove "unassigned variable" error
                // Match state and settings are both read from entity id 1.
                gamestate.matchState.matchState.TryGetCopy(1, ref matchState);
                gamestate.matchState.matchSettings.TryGetCopy(1, ref matchSettings);
                // Ticks are turned into whole seconds by integer division by 30. For example, a
                // switch time of 3000 and a last received time of 1200 give 1800 / 30 = 60, and a
                // duration of 300 then gives a MatchTime of 240.
                int matchLeftTime = (matchState.matchModeSwitchTime - lastReceivedTime) / 30;
                float matchTime = matchSettings.matchDuration - (float)matchLeftTime;
                GameClient.Analytics.GameEvent analyticsEvent = new GameClient.Analytics.GameEvent("playerInMatchStats");
                analyticsEvent.AddParam("matchID", matchId);
                analyticsEvent.AddParam("matchesCountInCurrentSession", Analytics.ClientAnalytics.instance.Data.matchesCountInCurrentSeesion);
                analyticsEvent.AddParam("inMatchSeconds", playerInMatchInterval * analPlayerInMatchSendIntervalSec);
                analyticsEvent.AddParam("matchLeftTime", matchLeftTime);
                analyticsEvent.AddParam("matchMode", matchState.matchMode);
                analyticsEvent.AddParam("deaths", localDeaths);
                analyticsEvent.AddParam("kills", localKills);
                analyticsEvent.AddParam("moveDistance", localMoveDistance);
                analyticsEvent.AddParam("instantFps", UI.HUD.FpsIndicator.globalFps);
                analyticsEvent.AddParam("lowFpsDisplayCounter", lowFpsDisplayCounter);
                analyticsEvent.AddParam("packetLostDisplayCounter", packetLostDisplayCounter);
                analyticsEvent.AddParam("connectionLostDisplayCounter", connectionLostDisplayCounter);
                analyticsEvent.AddParam("highPingDisplayCounter", highPingDisplayCounter);
                analyticsEvent.AddParam("TotalStartedMatchesCount", matchesCount.startedMatchesCount);
                analyticsEvent.AddParam("Wins", matchesCount.wins);
                analyticsEvent.AddParam("Losses", matchesCount.losses);
                analyticsEvent.AddParam("Drops", matchesCount.drops);
                analyticsEvent.AddParam("Disconnects", matchesCount.disconnects);
                analyticsEvent.AddParam("Kicks", matchesCount.kicks);
                analyticsEvent.AddParam("MatchTime", matchTime);
                Analytics.ClientAnalytics.instance.SendEvent(analyticsEvent);
            };
        }

        /// <summary>
        /// Started together with the worker thread, so GetMatchSeconds counts from the moment the
        /// match actually begins processing.
        /// </summary>
        protected Stopwatch timer = new Stopwatch();
        private int respawnTime = -1;

        /// <summary>
        /// Set to 1 when the thread starts and incremented after each send, so a report is sent
        /// each time the elapsed seconds pass the next multiple of 15.
        /// </summary>
        int analPlayerInMatchIntervalCounter;
        const int analPlayerInMatchSendIntervalSec = 15; // Отправка аналитики о матче каждые

        /// <summary>
        /// Set on every Sync that gets the lock and never cleared in this class.
        /// </summary>
        public bool hasNewData;

        protected ES.QueryExecutor queryExecutor = new ES.QueryExecutor();

        private readonly List<Managers.Game.Manager> managers = new List<Managers.Game.Manager>();

        /// <summary>
        /// Units per second used by CorrectCameraYOffset.
        /// </summary>
        readonly float cameraYOffsetCorrectionSpeed = 1.0f;

        protected TableComparer comparer;
        Managers.Game.AvatarManager avatarManager;
        ZombieManager zombieManager;
        Managers.Game.RaycastManager raycastManager;

        public void Update()
        {
            // Both managers must report ready before the simulation thread starts; the timer and
            // the analytics counter start at the same moment.
            if (workerThread == null && avatarManager.ReadyToSpawn() && zombieManager.ReadyToSpawn())
            {
                workerThread = new Thread(worker.ProcessMatch);
                workerThread.Start();
                timer.Start();
                analPlayerInMatchIntervalCounter = 1;
            }

            if (hideLoadingScreen)
            {
                // Uses unscaled time so the countdown still runs when the time scale is changed.
                // Mathf.Max clamps it to exactly 0, which is why the equality test below works.
                hideLoadingScreenTimer = Mathf.Max(0, hideLoadingScreenTimer - Time.unscaledDeltaTime);
                if (hideLoadingScreenTimer.Equals(0))
                {
                    UI.MainCanvas.HideLoadingScreen();
                    hideLoadingScreen = false;
                }
                // если запущен LoadingScene или MainLoop уже не работает, то экран перезагрузки будет назойливо мозолить
                // для этого, если все загружено, то убираем его под ковер
            }

            // Sync runs before the managers so that their FrameUpdate sees this frame's copy of
            // the worker state.
            Sync();
            CorrectCameraYOffset(DeltaTime);
            foreach (var m in managers)
            {
                m.FrameUpdate();
            }

            // With the counter at 1, the first report goes out once GetMatchSeconds exceeds 15,
            // that is at 16 after rounding, and the next one after 30. Tutorial matches never send
            // it.
            if (!Tutorial.TutorialController.TutorialMatch && GetMatchSeconds() > analPlayerInMatchIntervalCounter * analPlayerInMatchSendIntervalSec)
            {
                UpdateClientStatistics(analPlayerInMatchIntervalCounter);
                analPlayerInMatchIntervalCounter++;
            }
        }

        /// <summary>
        /// Null until Start runs MakeUpdateClientStatistics.
        /// </summary>
        Action<int> UpdateClientStatistics;

        /// <summary>
        /// Moves the offset toward zero by dt times speed without crossing zero. For example, 0.5
        /// with a dt of 0.1 becomes 0.4, and -0.05 becomes 0.
        /// </summary>
        private void CorrectCameraYOffset(float dt)
        {
            var deltaOffset = dt * cameraYOffsetCorrectionSpeed;
            if (cameraYOffset > 0)
            {
                cameraYOffset = Math.Max(0, cameraYOffset - deltaOffset);
            }
            else if (cameraYOffset < 0)
            {
                cameraYOffset = Math.Min(0, cameraYOffset + deltaOffset);
            }
        }

        public const float CameraYMaxOffset = 0.75f;

        /// <summary>
        /// Compares exact runtime types, so a subclass of T is not returned; the first match is
        /// returned, or null when there is none.
        /// </summary>
        public T GetManager<T>() where T : Managers.Game.Manager
        {
            return managers.FirstOrDefault(m => m.GetType() == typeof(T)) as T;
        }

        public AvatarManager GetAvatarManager()
        {
            return avatarManager;
        }

        public bool IsFinished()
        {
            return matchResultShowed || matchResultRecieved;
        }

        /// <summary>
        /// Stays -1 until the first Sync copies the worker's value.
        /// </summary>
        public int GetRespawnTime()
        {
            return respawnTime;
        }

        /// <summary>
        /// Reads and writes Unity's global value, so setting it affects the whole game, not only
        /// this match.
        /// </summary>
        protected float FixedDeltaTime
        {
            get { return UnityEngine.Time.fixedDeltaTime; }
            set { UnityEngine.Time.fixedDeltaTime = value; }
        }

        protected float DeltaTime
        {
            get { return UnityEngine.Time.deltaTime; }
        }

        void Sync()
        {
            // Waits at most 1 ms for the lock. If the worker holds it, the frame skips Sync and
            // keeps the values copied last time.
            if (!System.Threading.Monitor.TryEnter(worker.LockObject, 1))
                return;

            try
            {
                // Fires once, because matchId is zeroed here and stays zero.
                if (this.matchId != 0 && worker.matchId == 0)
                {
                    Log.Warning(LogTag.API, "Trying to match next reconnect", this.matchId);

                    Analytics.GameEvent ev = new Analytics.GameEvent("matchFinish");
                    ev.AddParam("reason", "matchAlreadyFinished");
                    Analytics.ClientAnalytics.instance.SendEvent(ev);
                    matchId = 0;
                }

                // Tables are copied first so that the later reads of client team, character sheet
                // and team score see this frame's data.
                gamestate.CopyTables(worker.gamestate);
                // Runs only on the first frame the worker reports a result; the possession health
                // update is merged into the lobby's user data then.
                if (!matchResultRecieved && worker.matchResultRecieved)
                {
                    matchResultRecieved = true;
                    LobbyNet.instance.Users.possessionHealth.Merge(worker.possessionHealthUpdate);

                    // Временный хак, решить проблему быстрее не получилось
                    gamestate.matchState.teamScore.GetCopy(1);
                    gamestate.matchState.teamScore.GetCopy(2);

                    if (localClientID != 0)
                    { // [И] Клиент видит трехсекундные участки второй раз => матч идет дважды перед показом таймлайна с результатом
                        // [И] Залип таймлайн о завершении матча после 1й попытки добавить карточку в инвентарь
                        // Cause: worker.gameState.RemoveEntity(localClientID) на сервере
                        gamestate.tables.client.GetCopy(localClientID);
                    }


                }
                // This runs before localAvatarID and replayMode are overwritten below, so it
                // compares the old mode with the new one and can still remove the previous local
                // avatar. Either transition also clears corpses, death markers and pickups.
                if (replayMode != worker.replayMode)
                {
                    if (!replayMode)
                    {// Отображение началось: удаляем свой аватар
                        avatarManager.RemoveAvatar(worker.localAvatarID);
                    }
                    else
                    {// Отображение прекратилось: удаляем всех кроме своего аватара
                        avatarManager.RemoveAvatar(localAvatarID);
                    }
                    avatarManager.ForceDeleteCorpses();
                    GetManager<PlayerNickManager>().RemoveDeathMarkers();
                    GetManager<PickupManager>().Reset();
                }
                localClientID = worker.localClientID;
                localAvatarID = worker.localAvatarID;
                // The team is read only the first time a client id is known and is kept
                // afterwards.
                if (localTeamID == 0 && localClientID != 0)
                {
                    localTeamID = gamestate.tables.client.GetCopy(localClientID).team;
                }

                localTime = worker.localTime;
                // Timeouts are only copied once a local client exists.
                if (localClientID != 0)
                {
                    GSCurrentTimeout = worker.GSCurrentTimeout;
                    DataCurrentTimeout = worker.DataCurrentTimeout;
                }
                if (localAvatarID != 0)
                {
                    gamestate.tables.characterSheetParams.TryGetCopy(localAvatarID, ref localCharSheetParams);
                }

                lastReceivedTime = worker.lastReceivedTime;

                replayMode = worker.replayMode;
                deathTime = worker.deathTime;
                respawnCount = worker.respawnCount;

                // Sends the request on the first frame the worker reports a timeout.
                if (worker.gsTimeout && !gsTimeout)
                {
                    if (LobbyNet.instance != null)
                        LobbyNet.instance.SendMatchFinishInfoRequest();
                    gsTimeout = true;
                }

                // For example, an offset of 0.6 plus a worker offset of 0.3 gives 0.9, which is
                // clamped to 0.75.
                fallSpeed = Math.Max(worker.fallSpeed, fallSpeed);
                cameraYOffset =
                    Mathf.Clamp(
                        cameraYOffset + worker.cameraYOffset,
                        -CameraYMaxOffset,
                        CameraYMaxOffset);

                // Zeroing the worker's values under the lock consumes them, so each delta is added
                // only once.
                worker.fallSpeed = 0;
                worker.cameraYOffset = 0;

                isPacketLoss = worker.isPacketLoss;
                isHighPing = worker.isHighPing;

                podkrutka = this.worker.podkrutka;
                netLerpTime = this.worker.netLerpTime;
                netServerTime = this.worker.netServerTime;
                idleTickCount = this.worker.idleTickCount;
                extrapolatedTickCount = this.worker.extrapolatedTickCount;
                serverCommandLoss = this.worker.serverCommandLoss;

                applyTimeout = this.worker.applyTimeout;
                applyLagMin = this.worker.applyLagMin;
                applyLagMax = this.worker.applyLagMax;

                debugShowLead = this.worker.debugShowLead;
                debugShowTicksPerFrame = this.worker.debugShowTicksPerFrame;
                debugShowRawTicksPerFrame = this.worker.debugShowRawTicksPerFrame;

                packetsSentLost = this.worker.packetsSentLost;
                packetsRecvLost = this.worker.packetsRecvLost;
                totalIncomingBytesPerSecGamestate = this.worker.totalIncomingBytesPerSecGamestate;
                totalIncomingBytesPerSecMatchstate = this.worker.totalIncomingBytesPerSecMatchstate;
                totalIncomingBytesPerSecAchievements = this.worker.totalIncomingBytesPerSecAchievements;
                totalOutgoingBytesPerSecCmd = this.worker.totalOutgoingBytesPerSecCmd;
                totalOutgoingCountCommand = this.worker.totalOutgoingCountCommand;
                totalOutgoingCountCommandSelf = this.worker.totalOutgoingCountCommandSelf;
                totalCommandSize = this.worker.totalCommandSize;

                respawnTime = worker.GetRespawnTime();

                var cam = avatarManager.LocalAvatarCamera;
                // Hit data is only refreshed outside replay with a live avatar and camera;
                // otherwise localInput keeps its previous values. It is handed to the worker on
                // every Sync either way.
                if (!replayMode && localAvatarID != 0 && cam != null)
                {
                    localInput.hitBoxType = raycastManager.hitBoxType;
                    localInput.hitMannequinID = raycastManager.hitMannequinID;
                }
                worker.localInput = localInput;

                // The hide is armed only once the worker allows it, a client is known and team
                // scores exist; the !hideLoadingScreen check stops the timer from being restarted
                // while it runs.
                if (worker.hideLoadingScreen && localClientID != 0 && !hideLoadingScreen && gamestate.matchState.teamScore.count > 0)
                {
                    HideLoadingScreen();
                }

                hasNewData = true;
            }
            finally
            {
                System.Threading.Monitor.Exit(worker.LockObject);
            }
        }

        /// <summary>
        /// Rounds half up: 1499 ms gives 1 and 1500 ms gives 2.
        /// </summary>
        public int GetMatchSeconds()
        {
            return (int)((float)timer.ElapsedMilliseconds / 1000.0f + 0.5f);
        }

        /// <summary>
        /// Arms the two second countdown that Update runs down before hiding the screen.
        /// </summary>
        private void HideLoadingScreen()
        {
            hideLoadingScreen = true;
            hideLoadingScreenTimer = 2f;
        }
    }
}
