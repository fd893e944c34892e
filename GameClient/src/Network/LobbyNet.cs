/*
 * Keeps the client's session with the lobby server: it opens a LobbyClient connection, logs in,
 * and wraps each lobby request in a method that sends a message and handles the typed reply,
 * mostly by updating the cached item, card, map and user tables or by calling the caller back.
 * ProcessIncomingMessagesAndCallbacks and Update do nothing on their own, so both must be called
 * repeatedly. Update times out the connection attempt, sends keep-alive pings and limits how long
 * a session restore may take. RestoreSession reuses the user id and restore key that a successful
 * SendLoginData stores, so a login must come first. Kicks, match awards, battle results, game
 * server lists and match finish tables arrive through handlers registered when each client is
 * built, not through per-request callbacks.
 */
using System;
using System.Net;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;
using Common.Lobby;
using Common.Lobby.Protocol;
using static Common.Lobby.Protocol.C2L;
using static Common.Lobby.Protocol.L2C;
using Common.Debug;
using Facebook.Unity;
using System.Security.Cryptography;
using GameClient.UI.MainMenu;
using GameClient.UI.MainMenu.Views.MatchResults;

namespace GameClient.Network {
    public class LobbyNet {
        /// <summary>
        /// Set by the constructor, so the most recently built LobbyNet is the one other code
        /// reaches; TryLevelUp and MatchAwardReceived also read tables and profile through it.
        /// </summary>
        public static LobbyNet instance;
        /// <summary>
        /// Main connection used by every request method; replaced on each login and swapped for the
        /// restore client when a session restore succeeds.
        /// </summary>
        Common.Lobby.LobbyClient lobbyClient;
        /// <summary>
        /// Second connection that exists only while a session restore is running;
        /// ConnectionRestoreInProgress is derived from it being non-null.
        /// </summary>
        Common.Lobby.LobbyClient restoreLobbyClient;

        /// <summary>
        /// All timing limits are seconds of unscaled time accumulated in Update; this one bounds
        /// the wait for the first connection before ForceError is called.
        /// </summary>
        public const float ConnectTime = 10f;
        /// <summary>
        /// A restore attempt whose RestoreTime reaches this value is closed and counted as one
        /// failed try.
        /// </summary>
        public const float MaxRestoreTime = 15f;
        /// <summary>
        /// Once a ping is outstanding and pingTimeElapsed passes this, the main client is forced
        /// into an error.
        /// </summary>
        public const float MaxSendTime = 10f;
        /// <summary>
        /// Interval between keep-alive pings on an idle, connected main client.
        /// </summary>
        const float PingTime = 5f; // sec

        float pingTimeElapsed;
        /// <summary>
        /// While true no new ping is sent; the Pong reply clears it, and Update treats a long wait
        /// as a send timeout.
        /// </summary>
        bool pongWait; // wait for pong to send next ping
        /// <summary>
        /// Reset on every login; only grows while the main client has not connected and no connect
        /// error has been flagged.
        /// </summary>
        float connectionTimeElapsed;
        /// <summary>
        /// Volatile so a write from a message handler is seen by the login coroutine's wait loop,
        /// which stops waiting when it becomes true.
        /// </summary>
        public volatile bool showErrorWindow;
        /// <summary>
        /// Optional; when null the game server list reply is dropped and battle requests go out
        /// without ping data.
        /// </summary>
        public Pinger pinger;

        public Common.ItemTables Items { get; private set; }
        public Common.CardTables Cards { get; private set; }
        public Common.MapTables Maps { get; private set; }
        public Common.UserTables Users { get; private set; }
        public UI.MainMenu.Profile CurrentProfile { get; private set; }
        /// <summary>
        /// True from the moment RestoreSession creates a restore client until it succeeds, fails,
        /// times out or hits an authentication error.
        /// </summary>
        public bool ConnectionRestoreInProgress => restoreLobbyClient != null;
        /// <summary>
        /// Grows by one for each restore that times out or errors; only ResetReconnectTime sets it
        /// back to zero.
        /// </summary>
        public int ConnectionRestoreTryCount { get; private set; }
        public bool KickedByLobby { get; private set; }

        public float RestoreTime { get; private set; }
        public ulong CurrentMatchId { get; private set; }

        /// <summary>
        /// Set when the lobby answers a restore with an authentication error, and cleared at the
        /// next login.
        /// </summary>
        public bool RestoreConnectionAuthFailed { get; private set; }
        /// <summary>
        /// Taken from the successful login reply and sent back in the RestoreSession message to
        /// resume the session.
        /// </summary>
        public long RestoreSessionKey { get; private set; }
        public bool Connecting { get; private set; }

        /// <summary>
        /// Local time minus server time, filled after each successful login; positive when the
        /// local clock is ahead.
        /// </summary>
        public TimeSpan ClientServerTimeDiff;

        /// <summary>
        /// Holds one league's top list as parallel arrays, so ids[i], names[i] and scores[i]
        /// describe the same entry, plus the local player's own rank and score.
        /// </summary>
        public class Leaderboard {
            public ulong[] ids;
            public string[] names;
            public int[] scores;
            public long localRank;
            public int localScore;
        }

        /// <summary>
        /// Keyed by league; an entry is missing while a top request for that league is in flight.
        /// </summary>
        public readonly Dictionary<ulong, Leaderboard> leaderboards = new Dictionary<ulong, Leaderboard>();

        /// <summary>
        /// Requires the client to exist, not to be flagged inactive by an error, and to report
        /// itself connected.
        /// </summary>
        public bool Connected => lobbyClient != null && !lobbyClientInactive && lobbyClient.Connected;
        /// <summary>
        /// Only checks that a live client object exists, so it is true during the connection
        /// attempt as well.
        /// </summary>
        public bool LobbyClientCreated => lobbyClient != null && !lobbyClientInactive;

        /// <summary>
        /// Set once the connect timeout has fired so Update stops counting and does not force the
        /// same error again.
        /// </summary>
        bool connectErrorReceived;

