/*
 * Builds the per-tick processors for damage, damage shock and avatar respawn, and holds the
 * spawn-zone capture step. Each factory method prepares the table queries a system needs and
 * returns that system's Always method as an Action<GameState>. Damage rows are applied to the
 * victim's Health and then cleared, and a kill adds a Death row. Shock rows get their timing on
 * the init pass, scale character speed while active, and are deleted once expired. Each respawn
 * request picks a zone and a free spawn point, queues a CreateAvatar row and removes the request.
 */
using BEPUutilities;
using Common.Debug;
using ES;
using System;
using static ES.Query;
using Math = System.Math;

namespace Common.Game
{
	public partial class GameState
	{
		/// <summary>
		/// The query joins each Damage row to the Health of the entity named by its victimAvatar,
		/// so damage aimed at an entity with no Health row is not visited.
		/// </summary>
		[ProcessorMaker(ProcessorName.ApplyDamage)]
		public static Action<GameState> MakeProcessorApplyDamage(QueryExecutor queryExecutor)
		{
			var system = new DamageSystem();
			system.query = new Query().Join<GameStateTables>().Components(ts => ts.damage)
				.Join<GameStateTables>(ts => ts.damage, c => c.victimAvatar).Components(ts => ts.health).Prepare(queryExecutor);
			return system.Always;
		}

		/// <summary>
		/// Pairs each DamageShock row with the CharacterSheetParams of its avatar, which supply the
		/// shock strength and decay time.
		/// </summary>
		[ProcessorMaker(ProcessorName.InitShock)]
		public static Action<GameState> MakeProcessorInitShock(QueryExecutor queryExecutor)
		{
			var system = new DamageShockInitSystem();
			system.queryShock = new Query().Join<GameStateTables>().Components(ts => ts.damageShock)
				.Join<GameStateTables>(ts => ts.damageShock, c => c.avatar).Components(ts => ts.characterSheetParams).Prepare(queryExecutor);
			return system.Always;
		}

		/// <summary>
		/// Two queries are used: one over every CharacterController to reset damping, and one
		/// joining shocks to their avatar's controller and sheet params to apply it.
		/// </summary>
		[ProcessorMaker(ProcessorName.UpdateShock)]
		public static Action<GameState> MakeProcessorUpdateShock(QueryExecutor queryExecutor)
		{
			var system = new DamageShockSystem();
			system.queryResetShock = new Query().Join<GameStateTables>().Components(ts => ts.characterController).Prepare(queryExecutor);
			system.queryCalcShock = new Query().Join<GameStateTables>().Components(ts => ts.damageShock)
				.Join<GameStateTables>(ts => ts.damageShock, c => c.avatar).Components(ts => ts.characterController, ts => ts.characterSheetParams).Prepare(queryExecutor);
			return system.Always;
		}

		/// <summary>
		/// The availability checker gets its own avatar query and is handed to the respawn system
		/// only as a delegate, so zone searches share one definition of a blocked zone.
		/// </summary>
		[ProcessorMaker(ProcessorName.RespawnAvatars)]
		public static Action<GameState> MakeProcessorRespawnAvatars(QueryExecutor queryExecutor)
		{
			var availability = new SpawnAvailabilitySystem();
			availability.avatarQuery = new Query().Join<GameStateTables>().Components(ts => ts.avatar, ts => ts.transformation).Prepare(queryExecutor);
			var system = new RespawnSystem();
			system.query = new Query().Join<GameStateTables>().Components(ts => ts.respawnAvatar, ts => ts.client).Prepare(queryExecutor);
			system.avatarQuery = new Query().Join<GameStateTables>().Components(ts => ts.transformation, ts => ts.avatar).Prepare(queryExecutor);
			system.transformQuery = new Query().Join<GameStateTables>().Components(ts => ts.transformation).Prepare(queryExecutor);
			system.spawnZoneQuery = new Query().Join<GameStateTables>().Components(ts => ts.spawnZone).Prepare(queryExecutor);
			system.spawnPointQuery = new Query().Join<GameStateTables>().Components(ts => ts.spawnPoint)
				.Join<GameStateTables>(ts => ts.spawnPoint, c => c.spawnZone).Components(ts => ts.spawnZone).Prepare(queryExecutor);
			// Every zone search except the any-zone fallback calls this before accepting a zone.
			system.IsSpawnAvailable = availability.IsSpawnAvailable;
			return system.Always;
		}

