/*
 * Mirrors the game state's zombies onto a fixed pool of 15 scene objects, each cloned once from a
 * prototype and parked 136 units below the origin until used. Each frame, FrameUpdate first diffs
 * the game state against the handle tables. New zombies claim a pool slot and get a handle in
 * handles.zombie. A removed zombie either moves into handles.corpse to play its death, if the game
 * state holds a corpse for the same id, or gives its slot back at once. A corpse leaving the game
 * state also frees its slot. A per-zombie pass then copies position, rotation, burning, sounds and
 * animator parameters from the game state onto each live handle.
 */
using System;
using System.Linq;
using ES;
using Common.Game;
using UnityEngine;
using GameClient.Audio;
using GameClient.Inventory.Loaders;
using GameClient.Loaders;
using GameClient.Resources;
using GameClient.Player;

namespace GameClient.Managers.Game
{
    /// <summary>
    /// Менеджер зомби, вделывает из игрового состояния зомби в игровые объекты на сцене
    /// </summary>
    public class ZombieManager : Manager
    {
        public static string ZombieHeadBonePath = "Skin/Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Neck/Bip01 Head";
        
        /// <summary>
        /// Both tables are keyed by the game-state entity id; a handle moves from zombie to corpse
        /// under the same id, so its pool slot stays occupied while the corpse exists.
        /// </summary>
        public class Handles : TableSet<Handles>
        {
            public Table<ZombieHandle> zombie;
            public Table<ZombieHandle> corpse;
        }

        /// <summary>
        /// GetZombieModelName picks from this array; with its single entry Random.Range(0, 1)
        /// always yields index 0.
        /// </summary>
        private static readonly string[] AdditionalZombieModelNames = {"zombie_gia"};

        /// <summary>
        /// index is the pool slot this zombie borrowed; state and inited let the update pass skip
        /// animator work when the state has not changed since the last frame.
        /// </summary>
        public struct ZombieHandle : IComponent
        {
            public GameObject obj;
            public Transform transform;
            public Rigidbody rigidbody;
            public Animator animator;
            public Common.Game.Zombie.State state;
            public Common.Game.Zombie.State prevState;
            public bool inited;
            public int index;
            public float raycastDot;
            public float range;
            public bool isVisible;
            public AudioSourceItem audioSource;
            public BurningStateParticleController burningParticleController;
        }

        private AudioClipContainer deathSound;
        private AudioClipContainer gruntSound;
        private AudioClipContainer qteLoop;
        private AudioClipContainer qteEat;
        private AudioClipContainer qteKnifeHitSound;

        public const string ZombieAnimation = "zombie";
        public const string DefaultZombieModelName = "zombie_gia";

        /// <summary>
        /// Live zombies and corpses together can hold at most this many slots, since a corpse keeps
        /// its slot until KillZombie frees it.
        /// </summary>
        private const int zombiePoolCount = 15;
		/// <summary>
		/// Where GetFreeZombie starts its search; it persists between calls so slots are handed out
		/// in rotation.
		/// </summary>
		private int currentPoolRotationIndex = 0;
		
        /// <summary>
        /// The two query processors are built once here and only run later from FrameUpdate;
        /// InitPool must finish before the first FrameUpdate so every pool entry exists.
        /// </summary>
        public ZombieManager(GameMatch gameMatch, QueryExecutor queryExecutor) : base(gameMatch)
		{
			name = "ZombieManager";
			updateZombieManager = MakeProcessorUpdateManager(queryExecutor);
			updateZombieAction = MakeProcessorUpdateZombie(queryExecutor);

			InitPool();
		}

        /// <summary>
        /// Hashed once so the per-frame SetBool calls avoid hashing strings; "is_dead" and
        /// "qte_zombie_lost" are still set by name elsewhere.
        /// </summary>
        private static class AnimatorHashes
        {
            public static int walk = Animator.StringToHash("walk");
            public static int walkModifier = Animator.StringToHash("walk_modifier");
            public static int reset = Animator.StringToHash("reset");
            public static int respawn = Animator.StringToHash("respawn");
            public static int respawnType = Animator.StringToHash("respawn_type");
            public static int eating = Animator.StringToHash("eating");
            public static int turnLeft = Animator.StringToHash("turn_left");
            public static int turnRight = Animator.StringToHash("turn_right");
            public static int qte = Animator.StringToHash("qte");
            public static int qteZombieWon = Animator.StringToHash("qte_zombie_won");
        }