        /// <summary>
        /// The match finish table is kept with the time it arrived, and the try counter lets
        /// callers decide when to stop re-requesting it.
        /// </summary>
        public MatchFinishTable LastMatchFinishTable { get; private set; }
        public DateTime LastMatchFinishTableTime { get; private set; }
        public int LastMatchFinishTableRequestTryCount { get; private set; }
        public bool UncompletedMatchInfoRequest { get; private set; }
        public bool UncompletedCurrentMatchInfoRequest { get; private set; }
        public bool InMatch { get; private set; }

        /// <summary>
        /// Registers itself as the shared instance and starts with empty tables that the Request
        /// methods later fill by copying server data into them.
        /// </summary>
        public LobbyNet() {
            instance = this;

            Items = new Common.ItemTables();
            Cards = new Common.CardTables();
            Users = new Common.UserTables();
            Maps = new Common.MapTables();
        }

        /// <summary>
        /// Makes the next successful login build a fresh profile and restart analytics, as the
        /// first login did.
        /// </summary>
        public void ResetFirstLogin() {
            firstLogin = true;
        }
        /// <summary>
        /// Closes only the main client; a restore client in progress is left alone.
        /// </summary>
        public void Stop() {
            if (lobbyClient != null) {
                lobbyClient.Close();
            }
        }

        /// <summary>
        /// Invoked after a new match award has been applied and the refreshed profile copied into
        /// Users.
        /// </summary>
        public delegate void MatchAwardReceivedCallback(MatchAward matchAward);
        public MatchAwardReceivedCallback onMatchAwardReceivedCallback;

        /// <summary>
        /// Each client is pumped inside its own try block, so an exception from the main client is
        /// logged and does not stop the restore client from being processed in the same call.
        /// </summary>
        public void ProcessIncomingMessagesAndCallbacks() {
            try {
                // A client flagged inactive by its error callback is no longer pumped, even though
                // the object is kept.
                if (lobbyClient != null && !lobbyClientInactive) {
                    lobbyClient.ProcessIncomingMessages();
                }
            } catch (Exception e) {
                ClientMonitor.logger.Error(LogTag.SERVER_SOCKET, "Could not process incoming message: " + e);
            }

            try {
                if (restoreLobbyClient != null)
                    restoreLobbyClient.ProcessIncomingMessages();
            } catch (Exception e) {
                ClientMonitor.logger.Error(LogTag.SERVER_SOCKET, "Could not process incoming message (restore client): " + e);
            }
        }