		private sealed partial class SpawnZoneCaptureSystem
		{
			/// <summary>
			/// Updates each zone's owner and captureTime from the avatars standing inside its
			/// radius, with squared distances compared against radius squared.
			/// </summary>
			public void Always(GameState gs)
			{
				GameStateTables tables = gs.tables;
				query.Exec(tables, (ulong zoneId, ref SpawnZone zone) =>
				{
					Vector3 zonePosition = zone.position;
					float zoneRadius = zone.radius;
					ulong zoneTeam = zone.team;

					// For an owned zone, one enemy inside is enough to make it neutral (team 0),
					// even when allies are also present.
					if (zoneTeam != 0)
					{
						bool hasAlly = false;
						bool hasEnemy = false;
						avatarQuery.Exec(tables, (ulong avatarId, ref Transformation tr, ref Avatar avatar) =>
						{
							if (Vector3.DistanceSquared(tr.position, zonePosition) <= zoneRadius * zoneRadius)
							{
								if (avatar.team == zoneTeam)
								{
									hasAlly = true;
									return;
								}
								hasEnemy = true;
							}
						});

						// An empty owned zone keeps its captureTime, and one holding only allies
						// has it refreshed to the current time.
						if (hasEnemy)
						{
							zone.team = 0;
							zone.captureTime = gs.Time;
							return;
						}
						if (hasAlly)
						{
							zone.captureTime = gs.Time;
							return;
						}
					}
					else
					{
						// For a neutral zone, the first avatar inside sets the candidate team, and
						// any later avatar of another team blocks the capture. An avatar whose
						// team is 0 leaves the candidate unset, so the next avatar sets it.
						ulong team = 0;
						bool canCapture = true;
						avatarQuery.Exec(tables, (ulong avatarId, ref Transformation tr, ref Avatar avatar) =>
						{
							if (Vector3.DistanceSquared(tr.position, zonePosition) <= zoneRadius * zoneRadius)
							{
								if (team == 0)
								{
									team = avatar.team;
									return;
								}
								if (avatar.team != team)
								{
									canCapture = false;
								}
							}
						});

						// A contested zone still gets its captureTime refreshed but stays neutral.
						// Only a zone with nobody inside goes back to captureTime 0, which is the
						// neutral-zone search's test for an uncontested zone.
						if (team != 0)
						{
							zone.captureTime = gs.Time;
							if (canCapture)
							{
								zone.team = team;
							}
						}
						else
						{
							zone.captureTime = 0;
						}
					}
				});
			}
		}

		/// <summary>
		/// For knife hits the damage is the larger of absoluteDamage and relativeDamage percent of
		/// maxHp, rounded: relative 25 on maxHp 200 gives 50, which beats an absolute 40.
		/// </summary>
		private sealed class DamageSystem
		{
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<Damage>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<Health>.Prepared query;