        /// <summary>
        /// occupied is set only by GetFreeZombie and cleared only by KillZombie.
        /// </summary>
        private class ZombiePoolInstance
        {
            public bool occupied;
            public GameObject obj;
            public Rigidbody body;
            public AudioSourceItem audioSource;
        }

        public Handles handles = new Handles();
        ZombiePoolInstance[] zombiePool = new ZombiePoolInstance[ZombieManager.zombiePoolCount];

		private readonly Action updateZombieAction;
		private readonly Action updateZombieManager;
		private const float smoothSpeed = 0.65f;
		
        /// <summary>
        /// True only when all 15 slots hold an object whose SkinModelLoader reports Ready; a single
        /// missing or loading model returns false.
        /// </summary>
        public bool ReadyToSpawn()
        {
	        for(int i=0; i < ZombieManager.zombiePoolCount; i++)
	        {
		        if (zombiePool[i].obj == null)
			        return false;
		        if(!zombiePool[i].obj.GetComponent<SkinModelLoader>().Ready)
		        	return false;
	        }
	        return true;
        }

		/// <summary>
		/// Loads the shared sound containers, then clones 15 zombies from the prototype, parks each
		/// below the scene, gives it its own audio source on the ZombieQte mixer group and puts it
		/// on layer 13, the layer used for idle and dead bodies.
		/// </summary>
		private void InitPool()
		{	
			this.deathSound = new AudioClipContainer("zombie_death", ResourceType.General, 3);
			this.deathSound.Load();

			this.gruntSound = new AudioClipContainer("zombie_receive_damage", ResourceType.General, 6);
			this.gruntSound.Load();
	
			this.qteKnifeHitSound = new AudioClipContainer("zombie_qte_knife", ResourceType.General, 1);
			this.qteKnifeHitSound.Load();
	
			this.qteLoop = new AudioClipContainer("zombie_qte_attack", ResourceType.General, 6);
			this.qteLoop.Load();
	
			this.qteEat = new AudioClipContainer("zombie_qte_eat", ResourceType.General, 5);
			this.qteEat.Load();
	
			for (int i=0; i < ZombieManager.zombiePoolCount; i++)
			{
				GameObject zombie = InitZombie(i);
				zombie.transform.localPosition = Vector3.down * 136;
				AudioSourceItem audioSource = zombie.AddComponent<AudioSourceItem>();
				audioSource.Init(MixerGroupManager.GetGroup(MixerGroupManager.Group.ZombieQte), 3, false);
				zombie.layer = 13;
				zombiePool[i] = new ZombiePoolInstance {
					obj = zombie, 
					occupied = false, 
					body = zombie.GetComponent<Rigidbody>(),
					audioSource = audioSource
				};	
			}
			
			// The clones are independent of the prototype, so it can be destroyed once all of them
			// exist.
			GameObject.Destroy(prototype);
		}

        void LogParams(Animator animator)
        {
            Debug.Log("Animator.parameters:");
        }

        /// <summary>
        /// Managing handles runs first so that zombies added or removed this frame already have the
        /// right handles when the per-zombie pass runs.
        /// </summary>
        public override void FrameUpdate()
        {
			updateZombieManager();
            updateZombieAction();
        }
		