        /// <summary>
        /// Resolves the configured lobby host to its first IPv4 address, builds a LobbyClient that
        /// decodes each L2C message kind with the matching unpacker, registers the handlers for
        /// messages that have no request callback, and starts connecting before returning.
        /// </summary>
        Common.Lobby.LobbyClient InitLobbyClient() {
            var host = Launcher.ConfigStorage.lobbyAddress;
            ClientMonitor.logger.Log(LogTag.SERVER_SOCKET, $"Connect to lobby. Address: {host}");
            IPAddress endPoint;
            try {
                // First throws when the host has no IPv4 address, so that case also lands in the
                // catch and falls back to the loopback address, like any DNS failure.
                endPoint = Dns.GetHostAddresses(Launcher.ConfigStorage.lobbyAddress).First(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            } catch (Exception e) {
                ClientMonitor.logger.Error(LogTag.SERVER_SOCKET, $"DNS GetHostAddresses Error: {e}");
                ClientMonitor.logger.Warning(LogTag.SERVER_SOCKET, "Using 127.0.0.1 lobby address!");
                endPoint = IPAddress.Parse("127.0.0.1");
            }

            // The unpacker lambda indexes L2C.unpackers by the numeric message kind, and the last
            // argument is the number of names in L2C.MessageKind.
            LobbyClient newLobbyClient = new LobbyClient(4096,
                (kind, unpacker) => L2C.unpackers[(int)kind](unpacker),
                new IPEndPoint(endPoint, Launcher.ConfigStorage.lobbyPort),
                Enum.GetNames(typeof(L2C.MessageKind)).Length);

            // Both the main and the restore client get the normal error handler here;
            // RestoreSession then replaces it on its own client.
            SetErrorCallback(newLobbyClient);
            newLobbyClient.SetHandler<L2C.Kick>(L2C.Kick.Id, Kick);
            newLobbyClient.SetHandler<MatchAward>(L2C.MatchAward.Id, MatchAwardReceived);
            newLobbyClient.SetHandler<ToBattleResult>(L2C.ToBattleResult.Id, ToBattleResultReceived);
            newLobbyClient.SetHandler<GetGameServersResult>(L2C.GetGameServersResult.Id,
                    r => {
                        if (pinger != null)
                            pinger.ReceiveGameServers(r);
                    });
            newLobbyClient.SetHandler<MatchFinishTable>(MatchFinishTable.Id, MatchFinishTableReceived);

            // Cleared on every new client, including restore clients, so a kick flag only
            // describes the current connection.
            KickedByLobby = false;
            newLobbyClient.Connect();
            return newLobbyClient;
        }

        /// <summary>
        /// Records the kick and raises showErrorWindow, which also ends a login coroutine that is
        /// still waiting to connect.
        /// </summary>
        void Kick(Kick kick) {
            ClientMonitor.logger.Add(LogLevel.WARNING, LogTag.SERVER_SOCKET, "Kicked by lobby! Reason: " + kick.reason);
            KickedByLobby = true;
            showErrorWindow = true;
        }

        /// <summary>
        /// On any client error, marks the main connection unusable: Connected and
        /// LobbyClientCreated turn false and ProcessIncomingMessagesAndCallbacks and Update skip
        /// the client until a new login or restore.
        /// </summary>
        void SetErrorCallback(LobbyClient c) {
            c.errorCallback = e => {
                ClientMonitor.logger.Error(LogTag.SERVER_SOCKET, "Lobby client: " + e);
                Connecting = false;
                lobbyClientInactive = true;
            };
        }

        public void SendLinkData(Link link, Action<L2C.LinkResult> callback) {
            lobbyClient.Send(link, callback);
        }

        public void SendLevelRequest(ulong accountID, Action<GetProfileLevelResult> callback) {
            lobbyClient.Send(new GetProfileLevel {
                userId = accountID
            }, callback);
        }

        public void CheckAccountLinks(string googleId, ulong vkId, Action<L2C.CheckAccountLink> callback) {
            lobbyClient.Send(new C2L.CheckAccountLink {
                googleId = googleId,
                vkId = vkId,
            }, callback);
        }

        /// <summary>
        /// Clears the restore counters; called on every login and after a successful restore.
        /// </summary>
        public void ResetReconnectTime() {
            ConnectionRestoreTryCount = 0;
            RestoreTime = 0f;
        }

        /// <summary>
        /// Starts true so the main client counts as absent until the first login creates one.
        /// </summary>
        bool lobbyClientInactive = true;
        /// <summary>
        /// Decides whether a successful login builds a new profile and starts analytics, or only
        /// updates the existing profile's user id.
        /// </summary>
        bool firstLogin = true;

        /// <summary>
        /// Coroutine that replaces any existing main client, waits frame by frame for the new one
        /// to connect, then sends the authorization and handles the reply: on success it stores the
        /// restore key, sets up the profile, reads the server clock and calls onSuccess with the
        /// user id; otherwise it calls onError.
        /// </summary>
        public IEnumerator SendLoginData(C2L.Authorization auth, Action<ulong> onSuccess, Action onError) {
            RestoreConnectionAuthFailed = false;
            UncompletedCurrentMatchInfoRequest = false;
            Connecting = true;
            // The old client is closed before the timers are reset, so Update starts timing only
            // the new connection attempt.
            if (lobbyClient != null) {
                lobbyClient.Close();
            }
            connectionTimeElapsed = 0f;
            pingTimeElapsed = 0f;
            pongWait = false;
            ResetReconnectTime();

            // Cleared before the new client exists so Update's connect timeout applies to this
            // attempt.
            lobbyClientInactive = false;
            lobbyClient = InitLobbyClient();

            connectErrorReceived = false;
            // The wait has no limit of its own; it ends when the client connects or when
            // showErrorWindow is raised, for example by a kick.
            while (lobbyClient != null && !lobbyClient.Connected) {
                if(showErrorWindow) {
                    Connecting = false;
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }
            Connecting = false;

            // The loop also ends when lobbyClient is null, and nothing can be sent in that case.
            if (lobbyClient == null)
                yield break;
            ClientMonitor.logger.Log(LogTag.SERVER_SOCKET | LogTag.PROGRAM_FLOW, $"Login (Id={auth.id}, Key={(string.IsNullOrEmpty(auth.key) ? "empty" : "not empty")}, AuthType={auth.authorizationType})");
            lobbyClient.Send(auth, (AuthorizationResult loginResponse) => {
                // Only Success counts; any other result runs onError and sends the
                // authorizationFailed event.
                if (loginResponse.result == TransactionResult.Result.Success) {
                    RestoreSessionKey = loginResponse.restoreSessionKey;

                    // Later logins keep the same profile object and analytics setup and refresh
                    // only the user id, for example after ResetFirstLogin has not been called.
                    if (!firstLogin) {
                        CurrentProfile.UserId = loginResponse.userId;
                    } else {
                        firstLogin = false;
                        CurrentProfile = new UI.MainMenu.Profile { UserId = loginResponse.userId };
                        Analytics.ClientAnalytics.instance.Reset(new Analytics.AnalitycsData {
                            sessionNum = loginResponse.sessionNum,
                            signupDate = loginResponse.singupDate.ToString("yyyy-MM-dd"),
                            matchesCountInCurrentSeesion = 0
                        });
                        
                        // The analytics backends are initialised with the user id, so they can
                        // only be created after the first successful login.
                        ClientMonitor.logger.DistinctId = loginResponse.userId.ToString();
                        Analytics.MixpanelAnalytics mixpanelAnalytics = new Analytics.MixpanelAnalytics(ClientMonitor.logger);
                        mixpanelAnalytics.Init(loginResponse.userId.ToString());
                        Analytics.ClientAnalytics.instance.AddClientAnalytics(mixpanelAnalytics);
                        // The second backend is created only outside the editor, so in editor runs
                        // analytics go to the first backend alone.
                        if (!Application.isEditor) {
                            Analytics.DevToDevAnalytics devToDevAnalytics = new Analytics.DevToDevAnalytics(ClientMonitor.logger);
                            devToDevAnalytics.Init(loginResponse.userId.ToString());
                            Analytics.ClientAnalytics.instance.AddClientAnalytics(devToDevAnalytics);
                        }
                        Analytics.ClientAnalytics.instance.Start();
                        ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, "Login successful", loginResponse.userId);
                        if (loginResponse.isNewUser) {
                            ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, "The user is new user", CurrentProfile.UserId);
                            Analytics.ClientAnalytics.instance.SendEvent(new Analytics.GameEvent("newPlayer"));
                        }
                        Analytics.ClientAnalytics.instance.SendEvent(new Analytics.GameEvent("login"));
                        Analytics.ClientAnalytics.instance.SendEvent(new Analytics.GameEvent("gameStarted"));
                    }

                    // For example, if the server clock reads 3 seconds behind the local clock,
                    // ClientServerTimeDiff becomes +3 s.
                    GetServerTime(
                        serverTime => ClientServerTimeDiff = DateTime.Now.Subtract(serverTime)
                    );

                    onSuccess(loginResponse.userId);
                    // A match finish request left unanswered by the previous connection is sent
                    // again over the new one.
                    if (UncompletedMatchInfoRequest) {
                        SendMatchFinishInfoRequest();
                    }
                }
                else {
                    onError();
                    ClientMonitor.logger.Fatal(LogTag.PROGRAM_FLOW, "Authorization failed!");
                    Analytics.ClientAnalytics.instance.SendEvent(new Analytics.GameEvent("authorizationFailed"));
                }
            });
        }