			public void Always(GameState gs)
			{
				query.Exec(gs.tables, gs.tables, (ulong damageID, ref Damage damage, ulong healthID, ref Health health) =>
				{
					// A victim already at or below zero is skipped, so several damage rows in one
					// tick produce only one Death row.
					if (health.hp <= 0)
						return;

					// Types with no branch below use healthAmount and do no armour damage.
					int hitDamage = damage.healthAmount;
					int armorDamage = 0;

					// Bullets split absoluteDamage by armourPenetration: 40 at 0.75 gives 30 to hp
					// and 10 to armour, each truncated to an int.
					if (damage.dmgType == Damage.DamageType.Bullet)
					{
						float absoluteDamage = (float)damage.absoluteDamage;
						hitDamage = (int)(absoluteDamage * damage.armourPenetration);
						armorDamage = (int)(absoluteDamage * (1.0f - damage.armourPenetration));
					}
					else if (damage.dmgType == Damage.DamageType.Explosion)
					{
						hitDamage = damage.absoluteDamage;
					}
					else if (damage.dmgType == Damage.DamageType.Knife)
					{
						// Dmg is knife.absolutedmg unless target hp is super high, then knife.reletivedmg % works better.
						hitDamage = Math.Max(damage.absoluteDamage, (int)(damage.relativeDamage * health.maxHp * 0.01 + 0.5));
					}
					else if (damage.dmgType == Damage.DamageType.Suicide)
					{
						// Taking exactly the current hp drives hp to zero, which triggers the
						// death record below.
						hitDamage = health.hp;
					}

					// Armour damage beyond the remaining ap moves to hp: 10 armour damage against
					// ap 4 becomes 16 more hp damage and 4 armour damage, leaving ap at 0.
					if (armorDamage > health.ap)
					{
						int adjustment = armorDamage - health.ap;
						hitDamage += adjustment;
						armorDamage -= adjustment;
					}

					gs.Log.Trace(LogTag.GAME_DATA, "HP " + health.hp + "/" + health.ap + " " + damage.dmgType + " in the " + damage.hitBoxType + " by " + damage.attackerClient + " for " + hitDamage + "/" + armorDamage, damage.victimAvatar);

					health.hp -= hitDamage;
					health.ap -= armorDamage;

					health.lastDamageTime = gs.Time;

					if (health.hp <= 0)
					{
						Death dead = new Death();

						dead.killerAvatar = damage.attackerAvatar;
						dead.killerClient = damage.attackerClient;
						dead.victim = damage.victimAvatar;
						dead.itemId = damage.itemId;
						// Explosions never count as headshots, even when the head hit box was
						// struck.
						dead.isHeadShot = damage.hitBoxType == Physics.HitBoxType.Head && damage.dmgType != Damage.DamageType.Explosion;
						dead.dmgType = damage.dmgType;

						// The Death row gets a fresh entity id rather than the victim's id.
						gs.tables.death.Add(gs.tables.gameEntity.Next(), dead);
						gs.Log.Trace(LogTag.GAME_DATA, "killed by " + damage.attackerClient, damage.victimAvatar);
					}
				});

				// Clearing after the loop makes every damage row apply once, in the tick it was
				// processed.
				gs.tables.damage.Clear();
			}
		}

		/// <summary>
		/// Fills in timing for shock rows that have not been initialised yet.
		/// </summary>
		private sealed class DamageShockInitSystem
		{
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<DamageShock>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<CharacterSheetParams>.Prepared queryShock;

			public void Always(GameState gs)
			{
				queryShock.Exec(gs.tables, gs.tables, (ulong hitId, ref DamageShock damageShock, ulong charId, ref CharacterSheetParams charSheetParams) =>
				{
					// A startTime of zero marks an uninitialised row, so the row is set up once
					// and skipped on later ticks.
					if (damageShock.startTime == 0)
					{
						damageShock.amount = charSheetParams.shockFrictionMultiplier;
						// The shock begins only after the game's defer interval and ends
						// shockDecayTime later, with both converted to ticks to match gs.Time.
						damageShock.startTime = gs.Time + gs.ShockDeferItervalSec.ToTicks();
						damageShock.endTime = damageShock.startTime + charSheetParams.shockDecayTime.ToTicks();
					}
				});
			}
		}

		/// <summary>
		/// Recomputes each character's shockSpeedDamping from scratch each tick and removes expired
		/// shocks.
		/// </summary>
		private sealed class DamageShockSystem
		{
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<CharacterController>.Prepared queryResetShock;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<DamageShock>.Entity2JoinTo1By1<GameStateTables>.E2Components2cc<CharacterController, CharacterSheetParams>.Prepared queryCalcShock;

			public void Always(GameState gs)
			{
				// The reset to 1 must come before the multiply pass, or damping would compound
				// across ticks.
				var query = queryResetShock;
				query.Exec(gs.tables, (ulong id, ref CharacterController c) =>
				{
					c.shockSpeedDamping = 1.0f;
				});
				var deleter = gs.tables.GetDeferredDeleter(gs.tables.damageShock);

				queryCalcShock.Exec(gs.tables, gs.tables, (ulong hitId, ref DamageShock shock, ulong charId, ref CharacterController charController, ref CharacterSheetParams charSheetParams) =>
				{
					// A shock still in its defer interval has no effect yet. Several active shocks
					// on one avatar multiply together.
					if (shock.startTime <= gs.Time && gs.Time <= shock.endTime)
					{
						// Damping moves linearly from amount back to 1 over the shock's span:
						// amount 0.4 at the halfway point gives 0.7.
						float t = Utility.InverseLerp(shock.startTime, shock.endTime, gs.Time);
						charController.shockSpeedDamping *= Utility.Lerp(shock.amount, 1.0f, t);
					}

					// Expired rows go through the deferred deleter instead of being removed inside
					// the query callback.
					if (gs.Time > shock.endTime)
					{
						deleter.Delete(hitId);
					}
				});
			}
		}

