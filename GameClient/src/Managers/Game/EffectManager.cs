/*
 * Turns game-state changes into weapon and explosion effects: muzzle flashes, shell casings,
 * tracers, surface decals, hit particles and sounds. FrameUpdate runs two processors that the
 * constructor builds once. Each processor compares a handle table with a game-state table, spawns
 * effects for added rows and records a handle for them, then drops the handles of deleted rows.
 * Shots are also found by walking the avatar table and comparing each avatar's last shot time with
 * the last one already handled. Hit effects raycast to find the surface and choose decals, pooled
 * particles and sounds by the name of its physics material.
 */
using ES;
using System;
using System.Collections.Generic;
using UnityEngine;
using GameClient.Audio;
using GameClient.Loaders;
using GameClient.Pools;
using GameClient.Resources;
using Common.Game;

namespace GameClient.Managers.Game
{
	public partial class EffectManager : Manager
	{
		/// <summary>
		/// Maps physics material names to hit effect names; Sand reuses the concrete effect and
		/// Default reuses the wood effect.
		/// </summary>
		public static readonly Dictionary<string, string> HitParticleEffects;
		static readonly Dictionary<string, string> HitSoundEffects;
		/// <summary>
		/// Each surface maps to two step sound variants.
		/// </summary>
		static readonly Dictionary<string, string[]> StepSoundEffects;
		/// <summary>
		/// Passed to CreateHitEffect when a tracer may be drawn: the avatar description receives
		/// the next allowed tracer tick, and trace decides whether a stretched trace particle is
		/// emitted as well.
		/// </summary>
		public class TracerData
		{
			public GameClient.Player.AvatarDescription avatarDescription;
			public bool trace;
		}
		/// <summary>
		/// Reused buffer for GetComponentsInChildren in CreateHitEffect, so a hit does not allocate
		/// a new list. Because it is static, every instance shares it, and its contents only hold
		/// during one call.
		/// </summary>
		static List<TeamEffectCondition> teamEffectTemp;
		static List<Droplet> droplets;
		public const float EffectLifeTime = 2f;
		readonly AvatarManager avatarManager;
		/// <summary>
		/// Closures built once in the constructor; they keep their prepared queries, so FrameUpdate
		/// does no query setup.
		/// </summary>
		readonly System.Action updateManager;
		readonly System.Action updateExplosions;
		/// <summary>
		/// Holds the hit effects and explosions that have already been handled; each frame they are
		/// compared with the game-state tables to find added and deleted rows.
		/// </summary>
		Handles handles = new Handles();
		readonly HitEffectPool hitEffectPool = new HitEffectPool();
		/// <summary>
		/// Stays null until the asynchronous load completes, or if the loaded asset is not a
		/// GameObject; explosions that start before then get no visual object.
		/// </summary>
		GameObject explosionPrefab;

		/// <summary>
		/// These single shared systems serve every emission; each call either moves a system's
		/// transform or sets per-particle parameters.
		/// </summary>
		ParticleSystem tracerParticles;
		ParticleSystem shellParticles;
		ParticleSystem traceParticles;
		ParticleSystem decalParticles;

		static EffectManager()
		{
			HitParticleEffects = new Dictionary<string, string>()
			{
				{ "Default", "wood_hit" },
				{ "Brick", "brick_hit" },
				{ "Concrete", "concrete_hit" },
				{ "Wood", "wood_hit" },
				{ "Metal", "metal_hit" },
				{ "Glass", "glass_hit" },
				{ "Sand", "concrete_hit" },
				{ "Meat", "meat_hit" }
			};
			HitSoundEffects = new Dictionary<string, string>()
			{
				{ "Default", "wood_hit" },
				{ "Brick", "brick_hit" },
				{ "Concrete", "concrete_hit" },
				{ "Wood", "wood_hit" },
				{ "Metal", "metal_hit" },
				{ "Glass", "glass_hit" },
				{ "Sand", "concrete_hit" },
				{ "Meat", "meat_hit" }
			};
			StepSoundEffects = new Dictionary<string, string[]>()
			{
				{ "Gravel", new[] { "step_gravel_1", "step_gravel_2" } },
				{ "Concrete", new[] { "step_concrete_1", "step_concrete_2" } },
				{ "Metal", new[] { "step_metal_1", "step_metal_2" } },
				{ "Wood", new[] { "step_wood_1", "step_wood_2" } }
			};
			teamEffectTemp = new List<TeamEffectCondition>(3);
			droplets = new List<Droplet>(128);
		}

