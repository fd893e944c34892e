/*
 * Runs a single-player tutorial match in-process, with no server. Start builds the physics scene
 * and the game state, loads item, card and physics tables from Unity resources, creates five
 * accounts with default loadouts, and adds two blocking capsules; ProcessMatch then calls Tick
 * about 30 times a second under LockObject until forceStop is set. Each Tick queues avatar
 * creation until the local avatar appears, then runs the processor actions that Processors builds
 * from the ProcessorMaker methods here. Those actions turn localInput into commands, steer bots
 * and zombies along TutorialController paths through the TutorialNavigation tables, and start and
 * resolve zombie QTE fights; the network statistics return constants.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Linq;

using Common;
using Common.Debug;
using Common.Lobby;

using Common.Game;
using Common.Game.Physics;
using static Common.Game.Commands;
using Common.Game.Input;

using GameClient.Tutorial;
using GameClient.Loaders;

namespace GameClient
{
	internal class GameMatchWorkerSinglePlayer : IGameMatchWorker
	{
	    /// <summary>
	    /// Started once in ProcessMatch and never reset; only differences of ElapsedMilliseconds
	    /// are used, to time each tick.
	    /// </summary>
	    private Stopwatch timer = new Stopwatch();
		private MatchMonitor monitor;
		private ES.QueryExecutor queryExecutor = new ES.QueryExecutor();
		private ES.TableComparer comparer;
        /// <summary>
        /// A one-id table that the CharacterController processor clears and refills with the local
        /// avatar id on every call, so its join visits only that avatar.
        /// </summary>
        public ES.IdTables helperIdList { get; private set; }
        public GameState gamestate { get; private set;}
        private Processors<GameState> processors;
		private GameModeTDM gameMode;
        public GameMatchBase.LocalInput localInput { get; set;}
		/// <summary>
		/// Held for the whole of each Tick; because it is public, code on other threads can lock
		/// the same object to avoid reading gamestate while a tick is half done.
		/// </summary>
		public object LockObject { get; private set; }
        private TutorialNavigation tutorialNavigation = new TutorialNavigation();

        protected PhyBoss phyBoss;
		private PhyBepuScene phyScene;

        /// <summary>
        /// Read by the ProcessMatch loop on its own thread and set from outside, hence volatile; it
        /// is checked only between ticks, so a stop takes effect after the current tick and its
        /// sleep.
        /// </summary>
        private volatile bool _forceStop;
		public bool forceStop 
        { 
            get { return _forceStop;}
            set { _forceStop = value;}
        }
        /// <summary>
        /// Set to true at the end of every Tick, so it becomes true after the first tick completes.
        /// </summary>
        public bool hideLoadingScreen { get; set;}
        /// <summary>
        /// Bounds cameraYOffset to the range -0.325 to 0.325 in the CharacterController processor.
        /// </summary>
        public const float CameraYMaxOffset = 0.325f;
        /// <summary>
        /// Accumulates the negated step offsets of the local character, clamped each time; nothing
        /// here resets it.
        /// </summary>
        public float cameraYOffset {get; set;}
        /// <summary>
        /// Keeps the largest fallSpeed seen from the local character controller; only raised here,
        /// never lowered.
        /// </summary>
        public float fallSpeed {get; set;}
        public int deathTime {get; set;}
        public bool gsTimeout {get { return false;}}
        public bool matchResultRecieved {get; set;}
        /// <summary>
        /// Match, user and client ids are fixed at 1; client 1 is the first client created in
        /// Start, the only one on team 1.
        /// </summary>
        public ulong matchId {get { return 1; } }
        public ulong localUserID {get { return 1; } }
        public ulong localClientID {get { return 1;}}
        /// <summary>
        /// Zero until an avatar whose client is 1 exists; refreshed at every Tick.
        /// </summary>
        public ulong localAvatarID { get; private set; }
        public bool replayMode {get{ return false;}}
        /// <summary>
        /// Reads the live game state, so it is valid only after Start has created gamestate.
        /// </summary>
        public int localTime {get { return gamestate.Time; } }
        /// <summary>
        /// From here on the network and debug statistics return constants.
        /// </summary>
        public int lastReceivedTime {get { return 0; } }
        public int respawnCount {get { return 0; } }
        public long GSCurrentTimeout {get { return 0; } }
        public long DataCurrentTimeout {get { return 0; } }
        public bool isPacketLoss {get { return false; } }
        public bool isHighPing {get { return false; } }
        public bool prokrutka {get { return false; } }
        public int podkrutka {get { return 0; } }
        public int netLerpTime {get { return 0; } }
        public int netServerTime {get { return 0; } }
        public int netLeadTime {get { return 0; } }
        public int serverFutureCommandsMin {get { return 0; } }
        public int serverFutureCommandsMax {get { return 0; } }
        public int idleTickCount {get { return 0; } }
        public int extrapolatedTickCount {get { return 0; } }
        public int serverCommandLoss {get { return 0; } }
        public bool mispredicted {get { return false; } }
        public bool applyTimeout {get { return false; } }
        public int applyLagMin {get { return 0; } }
        public int applyLagMax {get { return 0; } }
        public int debugShowLead {get { return 0; } }
        public int debugShowTicksPerFrame {get { return 0; } }
        public int debugShowRawTicksPerFrame {get { return 0; } }
        public float packetsSentLost {get { return 0; } }
        public float packetsRecvLost {get { return 0; } }
        public int totalIncomingBytesPerSecGamestate {get { return 0; } }
        public int totalIncomingBytesPerSecMatchstate {get { return 0; } }
        public int totalIncomingBytesPerSecAchievements {get { return 0; } }
        public int totalOutgoingBytesPerSecCmd {get { return 0; } }
        public int totalOutgoingCountCommand {get { return 0; } }
        public int totalOutgoingCountCommandSelf {get { return 0; } }
        public int totalCommandSize {get { return 0; } }
        

        public ES.Table<PossessionHealth> possessionHealthUpdate { get; private set;}

        /// <summary>
        /// command is rebuilt by the input processor every tick; prevCommand is assigned from it
        /// first, and prevCommand.buttons is handed to the input producer as the previous buttons.
        /// </summary>
        private Command command;
        private Command prevCommand;
        protected int cmdSequence = 0;
        /// <summary>
        /// Counts bullet shots by the local avatar over the whole match; never reset here.
        /// </summary>
        protected int firedBullets = 0;
        
        /// <summary>
        /// Capsules placed in Start at tutorial positions; ProcessMatch removes the door once the
        /// door is open and the obstacle once no zombies remain.
        /// </summary>
        private PCapsule doorCollider;
        private PCapsule obstacleCollider;
        /// <summary>
        /// Guards the zombie spawn in Tick so it happens on one tick only.
        /// </summary>
        private bool zombiesSpawned;
        private GameModeTutorial tutorialMode;
        private readonly DebugTables debugTables = new DebugTables();

		/// <summary>
		/// Only creates empty containers; physics, gamestate and processors do not exist until
		/// Start, so Start must run before ProcessMatch or any property that reads gamestate.
		/// </summary>
		public GameMatchWorkerSinglePlayer(MatchMonitor monitor)
		{
			this.monitor = monitor;
            helperIdList = new ES.IdTables();
            localInput = new GameMatchBase.LocalInput();
			LockObject = new object();
            possessionHealthUpdate = new ES.Table<PossessionHealth>();
		}
		
		public void Start()
		{
            phyBoss = new PhyBoss(monitor);
            // The backend factory must be set before phyBoss.backend is used to create the scene
            // below.
            phyBoss.SetBackend((PhyBoss boss) => { return new PhyBepuBackend(boss); });

            PhyBepuDesc[] bepuSceneDesc;
            // The scene description is read from SceneLoader.ScenePhysics, which is cleared a few
            // lines down, so a second Start would read the cleared field.
            PhyBepu.ReadBepuDescMemory(SceneLoader.ScenePhysics, out bepuSceneDesc);

            phyScene = phyBoss.backend.CreateScene(bepuSceneDesc);
            // Physics processors are generated into the same queryExecutor that InitProcessors and
            // the query builders below use.
            phyScene.GeneratePhysicsProcessors(queryExecutor);
            phyScene.logger = monitor.Log;
            SceneLoader.ScenePhysics = null;

            comparer = new ES.TableComparer();

            // Physics tables come from phyBoss so the game state and the physics scene work on the
            // same tables; the last argument is null.
            gamestate = new GameState(monitor,
                                               comparer,
                                               phyBoss.tables,
                                               new UserTables(),
                                               new ItemTables(),
                                               new CardTables(),
                                               new MatchStateTables(),
                                               new InputActionTables(),
                                               new NavAgentTables(),
                                               new AchievementTables(),
                                               null);
			
            // Moves the entity id counter up by ten million, so ids from gameEntity.Next() stay
            // far from small hand-picked ids such as the client ids 1 to 5 used below.
            gamestate.tables.gameEntity.nextID += 10000000;

			// Builds the card-action producer that ProcessMatch runs once before the first tick.
			gamestate.MakeProcessorProduceCardsActions(queryExecutor);

            gameMode = new GameModeTDM(gamestate, queryExecutor);
            tutorialMode = new GameModeTutorial(gamestate);
          
          	gameMode.InitMatchState(gamestate.matchState);
            // Each table set is given a new Version after it is written, as done for items, cards,
            // phyDescTables and profiles below, which marks it as changed.
            gamestate.matchState.Version++;
			
			// Runs after the scene, the queryExecutor setup and the game modes exist, because
			// Processors is handed this worker and phyScene to build its actions.
			InitProcessors();

            // Items and cards are unpacked in this order from the same packer over the
            // gameserver/tables resource.
            var packer = new BitPacker(UnityEngine.Resources.Load<UnityEngine.TextAsset>("gameserver/tables").bytes);
            ES.TableSetPacker.UnpackFull<ItemTables>(gamestate.items, packer);
            ES.TableSetPacker.UnpackFull<CardTables>(gamestate.cards, packer);
            gamestate.items.Version++;
            gamestate.cards.Version++;

            // Splitting on both CR and LF with RemoveEmptyEntries gives one entry per non-empty
            // line, whatever the line endings of the resource.
            var json = UnityEngine.Resources.Load<UnityEngine.TextAsset>("gameserver/phy_common_data").text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            gamestate.phyDescTables.UnpackJSON(json);
            // Hit boxes are parsed into a separate set and merged into the common physics
            // descriptions, so the shoot space below sees both.
            PhyDescTables shootDescTables = new PhyDescTables();
            json = UnityEngine.Resources.Load<UnityEngine.TextAsset>("gameserver/hit_boxes").text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            shootDescTables.UnpackJSON(json);
            gamestate.phyDescTables.Merge(shootDescTables);          
            gamestate.phyDescTables.Version++;

            // Must follow the merge, since the shoot space is built from the merged phyDescTables.
            phyScene.CreateShootSpace(bepuSceneDesc, gamestate.phyDescTables, queryExecutor);

            {
                // Creates accounts 1 to 5, each with a client, a default loadout and possessions;
                // account 1 is on team 1 and accounts 2 to 5 on team 2. Possession ids come from
                // entityId, shared by all accounts and counted from 1, so account 2's first
                // possession id follows the last one of account 1.
                ulong entityId = 0;
                ulong iAccount = 0;
                for (int i = 0; i < 5; ++i)
                {
                    gamestate.profiles.account.Add(++iAccount, new Account() { login = string.Empty });
                    gamestate.tables.client.Add(iAccount, new Client() { user = iAccount, team = i == 0 ? (ulong)1 : 2 });
                    gamestate.profiles.loadout.Add(iAccount, new Loadout() { account = iAccount, name = "default loadout"});
                    // Perk, second perk and grenade items are not given out; an item whose slot
                    // mask has any of these bits is skipped, e.g. a grenade slot item even if
                    // marked equip.
                    var notAllowedSlots = EquipmentSlot.Perk | EquipmentSlot.Perk2 | EquipmentSlot.Grenade;
                    foreach (var defaultItem in gamestate.items.defaultItemSet.data)
                    {
                        if (!defaultItem.equip)
                            continue;

                        var item = gamestate.items.item.GetCopy(defaultItem.item);
                        if ((item.slotMask & notAllowedSlots) > 0)
                            continue;

                        gamestate.profiles.possession.Add(++entityId, new Possession() { account = iAccount, item = defaultItem.item, amount = defaultItem.amount });
                        // Only items with an upgrade entry get an upgrade row, at level 1.
                        if (gamestate.items.upgrade.Exists(defaultItem.item))
                            gamestate.profiles.possessionUpgrade.Add(entityId, new PossessionUpgrade() { level = 1 });
                        // Equips the new possession into the item's slot mask on the loadout-less
                        // account path used by the lobby code.
                        Common.Lobby.Functions.EquipPossession(gamestate.profiles, entityId, iAccount, entityId, item.slotMask);
                    }
                }
                gamestate.profiles.Version++;
            }

            // Kept in fields so ProcessMatch can remove them later from the scene.
            doorCollider = phyScene.AddCapsuleCollider(TutorialController.DoorPosition, TutorialController.DoorHalfHeight, TutorialController.DoorRadius);
            obstacleCollider = phyScene.AddCapsuleCollider(TutorialController.ObstaclePosition, TutorialController.ObstacleHalfHeight, TutorialController.ObstacleRadius);
		}

		private void InitProcessors()
		{
			// ProcessorFlags.Match selects the processor set for a match; this worker and phyScene
			// are passed as the objects whose maker methods build the actions.
			processors = new Processors<GameState>(new Type[] { typeof(GameState)}, new Object[] { this, phyScene }, queryExecutor, ProcessorFlags.Match);
		}

		/// <summary>
		/// Blocks the calling thread until forceStop is set; card actions are produced once before
		/// the first tick.
		/// </summary>
		public void ProcessMatch()
		{
			gamestate.ProduceCardsActions();

			timer.Start();
			while(!forceStop)
			{
				long tickStartTime = timer.ElapsedMilliseconds;
				// A throwing tick is logged with message, stack trace and one level of inner
				// exception, and the loop keeps going, so a tick that keeps failing is retried
				// every frame instead of ending the match.
				try
				{
					lock (LockObject)
					{
						Tick();
					}
				}
				catch (Exception ex)
				{
					monitor.Log.Error(LogTag.Exception, ex.Message);
					monitor.Log.Error(LogTag.Exception, ex.StackTrace);
					if (ex.InnerException != null)
					{
						monitor.Log.Error(LogTag.Exception, ex.InnerException.Message);
						monitor.Log.Error(LogTag.Exception, ex.InnerException.StackTrace);
					}                            
				}

                // Checked after every tick; once the tutorial reports the door open, the door
                // capsule is removed from the scene.
                if (TutorialController.DoorOpened && doorCollider != null)
                    phyScene.RemoveCapsuleCollider(doorCollider);

                // Zombies are spawned on the first tick, before any avatar exists, so this fires
                // only after they are gone; if neither zombie path was available, it fires as soon
                // as the first avatar appears.
                if (gamestate.tables.avatar.count > 0 && gamestate.tables.zombie.count == 0)
                {
                    phyScene.RemoveCapsuleCollider(obstacleCollider);
                }

				// 33.333332 ms is one tick at 30 per second; e.g. a 10 ms tick leaves 23.3 ms and
				// sleeps 23, while less than 1 ms left means no sleep, and an overrun starts the
				// next tick at once.
				float timeLeft = 33.333332f - (timer.ElapsedMilliseconds - tickStartTime);
				if (timeLeft > 1)
					Thread.Sleep((int)timeLeft);
			}
		}

		/// <summary>
		/// Order matters: time is advanced first, avatar requests are queued before processors run
		/// so they can be turned into avatars, and localAvatarID is refreshed only after the
		/// processors so the first-appearance setup sees the new avatar.
		/// </summary>
		void Tick()
		{
            gamestate.StartTick();
            int serverTime = gamestate.Time;
            monitor.UpdateTime(serverTime);

            // localAvatarID stays 0 until the avatar made from createAvatar shows up in the avatar
            // table, so avatar requests are queued again on every tick until then. The two zombies
            // are spawned once, on the first of these ticks.
            if (localAvatarID == 0)
            {
                var spawn = TutorialController.GetZombiePathPoints0();
                if (spawn != null && !zombiesSpawned)
                    SpawnZombie(spawn);
                spawn = TutorialController.GetZombiePathPoints1();
                if (spawn != null && !zombiesSpawned)
                    SpawnZombie(spawn);
                zombiesSpawned = true;
                // Clients were added with ids 1 to 5 in order, so index 0 is the local client at
                // the player spawn and indexes 1 to 4 are clients 2 to 5, each placed at the first
                // point of bot path i-1; AddReplace keeps one request per client across repeated
                // ticks.
                for (int i = 0; i < gamestate.tables.client.count; ++i)
                {
                    gamestate.tables.allowRespawn.Delete(localClientID);
                    if (gamestate.tables.client.ids[i] == localClientID)
                    {
                        gamestate.tables.createAvatar.AddReplace(gamestate.tables.client.ids[i], new CreateAvatar() {
                            team = 1, position = TutorialController.PlayerSpawnPosition, rotation = TutorialController.PlayerSpawnRotation, isNpc = true
                        });
                    }
                    else
                    {
                        gamestate.tables.createAvatar.AddReplace(gamestate.tables.client.ids[i], new CreateAvatar() {
                            team = 2, position = TutorialController.GetBotPathPoints()[i - 1][0], rotation = BEPUutilities.Quaternion.Identity, isNpc = true
                        });
                    }
                }
            }

            // Cleared every tick before the processors read localInput.
            localInput.respawn = false;
			// While the match state is frozen no processors run, but the tutorial mode still
			// updates.
			if (!gameMode.IsFrozen(gamestate.matchState))
            {
                gamestate.RunProcessors(processors.actions);
            }
            tutorialMode.Update();

            var oldId = localAvatarID;
            // First returns the id of the avatar whose client is 1; the rest of the code treats 0
            // as no such avatar yet.
            localAvatarID = gamestate.tables.avatar.First(a => a.client == localClientID);

            SetLocalController();

            // Runs only on the tick where the local avatar first appears: control correction runs
            // once directly, the four bot avatars for clients 2 to 5 get paths 0 to 3, and every
            // health row except the first in table order has hp and maxHp halved, e.g. 100 becomes
            // 50.
            if (oldId == 0 && localAvatarID != 0)
            {
                processors.actions[(int)ProcessorName.ControlCorrection](gamestate);
                SpawnBot(TutorialController.GetBotPathPoints()[0], 2);
                SpawnBot(TutorialController.GetBotPathPoints()[1], 3);
                SpawnBot(TutorialController.GetBotPathPoints()[2], 4);
                SpawnBot(TutorialController.GetBotPathPoints()[3], 5);
                for (int i = 1; i < gamestate.tables.health.count; ++i)
                {
                    gamestate.tables.health.data[i].hp /= 2;
                    gamestate.tables.health.data[i].maxHp /= 2;
                }
            }

            hideLoadingScreen = true;
		}

        private void SetLocalController()
        {
        }

        /// <summary>
        /// Joins helperIdList with the characterController table so the callback runs only for the
        /// local avatar, and does nothing while that avatar does not exist. Example: offset 0.3
        /// with stepOffset -0.1 gives 0.4, clamped to 0.325.
        /// </summary>
        [ProcessorMaker(ProcessorName.CharacterController)]
        public Action<GameState> AddCharacterControllerVars(ES.QueryExecutor queryExecutor)
        {
            var localQuery = new ES.Query().
                Join<ES.IdTables>().Components<ES.EmptyIdComponent>(ts => ts.ids).
                Join<GameStateTables>().Components<CharacterController>(ts => ts.characterController).
                Prepare(queryExecutor);

            return (gs) =>
            {
                if (localAvatarID == 0)
                    return;

                helperIdList.ids.Clear();
                helperIdList.ids.Add(localAvatarID);
                localQuery.Exec(gs,
                                helperIdList, gs.tables,
                                (GameState gamestate,
                                 ulong tmpId, ref ES.EmptyIdComponent tmp,
                                 ulong avatarID, ref CharacterController ctrl
                                ) =>
                                {
                                    cameraYOffset -= ctrl.stepOffset;
                                    cameraYOffset = Math.Max(cameraYOffset, -CameraYMaxOffset);
                                    cameraYOffset = Math.Min(cameraYOffset, CameraYMaxOffset);
                                    fallSpeed = Math.Max(ctrl.fallSpeed, fallSpeed);
                                });
            };
        }


        /// <summary>
        /// Builds the local command each tick from localInput; until the tutorial says the player
        /// is ready, pitch and yaw are forced to the spawn rotation, so mouse look has no effect
        /// yet.
        /// </summary>
        [ProcessorMaker(ProcessorName.ProcessMatchInput)]
        public Action<GameState> MakeProcessorAddInputCommands(ES.QueryExecutor queryExecutor)
        {
            return gs =>
                   {
                       prevCommand = command;
                       command.time = gs.Time;
                       command.client = localClientID;

                       if (!TutorialController.PlayerReady)
                       {
                           var euler = TutorialController.PlayerSpawnRotation.ToEuler();
                           localInput.pitch = euler.X;
                           localInput.yaw = euler.Y;
                       }

                       if (localAvatarID != 0)
                       {
                           Transformation trans;
                           gamestate.tables.transformation.TryGetCopy(localAvatarID, out trans);

                           BodyVelocity vel;
                           gamestate.tables.bodyVelocity.TryGetCopy(localAvatarID, out vel);

                           CharacterState charState;
                           gamestate.tables.characterState.TryGetCopy(localAvatarID, out charState);

                           CurrentWeapon curWep;
                           gamestate.tables.currentWeapon.TryGetCopy(localAvatarID, out curWep);

                           Reloading reload;
                           gamestate.tables.reloading.TryGetCopy(localAvatarID, out reload);

                           ChangingWeapon change;
                           gamestate.tables.changingWeapon.TryGetCopy(localAvatarID, out change);

                           // Scans the whole shot table each tick and counts the local avatar's
                           // bullet shots, ignoring other damage types.
                           for (int i = 0; i < gamestate.tables.shot.count; i++)
                           {
                               if (gamestate.tables.shot.data[i].shooter == localAvatarID)
                               {
                                   if (gamestate.tables.shot.data[i].damageType == Damage.DamageType.Bullet)
                                       firedBullets++;
                               }
                           }

                           // With an avatar, the command carries the live buttons, view angles and
                           // the hit box and mannequin chosen in localInput.
                           command.alive = true;
                           command.buttons = localInput.buttons;
                           command.pitch = localInput.pitch;
                           command.yaw = localInput.yaw;
                           command.hitBoxType = localInput.hitBoxType;
                           command.hitMannequinID = localInput.hitMannequinID;
                       }
                       else
                       {
                           // Without an avatar, the command is marked dead with no buttons and
                           // zero angles.
                           command.alive = false;
                           command.buttons = Buttons.Zero;
                           command.pitch = 0.0f;
                           command.yaw = 0.0f;
                       }

                   };
        }

        /// <summary>
        /// The lambda returns the current tables for any tick number, so shot raycasts are tested
        /// against the present state rather than a past snapshot.
        /// </summary>
        [ProcessorMaker(ProcessorName.ProcessShotRaycasts)]
        public Action<GameState> MakeProcessorShotRaycasts(ES.QueryExecutor queryExecutor)
        {
            return gamestate =>
                   {
                       phyScene.processRaycastQuery(gamestate, phyBoss.tables, debugTables, (int tick) => { return gamestate.tables; });
                   };
        }

		/// <summary>
		/// Clears last tick's input actions, produces the local player's actions, then produces
		/// actions for each other avatar as bot input. The loop starts at index 1, taking index 0
		/// of the avatar table to be the local avatar.
		/// </summary>
		[ProcessorMaker(ProcessorName.ProduceInputActions)]
		public Action<GameState> MakeProducerInputActions(ES.QueryExecutor queryExecutor)
		{
            var produceInput = GameState.MakeProducerInputActions(queryExecutor);
            var clearInput = GameState.MakeProcessorClearActions(queryExecutor);
            return gs => 
                   {
                       clearInput(gs);
                       produceInput(gs, command, prevCommand.buttons);
                       if (localAvatarID == 0)
                           return;
                       
                       // The local avatar's position, read before any bot input is produced; bots
                       // aim at it.
                       var prevPos = gs.tables.transformation.GetCopy(localAvatarID).position;

                       var cmd = new Command();
                       cmd.time = gs.Time;
                       cmd.alive = true;
                       for (int i = 1; i < gs.tables.avatar.count; ++i)
                       {
                           var trans = gs.tables.transformation.GetCopy(gs.tables.avatar.ids[i]);
                           // Each bot faces the local avatar: the look rotation points from the
                           // bot toward prevPos, and its Euler angles become the command's pitch
                           // and yaw.
                           var dir = BEPUutilities.Quaternion.LookRotation(prevPos - trans.position);
                           cmd.client = gs.tables.avatar.data[i].client;
                           var euler = dir.ToEuler();
                           cmd.pitch = euler.X;
                           cmd.yaw = euler.Y;
                           // Buttons come from the bot's wish direction, which the bot movement
                           // processor fills, so every avatar from index 1 needs a wishDirection
                           // row, which SpawnBot adds.
                           cmd.buttons = MoveButtons(tutorialNavigation.wishDirection.GetCopy(gs.tables.avatar.ids[i]).direction);
                           produceInput(gs, cmd, cmd.buttons);
                       }
                   };
		}

        /// <summary>
        /// Registered under ProduceCards; drives zombies and bots, and only once the tutorial has
        /// unleashed the zombies.
        /// </summary>
        [ProcessorMaker(ProcessorName.ProduceCards)]
        public Action<GameState> MakeProcessorUpdateZombies(ES.QueryExecutor queryExecutor)
        {
            var query = new ES.Query().
                Join<TutorialNavigation>().Components<TutorialNavigation.Path>(ts => ts.path).
                Join<GameStateTables>().Components<Zombie, Transformation, BodyVelocity>(ts => ts.zombie, ts => ts.transformation, ts => ts.bodyVelocity).
                Prepare(queryExecutor);
            
            // Joins QTE input actions to the fight keyed by the same avatar id, then to the Qte
            // row of that fight's attacker, the zombie.
            var qteFightInputQuery = new ES.Query().
                Join<InputActionTables>().
                Components<QteAction>(ts => ts.qteAction).
                Join<GameStateTables>().
                Components<QteFight>(ts => ts.qteFight).
                Join<GameStateTables>(ts => ts.qteFight, c => c.attacker).
                Components<Qte>(ts => ts.qte).
                Prepare(queryExecutor);

            var botMovement = MakeProcessorBotMovement();

            return (gamestate) =>
            {
                if (!TutorialController.ZombieUnleashed)
                    return;

                // With no local avatar the position stays at 1000 on X, far from any zombie, so no
                // fight starts.
                BEPUutilities.Vector3 avatarPos = new BEPUutilities.Vector3(1000, 0, 0);

                Transformation avatarTrans;
                if (gamestate.tables.transformation.TryGetCopy(localAvatarID, out avatarTrans))
                    avatarPos = avatarTrans.position;

                query.Exec(gamestate,
                           tutorialNavigation, gamestate.tables,
                           (GameState gs, ulong zombieId, ref TutorialNavigation.Path path,
                            ulong transformationId, ref Zombie zombie, ref Transformation transformation, ref BodyVelocity bodyVelocity) =>
                            {
                                // A length squared under 3 means within about 1.73 units; only one
                                // fight can exist at a time, keyed by the local avatar id, and its
                                // end time is a million ticks away.
                                if ((avatarPos - transformation.position).LengthSquared() < 3 &&
                                    gs.tables.qteFight.Count == 0)
                                {
                                    gs.tables.qteFight.Add(localAvatarID, new QteFight() {
                                        attacker = zombieId,
                                        endTime = gs.Time + 1000000,
                                        victimPos = avatarPos,
                                        attackerPos = transformation.position
                                    });
                                    zombie.state = Zombie.State.QteFight;
                                    return;
                                }

                                // currentPoint is the last point reached; at the end of the path
                                // the zombie stops.
                                int nextPoint = path.currentPoint + 1;
                                if (nextPoint == path.pathPoints.Length)
                                    return;

                                var wishPos = path.pathPoints[nextPoint];
                                switch (zombie.state)
                                {
                                    // Walk only picks a state: a target right of the facing by
                                    // more than 0.05, or any right target behind, turns right, and
                                    // left likewise; e.g. right 0.02 with forward -0.9 gives
                                    // TurnRight. Otherwise it moves.
                                    case Common.Game.Zombie.State.Walk:
                                        var dirTurn = wishPos - transformation.position;
                                        dirTurn.Y = 0;
                                        dirTurn.Normalize();
                                        var right = BEPUutilities.Vector3.Dot(transformation.rotation.Right(), dirTurn);
                                        var forward = BEPUutilities.Vector3.Dot(transformation.rotation.Forward(), dirTurn);
                                        if (right > 0.05f ||
                                            right > 0 && forward < 0)
                                        {
                                            zombie.state = Zombie.State.TurnRight;
                                        }
                                        else if (right < -0.05f ||
                                                 right < 0 && forward < 0)
                                        {
                                            zombie.state = Zombie.State.TurnLeft;
                                        }
                                        else
                                        {
                                            zombie.state = Zombie.State.Move;
                                        }
                                        break;
                                    // Move steps along the current facing at 0.7 units a second
                                    // over a 1/30 s tick, about 0.023 units, and nudges the
                                    // heading toward the target; within 0.1 units horizontally the
                                    // point counts as reached and the zombie goes back to Walk.
                                    case Common.Game.Zombie.State.Move:
                                        var dir = wishPos - transformation.position;
                                        dir.Y = 0;
                                        var length = dir.LengthSquared();

                                        if (length < 0.01f)
                                        {
                                            zombie.state = Zombie.State.Walk;
                                            path.currentPoint++;
                                            return;
                                        }

                                        dir = dir / UnityEngine.Mathf.Sqrt(length);

                                        bodyVelocity.linearVelocity = transformation.rotation.Forward() * 0.7f;
                                        transformation.position += bodyVelocity.linearVelocity * 0.033333335f;


                                        right = BEPUutilities.Vector3.Dot(transformation.rotation.Right(), dir);
                                        if (right > 0.05f)
                                        {
                                            transformation.rotationAngle += 1.5000001f;
                                            transformation.rotation = BEPUutilities.Quaternion.FromEuler(new BEPUutilities.Vector3(0, transformation.rotationAngle, 0));
                                        }
                                        else if (right < -0.05f)
                                        {
                                            transformation.rotationAngle -= 1.5000001f;
                                            transformation.rotation = BEPUutilities.Quaternion.FromEuler(new BEPUutilities.Vector3(0, transformation.rotationAngle, 0));
                                        }
                                        break;
                                    // Turning adds or removes 1.5 from rotationAngle each tick
                                    // until the facing is within the target cone (dot above 0.95),
                                    // then switches to Move. A zombie in QteFight or any other
                                    // state matches no case and is left as it is.
                                    case Common.Game.Zombie.State.TurnLeft:
                                        dir = wishPos - transformation.position;
                                        dir.Y = 0;
                                        dir.Normalize();


                                        if (BEPUutilities.Vector3.Dot(transformation.rotation.Forward(), dir) > 0.95)
                                        {
                                            zombie.state = Zombie.State.Move;
                                            break;
                                        }
                                            

                                        transformation.rotationAngle -= 1.5000001f;
                                        transformation.rotation = BEPUutilities.Quaternion.FromEuler(new BEPUutilities.Vector3(0, transformation.rotationAngle, 0));
                                        break;
                                    case Common.Game.Zombie.State.TurnRight:
                                        dir = wishPos - transformation.position;
                                        dir.Y = 0;
                                        dir.Normalize();


                                        if (BEPUutilities.Vector3.Dot(transformation.rotation.Forward(), dir) > 0.95)
                                        {
                                            zombie.state = Zombie.State.Move;
                                            break;
                                        }
                                            

                                        transformation.rotationAngle += 1.5000001f;
                                        transformation.rotation = BEPUutilities.Quaternion.FromEuler(new BEPUutilities.Vector3(0, transformation.rotationAngle, 0));
                                        break;
                                }
                            });

                qteFightInputQuery.Exec(gamestate,
                                        gamestate.inputActions, gamestate.tables, gamestate.tables,
                                        (GameState gs, ulong avatarId, ref QteAction qteAction,
                                         ulong fightId, ref QteFight qteFight,
                                         ulong zombieId, ref Qte qte) =>
                                        {
                                            // Any QTE action during a fight ends it: a result is
                                            // shown for 1.5 seconds, the zombie takes 1000 melee
                                            // damage from the player, and the fight row is
                                            // deleted.
                                            gs.tables.qteResult.AddReplace(fightId, new QteResult() { endTime = gs.Time + 1.5f.ToTicks(), attackerPos = qteFight.attackerPos });
                                            gs.tables.damage.Add(gs.tables.gameEntity.Next(), new Damage() {
                                                attackerAvatar = fightId,
                                                victimAvatar = qteFight.attacker,
                                                dmgType = Damage.DamageType.Melee,
                                                healthAmount = 1000
                                            });
                                            gs.tables.qteFight.Delete(fightId);
                                        });

                // Results are dropped once their end time has passed.
                gamestate.tables.qteResult.RemoveAll(r => r.endTime <= gamestate.Time);

                // Bots move after the zombies in the same tick, behind their own CarParked check.
                botMovement(gamestate);
            };
        }

        /// <summary>
        /// The move buttons for a wish direction in the bot's own frame (x to the left, y forward).
        /// </summary>
        private static Buttons MoveButtons(BEPUutilities.Vector2 direction)
        {
            // Each axis past 0.1 in either sign sets one button, so (0.5, 0.05) gives only Left
            // and (0.5, -0.5) gives Left and Backward.
            const float deadZone = 0.1f;
            return (direction.Y > deadZone ? Buttons.Forward : Buttons.Zero) | (direction.Y < -deadZone ? Buttons.Backward : Buttons.Zero)
                | (direction.X > deadZone ? Buttons.Left : Buttons.Zero) | (direction.X < -deadZone ? Buttons.Right : Buttons.Zero);
        }

        /// <summary>
        /// Only entities with both a path and a wish direction match, which is the bots from
        /// SpawnBot; zombies have a path only. The direction is zeroed first, so a bot with nowhere
        /// to go stops.
        /// </summary>
        private Action<GameState> MakeProcessorBotMovement()
        {
            ES.Query.Entity1JoinTo0By0<GameStateTables>.E1Components1c<Transformation>.Entity2JoinTo1ByID<TutorialNavigation>.E2Components2cc<TutorialNavigation.Path, TutorialNavigation.WishDirection>.Prepared query =
                new ES.Query().
                    Join<GameStateTables>().
                    Components<Transformation>(ts => ts.transformation).
                    Join<TutorialNavigation>().
                    Components<TutorialNavigation.Path,
                               TutorialNavigation.WishDirection>(ts => ts.path,
                                                                 ts => ts.wishDirection).
                    Prepare(queryExecutor);
            return gs =>
            {
                if (!TutorialController.CarParked)
                    return;

                query.Exec(gs,
                   gs.tables, tutorialNavigation,
                   (GameState _gs, ulong transformationId, ref Transformation transformation,
                    ulong navigationId, ref TutorialNavigation.Path path, ref TutorialNavigation.WishDirection wishDirection) =>
                   {
                       wishDirection.direction = BEPUutilities.Vector2.Zero;
                       int nextPoint = path.currentPoint + 1;
                       // Past the last point the bot loops back to point 2, e.g. with 5 points and
                       // currentPoint 4 the next target is 2; a path shorter than 3 points ends
                       // movement.
                       if (nextPoint == path.pathPoints.Length)
                       {
                           nextPoint = 2;
                           if (nextPoint >= path.pathPoints.Length)
                               return;
                       }

                       var wishPos = path.pathPoints[nextPoint] - transformation.position;
                       wishPos.Y = 0;
                       // A length squared under 0.05, about 0.22 units, counts as reached; the bot
                       // then targets the following point, or stands still for this tick if that
                       // was the last one.
                       if (wishPos.LengthSquared() < 0.05f)
                       {
                           path.currentPoint = nextPoint;

                           nextPoint++;
                           if (nextPoint == path.pathPoints.Length)
                               return;

                           wishPos = path.pathPoints[nextPoint] - transformation.position;
                       }

                       var forw = transformation.rotation.Forward();
                       forw.Y = 0;
                       forw.Normalize();
                       var right = transformation.rotation.Right();
                       // Projects the target offset onto the bot's flattened forward and its right
                       // axis; X is negated so positive X means left, as MoveButtons expects.
                       wishDirection.direction = new BEPUutilities.Vector2(-BEPUutilities.Vector3.Dot(right, wishPos), BEPUutilities.Vector3.Dot(forw, wishPos));

                   });
            };
        }

        /// <summary>
        /// Navigation tables kept by this worker outside gamestate, keyed by entity id; zombies get
        /// a Path and bots get a Path and a WishDirection.
        /// </summary>
        public class TutorialNavigation : ES.TableSet<TutorialNavigation>
        {
            public struct Path : ES.IComponent
            {
                /// <summary>
                /// The array comes straight from TutorialController; index 0 is the spawn point, so
                /// with currentPoint starting at 0 the first target is index 1.
                /// </summary>
                public BEPUutilities.Vector3[] pathPoints;
                public int currentPoint;
            }
            public ES.Table<Path> path;

            public struct WishDirection : ES.IComponent
            {
                public BEPUutilities.Vector2 direction;
            }
            public ES.Table<WishDirection> wishDirection;
        }

        /// <summary>
        /// Returns how long until the local client may respawn, never below 0, or -1 when there is
        /// no respawn entry; Tick deletes that entry while the local avatar does not exist.
        /// </summary>
        public int GetRespawnTime()
        {
            AllowRespawn ar;
            if (gamestate.tables.allowRespawn.TryGetCopy(localClientID, out ar))
                return Math.Max(0, ar.afterTime - gamestate.Time);

            return -1;
        }

        /// <summary>
        /// Creates no avatar: it attaches a path and a zero wish direction to the existing avatar
        /// of the given client, which Tick requested earlier.
        /// </summary>
        private void SpawnBot(BEPUutilities.Vector3[] pathPoints, ulong clientId)
        {
            var avatar = gamestate.tables.avatar.First(c => c.client == clientId);
            tutorialNavigation.path.Add(avatar, new TutorialNavigation.Path() {
                                                    pathPoints = pathPoints
                                                });
            tutorialNavigation.wishDirection.Add(avatar);
        }

        private void SpawnZombie(BEPUutilities.Vector3[] pathPoints)
        {
            // The QTE description with id 1 is created once and shared by every zombie, whose
            // Zombie and Qte rows both refer to it.
            if (!gamestate.tables.qteDesc.Exists(1))
            {
                QteDesc qteDesc = new QteDesc() {
                    qteTime = 2,
                    qteDistance = 0.838F,
                    attackAngle = 75,
                    attackRange = 1.5f,
                    attackHeightDiff = 0.8F
                };
                gamestate.tables.qteDesc.Add(1, qteDesc);
            }

            // Each zombie is a new game entity placed at its path's first point with 100 health,
            // zero velocity, the first human mannequin description, and a falling spawn.
            var newEntity = gamestate.tables.gameEntity.Next();
            tutorialNavigation.path.AddReplace(newEntity, new TutorialNavigation.Path() {
                                                    pathPoints = pathPoints
                                                });
            gamestate.tables.transformation.Add(newEntity, new Transformation() {
                                                    position = pathPoints[0],
                                                    rotation = BEPUutilities.Quaternion.Identity
                                                });
            gamestate.tables.health.Add(newEntity, new Health() {
                                                    hp = 100,
                                                    maxHp = 100
                                                });
            gamestate.tables.bodyVelocity.Add(newEntity, new BodyVelocity() {
                                                    linearVelocity = BEPUutilities.Vector3.Zero
                                                });
            gamestate.tables.mannequin.Add(newEntity, new Mannequin() {
                                                    mannequinDesc = gamestate.phyDescTables.mannequinDesc.First(a => a.type == MannequinType.Human)
                                                });
            gamestate.tables.zombie.Add(newEntity, new Zombie() {
                                                    desc = 1,
                                                    state = Zombie.State.Walk,
                                                    time = gamestate.Time,
                                                    spawnType = ZombieSpawnPoint.SpawnType.Fall
                                                });
            gamestate.tables.qte.Add(newEntity, new Qte() {
                                                    desc = 1,
                                                });
            gamestate.tables.burningState.Add(newEntity);
        }

        private struct LocalAvatar
        {
            public ulong id;
            public BEPUutilities.Vector3 position;
        }
	}
}