		/// <summary>
		/// Decides whether a team may spawn in a zone, judged by the zone's recent death time and
		/// by nearby avatars of other teams.
		/// </summary>
		private sealed class SpawnAvailabilitySystem
		{
			public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<Avatar, Transformation>.Prepared avatarQuery;

			public bool IsSpawnAvailable(GameState gs, SpawnZone zone, ulong teamId)
			{
				// A zone is closed for 150 units of gs.Time after its deathTime.
				if (zone.deathTime + 150 > gs.Time)
					return false;

				bool result = true;
				avatarQuery.Exec(gs.tables, (ulong avatarId, ref Avatar avatar, ref Transformation transform) =>
				{
					if (avatar.team != teamId)
					{
						Vector3 toZone = zone.position - transform.position;
						float distance = toZone.Length();
						// Any avatar not on teamId blocks the zone if it stands within radius + 3,
						// or if it is within the view distance and the zone centre lies ahead of
						// it (positive dot with its forward). For radius 5 that means inside 8, or
						// inside 16 while facing it.
						float viewDistance = Math.Max(zone.radius + 8f, 16f);
						if (distance < zone.radius + 3f || distance < viewDistance && Vector3.Dot(toZone, transform.rotation.Forward()) > 0f)
						{
							result = false;
						}
					}
				});
				return result;
			}
		}

		private sealed partial class RespawnSystem
		{
			public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<RespawnAvatar, Client>.Prepared query;
			public Entity1JoinTo0By0<GameStateTables>.E1Components2cc<Transformation, Avatar>.Prepared avatarQuery;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<Transformation>.Prepared transformQuery;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<SpawnZone>.Prepared spawnZoneQuery;
			public Entity1JoinTo0By0<GameStateTables>.E1Components1c<SpawnPoint>.Entity2JoinTo1By1<GameStateTables>.E2Components1c<SpawnZone>.Prepared spawnPointQuery;
			/// <summary>
			/// Set by the factory to SpawnAvailabilitySystem.IsSpawnAvailable.
			/// </summary>
			public Func<GameState, SpawnZone, ulong, bool> IsSpawnAvailable;

			public void Always(GameState gs)
			{
				RespawnContext context = new RespawnContext();
				context.system = this;
				context.gs = gs;
				context.tables = gs.tables;
				context.deleter = context.tables.GetDeferredDeleter(context.tables.respawnAvatar);
				// The occupancy refresh runs at most once per tick, on the first request, and only
				// if there is one. Later requests in the same tick rely on the occupancy updates
				// written by earlier ones.
				context.needOccupiedRefresh = true;
				query.Exec(context.tables, context.ProcessRespawn);
			}

			internal sealed partial class RespawnContext
			{
				public RespawnSystem system;
				public GameStateTables tables;
				public DeferredDeleter deleter;
				public bool needOccupiedRefresh;
				public GameState gs;