		private Action MakeProcessorUpdateManager(QueryExecutor queryExecutor)
		{
			// The added ids are joined with the game state's transformation table, so a zombie
			// with no transformation gets no scene object.
			var queryAdd = new Query()
				.Join<CompareTables>()
					.Components((CompareTables ts) => ts.added)
				.Join<GameStateTables>()
					.Components((GameStateTables ts) => ts.transformation)
				.Prepare(queryExecutor);

			var queryDelZombie = new Query()
				.Join<CompareTables>()
					.Components((CompareTables ts) => ts.deleted)
				.Join<Handles>()
					.Components((Handles ts) => ts.zombie)
				.Prepare(queryExecutor);

			var queryDelCorpse = new Query()
				.Join<CompareTables>()
					.Components((CompareTables ts) => ts.deleted)
				.Join<Handles>()
					.Components((Handles ts) => ts.corpse)
				.Prepare(queryExecutor);

			return () =>
			{
				GameState gs = gameMatch.gamestate;
				
				// Fills comparer.tables from the difference between the handle table and the game
				// state's zombie table; added ids are then looked up in the game state, deleted
				// ids in handles.zombie.
				gs.comparer.Compare<ZombieHandle, Common.Game.Zombie>(handles.zombie, gs.tables.zombie);
                if (!gs.comparer.tables.added.Empty())
                    queryAdd.Exec(gs, gs.comparer.tables, gs.tables, (GameState gs2, ulong addId, ref CompareComponent add, ulong trId, ref Transformation tr) =>
                    {
                        CreateZombie(addId, tr);
                    });
                if (!gs.comparer.tables.deleted.Empty())
                {
                    // Rows of handles.zombie are removed through a deferred deleter because the
                    // query is still iterating that table; Commit applies the removals afterwards.
                    var deleter = handles.GetDeferredDeleter(handles.zombie);
                    queryDelZombie.Exec(gs, gs.comparer.tables, handles, (GameState gs2, ulong delId, ref CompareComponent del, ulong zombieId, ref ZombieHandle handle) =>
                    {
                        deleter.Delete(delId);
                        
                        // Looping QTE sounds and burning particles are stopped before deciding
                        // between corpse and immediate recycling.
                        handle.audioSource.Stop();
                        handle.burningParticleController.SetParticleEnabled(false);
                        Common.Game.Corpse corpse = new Common.Game.Corpse();
                        // The game state's corpse entry decides the outcome: with no corpse, the
                        // slot is freed now; with one, the death is played and the handle is kept
                        // in handles.corpse.
                        if (!gs2.tables.corpse.TryGetCopy(delId, out corpse))
                        {
                            handle.burningParticleController.SetParticleEnabled(false);
                            handle.burningParticleController.SetParticleDeadEnabled(false);
                            KillZombie(handle.index);
                        }
                        else
                        {
	                        // Non-slash deaths switch the model to ragdoll and play the death
	                        // sound, and fire deaths also keep the dead-burning particles on; a
	                        // slash death instead plays the knife hit and death sounds and the
	                        // lost-QTE animation without ragdoll.
	                        if (corpse.dmgType != Common.Game.Damage.DamageType.Slash)
	                        {
	                        	//move to corpse
		                        handle.animator.SetTrigger("is_dead");
		                        handle.obj.GetComponent<SkinAnimationLoader>().RagdollEnabled = true;
		                        handle.obj.layer = 13;

		                        handle.audioSource.Play(deathSound.audioClips, 0, false);
		                        if (corpse.dmgType == Common.Game.Damage.DamageType.Fire)
			                        handle.burningParticleController.SetParticleDeadEnabled(true);
	                        }
	                        else
	                        {
		                        handle.audioSource.Play(qteKnifeHitSound.audioClips, 0, false);
		                        handle.audioSource.Play(deathSound.audioClips, 0.8f, false);
		                        
		                        handle.animator.SetTrigger("qte_zombie_lost");
		                        handle.obj.layer = 13;
	                        }
	                        handles.corpse.Add(delId, ref handle);
                        }
                        handle.obj = null;
                        handle.transform = null;
                    });
                    handles.Commit();
                }
				
				// Reuses comparer.tables, overwriting the zombie diff, so it must come after the
				// zombie deletions above are fully processed and committed.
				gs.comparer.Compare<ZombieHandle, Corpse>(handles.corpse, gs.tables.corpse);
	            if (!gs.comparer.tables.deleted.Empty())
	            {
		            var deleter = handles.GetDeferredDeleter(handles.corpse);
		            // A corpse gone from the game state has finished its role, so its particles
		            // are switched off and its pool slot is returned.
		            queryDelCorpse.Exec(gs, gs.comparer.tables, handles, (GameState gs2, ulong delId, ref CompareComponent del, ulong zombieId, ref ZombieHandle handle) =>
		            {
			            deleter.Delete(delId);
			            handle.burningParticleController.SetParticleEnabled(false);
			            handle.burningParticleController.SetParticleDeadEnabled(false);
			            KillZombie(handle.index);
			            handle.transform = null;
			            handle.obj = null;
		            });
		            handles.Commit();
	            }
			};
		}
		