        /// <summary>
        /// Drives the timers once per frame: while a restore is running it only counts the restore
        /// time; otherwise, for a live main client, it counts the connect timeout until connected
        /// or timed out, and after that it runs the ping cycle.
        /// </summary>
        public void Update() {
                if (restoreLobbyClient != null) {
                    // Unscaled time keeps the timers running while the game's time scale is
                    // changed or paused.
                    var deltaTime = Time.unscaledDeltaTime;

                    // if pause/unpause in editor causes deltaTime jump,
                    // we have to limit deltaTime in order to avoid 
                    // calculation problems in ping calculation and restore time calculation
                    if (deltaTime > 0.5f)
                        deltaTime = 0.5f;
                    RestoreTime += deltaTime;

                    // For example, at 60 frames per second a restore that never completes is
                    // dropped after 900 frames, about 15 s.
                    if (RestoreTime >= MaxRestoreTime) {
                        ClientMonitor.logger.Error(LogTag.PROGRAM_FLOW, "LobbyClient (restore session): Connection timed out!");
                        restoreLobbyClient.Close();
                        restoreLobbyClient = null;
                        ConnectionRestoreTryCount++;
                    }
                } else if (lobbyClient != null && !lobbyClientInactive) {
                    // Once connected, or once the connect timeout has fired, the ping branch below
                    // runs instead.
                    if (!connectErrorReceived && !lobbyClient.Connected) {
                        var deltaTime = Time.unscaledDeltaTime;

                        // if pause/unpause in editor causes deltaTime jump,
                        // we have to limit deltaTime in order to avoid 
                        // calculation problems in ping calculation and restore time calculation
                        if (deltaTime > 0.5f)
                            deltaTime = 0.5f;
                        connectionTimeElapsed += deltaTime;
                        // Uses > rather than >=, so exactly 10 s of waiting is still allowed.
                        if (connectionTimeElapsed > ConnectTime) {
                            lobbyClient.ForceError("LobbyClient: Connection timeout!");
                            connectErrorReceived = true;
                        }
                    }
                    else {
                        // pingTimeElapsed is reset to zero when a ping goes out, so this fires
                        // when no Pong has arrived about 10 s after the ping.
                        if (pingTimeElapsed > MaxSendTime && pongWait) {
                            lobbyClient.ForceError("LobbyClient: Message send time out!");
                            return;
                        }

                        var deltaTime = Time.unscaledDeltaTime;

                        // if pause/unpause in editor causes deltaTime jump,
                        // we have to limit deltaTime in order to avoid 
                        // calculation problems in ping calculation and restore time calculation
                        if (deltaTime > 0.5f)
                            deltaTime = 0.5f;
                        pingTimeElapsed += deltaTime;

                        // With the 0.5 s cap, one frame can move the count by at most 0.5 s, so a
                        // long stall still sends at most one ping.
                        if (pingTimeElapsed >= PingTime && !pongWait) {
                            pingTimeElapsed = 0f;
                            pongWait = true;

                            // The send time is captured for the round-trip figure that the Pong
                            // handler logs.
                            var t = DateTime.Now;
                            lobbyClient.Send<Ping, Pong>(new Ping(), pong => {
                                pongWait = false;
                                ClientMonitor.logger.Trace(LogTag.SERVER_SOCKET, "Client ping to lobby: " + (int)(DateTime.Now - t).TotalMilliseconds + " ms");
                            });
                        }
                    }
                }
            }

        /// <summary>
        /// Coroutine that opens a second connection alongside the broken main one, waits for it to
        /// connect and asks the lobby to resume the stored session; on success the new connection
        /// becomes the main client and takes over the old client's pending callbacks.
        /// </summary>
        public IEnumerator RestoreSession() {
            if (restoreLobbyClient != null)
                restoreLobbyClient.Close();

            // InitLobbyClient registers the same message handlers on this client, so they keep
            // working after it becomes the main client.
            restoreLobbyClient = InitLobbyClient();
            // Replaces the normal error handler: a failing restore drops only the restore client
            // and counts one try, leaving the main client's state untouched.
            restoreLobbyClient.errorCallback = error => {
                ClientMonitor.logger.Error(LogTag.SERVER_SOCKET, "Lobby client (restore session): " + error);
                restoreLobbyClient.Close();
                restoreLobbyClient = null;
                ConnectionRestoreTryCount++;
            };

            pingTimeElapsed = 0f;
            pongWait = false;
            RestoreTime = 0f;

            // The loop exits early once the restore client is gone or closed by the error handler
            // or by Update's timeout.
            while (restoreLobbyClient == null || !restoreLobbyClient.Connected) {
                if (restoreLobbyClient == null || restoreLobbyClient.IsClosed) {
                    yield break;
                }
                yield return new WaitForEndOfFrame(); // wait for restore lobby client to connect
            }

            // The handler is registered after the connection exists but before the request is
            // sent, so it is in place when the reply comes.
            restoreLobbyClient.SetHandler<RestoreSessionResult>(RestoreSessionResult.Id, result => {
                // An authentication error ends restoring for good: the flag and the error window
                // are raised and no further try is counted.
                if (result.result == RestoreSessionResult.Result.AuthenticationError) {
                    restoreLobbyClient.Close();
                    restoreLobbyClient = null;
                    RestoreConnectionAuthFailed = true;
                    showErrorWindow = true;
                    ClientMonitor.logger.Add(LogLevel.ERROR, LogTag.SERVER_SOCKET, "Restore session error...");
                    return;
                }

                // The old client is kept only long enough to hand its callbacks to the new one and
                // then close it.
                var _lobbyClient = lobbyClient;

                lobbyClient = restoreLobbyClient;
                lobbyClientInactive = false;
                restoreLobbyClient = null;
                // Swaps the restore error handler for the normal one, so later errors mark the
                // main client inactive instead of touching restore state.
                SetErrorCallback(lobbyClient);
                // Pending request callbacks move to the new client, so replies to requests sent
                // before the break can still be handled.
                _lobbyClient.RestoreCallbacks(lobbyClient);
                _lobbyClient.Close();

                ResetReconnectTime();
                ClientMonitor.logger.Add(LogLevel.WARNING, LogTag.SERVER_SOCKET, "Restore session complete!");

                if (UncompletedMatchInfoRequest) {
                    SendMatchFinishInfoRequest();
                }
            });

            ClientMonitor.logger.Add(LogLevel.WARNING, LogTag.SERVER_SOCKET, "Send restore session message...");
            // Needs CurrentProfile and RestoreSessionKey from an earlier successful login.
            restoreLobbyClient.Send(new RestoreSession {
                userId = CurrentProfile.UserId,
                restoreSessionKey = RestoreSessionKey
            });
        }