				/// <summary>
				/// Tries zone sources in order: own team's zone, then neutral, then enemy-owned,
				/// then any unoccupied one. It then picks a random free point in that zone. A zone
				/// or point id of 0 means none was found.
				/// </summary>
				public void ProcessRespawn(ulong clientID, ref RespawnAvatar respawnAvatar, ref Client client)
				{
					ClientSpawnContext clientContext = new ClientSpawnContext();
					clientContext.context = this;
					clientContext.system = system;
					clientContext.clientTeam = client.team;

					// Every zone is first marked occupied, and the point pass clears the flag for
					// any zone that has a free point.
					if (needOccupiedRefresh)
					{
						system.spawnZoneQuery.Exec(tables, MarkZoneOccupied);
						system.spawnPointQuery.Exec(tables, tables, clientContext.RefreshPointOccupancy);
						needOccupiedRefresh = false;
					}

					clientContext.curZoneID = 0;
					// Starting at -1 lets a zone whose captureTime is 0 still win the own-zone
					// search.
					clientContext.captureTime = -1;
					system.spawnZoneQuery.Exec(tables, clientContext.FindOwnZone);

					// When no own zone is found, the neutral search is used. Without enemy-owned
					// zones to measure against it has no furthest zone, so it picks a random
					// eligible neutral zone.
					if (clientContext.curZoneID == 0)
					{
						NeutralZoneSearch neutralSearch = new NeutralZoneSearch();
						neutralSearch.clientContext = clientContext;
						neutralSearch.context = this;
						neutralSearch.system = system;
						neutralSearch.furthestZoneID = 0;
						neutralSearch.furthestDist = 0f;
						neutralSearch.neutralSpawnCount = 0;
						system.spawnZoneQuery.Exec(tables, neutralSearch.ScoreNeutralZone);
						if (neutralSearch.furthestZoneID != 0)
						{
							clientContext.curZoneID = neutralSearch.furthestZoneID;
						}
						else if (neutralSearch.neutralSpawnCount > 0)
						{
							// The random value becomes a countdown index for the second pass: an
							// index of 2 selects the third eligible zone in query order.
							neutralSearch.neutralSpawnCount = gs.NextRandomInt(neutralSearch.neutralSpawnCount);
							system.spawnZoneQuery.Exec(tables, neutralSearch.PickNeutralZone);
						}
					}

					// Enemy-owned zones are tried next, ranked by distance to avatars not on the
					// client's team.
					if (clientContext.curZoneID == 0)
					{
						EnemyZoneSearch enemySearch = new EnemyZoneSearch();
						enemySearch.clientContext = clientContext;
						enemySearch.context = this;
						enemySearch.system = system;
						enemySearch.furthestZoneID = 0;
						enemySearch.furthestDist = 0f;
						enemySearch.enemySpawnZoneCount = 0;
						system.spawnZoneQuery.Exec(tables, enemySearch.ScoreEnemyZone);
						if (enemySearch.furthestZoneID != 0)
						{
							clientContext.curZoneID = enemySearch.furthestZoneID;
						}
						else if (enemySearch.enemySpawnZoneCount > 0)
						{
							enemySearch.enemySpawnZoneCount = gs.NextRandomInt(enemySearch.enemySpawnZoneCount);
							system.spawnZoneQuery.Exec(tables, enemySearch.PickEnemyZone);
						}
					}

					// As a last resort, any unoccupied zone is used, without the availability
					// check.
					if (clientContext.curZoneID == 0)
					{
						AnyZoneSearch anySearch = new AnyZoneSearch();
						anySearch.clientContext = clientContext;
						anySearch.context = this;
						anySearch.system = system;
						anySearch.furthestZoneID = 0;
						anySearch.furthestDist = 0f;
						anySearch.enemyCount = 0;
						system.spawnZoneQuery.Exec(tables, anySearch.ScoreZone);
						if (anySearch.furthestZoneID != 0)
						{
							clientContext.curZoneID = anySearch.furthestZoneID;
						}
						else if (anySearch.enemyCount > 0)
						{
							anySearch.enemyCount = gs.NextRandomInt(anySearch.enemyCount);
							system.spawnZoneQuery.Exec(tables, anySearch.PickZone);
						}
					}

					// Returning before the deleter call leaves the request in place, so it is
					// retried on a later tick.
					if (clientContext.curZoneID == 0)
					{
						gs.Log.Warning(LogTag.GAME_DATA, "Could not find spawn zone", 0);
						return;
					}

					// The same count-then-countdown scheme as the zone searches, limited to
					// unoccupied points of the chosen zone.
					clientContext.spawnPointCount = 0;
					clientContext.selectedPointId = 0;
					system.spawnPointQuery.Exec(tables, tables, clientContext.CountFreePoints);
					if (clientContext.spawnPointCount > 0)
					{
						clientContext.spawnPointCount = gs.NextRandomInt(clientContext.spawnPointCount);
						system.spawnPointQuery.Exec(tables, tables, clientContext.SelectFreePoint);
					}

					// This also returns without deleting the request.
					if (clientContext.selectedPointId == 0)
					{
						gs.Log.Fatal(LogTag.GAME_DATA, "Could not find spawn point", 0);
						return;
					}

					// The point is stored back as occupied so later requests in this tick cannot
					// pick it.
					SpawnPoint point = tables.spawnPoint.GetCopy(clientContext.selectedPointId);
					point.occupied = true;
					tables.spawnPoint.AddReplace(clientContext.selectedPointId, ref point);

					// Re-derives the zone's occupied flag so a zone whose points are all taken is
					// skipped by the remaining requests.
					clientContext.tmpZoneOccupied = true;
					system.spawnPointQuery.Exec(tables, tables, clientContext.UpdateZoneOccupied);

					// The avatar is queued for creation under the client's id, at the point's pose
					// and on the client's team.
					tables.createAvatar.Add(clientID, new CreateAvatar { team = client.team, position = point.position, rotation = point.rotation });
					gs.matchState.updateTotalAndBestScore.AddReplace(clientID);
					tables.allowRespawn.Delete(clientID);
					deleter.Delete(clientID);
				}