		private GameObject prototype;
        /// <summary>
        /// Starts an asynchronous load of the chosen model and returns its name without waiting for
        /// the load.
        /// </summary>
        private static string GetZombieModelName()
        {
	        int randomIndex = UnityEngine.Random.Range(0, AdditionalZombieModelNames.Length);
			string modelName = AdditionalZombieModelNames[randomIndex];
			
			ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(modelName, ResourceType.Skin, ResourceFormat.Model));
	        return modelName;
        }

		/// <summary>
		/// The prototype is built on the first call, with index 0, so every clone inherits
		/// Character id 0 until CreateZombie writes the game id. The kinematic rigidbody keeps
		/// physics from moving it; the code positions it only by direct calls.
		/// </summary>
		private GameObject InitZombie(int index)
		{
			if (prototype == null)
			{
				prototype = new GameObject("ZombieEmpty");
				
				var animationLoader = prototype.AddComponent<SkinAnimationLoader>();
				animationLoader.ItemName = ZombieAnimation;
				animationLoader.Animator.cullingMode = AnimatorCullingMode.CullCompletely;
					            
				prototype.AddComponent<SkinModelLoader>().ItemName = DefaultZombieModelName;
							    
				prototype.AddComponent<HandsItemModelLoader>().ItemRoot = Utility.FindChildRecursively(prototype.transform, "knifeRootDummy");
				prototype.AddComponent<Character>().id = ((ulong)index);
				prototype.AddComponent<BurningStateParticleController>().Init(BurningStateParticleController.CharacterType.Zombie);
				
				Rigidbody rigidbody = prototype.AddComponent<Rigidbody>();
				rigidbody.isKinematic = true;
				rigidbody.MovePosition(new Vector3(0, -136, 0));
			}

			return GameObject.Instantiate(prototype);
		}

		private void CreateZombie(ulong id, Common.Game.Transformation tr)
		{
			// GetFreeZombie returns -1 once all 15 instances are occupied; the zombie then gets no
			// handle and is added again by a later Compare once a slot is free.
			int index = GetFreeZombie();
			if (index < 0)
				return;
			// curZombie is the pool's own instance, already marked occupied by GetFreeZombie.
			ZombiePoolInstance curZombie = zombiePool[index];

			GameObject zombie = curZombie.obj;
            // The name and Character id now carry the game id; KillZombie later renames the object
            // back to its slot index.
            zombie.name = "Zombie_" + id;
            zombie.GetComponent<Character>().id = id;
            	
			zombie.transform.position = Geom.ToUnity(tr.position);
			zombie.transform.rotation = Geom.ToUnity(tr.rotation);
			
			SkinAnimationLoader animationLoader = zombie.GetComponent<SkinAnimationLoader>();
			if (animationLoader == null)
				return;
			
			Animator animator = animationLoader.Animator;	
			if (animator == null)
				return;
			
			// Animators of pooled objects are disabled by KillZombie, so they are re-enabled here,
			// with the first-person QTE layer weighted to zero.
			animator.enabled = true;
			int layer = animator.GetLayerIndex("First person qte");
			animator.SetLayerWeight(layer, 0);

			Rigidbody rigidbody = zombie.GetComponent<Rigidbody>();
			
			// Layer 12 marks a live zombie; idle pool objects and dead bodies use layer 13.
			zombie.layer = 12;

			BurningStateParticleController particleController = zombie.GetComponent<BurningStateParticleController>();
			
			// inited is false so the next update pass rebinds the animator and clears any state
			// left by the slot's previous zombie.
			handles.zombie.Add(id, new ZombieHandle
			{
				obj = zombie,
				transform = zombie.transform,
				inited = false,
				index = index,
				animator = animator,
				rigidbody = rigidbody,
				audioSource = curZombie.audioSource,
				burningParticleController = particleController
			});
		}