		/// <summary>
		/// The particle prefabs load synchronously and are instantiated at once, so Emit works
		/// straight after construction; only the explosion prefab loads in the background.
		/// </summary>
		public EffectManager(GameMatch gameMatch, QueryExecutor queryExecutor) : base(gameMatch)
		{
			name = "EffectManager";
			avatarManager = gameMatch.GetAvatarManager();
			updateManager = MakeProcessorUpdateManager(queryExecutor);
			updateExplosions = MakeProcessorUpdateExplosion(queryExecutor);
			var resourcePath = ResourceUtility.GetPathForResource("explosion_grenade", ResourceType.General, ResourceFormat.ParticlesEffect);

			var particlesPrefab = UnityEngine.Resources.Load<ParticleSystem>("content/weapon/particleseffect/mp5_fpn_vfx_trace");
			tracerParticles = ParticleSystem.Instantiate(particlesPrefab, Vector3.zero, Quaternion.identity);
			particlesPrefab = UnityEngine.Resources.Load<ParticleSystem>("content/weapon/particleseffect/Bullet_case_drop");
			shellParticles = ParticleSystem.Instantiate(particlesPrefab);
			particlesPrefab = UnityEngine.Resources.Load<ParticleSystem>("Prefabs/Trace");
			traceParticles = ParticleSystem.Instantiate(particlesPrefab);
			particlesPrefab = UnityEngine.Resources.Load<ParticleSystem>("Prefabs/Decal");
			decalParticles = ParticleSystem.Instantiate(particlesPrefab);

			ResourceLoader.LoadAsync(resourcePath, delegate (UnityEngine.Object asset)
			{
				explosionPrefab = asset as GameObject;
			});
		}

		/// <summary>
		/// Shots and hit effects are processed first, then explosions, then the hit effect pool
		/// updates its particles.
		/// </summary>
		public override void FrameUpdate()
		{
			updateManager();
			updateExplosions();

			hitEffectPool.FrameUpdate();
		}

		/// <summary>
		/// Emits one particle with its own position, rotation, velocity and lifetime and leaves the
		/// system transform alone; tracers use this overload.
		/// </summary>
		public void Emit(ParticleSystem ps, Vector3 position, Vector3 rotation, Vector3 velocity, float lifeTime)
		{
			var emitParams = new ParticleSystem.EmitParams()
			{
				position = position,
				rotation3D = rotation,
				startLifetime = lifeTime,
				velocity = velocity
			};
			ps.Emit(emitParams, 1);
		}
		
		/// <summary>
		/// Used for decals: CreateHitEffect packs normal-derived values and a random step into the
		/// colour channels.
		/// </summary>
		public void Emit(ParticleSystem ps, Vector3 position, Color color, float lifeTime)
		{
			var emitParams = new ParticleSystem.EmitParams()
			{
				position = position,
				startLifetime  = lifeTime,
				startColor = color
			};
			ps.Emit(emitParams, 1);
		}

		/// <summary>
		/// The system was instantiated without a parent, so writing the world pose of transform
		/// into its local fields places it exactly there; it then emits one particle with the
		/// system's default settings. Shell casings use this overload.
		/// </summary>
		public void Emit(ParticleSystem ps, Transform transform)
		{
			ps.transform.localPosition = transform.position;
			ps.transform.localRotation = transform.rotation;
			ps.Emit(1);
		}