				/// <summary>
				/// Used only by the refresh, before point occupancy is recomputed.
				/// </summary>
				private static void MarkZoneOccupied(ulong zoneId, ref SpawnZone zone)
				{
					zone.occupied = true;
				}

				/// <summary>
				/// Per-request search state shared by the zone and point callbacks. spawnPointCount
				/// is first a count and then a countdown index.
				/// </summary>
				internal sealed class ClientSpawnContext
				{
					public RespawnContext context;
					public RespawnSystem system;
					public ulong clientTeam;
					public ulong curZoneID;
					public int captureTime;
					public int spawnPointCount;
					public ulong selectedPointId;
					public bool tmpZoneOccupied;

					/// <summary>
					/// Each point is occupied if any transform has a squared distance below 3 from
					/// it, which is within about 1.73 units. AND-ing into the zone's flag leaves
					/// the zone occupied only when all its points are.
					/// </summary>
					public void RefreshPointOccupancy(ulong pointId, ref SpawnPoint point, ulong zoneId, ref SpawnZone zone)
					{
						PointOccupancyContext occupancy = new PointOccupancyContext();
						occupancy.clientContext = this;
						occupancy.context = context;
						occupancy.system = system;
						occupancy.pointPosition = point.position;
						occupancy.pointOccupied = false;
						occupancy.hasTransform = false;
						system.transformQuery.Exec(context.tables, occupancy.CheckTransform);
						point.occupied = occupancy.pointOccupied;
						zone.occupied = zone.occupied & point.occupied;
						// With no transforms at all, the zone is forced unoccupied.
						if (!occupancy.hasTransform)
						{
							zone.occupied = false;
						}
					}

					/// <summary>
					/// Keeps the eligible own-team zone with the latest captureTime. A strict
					/// comparison means ties keep the first zone seen.
					/// </summary>
					public void FindOwnZone(ulong spawnID, ref SpawnZone spawn)
					{
						if (spawn.team == clientTeam && spawn.captureTime > captureTime && !spawn.occupied && system.IsSpawnAvailable(context.gs, spawn, clientTeam))
						{
							captureTime = spawn.captureTime;
							curZoneID = spawnID;
						}
					}

					public void CountFreePoints(ulong pointID, ref SpawnPoint point, ulong zoneID, ref SpawnZone zone)
					{
						if (zoneID == curZoneID && !point.occupied)
						{
							spawnPointCount++;
						}
					}

					/// <summary>
					/// Takes the point where the countdown reaches zero. It must see the same free
					/// points as CountFreePoints for the index to land on one.
					/// </summary>
					public void SelectFreePoint(ulong pointID, ref SpawnPoint point, ulong zoneID, ref SpawnZone zone)
					{
						if (zoneID == curZoneID && !point.occupied)
						{
							if (spawnPointCount == 0)
							{
								selectedPointId = pointID;
							}
							spawnPointCount--;
						}
					}

					/// <summary>
					/// tmpZoneOccupied starts true and is AND-ed over the zone's points in order,
					/// so the final flag written is true only if every point is occupied.
					/// </summary>
					public void UpdateZoneOccupied(ulong pointId, ref SpawnPoint point, ulong zoneId, ref SpawnZone zone)
					{
						if (zoneId == curZoneID)
						{
							tmpZoneOccupied &= point.occupied;
							zone.occupied = tmpZoneOccupied;
						}
					}

					internal sealed class PointOccupancyContext
					{
						public ClientSpawnContext clientContext;
						public RespawnContext context;
						public RespawnSystem system;
						public Vector3 pointPosition;
						public bool pointOccupied;
						public bool hasTransform;