        /// <summary>
        /// Passes only the server's time to the callback; the caller decides what to derive from
        /// it.
        /// </summary>
        public void GetServerTime(Action<DateTime> callback) {
            lobbyClient.Send(new GetServerTime(), (GetServerTimeResult result) => {
                callback(result.dateTime);
            });
        }

        /// <summary>
        /// The reply has no callback here; it reaches pinger through the handler registered in
        /// InitLobbyClient.
        /// </summary>
        public void GetGameServers() {
            lobbyClient.Send(new GetGameServers());
        }

        /// <summary>
        /// onSuccess receives the whole result and runs only on Success; every other result calls
        /// onFailed without details. forcibly defaults to false.
        /// </summary>
        public void TakeExtractedContent(ulong extractor, Action<TakeExtractedContentResult> onSuccess, Action onFailed, bool forcibly = false) {
            lobbyClient.Send(new TakeExtractedContent {
                extractor = extractor,
                forcibly = forcibly
            }, (TakeExtractedContentResult result) => {
                UnityEngine.Debug.Log(result.result);
                if (result.result == TakeExtractedContentResult.Result.Success)
                    onSuccess(result);
                else {
                    onFailed();
                }
            });
        }

        /// <summary>
        /// Items are requested first and cards only after the items reply arrives, so onComplete
        /// runs once both tables have been copied; onComplete is called without a null check, so a
        /// value must be given.
        /// </summary>
        public void RequestItemsAndCards(Action onComplete) {
            ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, "Requesting Items and Cards...", CurrentProfile.UserId);