		/// <summary>
		/// Places the system and emits one particle scaled by size; trace streaks pass their length
		/// as the Y size.
		/// </summary>
		public void Emit(ParticleSystem ps, Vector3 size, Vector3 position, Quaternion rotation)
		{
			ps.transform.localPosition = position;
			ps.transform.localRotation = rotation;
			var emitParams = new ParticleSystem.EmitParams()
			{
				startSize3D = size
			};
			ps.Emit(emitParams, 1);
		}

		/// <summary>
		/// Looks up an avatar by id and the weapon it currently holds. A default avatar always uses
		/// its first weapon. The local avatar is matched against the first-person primary and
		/// secondary descriptions held by AvatarManager, and any other avatar searches its own
		/// list. The weapon stays null when the avatar is unknown or no id matches.
		/// </summary>
		void GetAvatarAndWeaponDescription(ulong id, out GameClient.Player.AvatarDescription avatarDescription, out GameClient.Player.WeaponDescription weaponDescription)
		{
			avatarDescription = avatarManager.GetAvatarDescription(id);
			weaponDescription = null;
			if (avatarDescription != null)
			{
				if (avatarDescription.isDefault)
				{
					weaponDescription = avatarDescription.weaponDescriptions[0];
					return;
				}
				var curWeaponId = avatarDescription.currentWeaponItemId;
				weaponDescription = null;
				if (avatarDescription.isLocalAvatar)
				{
					if (avatarManager.firstPersonPrimaryWeaponDescription.id == curWeaponId)
					{
						weaponDescription = avatarManager.firstPersonPrimaryWeaponDescription;
						return;
					}
					if (avatarManager.firstPersonSecondaryWeaponDescription.id == curWeaponId)
					{
						weaponDescription = avatarManager.firstPersonSecondaryWeaponDescription;
						return;
					}
				}
				else
				{
					for (int i = 0; i < avatarDescription.weaponDescriptions.Count; i++)
					{
						if (avatarDescription.weaponDescriptions[i].id == curWeaponId)
						{
							weaponDescription = avatarDescription.weaponDescriptions[i];
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Does the same lookup as the id-based overload, but for an avatar description already in
		/// hand, as when walking the avatar table.
		/// </summary>
		void GetWeaponDescription(GameClient.Player.AvatarDescription avatarDescription, out GameClient.Player.WeaponDescription weaponDescription)
		{
			weaponDescription = null;
			if (avatarDescription != null)
			{
				if (avatarDescription.isDefault)
				{
					weaponDescription = avatarDescription.weaponDescriptions[0];
					return;
				}
				var curWeaponId = avatarDescription.currentWeaponItemId;
				weaponDescription = null;
				if (avatarDescription.isLocalAvatar)
				{
					if (avatarManager.firstPersonPrimaryWeaponDescription.id == curWeaponId)
					{
						weaponDescription = avatarManager.firstPersonPrimaryWeaponDescription;
						return;
					}
					if (avatarManager.firstPersonSecondaryWeaponDescription.id == curWeaponId)
					{
						weaponDescription = avatarManager.firstPersonSecondaryWeaponDescription;
						return;
					}
				}
				else
				{
					for (int i = 0; i < avatarDescription.weaponDescriptions.Count; i++)
					{
						if (avatarDescription.weaponDescriptions[i].id == curWeaponId)
						{
							weaponDescription = avatarDescription.weaponDescriptions[i];
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns no weapon description unless the avatar's current weapon is the entity weaponId,
		/// so the trigger state of a weapon that is not held never drives the held weapon's effect.
		/// </summary>
		void GetAvatarAndWeaponDescription(ulong id, ulong weaponId, out GameClient.Player.AvatarDescription avatarDescription, out GameClient.Player.WeaponDescription weaponDescription)
		{
			avatarDescription = avatarManager.GetAvatarDescription(id);
			weaponDescription = null;
			if (avatarDescription != null && avatarDescription.currentWeapon != weaponId)
			{
				return;
			}
			if (avatarDescription != null)
			{
				if (avatarDescription.isDefault)
				{
					weaponDescription = avatarDescription.weaponDescriptions[0];
					return;
				}
				weaponDescription = null;
				if (avatarDescription.isLocalAvatar)
				{
					if (avatarManager.firstPersonPrimaryWeaponDescription.id == avatarDescription.currentWeaponItemId)
					{
						weaponDescription = avatarManager.firstPersonPrimaryWeaponDescription;
						return;
					}
					if (avatarManager.firstPersonSecondaryWeaponDescription.id == avatarDescription.currentWeaponItemId)
					{
						weaponDescription = avatarManager.firstPersonSecondaryWeaponDescription;
						return;
					}
				}
				else
				{
					for (int i = 0; i < avatarDescription.weaponDescriptions.Count; i++)
					{
						if (avatarDescription.weaponDescriptions[i].id == avatarDescription.currentWeaponItemId)
						{
							weaponDescription = avatarDescription.weaponDescriptions[i];
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the explosion processor. Each time the closure runs, it compares
		/// handles.explosionEffect with the game-state explosion table. Added ids are joined back
		/// to their ExplosionEffect row to get a position, and deleted ids are joined to the handle
		/// table to find the object to destroy.
		/// </summary>
		Action MakeProcessorUpdateExplosion(QueryExecutor queryExecutor)
		{
			var queryAddExplosionEffect = new Query()
				.Join<CompareTables>().Components<CompareComponent>(ts => ts.added)
					.Join<GameStateTables>().Components<ExplosionEffect>(ts => ts.explosionEffect)
					.Prepare(queryExecutor);

			var queryDelExplosionEffect = new Query()
				.Join<CompareTables>().Components<CompareComponent>(ts => ts.deleted)
					.Join<Handles>().Components<ExplosionEffectHandle>(ts => ts.explosionEffect)
					.Prepare(queryExecutor);

			return delegate ()
			{
				var gameState = gameMatch.gamestate;
				// Both processors share this comparer, so its added and deleted results are used
				// right after this Compare, before any other Compare runs.
				gameState.comparer.Compare(handles.explosionEffect, gameState.tables.explosionEffect);
				if (gameState.comparer.tables.added.count > 0)
				{
					queryAddExplosionEffect.Exec(gameState, gameState.comparer.tables, gameState.tables, delegate (GameState gs2, ulong addedID, ref CompareComponent compareComponent, ulong explosionId, ref ExplosionEffect explosionEffect)
					{
						GameObject gameObject = null;
						// When the prefab has not loaded yet, a handle without an object is stored
						// and only the sound plays, so nothing has to be destroyed later.
						if (explosionPrefab != null)
						{
							gameObject = (GameObject)UnityEngine.Object.Instantiate(explosionPrefab, Geom.ToUnity(explosionEffect.position), Quaternion.identity);
						}
						// Recording the handle, even one without an object, means later
						// comparisons find the explosion in both tables.
						handles.explosionEffect.Add(explosionId, new ExplosionEffectHandle() { gameObject = gameObject });
						AudioManager.PlayGrenadeExplosion(Geom.ToUnity(explosionEffect.position));
					});
				}

				if (gameState.comparer.tables.deleted.count > 0)
				{
					// The query is still iterating handles.explosionEffect, so deletions are
					// deferred; Commit applies them afterwards.
					var deleter = handles.GetDeferredDeleter(handles.explosionEffect);
					queryDelExplosionEffect.Exec(gameState, gameState.comparer.tables, handles, delegate (GameState gs2, ulong deletedID, ref CompareComponent compareComponent, ulong explosionId, ref ExplosionEffectHandle explosionEffectHandle)
					{
						deleter.Delete(deletedID);
						if (explosionEffectHandle.gameObject != null)
							UnityEngine.Object.Destroy(explosionEffectHandle.gameObject);
					});

					// Must follow the query; until it runs, the deleted handles are still in the
					// table.
					handles.Commit();
				}
			};
		}

		/// <summary>
		/// Builds the shot and hit processor. The closure first detects new shots per avatar, then
		/// keeps the effects of continuous weapons in step with their trigger state, then compares
		/// hit effects with their handles and spawns effects for new ones or forgets removed ones.
		/// </summary>
		Action MakeProcessorUpdateManager(QueryExecutor queryExecutor)
		{
			var queryContinuousShot = new Query()
				.Join<GameStateTables>().Components<Weapon, WeaponTrigger>(ts => ts.weapon, (Weapon c) => c.isContinuous, ts => ts.weaponTrigger)
					.Prepare(queryExecutor);

			var queryAddHitEffect = new Query()
				.Join<CompareTables>().Components<CompareComponent>(ts => ts.added)
					.Join<GameStateTables>().Components<WeaponHitEffect>(ts => ts.weaponHitEffect)
					.Join<GameStateTables>(ts => ts.weaponHitEffect, (WeaponHitEffect c) => c.shooter).Components<Common.Game.Transformation>(ts => ts.transformation)
					.Prepare(queryExecutor);

			var queryDelHitEffect = new Query()
				.Join<CompareTables>().Components<CompareComponent>(ts => ts.deleted)
					.Prepare(queryExecutor);

			return delegate ()
			{
				for (int i = 0; i < avatarManager.handles.avatarTable.count; i++)
				{
					var avatarDescription = avatarManager.handles.avatarTable.data[i].avatarDescription;
					// A lastShotTime newer than the registered one means the avatar has fired
					// since the last check. Example: registered 40 and shot time 42 plays one
					// effect and stores 42; on the next frame both values are equal and nothing
					// plays. Several shots between two frames therefore give one effect.
					if (avatarDescription.lastRegisteredShotTick < avatarDescription.lastShotTime)
					{
						avatarDescription.lastRegisteredShotTick = avatarDescription.lastShotTime;
						Player.WeaponDescription weaponDescription;
						GetWeaponDescription(avatarDescription, out weaponDescription);
						if (avatarDescription.isLocalAvatar)
						{
							avatarManager.LocalWeaponAnimationController.PlayShotAnimation();
						}
						if (weaponDescription != null && weaponDescription.weaponLoader != null)
						{
							CreateWeaponShotEffect(this, weaponDescription.weaponLoader, gameMatch.localAvatarID == avatarDescription.id, 0f);
						}
					}
				}

				// The callback ignores its GameState argument, so null is passed.
				queryContinuousShot.Exec((GameState)null, gameMatch.gamestate.tables, delegate (GameState gs, ulong weaponId, ref Weapon weapon, ref WeaponTrigger weaponTrigger)
				{
					var owner = weapon.owner;
					Player.AvatarDescription avatarDescription;
					Player.WeaponDescription weaponDescription;
					GetAvatarAndWeaponDescription(owner, weaponId, out avatarDescription, out weaponDescription);
					if (avatarDescription != null && weaponDescription != null && weaponDescription.weaponLoader != null)
					{
						// For continuous weapons, the effect follows the trigger state every frame
						// instead of reacting to single shot events.
						weaponDescription.weaponLoader.SetShotEffectState(weaponTrigger.triggerState);
					}
				});

				// Compares the handled hit effects with the current weapon hit effects on the
				// shared comparer.
				gameMatch.gamestate.comparer.Compare(handles.hitEffect, gameMatch.gamestate.tables.weaponHitEffect);
				if (!gameMatch.gamestate.comparer.tables.added.Empty())
				{
					queryAddHitEffect.Exec((GameState)null, gameMatch.gamestate.comparer.tables, gameMatch.gamestate.tables, gameMatch.gamestate.tables, delegate (GameState gs, ulong addId, ref CompareComponent add, ulong weaponHitEffectId, ref WeaponHitEffect weaponHitEffect, ulong avatarID, ref Common.Game.Transformation transformation)
					{
						Player.AvatarDescription avatarDescription;
						Player.WeaponDescription weaponDescription;
						GetAvatarAndWeaponDescription(avatarID, out avatarDescription, out weaponDescription);
						if (avatarDescription != null && weaponDescription != null && weaponDescription.weaponLoader != null && weaponDescription.weaponLoader.WeaponShotEffectTransform1 != null)
						{
							TracerData tracerData = null;
							var isLocalAvatar = gameMatch.localAvatarID == avatarDescription.id;
							avatarDescription.tick = gameMatch.gamestate.Time;
							var shotEffectTransform = weaponDescription.weaponLoader.WeaponShotEffectTransform1;
							// Akimbo weapons alternate muzzles; CreateWeaponShotEffect toggles
							// akimboSwitch after each shot.
							if(weaponDescription.weaponLoader.Description.isAkimbo && weaponDescription.weaponLoader.akimboSwitch)
								shotEffectTransform = weaponDescription.weaponLoader.WeaponShotEffectTransform2;
							var shotPos = shotEffectTransform.position;
							if (avatarDescription.nextTracerTick <= gameMatch.gamestate.Time || avatarDescription.tick == gameMatch.gamestate.Time)
							{
								tracerData = new TracerData()
								{
									avatarDescription = avatarDescription,
									trace = weaponDescription.weaponLoader.Description.trace
								};
							}
							handles.hitEffect.Add(weaponHitEffectId);
							var firstPerson = avatarManager.LocalAvatarCameraWithWeaponCamera;
							if (firstPerson)
							{
								// For the local avatar, the ray starts at its position raised by
								// the camera's avatarHeight; other shooters cast from their
								// muzzle. In both cases the tracer starts at the muzzle.
								var position = isLocalAvatar ? Geom.ToUnity(transformation.position) + Vector3.up * firstPerson.avatarHeight : shotPos;
								// Only Normal damage hits count as shots, which get the long ray
								// and tracers; other hit types probe 0.9 units.
								CreateHitEffect(this, weaponHitEffect.hitType == Damage.DamageType.Normal, weaponHitEffect.shooter, position, Geom.ToUnity(weaponHitEffect.direction), shotPos, tracerData);
							}
						}
					});
				}

				if (!gameMatch.gamestate.comparer.tables.deleted.Empty())
				{
					queryDelHitEffect.Exec((GameState)null, gameMatch.gamestate.comparer.tables, delegate (GameState gs, ulong delId, ref CompareComponent del)
					{
						// Removed hit effects only need their handle dropped, because their
						// particles and sounds were fire-and-forget.
						handles.hitEffect.Delete(delId);
					});
				}
			};
		}

		/// <summary>
		/// Casts from origin along direction, 1000 units for shots and 0.9 for other hits. A miss
		/// can only draw a tracer. A hit draws a tracer to the hit point; then, if the collider has
		/// a named physics material and is not a friendly avatar, it spawns a decal, pooled hit
		/// particles and a surface sound.
		/// </summary>
		public static void CreateHitEffect(EffectManager effectManager, bool shot, ulong shooter, Vector3 origin, Vector3 direction, Vector3 effectPosition, TracerData tracerData = null)
		{
			RaycastHit raycastHit;
			var rayDistance = shot ? 1000f : 0.9f;
			if (!Physics.Raycast(new Ray(origin, direction), out raycastHit, rayDistance, 12289))
			{
				if (shot && tracerData != null)
				{
					// No further tracer from this avatar until 2 s plus tracerDelay have passed,
					// which matches the 2 s particle lifetime emitted below.
					tracerData.avatarDescription.nextTracerTick = GameMatch.instance.gamestate.Time + (2f + TracerManager.instance.tracerDelay).ToTicks();
					// The speed is tracerSpeed plus a uniform offset within ±tracerSpeedDeviation:
					// a Random.value of 0.75 adds half the deviation.
					var randTrajectory = TracerManager.instance.tracerSpeed + (UnityEngine.Random.value - 0.5f) * 2 * TracerManager.instance.tracerSpeedDeviation;

					var rot = Quaternion.LookRotation(direction);
					effectManager.Emit(effectManager.tracerParticles, effectPosition, rot.eulerAngles, direction * randTrajectory, 2f);
					if (tracerData.trace)
					{
						// A missed tracer flies for 2 s, so the streak length is speed times 2,
						// for example 600 units at 300 units/s.
						var time = 2f * randTrajectory;
						effectManager.Emit(effectManager.traceParticles, new Vector3(0.2f, time, 0.2f), effectPosition, rot);
					}
				}
				return;
			}

			if (shot && tracerData != null)
			{
				var diff = raycastHit.point - origin;
				// A positive dot product ensures the hit distance is greater than zero before it
				// is used as a divisor; a hit point that is not ahead of the origin gets no
				// tracer.
				if (Vector3.Dot(direction, diff) > 0f)
				{
					var distance = diff.magnitude;
					diff = diff / distance;
					var randTrajectory = TracerManager.instance.tracerSpeed + (UnityEngine.Random.value - 0.5f) * 2 * TracerManager.instance.tracerSpeedDeviation;
					// Flight time is distance divided by speed: 50 units at 250 units/s gives 0.2
					// s. That time sets the particle lifetime, so the tracer dies at the hit, and
					// it also sets the cooldown before tracerDelay is added.
					var time = distance / randTrajectory;
					tracerData.avatarDescription.nextTracerTick = GameMatch.instance.gamestate.Time + (time + TracerManager.instance.tracerDelay).ToTicks();
					var rot = Quaternion.LookRotation(diff);
					effectManager.Emit(effectManager.tracerParticles, effectPosition, rot.eulerAngles, diff * randTrajectory, time);
					if (tracerData.trace)
					{
						// The streak is stretched to exactly the hit distance.
						effectManager.Emit(effectManager.traceParticles, new Vector3(0.2f, distance, 0.2f), effectPosition, rot);
					}
				}
			}

			// Surfaces without a named physics material get no decal, no particles and no sound.
			var sharedMaterial = raycastHit.collider.sharedMaterial;
			if (sharedMaterial == null)
			{
				return;
			}

			string name = sharedMaterial.name;
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			// Only the first TeamEffectCondition found counts. A hit on an enabled avatar that is
			// not an enemy produces no effect, and a hit by the local player on an enemy sets
			// isVictim.
			raycastHit.collider.GetComponentsInChildren(teamEffectTemp);
			if (teamEffectTemp.Count > 0)
			{
				var teamEffectCondition = teamEffectTemp[0];
				if (teamEffectCondition.avatarDescription != null && teamEffectCondition.avatarDescription.enabled)
				{
					if (!teamEffectCondition.avatarDescription.isEnemy)
					{
						return;
					}
					else
					{
						if (shooter == GameMatch.instance.localAvatarID)
							teamEffectCondition.avatarDescription.isVictim = true;
					}
				}
			}

			// Rounds a random value down to one of five steps, 0 to 0.8 by 0.2: 0.53 becomes 0.4.
			var R = UnityEngine.Random.value;

			if (R < 0.2f)
				R = 0f;
			else if (R < 0.4f)
				R = 0.2f;
			else if (R < 0.6f)
				R = 0.4f;
			else if (R < 0.8f)
				R = 0.6f;
			else
				R = 0.8f;

			// Converts the normal's orientation from radians to fractions of a full turn, and
			// moves negative values into 0..1: -90 degrees gives -0.25, which becomes 0.75.
			var uv = (Quaternion.LookRotation(raycastHit.normal).ToEuler()) * Mathf.Rad2Deg / 360f;
			if (uv.x < 0)
				uv.x++;
			if (uv.y < 0)
				uv.y++;
			// Only the alpha changes with the material; any other name gets no decal but still
			// gets pooled particles and sound.
			switch (name)
			{
				case "Concrete":
				case "Brick":
					effectManager.Emit(effectManager.decalParticles, raycastHit.point, new Color(uv.x, uv.y, R, 0.8f), 4f);
					break;
				case "Glass":
					effectManager.Emit(effectManager.decalParticles, raycastHit.point, new Color(uv.x, uv.y, R, 0.6f), 4f);
					break;
				case "Metal":
					effectManager.Emit(effectManager.decalParticles, raycastHit.point, new Color(uv.x, uv.y, R, 0.4f), 4f);
					break;
				case "Wood":
					effectManager.Emit(effectManager.decalParticles, raycastHit.point, new Color(uv.x, uv.y, R, 0.2f), 4f);
					break;

			}
			// The pooled hit particles are picked by material name and face along the surface
			// normal.
			effectManager.hitEffectPool.Emit(name, raycastHit.point, Quaternion.LookRotation(raycastHit.normal));
			AudioManager.PlaySurfaceHitSound(raycastHit.point, name, shot);
		}

		/// <summary>
		/// Plays the shot sound, emits one shell casing when the chosen shell effect has a resource
		/// name, and plays the muzzle effect. Local effects use the first-person shell settings and
		/// other avatars the third-person ones. Without WeaponShotEffectTransform1 nothing happens,
		/// including the sound.
		/// </summary>
		public static void CreateWeaponShotEffect(EffectManager effectManager, Inventory.Loaders.WeaponLoader weaponLoader, bool localEffect = false, float delay = 0f)
		{
			if (weaponLoader.WeaponShotEffectTransform1 == null)
			{
				return;
			}
			weaponLoader.ShotAudioItem.Play(0, false);
			Inventory.Weapons.WeaponModelDescription.WeaponShotEffect weaponShotEffect = localEffect ? weaponLoader.Description.firstPersonShell : weaponLoader.Description.thirdPersonShell;
			if(weaponLoader.Description.isAkimbo && weaponLoader.akimboSwitch)
				weaponShotEffect = localEffect ? weaponLoader.Description.firstPersonShell2 : weaponLoader.Description.thirdPersonShell2;
			if (!string.IsNullOrEmpty(weaponShotEffect.resourceName))
			{
				var shellEffectTransform = weaponLoader.WeaponShellEffectTransform1;
				if(weaponLoader.Description.isAkimbo && weaponLoader.akimboSwitch)
					shellEffectTransform = weaponLoader.WeaponShellEffectTransform2;
				effectManager.Emit(effectManager.shellParticles, shellEffectTransform);
			}
			weaponLoader.PlayShotEffect();
			// The toggle comes last because the shell and transform choices above read the current
			// side.
			if(weaponLoader.Description.isAkimbo)
				weaponLoader.akimboSwitch = !weaponLoader.akimboSwitch;
		}

		/// <summary>
		/// A position and velocity pair held in the static droplets list.
		/// </summary>
		struct Droplet
		{
			Vector3 position;
			Vector3 velocity;
			public Droplet(Vector3 position, Vector3 velocity)
			{
				this.position = position;
				this.velocity = velocity;
			}
		}

		/// <summary>
		/// Handle row for one explosion; gameObject is null when the prefab had not loaded when the
		/// explosion spawned.
		/// </summary>
		struct ExplosionEffectHandle : IComponent
		{
			public GameObject gameObject;
		}

		/// <summary>
		/// Tables keyed by game-state ids that record which hit effects and explosions already have
		/// effects.
		/// </summary>
		class Handles : TableSet<Handles>
		{
			public Table<WeaponHitEffectHandle> hitEffect;
			public Table<ExplosionEffectHandle> explosionEffect;
		}
	}
}