						public void CheckTransform(ulong trId, ref Transformation tr)
						{
							// The flag is OR-ed, so one nearby transform is enough, and each call
							// proves at least one transform exists.
							pointOccupied |= Vector3.DistanceSquared(pointPosition, tr.position) < 3f;
							hasTransform = true;
						}
					}
				}

				/// <summary>
				/// Searches neutral zones. furthestDist is one maximum across all pairs, so the
				/// winner is the neutral zone in the single farthest neutral-to-enemy-zone pair.
				/// </summary>
				internal sealed class NeutralZoneSearch
				{
					public ClientSpawnContext clientContext;
					public RespawnContext context;
					public RespawnSystem system;
					public ulong furthestZoneID;
					public float furthestDist;
					public int neutralSpawnCount;

					public void ScoreNeutralZone(ulong neutralID, ref SpawnZone neutralSpawn)
					{
						NeutralZoneId zoneId = new NeutralZoneId();
						zoneId.neutralID = neutralID;
						// The team 0 and captureTime 0 test matches the state the capture step
						// leaves an empty neutral zone in.
						if (neutralSpawn.team == 0 && neutralSpawn.captureTime == 0 && !neutralSpawn.occupied && system.IsSpawnAvailable(context.gs, neutralSpawn, clientContext.clientTeam))
						{
							NeutralZoneDistance distance = new NeutralZoneDistance();
							distance.zoneId = zoneId;
							distance.search = this;
							distance.clientContext = clientContext;
							distance.context = context;
							distance.system = system;
							distance.neutralSpawnPosition = neutralSpawn.position;
							system.spawnZoneQuery.Exec(context.tables, distance.MeasureEnemyZone);
							// Counts every eligible neutral zone, even when no enemy zone is
							// measured, to back up the random fallback.
							neutralSpawnCount++;
						}
					}

					/// <summary>
					/// Must apply the same eligibility test as ScoreNeutralZone so the random index
					/// lines up.
					/// </summary>
					public void PickNeutralZone(ulong neutralID, ref SpawnZone neutralSpawn)
					{
						if (neutralSpawn.team == 0 && neutralSpawn.captureTime == 0 && !neutralSpawn.occupied && system.IsSpawnAvailable(context.gs, neutralSpawn, clientContext.clientTeam))
						{
							if (neutralSpawnCount == 0)
							{
								clientContext.curZoneID = neutralID;
							}
							neutralSpawnCount--;
						}
					}

					internal sealed class NeutralZoneId
					{
						public ulong neutralID;
					}

					internal sealed class NeutralZoneDistance
					{
						public NeutralZoneId zoneId;
						public NeutralZoneSearch search;
						public ClientSpawnContext clientContext;
						public RespawnContext context;
						public RespawnSystem system;
						public Vector3 neutralSpawnPosition;

						/// <summary>
						/// Only zones owned by a team other than the client's are measured. Squared
						/// distances keep the same order as distances.
						/// </summary>
						public void MeasureEnemyZone(ulong enemyId, ref SpawnZone enemySpawn)
						{
							if (enemySpawn.team != 0 && enemySpawn.team != clientContext.clientTeam)
							{
								float dist = Vector3.DistanceSquared(enemySpawn.position, neutralSpawnPosition);
								// Because furthestDist starts at 0, a pair at zero distance never
								// selects a zone.
								if (dist > search.furthestDist)
								{
									search.furthestDist = dist;
									search.furthestZoneID = zoneId.neutralID;
								}
							}
						}
					}
				}

				/// <summary>
				/// Searches enemy-owned, unoccupied, available zones and ranks them by the largest
				/// squared distance from the zone to any avatar not on the client's team.
				/// </summary>
				internal sealed class EnemyZoneSearch
				{
					public ClientSpawnContext clientContext;
					public RespawnContext context;
					public RespawnSystem system;
					public ulong furthestZoneID;
					public float furthestDist;
					public int enemySpawnZoneCount;