		/// <summary>
		/// Checks at most 15 slots, wrapping around from currentPoolRotationIndex. For example, if
		/// slot 14 is occupied and slot 0 is free, the index becomes 15 % 15 = 0 and slot 0 is
		/// returned. The index stays on the returned slot, so the next call sees it occupied and
		/// moves on.
		/// </summary>
		private int GetFreeZombie()
		{
			for(int i = 0; i < zombiePoolCount; i++)
			{
				if(!zombiePool[currentPoolRotationIndex].occupied)
				{
					zombiePool[currentPoolRotationIndex].occupied = true;
					return currentPoolRotationIndex;
				}

				currentPoolRotationIndex = (++currentPoolRotationIndex) % zombiePoolCount;
			}
			return -1;
		}

		/// <summary>
		/// Returns a slot to the pool: frees it, parks its body at y = -136, clears the animator
		/// bools, turns off ragdoll and disables the animator so idle objects do no animation work.
		/// </summary>
		private void KillZombie(int index)
		{
			zombiePool[index].obj.name = "Zombie_" + index;
			zombiePool[index].occupied = false;
			zombiePool[index].body.position = new Vector3(0, -136, 0);
			SkinAnimationLoader animationLoader = zombiePool[index].obj.GetComponent<SkinAnimationLoader>();
			animationLoader.Animator.SetBool(AnimatorHashes.turnLeft, false);
			animationLoader.Animator.SetBool(AnimatorHashes.turnRight, false);
			animationLoader.Animator.SetBool(AnimatorHashes.walk, false);
			animationLoader.Animator.SetBool(AnimatorHashes.qte, false);
			animationLoader.Animator.SetBool(AnimatorHashes.eating, false);
			animationLoader.Animator.SetBool(AnimatorHashes.respawn, false);
			animationLoader.RagdollEnabled = false;
			animationLoader.Animator.enabled = false;
		}
		