            lobbyClient.Send(new GetItems(), (GetItemsResult itemsResult) => {
                Items.Copy(itemsResult.itemTables);
                // The version does not travel; a new one tells ItemsManager to build its models again.
                Items.Version++;
                ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                    "...finished fetching items version=" + itemsResult.itemTables.Version, CurrentProfile.UserId);

                lobbyClient.Send(new GetCards(), (GetCardsResult cardsResult) => {
                    Cards.Copy(cardsResult.cardTables);
                    ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                        "...finished fetching cards version=" + cardsResult.cardTables.Version, CurrentProfile.UserId);

                    onComplete();
                });
            });
        }

        /// <summary>
        /// onComplete may be null here, unlike in RequestItemsAndCards.
        /// </summary>
        public void RequestMaps(Action onComplete) {
            ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, "Requesting Maps...", CurrentProfile.UserId);

            lobbyClient.Send(new GetMaps(), (GetMapsResult mapsResult) => {
                Maps.Copy(mapsResult.mapTables);

                ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                    "...finished fetching items version=" + mapsResult.mapTables.Version, CurrentProfile.UserId);

                if (onComplete != null) {
                    onComplete();
                }
            });
        }

        /// <summary>
        /// If the profile reply is not Success, OnRequestProfile throws and onProfileLoaded is not
        /// called.
        /// </summary>
        public void RequestProfile(Action onProfileLoaded) {
            ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, "Requesting profile...", CurrentProfile.UserId);

            lobbyClient.Send(new GetProfile(), (GetProfileResult getProfileResult) => {
                OnRequestProfile(getProfileResult);
                if (onProfileLoaded != null) {
                    onProfileLoaded();
                }
            });
        }

        /// <summary>
        /// Copies the user tables from a successful profile reply and registers them with the
        /// monitor under "Users"; any other result throws, and nothing is copied.
        /// </summary>
        public void OnRequestProfile(GetProfileResult getProfileResult)
        {
            if (getProfileResult.result == TransactionResult.Result.Success)
            {
                ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                "...finished fetching profile", CurrentProfile.UserId);
                Users.Copy(getProfileResult.userTables);
                ClientMonitor.instance.AddTableset("Users", Users);
            }
            else
            {
                throw new Exception("Get profile failed! Status: " + getProfileResult.result);
            }
        }

        /// <summary>
        /// On Success the profile is fetched again before onPurchaseSuccess runs, so the caller
        /// sees Users already updated with the bought items; on failure only onPurchaseFailed is
        /// called, and both callbacks may be null.
        /// </summary>
        public void RequestPurchase(ulong price, Action<BuyBundleResult> onPurchaseSuccess, Action onPurchaseFailed, int amount = 1) {
            ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                string.Format("Requesting purchase bundle by price={0}...", price), CurrentProfile.UserId);

            lobbyClient.Send(new Purchase {
                price = price,
                amount = amount
            }, (BuyBundleResult buyBundleResult) => {
                ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                    string.Format("...purchase response status={0}", 
                        buyBundleResult.result.ToString()), CurrentProfile.UserId);
                if (buyBundleResult.result == BuyBundleResult.Result.SUCCESS) {
                    ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW, 
                        "Received items: ", CurrentProfile.UserId);
                    // Logs each granted item with its amount before the profile refresh.
                    for (int i = 0; i < buyBundleResult.ItemAmountType.Length; i++) {
                        ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                            $"itemId={buyBundleResult.ItemAmountType[i].item} amount={buyBundleResult.ItemAmountType[i].amount}", CurrentProfile.UserId);
                    }

                    ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                        "Requesting profile ...", CurrentProfile.UserId);
                    lobbyClient.Send(new GetProfile(), (GetProfileResult getProfileResult) => {
                        OnRequestProfile(getProfileResult);
                        if (onPurchaseSuccess != null) {
                            onPurchaseSuccess(buyBundleResult);
                        }
                    });
                } else {
                    UnityEngine.Debug.LogWarning("Purchase failed! Status:" + buyBundleResult.result);
                    if (onPurchaseFailed != null) {
                        onPurchaseFailed();
                    }
                }
            });
        }

        /// <summary>
        /// On success the server's equippedId and the request values are applied to the local Users
        /// tables through Functions.EquipPossession, with no full profile reload.
        /// </summary>
        public void RequestEquip(ulong possesion, ulong loadout, EquipmentSlot slot, Action onComplete, Action onError = null) {
            ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                string.Format("Requesting equip possession={2}, loadout={0}, slot={1}...", loadout, slot, possesion), CurrentProfile.UserId);

            lobbyClient.Send(new Equip {
                possession = possesion,
                loadout = loadout,
                slot = slot
            }, (EquipResult equipResult) => {
                // A failed equip calls onError when one is given.
                if (equipResult.result == EquipResult.Result.Success) {
                    Functions.EquipPossession(Users, equipResult.equippedId, loadout, possesion, slot);
                    ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                        string.Format("...equip response errorCode={0}", 
                            equipResult.result.ToString()), CurrentProfile.UserId);
                    onComplete();
                } else if (onError != null) {
                    onError();
                }
            });
        }

        /// <summary>
        /// Same pattern as RequestEquip for weapon modifiers, except onError is called without a
        /// null check and nothing is logged.
        /// </summary>
        public void RequestEquipWeaponModifier(ulong loadout, ulong weaponPossession, ulong modifierPossession, Action onComplete, Action onError)
        {
            lobbyClient.Send(new EquipWeaponModifier {
                loadout = loadout,
                weaponPossession = weaponPossession,
                modifierPossession = modifierPossession

            }, (EquipResult equipResult) => {
                if (equipResult.result == EquipResult.Result.Success)
                {
                    Functions.EquipWeaponModifier(Users, equipResult.equippedId, loadout, weaponPossession, modifierPossession);
                    onComplete();
                }
                else
                {
                    onError();
                }
            });
        }

        /// <summary>
        /// The unequip reply is read as a plain TransactionResult, and on success the local Users
        /// tables are updated with the request's own ids.
        /// </summary>
        public void RequestUnequipWeaponModifier(ulong loadout, ulong weaponPossession, ulong modifierPossession, Action onComplete, Action onError)
        {
            lobbyClient.Send(new UnequipWeaponModifier {
                loadout = loadout,
                weaponPossession = weaponPossession,
                modifierPossession = modifierPossession

            }, (TransactionResult unequipResult) => {
                if (unequipResult.result == TransactionResult.Result.Success)
                {
                    Functions.UnequipWeaponModifier(Users, loadout, weaponPossession, modifierPossession);
                    onComplete();
                }
                else
                {
                    onError();
                }
            });
        }

        /// <summary>
        /// Only Success updates Users and calls onComplete; any other result is ignored and the
        /// caller gets no callback.
        /// </summary>
        public void RequestUnequip(ulong loadout, EquipmentSlot slot, Action onComplete) {
            ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                string.Format("Requesting unequip, loadout={0}, slot={1}...", loadout, slot), CurrentProfile.UserId);

            lobbyClient.Send(new Unequip {
                loadout = loadout,
                slot = slot
            }, (UnequipResult unequipResult) => {
                if(unequipResult.result == TransactionResult.Result.Success) {
                    Functions.UnequipPossession(Users, loadout, slot);
                    ClientMonitor.logger.Log(LogTag.PROGRAM_FLOW,
                        string.Format("...unequip response errorCode={0}", 
                            unequipResult.result.ToString()), CurrentProfile.UserId);
                    onComplete();
                }
            });
        }
        

        /// <summary>
        /// Resets the per-match state before asking for a battle; the answer comes through the
        /// ToBattleResult handler, not a callback.
        /// </summary>
        public void SendToBattleRequest(string levelName) {
            chestReward = 0;
            LastMatchFinishTableRequestTryCount = 0;
            CurrentMatchId = 0;

            var toBattle = new ToBattle {
                map = levelName,
            };

            // When a pinger exists, it adds its data to the request before sending.
            if (pinger != null) {
                pinger.AddPings(toBattle);
            }
            lobbyClient.Send(toBattle);
        }

        /// <summary>
        /// Handles the lobby's answer to SendToBattleRequest: on success it records the match id,
        /// hands the game server address, session key, user id and match id to the game network
        /// layer, and confirms the scene; otherwise it shows the scene confirming error.
        /// </summary>
        void ToBattleResultReceived(ToBattleResult toBattleResult) {
            // Reconnect counts as success, so rejoining a running match follows the same path as a
            // new one.
            var success = toBattleResult.result == ToBattleResult.Result.Success || toBattleResult.result == ToBattleResult.Result.Reconnect;

            if (success) {
                MatchResultsView.UpdateLastFixedRating();
                CurrentMatchId = toBattleResult.matchId;
                // The address is passed as "host:port", built from the two reply fields.
                Common.Game.Net.instance.SetServer(toBattleResult.serverAdress + ":" + toBattleResult.serverPort, toBattleResult.sessionKey, CurrentProfile.UserId, CurrentMatchId);
                MatchSearchingModel.ConfirmedScene = toBattleResult.map;
            } else {
                ClientMonitor.logger.Error(LogTag.SERVER_SOCKET, "Lobby returned " + toBattleResult.result + " for play request");
                UnityEngine.Debug.Log("Lobby returned " + toBattleResult.result + " for play request");
                MainMenuApplication.Instance.View.MatchSearchingView.ShowSceneConfirmingError();
            }
        }

        /// <summary>
        /// InMatch is cleared at once, before the lobby answers; a failed reply leaves the local
        /// tables as they were.
        /// </summary>
        public void DisconnectFromGameServer() {
            InMatch = false;
            lobbyClient.Send(new ToMainMenu(), (ToMainMenuResult result) => {
                if (!result.success)
                    return;
                
                // Possession health and possessions from the reply are merged into the existing
                // tables, not copied over them.
                Users.possessionHealth.Merge(result.possesionHealth);
                Users.possession.Merge(result.possesion);

                // The main menu views are refreshed only when the main menu application exists.
                if (MainMenuApplication.Instance != null) {
                    MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel.RefreshUserInfo();
                    MainMenuApplication.Instance.View.ArsenalNewView.RefreshUserInfo();
                    MainMenuApplication.Instance.Controller.ArsenalController.ConsumableItemsController.RefreshUserInfo();
                    MainMenuApplication.Instance.View.EquipmentPreviewView.RefreshUserInfo();
                }
            });
        }

        /// <summary>
        /// callback runs only when the lobby accepts the receipt; a failure is only logged.
        /// </summary>
        public void BuyProductGoogle(string receipt, Action callback) {
            var playContext = new PurchaseGoogle { receipt = receipt };

            lobbyClient.Send(playContext, (PurchaseGoogleResult response) => {
                UnityEngine.Debug.Log("Response: " + (response.success ? "success" : "failure"));
                if (response.success) {
                    callback();
                }
            });
        }

        /// <summary>
        /// Passes the lobby's success flag to the callback as it is.
        /// </summary>
        public void RequestRepairPossession(ulong possession, Action<bool> callback) {
            var repairPossession = new RepairPossession { possession = possession };

            lobbyClient.Send(repairPossession, (RepairPossessionResult response) => {
                callback(response.success);
            });
        }

        /// <summary>
        /// The extractor from the last match award; SendToBattleRequest sets it back to zero.
        /// </summary>
        ulong chestReward;

        public ulong ChestReward { get { return chestReward; } }

        /// <summary>
        /// Id of the last award handled, used to ignore duplicates; because it starts at zero, an
        /// award with match id 0 is also ignored until another award arrives.
        /// </summary>
        ulong lastMatchId;

        /// <summary>
        /// Handles each match award once: it reloads the profile, adds up the hard and soft
        /// currency in the awarded bundles for analytics, records the chest reward, tries to level
        /// up and then calls onMatchAwardReceivedCallback.
        /// </summary>
        void MatchAwardReceived(MatchAward matchAward) {
            if(matchAward.matchId == lastMatchId) {
                return;
            }
            lastMatchId = matchAward.matchId;
            lobbyClient.Send(new GetProfile(), (GetProfileResult getProfileResult) => {
                Users.Copy(getProfileResult.userTables);
                var hardCurrencyReceived = 0;
                var softCurrencyReceived = 0;

                // Each awarded bundle is matched against every bundle content row; for example, a
                // row giving 4 soft currency in a bundle awarded 0.6 times adds RoundToInt(2.4) =
                // 2.
                foreach(var receivedAward in matchAward.receivedAwards) {

                    foreach (var item in instance.Items.bundleContent.data) {
                        if (item.bundle == receivedAward.bundle) {
                            if (item.item == ItemsManager.Instance.HardCurrencyId) {
                                hardCurrencyReceived += Mathf.RoundToInt(item.amount * receivedAward.amount);
                            } else if (item.item == ItemsManager.Instance.SoftCurrencyId) {
                                softCurrencyReceived += Mathf.RoundToInt(item.amount * receivedAward.amount);
                            }
                        }
                    }
                }
                // Set after the profile copy, inside the reply, so ChestReward is still zero until
                // the refreshed profile arrives.
                chestReward = matchAward.extractor;

                SendHardCurrencyReceived(hardCurrencyReceived);
                SendSoftCurrencyReceived(softCurrencyReceived);
                
                // Runs after Users has been replaced, so the level check sees the experience the
                // award granted.
                TryLevelUp();
                if (onMatchAwardReceivedCallback != null) {
                    onMatchAwardReceivedCallback(matchAward);
                }
            });
        }

        /// <summary>
        /// Buys the next level's price bundle when the profile's experience meets the next entry in
        /// LevelUpRequirements, then calls itself again after the purchase, so a large experience
        /// gain can climb several levels one purchase at a time.
        /// </summary>
        void TryLevelUp() {
            var userLevel = instance.CurrentProfile.Level;
            var xp = instance.CurrentProfile.Experience;
            var levelReqs =  ItemsManager.Instance.LevelUpRequirements;
            // For example, with 10 requirement entries at level 3, entry 4 is checked; at level 9
            // the length test stops the climb, as index 10 does not exist.
            if (levelReqs.Length > userLevel + 1 && xp >= levelReqs[userLevel+1].experienceRequirement){
                // RequestPurchase refreshes the profile before its success callback, so the
                // recursive call below reads the updated level and experience.
                instance.RequestPurchase(levelReqs[userLevel+1].priceId, 
                    buyBundles => {
                        // The granted items are stored for the new level so an award screen can
                        // show them later.
                        AwardManager.Instance.NotShownLevelUpAward[userLevel + 1] = buyBundles.ItemAmountType
                            .Select(item => new ItemPossession(ItemsManager.Instance.GetItemInfoById(item.item), item.amount, 0)).ToList();
                        var gameEvent = new Analytics.GameEvent("levelUp");
                        gameEvent.AddParam("level", (userLevel+1).ToString());
                        Analytics.ClientAnalytics.instance.SendEvent(gameEvent);
                        TryLevelUp();
                    },
                    () => {
                        ClientMonitor.logger.Warning(LogTag.MAIN_MENU, 
                            "Level up from " + userLevel + " to " + (userLevel+1) + " failed");
                    });
            }
        }

        /// <summary>
        /// Zero or negative totals send no event; the source is reported as "Match".
        /// </summary>
        void SendHardCurrencyReceived(int receivedHardCurrency) {
            if (receivedHardCurrency > 0) {
                var gameEvent = new Analytics.GameEvent("hardCurrencyReceived");
                gameEvent.AddParam("level", instance.CurrentProfile.Level);
                gameEvent.AddParam("amount", receivedHardCurrency.ToString());
                gameEvent.AddParam("source", "Match");
                Analytics.ClientAnalytics.instance.SendEvent(gameEvent);
            }
        }

        /// <summary>
        /// Clears the pending flag, so login and restore no longer resend the request, and keeps
        /// the table with its arrival time.
        /// </summary>
        void MatchFinishTableReceived(MatchFinishTable matchFinishTable) {
            UncompletedMatchInfoRequest = false;
            LastMatchFinishTableTime = DateTime.Now;
            LastMatchFinishTable = matchFinishTable;
            ClientMonitor.logger.Add(LogLevel.WARNING, LogTag.SERVER_SOCKET, $"Received match finish info. MatchID: {matchFinishTable.matchId} Success: {matchFinishTable.success}");
        }

        /// <summary>
        /// Same as the hard currency event, but the source is written as lower-case "match".
        /// </summary>
        void SendSoftCurrencyReceived(int receivedSoftCurrency) {
            if (receivedSoftCurrency > 0) {
                var gameEvent = new Analytics.GameEvent("softCurrencyReceived");
                gameEvent.AddParam("level", instance.CurrentProfile.Level);
                gameEvent.AddParam("amount", receivedSoftCurrency.ToString());
                gameEvent.AddParam("source", "match");
                Analytics.ClientAnalytics.instance.SendEvent(gameEvent);
            }
        }

        /// <summary>
        /// Marks the request as pending until a MatchFinishTable arrives; if the connection is
        /// replaced first, login and restore send it again for CurrentMatchId.
        /// </summary>
        public void SendMatchFinishInfoRequest() {
            UncompletedMatchInfoRequest = true;
            LastMatchFinishTableTime = DateTime.Now;
            lobbyClient.Send(new MatchFinishInfoRequest {
                matchId = CurrentMatchId,
            });
            
            ClientMonitor.logger.Add(LogLevel.WARNING, LogTag.SERVER_SOCKET, $"Request match finish info. MatchID: {CurrentMatchId} Try: {LastMatchFinishTableRequestTryCount}");
            // The count is raised after logging, so the first request after SendToBattleRequest
            // logs Try: 0 and leaves the count at 1.
            LastMatchFinishTableRequestTryCount++;
        }

        /// <summary>
        /// InMatch is true when the lobby reports any non-zero current match id.
        /// </summary>
        public void SendCurrentMatchInfoRequest() {
            UncompletedCurrentMatchInfoRequest = true;
            lobbyClient.Send(new CurrentMatchInfoRequest(), (CurrentMatchInfoResult result) => {
                UncompletedCurrentMatchInfoRequest = false;
                InMatch = result.matchId != 0;
            });
        }

        public void SetName(string name, Action<TransactionResult.Result> resultCallback) {
            lobbyClient.Send(new SetName {
                name = name
            }, (SetNameResult result) => {
                resultCallback(result.result);
            });
        }

        /// <summary>
        /// The old entry is removed before sending, so the dictionary has no entry for the league
        /// until the new top list arrives.
        /// </summary>
        public void SendLeaderboardTopRequest(ulong league) {
            leaderboards.Remove(league);
            lobbyClient.Send(new GetLeaderboardTop {
                league = league,
            }, (GetLeaderboardTopResult result) => {
                var leaderboard = new Leaderboard {
                    ids = result.ids,
                    names = result.names,
                    scores = result.scores,
                    localRank = result.rank,
                    localScore = result.score
                };
                leaderboards[league] = leaderboard;
            });
        }

        /// <summary>
        /// Adds one to the lobby's rank before passing it on, so a rank of 0 is reported as
        /// position 1.
        /// </summary>
        public void GetLeaderboardPosition(ulong league, int topScore, Action<long> onPositionReceived) {
            lobbyClient.Send(new GetLeaderboardRankByScore {
                league = league,
                topScore = topScore,
            }, (GetLeaderboardRankByScoreResult result) => {
                onPositionReceived(result.rank + 1);
            });
        }

        /// <summary>
        /// Hands the lobby's name list to the callback unchanged.
        /// </summary>
        public void GetRandomNames(Action<string[]> onNamesReceived) {
            lobbyClient.Send(new GetRandomNames(), (GetRandomNamesResult result) => {
                onNamesReceived(result.names);
            });
        }

        /// <summary>
        /// The quest calls pass the lobby's success flag or reward items straight to the callback,
        /// with no local table updates.
        /// </summary>
        public void ActivateQuest(ulong achievementQuest, Action<bool> onRewardRecieved){
            lobbyClient.Send(new ActivateQuest {
                achievementQuest = achievementQuest
            }, (ActivateQuestResult result) => { onRewardRecieved(result.success); });
        }

        public void DeactivateQuest(ulong accountQuest, Action<bool> onRewardRecieved){
            lobbyClient.Send(new DeactivateQuest {
                accountAchievementQuest = accountQuest
            }, (DeactivateQuestResult result) => { onRewardRecieved(result.success); });
        }

        public void GetQuestReward(ulong accountQuest, Action<ItemAmountType[]> onRewardRecieved){
            lobbyClient.Send(new GetQuestReward {
                accountQuest = accountQuest
            }, (QuestReward result) => { onRewardRecieved(result.ItemAmountType); });
        }
    }
}