					public void ScoreEnemyZone(ulong spawnID, ref SpawnZone spawn)
					{
						EnemyZoneId zoneId = new EnemyZoneId();
						zoneId.spawnID = spawnID;
						if (spawn.team != 0 && spawn.team != clientContext.clientTeam && !spawn.occupied && system.IsSpawnAvailable(context.gs, spawn, clientContext.clientTeam))
						{
							EnemyZoneDistance distance = new EnemyZoneDistance();
							distance.zoneId = zoneId;
							distance.search = this;
							distance.clientContext = clientContext;
							distance.context = context;
							distance.system = system;
							distance.spawnPosition = spawn.position;
							// Every avatar is scanned for each eligible zone, so the cost grows
							// with zones times avatars.
							system.avatarQuery.Exec(context.tables, distance.MeasureAvatar);
							enemySpawnZoneCount++;
						}
					}

					public void PickEnemyZone(ulong spawnID, ref SpawnZone spawn)
					{
						if (spawn.team != 0 && spawn.team != clientContext.clientTeam && !spawn.occupied && system.IsSpawnAvailable(context.gs, spawn, clientContext.clientTeam))
						{
							if (enemySpawnZoneCount == 0)
							{
								clientContext.curZoneID = spawnID;
							}
							enemySpawnZoneCount--;
						}
					}

					internal sealed class EnemyZoneId
					{
						public ulong spawnID;
					}

					internal sealed class EnemyZoneDistance
					{
						public EnemyZoneId zoneId;
						public EnemyZoneSearch search;
						public ClientSpawnContext clientContext;
						public RespawnContext context;
						public RespawnSystem system;
						public Vector3 spawnPosition;

						/// <summary>
						/// Avatars on the client's team are ignored, so a zone surrounded only by
						/// teammates is never chosen by distance here.
						/// </summary>
						public void MeasureAvatar(ulong avatarId, ref Transformation transformation, ref Avatar avatar)
						{
							if (avatar.team != clientContext.clientTeam)
							{
								float dist = Vector3.DistanceSquared(transformation.position, spawnPosition);
								if (dist > search.furthestDist)
								{
									search.furthestDist = dist;
									search.furthestZoneID = zoneId.spawnID;
								}
							}
						}
					}
				}

				internal sealed partial class AnyZoneSearch
				{
					public ClientSpawnContext clientContext;
					public RespawnContext context;
					public RespawnSystem system;
					public ulong furthestZoneID;
					public float furthestDist;
					/// <summary>
					/// Despite its name, this counts unoccupied zones and later serves as their
					/// countdown index.
					/// </summary>
					public int enemyCount;

					public void ScoreZone(ulong spawnID, ref SpawnZone spawn)
					{
						AnyZoneId zoneId = new AnyZoneId();
						zoneId.spawnID = spawnID;
						// Only the occupied flag filters here: team, capture state and the
						// availability check are not applied.
						if (!spawn.occupied)
						{
							AnyZoneDistance distance = new AnyZoneDistance();
							distance.zoneId = zoneId;
							distance.search = this;
							distance.clientContext = clientContext;
							distance.context = context;
							distance.system = system;
							distance.spawnPosition = spawn.position;
							// Every unoccupied zone is counted, so the random fallback covers them
							// all when no enemy avatar exists.
							system.avatarQuery.Exec(context.tables, distance.MeasureAvatar);
							enemyCount++;
						}
					}

					/// <summary>
					/// Must use the same filter as ScoreZone so the countdown index lands on an
					/// eligible zone.
					/// </summary>
					public void PickZone(ulong spawnID, ref SpawnZone spawn)
					{
						if (!spawn.occupied)
						{
							if (enemyCount == 0)
							{
								clientContext.curZoneID = spawnID;
							}
							enemyCount--;
						}
					}

					internal sealed class AnyZoneId
					{
						public ulong spawnID;
					}

					internal sealed partial class AnyZoneDistance
					{
						public AnyZoneId zoneId;
						public AnyZoneSearch search;
						public ClientSpawnContext clientContext;
						public RespawnContext context;
						public RespawnSystem system;
						public Vector3 spawnPosition;

						public void MeasureAvatar(ulong avatarId, ref Transformation transformation, ref Avatar avatar)
						{
							// As for enemy zones: keeps the zone with the largest distance to any enemy avatar.
							if (avatar.team != clientContext.clientTeam)
							{
								// The strict comparison against the shared maximum keeps the first
								// zone reaching a given distance.
								float dist = Vector3.DistanceSquared(transformation.position, spawnPosition);
								if (dist > search.furthestDist)
								{
									search.furthestDist = dist;
									search.furthestZoneID = zoneId.spawnID;
								}
							}
						}
					}
				}
			}
		}
	}
}