		private Action MakeProcessorUpdateZombie(QueryExecutor queryExecutor)
		{
			// Only zombies that have a handle and all four game-state components are visited; a
			// zombie lacking any of them is left untouched that frame.
			var query = new Query()
				.Join<Handles>()
					.Components((Handles ts) => ts.zombie)
				.Join<GameStateTables>()
					.Components(
						(GameStateTables ts) => ts.zombie,
                        (GameStateTables ts) => ts.bodyVelocity,
						(GameStateTables ts) => ts.transformation,
                        (GameStateTables ts) => ts.burningState
                    )
				.Prepare(queryExecutor);

			return () => query.Exec(GameMatch.instance.gamestate, handles, gameMatch.gamestate.tables,
                (GameState gs, ulong handleId, ref ZombieHandle handle, ulong zombieId, ref Common.Game.Zombie zombie, ref BodyVelocity bodyVelocity, ref Transformation transformation, ref BurningState burningState) =>
                {
                    // Skips any handle whose object reference has been cleared.
                    if (handle.obj == null)
                        return;

                    // Burning particles show while the burning state's end time is still ahead of
                    // the game time.
                    handle.burningParticleController.SetParticleEnabled(burningState.endTime > gs.Time);
                    
                    // During QTE states the body glides toward the server position at 0.65 units
                    // per second (about 0.011 per frame at 60 fps); in every other state it snaps
                    // to the server position.
                    if (zombie.state == Common.Game.Zombie.State.WoundedQteStarted || zombie.state == Common.Game.Zombie.State.Qte || zombie.state == Common.Game.Zombie.State.WinQteStarted)
                    {
	                    float moveStep =  UnityEngine.Time.deltaTime * smoothSpeed;
						handle.rigidbody.MovePosition(Vector3.MoveTowards(handle.rigidbody.position, Geom.ToUnity(transformation.position), moveStep));
                    }
                    else
                    {
	                    handle.rigidbody.MovePosition(Geom.ToUnity(transformation.position));
                    }

                    // A rotation whose W is 0 leaves the current rotation unchanged.
                    if (transformation.rotation.W != 0)
                        handle.rigidbody.MoveRotation(Geom.ToUnity(transformation.rotation));

					// Sounds change only on a state transition: Qte and WinQteStarted start their
					// looping clips, Death stops playback, and any other state keeps whatever is
					// playing.
					if (zombie.state != handle.state)
					{
						switch (zombie.state)
						{
							case Common.Game.Zombie.State.Qte:
								handle.audioSource.Play(qteLoop.audioClips, 0, true);
								break;
							case Common.Game.Zombie.State.WinQteStarted:
								handle.audioSource.Play(qteEat.audioClips, 0, true);
								break;
							case Common.Game.Zombie.State.Death:
								handle.audioSource.Stop();
								break;
						}
					}

					Animator anim = handle.animator;

                    // Steady state: only the walk speed is refreshed, scaled by 0.6, so a speed of
                    // 1.2 gives a modifier of 2.0.
                    if (handle.inited == true && handle.state == zombie.state)
                    {
                    	if(zombie.state == Common.Game.Zombie.State.WalksAround)
		                   	anim.SetFloat(AnimatorHashes.walkModifier, (bodyVelocity.linearVelocity.Length() / 0.6f)); 
						return;
                    }

                    // The first pass after CreateZombie rebinds the animator; a zombie waiting to
                    // spawn gets its respawn type, and any other state fires the reset trigger.
                    if(!handle.inited)
                    {
                        anim.Rebind();
						if (zombie.state != Common.Game.Zombie.State.ReadyForSpawn) 
								anim.SetTrigger(AnimatorHashes.reset);
						else
							anim.SetInteger(AnimatorHashes.respawnType, (int)zombie.spawnType);
                    }

                    // Each bool follows from the current state. Eating is set for WinQteStarted
                    // and WoundedQteStarted, and qte for Qte and WoundedQteStarted.
                    // WoundedQteStarted also fires the zombie-won trigger.
                    anim.SetBool(AnimatorHashes.walk, zombie.state == Common.Game.Zombie.State.WalksAround);
                    if(zombie.state == Common.Game.Zombie.State.WalksAround)
                    	anim.SetFloat(AnimatorHashes.walkModifier, (bodyVelocity.linearVelocity.Length() / 0.6f));
                    anim.SetBool(AnimatorHashes.respawn, zombie.state == Common.Game.Zombie.State.ReadyForSpawn);
					anim.SetBool(AnimatorHashes.eating, zombie.state == Common.Game.Zombie.State.WinQteStarted || zombie.state == Common.Game.Zombie.State.WoundedQteStarted);
					anim.SetBool(AnimatorHashes.turnLeft, zombie.state == Common.Game.Zombie.State.TurnLeft);
					anim.SetBool(AnimatorHashes.turnRight, zombie.state == Common.Game.Zombie.State.TurnRight);
					anim.SetBool(AnimatorHashes.qte, zombie.state == Common.Game.Zombie.State.Qte || zombie.state == Common.Game.Zombie.State.WoundedQteStarted);
					if(zombie.state == Common.Game.Zombie.State.WoundedQteStarted)
						anim.SetTrigger(AnimatorHashes.qteZombieWon);

					// Recording the state here makes the next frame take the steady-state branch
					// until the state changes again.
					handle.inited = true;
                    handle.state = zombie.state;
                });
		}
		
		/// <summary>
		/// Looks only at live zombies, so an id that has become a corpse returns null.
		/// </summary>
		public GameObject TryGetZombieGameObject(ulong zombieId)
		{
			ZombieHandle handle = new ZombieHandle();
			if (handles.zombie.TryGetCopy(zombieId, out handle))
			{
				return handle.obj;
			}
			
			return null;
		}
    }
}
