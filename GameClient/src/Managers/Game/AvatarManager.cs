/*
 * Keeps the client's avatar objects in step with the game state each frame. It builds avatar pools
 * per loadout, takes remote players' bodies from those pools, reuses a single first-person rig for
 * the local player, turns removed avatars into corpses and returns corpse bodies to their pools.
 * FrameUpdate runs the processors in a fixed order (corpse deletion, avatar removal, loadout
 * pools, avatar spawning) and then commits the handle tables. The avatar-removal step compares the
 * avatar handle table with the game-state avatar table, and both spawn steps read the added rows
 * of that same comparison, so they must run after it. The local rig's id is zero while it is
 * inactive, and the Local* properties then return null.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Game;
using static Common.Game.Damage;
using ES;
using GameClient.Audio;
using GameClient.Inventory.Controllers;
using GameClient.Inventory.Items;
using GameClient.Inventory.Loaders;
using GameClient.Pools;
using GameClient.Player;
using GameClient.Player.HUD;
using GameClient.UI.HUD;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameClient.Managers.Game
{
	public partial class AvatarManager : Manager
	{
		/// <summary>
		/// Set once in the constructor to the first scene camera not tagged "CanvasCamera". It is
		/// shown while the local player is dead and has no death camera.
		/// </summary>
		public readonly Camera cameraInScene;
		/// <summary>
		/// Camera object created when the local player leaves a corpse. It is destroyed on the next
		/// local spawn.
		/// </summary>
		public GameObject deathCamera;

		/// <summary>
		/// The processor delegates are built once in the constructor from prepared queries.
		/// FrameUpdate and the public wrappers call them.
		/// </summary>
		private Action<AvatarManager> addLoadouts;
		private Action<AvatarManager> addAvatars;
		private Action updateAvatars;
		private Action deleteCorpses;
		private Action forceDeleteCorpses;
		private Action<GameMatch, WeaponDescription, ulong> weaponModLoadAction;

		/// <summary>
		/// The local player's first-person rig. CreateLocalAvatar builds it once, and it is enabled
		/// and disabled instead of being pooled.
		/// </summary>
		private GameObject firstPersonAvatar;
		private AvatarDescription firstPersonAvatarDescription;
		public WeaponDescription firstPersonPrimaryWeaponDescription;
		public WeaponDescription firstPersonSecondaryWeaponDescription;
		private FirstPersonWeaponLoader firstPersonPrimaryWeaponLoader;
		private FirstPersonWeaponLoader firstPersonSecondaryWeaponLoader;
		private FirstPersonWeaponAnimationController firstPersonWeaponAnimationController;
		private CameraAimController firstPersonCameraAimController;
		private FirstPersonCameraWithWeaponCamera firstPersonCameraWithWeaponCamera;
		private FirstPersonPlayerSoundController firstPersonPlayerSoundController;
		private HandsItemSkeletonLoader firstPersonHandsItemSkeletonLoader;
		private FirstPersonHandsItemAnimationController firstPersonHandsItemAnimationController;
		private QteController firstPersonQteController;
		/// <summary>
		/// Components that weapon-mod loading added to the rig for each weapon slot. When that
		/// slot's weapon changes, they are destroyed so that mods do not pile up.
		/// </summary>
		private List<Component> firstPersonPrimaryModComponents;
		private List<Component> firstPersonSecondaryModComponents;

		private BleedEffect firstPersonBleedEffect;
		private BloodSplatterEffect firstPersonBloodSplatterEffect;
		public WeaponLoader currentWeaponLoader;

		/// <summary>
		/// Client-side tables keyed by game-state id. They link ids to scene objects so that the
		/// comparer can diff them against the game-state tables.
		/// </summary>
		public class Handles : TableSet<Handles>
		{
			public Table<EmptyIdComponent> loadoutTable;
			public Table<AvatarDescriptionHandle> avatarTable;
			public Table<CorpseHandle> corpseTable;
			public Table<MarkerHandle> marker;
		}

		public static string AvatarHeadBonePath = "Bip01 Head";

		/// <summary>
		/// Staging record for one avatar's equipped item names, filled during a single add-loadout
		/// pass before its pool is built. Weapons keep their item id beside the name.
		/// </summary>
		private class ItemInfo
		{
			public ulong loadout;
			public string hat;
			public readonly List<string> clothes = new List<string>();
			public readonly List<KeyValuePair<ulong, string>> weapons = new List<KeyValuePair<ulong, string>>();
		}
		/// <summary>
		/// Pools keyed by loadout id. Every remote avatar body and every corpse body is taken from
		/// one of these.
		/// </summary>
		private readonly Dictionary<ulong, AvatarPool> loadoutAvatarPools = new Dictionary<ulong, AvatarPool>();
		/// <summary>
		/// Keyed by avatar id, not loadout id, and cleared at the end of each add-loadout pass.
		/// </summary>
		private readonly Dictionary<ulong, ItemInfo> itemInfoForPool = new Dictionary<ulong, ItemInfo>();
		
		/// <summary>
		/// The pool that lent the local player's current corpse body. The body is returned to it
		/// when the local player respawns.
		/// </summary>
		private AvatarPool firstPersonAvatarCorpsePool;
		
		/// <summary>
		/// Loadout of the local player's latest spawn. FirstPersonDeath uses it to choose which
		/// pool supplies the corpse body.
		/// </summary>
		private ulong firstPersonAvatarLoadout;

		/// <summary>
		/// Set only by DisableCamera; the code shown never clears it.
		/// </summary>
		public bool cameraDisabled;

		public struct AvatarDescriptionHandle : IComponent { public AvatarDescription avatarDescription; }
		public struct CorpseHandle :            IComponent { public GameObject avatarObject;  public AvatarPool.AvatarItem avatarPoolItem; }
		public Handles handles = new Handles();

		public bool ReadyToSpawn()
		{
			return true;
		}

		/// <summary>
		/// Reused buffer, because pool keys cannot be removed from the dictionary while it is being
		/// enumerated.
		/// </summary>
		private List<ulong> elementsToRemove = new List<ulong>();

		public AvatarManager(GameMatch gameMatch, QueryExecutor queryExecutor)
			: base(gameMatch)
		{
			name = "AvatarManager";

			addLoadouts = this.MakeProcessorAddLoadout(queryExecutor);
			addAvatars = this.MakeProcessorAddAvatars(queryExecutor);
			updateAvatars = this.MakeProcessorUpdateAvatars(queryExecutor);
			deleteCorpses = this.MakeProcessorDeleteCorpses(queryExecutor);
			forceDeleteCorpses = this.MakeProcessorForceDeleteCorpses(queryExecutor);
			weaponModLoadAction = this.MakeProcessorWeaponModLoad(queryExecutor);

			// Takes the first camera found that is not tagged "CanvasCamera". If every camera has
			// that tag, cameraInScene stays null and the next line fails.
			foreach (var c in Object.FindObjectsOfType<Camera>())
			{
				if (c.tag != "CanvasCamera")
				{
					cameraInScene = c;
					break;
				}
			}
			
			// Clears the bit for the "UI" layer in the culling mask, so this camera no longer
			// renders UI-layer objects.
			cameraInScene.cullingMask &= ~(1 << LayerMask.NameToLayer("UI"));
			AudioManager.ResetAudioListener();
		}

		public override void FrameUpdate()
		{
			// Corpses are diffed first, because updateAvatars can add new corpse handles, and
			// those must not be compared in the same frame. The comparer's added rows from
			// updateAvatars are then consumed by addLoadouts and addAvatars, so pools exist before
			// bodies are taken from them.
			deleteCorpses();
			updateAvatars();
			addLoadouts(this);
			addAvatars(this);
			// Applies the deferred adds and deletes collected by the processors above, including
			// corpse deletions that the delete-corpses step only queued.
			handles.Commit();

			// While the local avatar's qteResult flag is set, the blood splatter is shown again
			// every frame, with 0.7 passed to Show.
			if (LocalAvatarDescription != null && LocalAvatarDescription.qteResult)
			{
				firstPersonBloodSplatterEffect.Show(0.7f);
			}
		}

		/// <summary>
		/// Attaches the game-state mods, plus any default mods, to the given weapon of the given
		/// avatar. The components are added on the weapon loader's GameObject.
		/// </summary>
		public void LoadWeaponMods(WeaponDescription weaponDescription, ulong avatarID)
		{
			weaponModLoadAction(gameMatch, weaponDescription, avatarID);
		}

		private Action<GameMatch, WeaponDescription, ulong> MakeProcessorWeaponModLoad(QueryExecutor queryExecutor)
		{
			// Joins each weapon-mod row to its modifier and item rows, giving the mod's slot and
			// the item name to load.
			var query = new Query()
				.Join<GameStateTables>()
				.Components<WeaponMod>(ts => ts.weaponMod)
				.Join<ItemTables>(ts => ts.weaponMod, (WeaponMod c) => c.mod)
				.Components<WeaponModifier, Item>(ts => ts.weaponModifier, ts => ts.item)
				.Prepare(queryExecutor);

			return (gameMatch, weaponDescription, avatarID) =>
			{
				List<WeaponModLoader> modLoaders = new List<WeaponModLoader>();

				GameState gs = gameMatch.gamestate;
				query.Exec(gs, gs.tables, gs.items,
					(GameState gameState, ulong weaponModId, ref WeaponMod weaponMod, ulong weaponModifierId, ref WeaponModifier weaponModifier, ref Item item) =>
					{
						// weaponMod.weapon is the id of an equipped-item row. That row supplies
						// the owning avatar and the item id compared below.
						EquippedItem equippedItem = gs.tables.equippedItem.GetCopy(weaponMod.weapon);

						if (equippedItem.avatar != avatarID)
						{
							return;
						}
						if (equippedItem.item != weaponDescription.id)
						{
							return;
						}
						// The slot list is created lazily. A weapon with no mods and no
						// default-mod entry never gets one, and so gets no applier further down.
						if (weaponDescription.weaponModSlotList == null)
						{
							weaponDescription.weaponModSlotList = weaponDescription.weaponLoader.gameObject.AddComponent<WeaponModSlotList>();
						}

						// Recording the slot makes the default-mod pass skip it. For example, if
						// the game state gives a scope, a default scope for the same weapon is not
						// loaded.
						weaponDescription.weaponModSlotList.Add(weaponModifier.slot);

						// Skins get their own loader and are left out of modLoaders, so the
						// applier never sees them.
						if (weaponModifier.slot == WeaponModifierSlot.WeaponSkin)
						{
							WeaponSkinLoader weaponSkinLoader = weaponDescription.weaponLoader.gameObject.AddComponent<WeaponSkinLoader>();
							weaponSkinLoader.Load(item.name);
						}
						else
						{
							WeaponModLoader newWeaponModLoader = weaponDescription.weaponLoader.gameObject.AddComponent<WeaponModLoader>();
							newWeaponModLoader.customWeaponModSlotList = weaponDescription.weaponModSlotList;
							newWeaponModLoader.Load(item.name);
							modLoaders.Add(newWeaponModLoader);
						}
					});

				// Defaults are keyed by the weapon loader's item name, so ItemName must be set
				// before this runs. They only fill slots that are still free after the game-state
				// mods.
				if (DefaultMods.defaultMods.TryGetValue(weaponDescription.weaponLoader.ItemName, out DefaultMods.Mod[] mods))
				{
					if (weaponDescription.weaponModSlotList == null)
					{
						weaponDescription.weaponModSlotList = weaponDescription.weaponLoader.gameObject.AddComponent<WeaponModSlotList>();
					}

					foreach (var mod in mods)
					{
						if (weaponDescription.weaponModSlotList.Contains(mod.slot))
						{
							continue;
						}

						// A default skin is loaded but its slot is not added to the list. Only
						// default non-skin mods mark their slot.
						if (mod.slot == WeaponModifierSlot.WeaponSkin)
						{
							WeaponSkinLoader weaponSkinLoader = weaponDescription.weaponLoader.gameObject.AddComponent<WeaponSkinLoader>();
							weaponSkinLoader.Load(mod.name);
						}
						else
						{
							WeaponModLoader newWeaponModLoader = weaponDescription.weaponLoader.gameObject.AddComponent<WeaponModLoader>();
							newWeaponModLoader.Load(mod.name);
							modLoaders.Add(newWeaponModLoader);
							weaponDescription.weaponModSlotList.Add(mod.slot);
						}
					}
				}

				// One more loader reads mods from the current weapon itself. All loaders are then
				// handed to a single WeaponModApplier bound to this weapon loader.
				if (weaponDescription.weaponModSlotList != null)
				{
					WeaponModLoader newWeaponModLoader = weaponDescription.weaponLoader.gameObject.AddComponent<WeaponModLoader>();
					newWeaponModLoader.customWeaponModSlotList = weaponDescription.weaponModSlotList;
					newWeaponModLoader.LoadByCurrentWeapon(weaponDescription.weaponLoader);

					modLoaders.Add(newWeaponModLoader);
					weaponDescription.weaponModLoaders = modLoaders.ToArray();

					weaponDescription.weaponModApplier = weaponDescription.weaponLoader.gameObject.AddComponent<WeaponModApplier>();
					weaponDescription.weaponModApplier.customWeaponModLoaders = weaponDescription.weaponModLoaders;
					weaponDescription.weaponModApplier.SetWeaponLoader(weaponDescription.weaponLoader);
				}
			};
		}

		/// <summary>
		/// The local weapon loaders live on firstPersonAvatar, so the mod action adds its
		/// components there. Comparing the component sets before and after the call finds exactly
		/// what it added. The caller stores these so they can be destroyed when the weapon changes.
		/// </summary>
		private void LoadLocalWeaponMods(GameMatch match, WeaponDescription weaponDescription, ulong avatarId, List<Component> modComponents)
		{
			var existing = new HashSet<Component>(firstPersonAvatar.GetComponents<Component>());
			weaponModLoadAction(match, weaponDescription, avatarId);
			foreach (var component in firstPersonAvatar.GetComponents<Component>())
			{
				if (!existing.Contains(component))
				{
					modComponents.Add(component);
				}
			}
		}

		/// <summary>
		/// Returns to the given pool every corpse body that came from it, and queues those corpse
		/// handles for deletion. Spawns and deaths use this to refill a pool that has run dry. The
		/// deletions take effect at the next Commit.
		/// </summary>
		private void AddCorpseToPool(AvatarPool pool)
		{
			DeferredDeleter deleter = handles.GetDeferredDeleter(handles.corpseTable);

			for (int i = 0; i < handles.corpseTable.count; i++)
			{
				AvatarPool.AvatarItem avatarItem = handles.corpseTable.data[i].avatarPoolItem;
				if (avatarItem.pool == pool)
				{
					avatarItem.pool.Put(avatarItem);
					deleter.Delete(handles.corpseTable.ids[i]);

					if (firstPersonAvatarCorpsePool == pool)
					{
						firstPersonAvatarCorpsePool = null;
					}
				}
			}
		}

		private Action<AvatarManager> MakeProcessorAddLoadout(QueryExecutor queryExecutor)
		{
			// Added avatar rows that carry a loadout. The "added" table is read from the
			// comparer's last run, which is updateAvatars' avatar diff.
			var queryAdd = new Query()
				.Join<CompareTables>()
				.Components(ts => ts.added)
				.Join<GameStateTables>()
				.Components<AvatarLoadout>(ts => ts.avatarLoadout)
				.Prepare(queryExecutor);

			// Every equipped item, together with its avatar and item rows. It runs over the whole
			// table, not only added avatars, and the staging lookup below filters it.
			var itemsQuery = new Query()
				.Join<GameStateTables>()
				.Components<EquippedItem>(ts => ts.equippedItem)
				.Join<GameStateTables>(ts => ts.equippedItem, (EquippedItem c) => c.avatar)
				.Components<Avatar>(ts => ts.avatar)
				.JoinTo1<ItemTables>(ts => ts.equippedItem, (EquippedItem c) => c.item)
				.Components<Item>(ts => ts.item)
				.Prepare(queryExecutor);

			return avatarManager =>
			{
				GameMatch gameMatch = GameMatch.instance;

				avatarManager.elementsToRemove.Clear();
				// Drops pools whose loadout no longer exists in the profiles. This runs every
				// frame, even when no avatar was added.
				foreach (KeyValuePair<ulong, AvatarPool> kvp in avatarManager.loadoutAvatarPools)
				{
					if (!gameMatch.gamestate.profiles.loadout.Exists(kvp.Key))
					{
						avatarManager.elementsToRemove.Add(kvp.Key);
					}
				}

				if (avatarManager.elementsToRemove.Count > 0)
				{
					foreach (ulong id in avatarManager.elementsToRemove)
					{
						avatarManager.loadoutAvatarPools.Remove(id);
					}
				}

				if (gameMatch.gamestate.comparer.tables.added.count == 0)
				{
					return;
				}

				GameStateTables tables = gameMatch.gamestate.tables;

				queryAdd.Exec(avatarManager, gameMatch.gamestate.comparer.tables, tables,
					(AvatarManager avatarManager_, ulong addId, ref CompareComponent add, ulong avatarId, ref AvatarLoadout avatarLoadout) =>
					{
						gameMatch = GameMatch.instance;

						// The local player also gets a pool for its loadout, because its corpse
						// body comes from that pool.
						if (avatarId == gameMatch.localAvatarID)
						{
							if (!avatarManager_.loadoutAvatarPools.ContainsKey(avatarLoadout.loadout))
							{
								avatarManager_.itemInfoForPool.Add(avatarId, new ItemInfo { loadout = avatarLoadout.loadout });
							}

							// A leftover local corpse body goes back to its pool before the new
							// spawn.
							if (avatarManager_.firstPersonAvatarCorpsePool != null)
							{
								avatarManager_.AddCorpseToPool(avatarManager_.firstPersonAvatarCorpsePool);
								avatarManager_.firstPersonAvatarCorpsePool = null;
							}
						}
						else
						{
							if (!avatarManager_.loadoutAvatarPools.TryGetValue(avatarLoadout.loadout, out AvatarPool avatarPool))
							{
								avatarManager_.itemInfoForPool.Add(avatarId, new ItemInfo { loadout = avatarLoadout.loadout });
							}
						}
					});

				itemsQuery.Exec(avatarManager, tables, tables, gameMatch.gamestate.items,
					(AvatarManager avatarManager_, ulong equippedItemId, ref EquippedItem equippedItem,
					 ulong avatarId, ref Avatar avatar,
					 ulong itemId, ref Item item) =>
					{
						ItemInfo itemInfo;

						// Only avatars staged above collect item names. The code that follows for
						// the local player runs for every equipped item whether or not it was
						// staged.
						if (avatarManager_.itemInfoForPool.TryGetValue(avatarId, out itemInfo))
						{
							if (equippedItem.slot == EquipmentSlot.FirstWeapon ||
								equippedItem.slot == EquipmentSlot.SecondWeapon)
							{
								itemInfo.weapons.Add(new KeyValuePair<ulong, string>(itemId, item.name));
							}
							else if (equippedItem.slot == EquipmentSlot.UpperBody ||
									 equippedItem.slot == EquipmentSlot.LowerBody)
							{
								itemInfo.clothes.Add(item.name);
							}
							else if (equippedItem.slot == EquipmentSlot.Hat)
							{
								itemInfo.hat = item.name;
							}
						}

						gameMatch = GameMatch.instance;

						if (avatarId == gameMatch.localAvatarID)
						{
							// The current-weapon row holds an equipped-item id. It is compared
							// with equippedItemId to decide whether this weapon drives the
							// animation and aim controllers.
							var currentWeapon = gameMatch.gamestate.tables.currentWeapon.GetCopy(avatarId);
							var displayItemId = currentWeapon.weapon;

							if (equippedItem.slot == EquipmentSlot.FirstWeapon)
							{
								// Rebuilds the primary weapon only when a different item shows up
								// in the slot. An id of 0 means a fresh, unused description from
								// CreateLocalAvatar, which can be used as is.
								if (avatarManager_.firstPersonPrimaryWeaponDescription.id != itemId)
								{
									if (avatarManager_.firstPersonPrimaryWeaponDescription.id != 0)
									{
										// The old description, loader and mod components are
										// destroyed and replaced with fresh ones, so that no state
										// from the previous weapon stays behind.
										Object.Destroy(avatarManager_.firstPersonPrimaryWeaponDescription);
										Object.Destroy(avatarManager_.firstPersonPrimaryWeaponLoader);

										foreach (var component in avatarManager_.firstPersonPrimaryModComponents)
										{
											Object.Destroy(component);
										}
										avatarManager_.firstPersonPrimaryModComponents.Clear();

										avatarManager_.firstPersonPrimaryWeaponDescription = avatarManager_.firstPersonAvatar.AddComponent<WeaponDescription>();
										avatarManager_.firstPersonPrimaryWeaponLoader = avatarManager_.firstPersonAvatar.AddComponent<FirstPersonWeaponLoader>();
									}

									avatarManager_.firstPersonPrimaryWeaponDescription.id = itemId;

									avatarManager_.firstPersonPrimaryWeaponLoader.HandsName = "default";
									if (equippedItemId == displayItemId)
									{
										avatarManager_.firstPersonWeaponAnimationController.SetWeaponLoader(avatarManager_.firstPersonPrimaryWeaponLoader);
										avatarManager_.firstPersonCameraAimController.weaponLoader = avatarManager_.firstPersonPrimaryWeaponLoader;
									}
									
									avatarManager_.firstPersonPrimaryWeaponDescription.weaponLoader = avatarManager_.firstPersonPrimaryWeaponLoader;
									avatarManager_.firstPersonPrimaryWeaponDescription.weaponLoader.ItemName = item.name;

									// Runs after ItemName is set, because the mod action looks up
									// default mods by that name.
									avatarManager_.LoadLocalWeaponMods(gameMatch, avatarManager_.firstPersonPrimaryWeaponDescription, avatarId, avatarManager_.firstPersonPrimaryModComponents);
								}
							}
							else if (equippedItem.slot == EquipmentSlot.SecondWeapon)
							{
								// Mirrors the primary-slot handling above, using the secondary
								// fields.
								if (avatarManager_.firstPersonSecondaryWeaponDescription.id != itemId)
								{
									if (avatarManager_.firstPersonSecondaryWeaponDescription.id != 0)
									{
										Object.Destroy(avatarManager_.firstPersonSecondaryWeaponDescription);
										Object.Destroy(avatarManager_.firstPersonSecondaryWeaponLoader);

										foreach (var component in avatarManager_.firstPersonSecondaryModComponents)
										{
											Object.Destroy(component);
										}
										avatarManager_.firstPersonSecondaryModComponents.Clear();

										avatarManager_.firstPersonSecondaryWeaponDescription = avatarManager_.firstPersonAvatar.AddComponent<WeaponDescription>();
										avatarManager_.firstPersonSecondaryWeaponLoader = avatarManager_.firstPersonAvatar.AddComponent<FirstPersonWeaponLoader>();
									}

									avatarManager_.firstPersonSecondaryWeaponDescription.id = itemId;

									avatarManager_.firstPersonSecondaryWeaponLoader.HandsName = "default";
									if (equippedItemId == displayItemId)
									{
										avatarManager_.firstPersonWeaponAnimationController.SetWeaponLoader(avatarManager_.firstPersonSecondaryWeaponLoader);
										avatarManager_.firstPersonCameraAimController.weaponLoader = avatarManager_.firstPersonSecondaryWeaponLoader;
									}

									avatarManager_.firstPersonSecondaryWeaponDescription.weaponLoader = avatarManager_.firstPersonSecondaryWeaponLoader;
									avatarManager_.firstPersonSecondaryWeaponDescription.weaponLoader.ItemName = item.name;

									avatarManager_.LoadLocalWeaponMods(gameMatch, avatarManager_.firstPersonSecondaryWeaponDescription, avatarId, avatarManager_.firstPersonSecondaryModComponents);
								}
							}
						}
					});

				// Builds one pool per staged entry, keyed by loadout. Because itemInfoForPool is
				// keyed by avatar, each avatar that was added with a loadout lacking a pool gives
				// one entry.
				foreach (KeyValuePair<ulong, ItemInfo> kvp in avatarManager.itemInfoForPool)
				{
					avatarManager.loadoutAvatarPools.Add(kvp.Value.loadout, new AvatarPool(1, kvp.Value.clothes.ToArray(), kvp.Value.hat, kvp.Value.weapons.ToArray(), false, false));
				}
				avatarManager.itemInfoForPool.Clear();
			};
		}
		private Action<AvatarManager> MakeProcessorAddAvatars(QueryExecutor queryExecutor)
		{
			// Added avatar rows that also have an avatar and a transformation row. It reads the
			// same comparer results as the add-loadout step.
			var queryAdd = new Query()
				.Join<CompareTables>()
				.Components(ts => ts.added)
				.Join<GameStateTables>()
				.Components<AvatarLoadout, Avatar, Transformation>(ts => ts.avatarLoadout, ts => ts.avatar, ts => ts.transformation)
				.Prepare(queryExecutor);

			var itemsQuery = new Query()
				.Join<GameStateTables>()
				.Components<EquippedItem>(ts => ts.equippedItem)
				.Join<GameStateTables>(ts => ts.equippedItem, (EquippedItem c) => c.avatar)
				.Components<Avatar>(ts => ts.avatar)
				.JoinTo1<ItemTables>(ts => ts.equippedItem, (EquippedItem c) => c.item)
				.Components<Item>(ts => ts.item)
				.Prepare(queryExecutor);

			return avatarManager =>
				{
					var gameMatch = GameMatch.instance;

					if (gameMatch.gamestate.comparer.tables.added.count == 0)
					{
						return;
					}

					GameStateTables tables = gameMatch.gamestate.tables;

					queryAdd.Exec(avatarManager, gameMatch.gamestate.comparer.tables, tables,
					              (AvatarManager avatarManager_, ulong addId, ref CompareComponent add,
					               ulong avatarId, ref AvatarLoadout avatarLoadout,
					               ref Avatar avatar,
					               ref Transformation transformation) =>
					              {
						              gameMatch = GameMatch.instance;

									  GameObject gameObject;
									  AvatarDescription avatarDescription;
									  AvatarPool.AvatarItem avatarItem = null;

									  if (avatarId == gameMatch.localAvatarID)
                                      {
										  // A fresh spawn clears the stored killer, so the next
										  // death camera does not use an old killer id.
										  avatarManager_.killerId = 0;
										  gameObject = avatarManager_.firstPersonAvatar;
										  avatarDescription = avatarManager_.firstPersonAvatarDescription;
										  // Stored so that the next local death takes its corpse
										  // body from the pool for this loadout.
										  this.firstPersonAvatarLoadout = avatarLoadout.loadout;

										  if (avatarManager_.firstPersonAvatarCorpsePool != null)
										  {
											  avatarManager_.AddCorpseToPool(avatarManager_.firstPersonAvatarCorpsePool);
											  avatarManager_.firstPersonAvatarCorpsePool = null;
										  }

										  avatarDescription.isEnemy = avatar.team != gameMatch.localTeamID;
									  }
									  else
                                      {
										  // When the pool is not Ready and has no items left,
										  // corpse bodies from that pool are taken back so that
										  // Get has something to hand out.
										  if (avatarManager_.loadoutAvatarPools.TryGetValue(avatarLoadout.loadout, out AvatarPool avatarPool) 
										      && !avatarPool.Ready && avatarPool.Count == 0)
										  {
											  avatarManager_.AddCorpseToPool(avatarPool);
										  }

										  avatarItem = avatarPool.Get();
										  gameObject = avatarItem.avatarGameObject;
										  avatarDescription = avatarItem.avatarDescription;
										  avatarDescription.isEnemy = avatar.team != gameMatch.localTeamID;
									  }

						              avatarDescription.team = avatar.team;
						              avatarDescription.clientID = avatar.client;
									  // The id is set here, before SetLocalAvatarEnabled(true),
									  // because disabling zeroes it and the Local* properties
									  // depend on it being non-zero.
									  avatarDescription.id = avatarId;
									  avatarDescription.isLocalAvatar = avatarId == gameMatch.localAvatarID;
									  gameObject.transform.position = transformation.position.ToUnity();

									  if (avatarId == gameMatch.localAvatarID)
									  {
										  GameMatchBase.LocalInput localInput = gameMatch.localInput;
										  // localInput is the same object as gameMatch.localInput.
										  // Yaw starts at the spawn rotation angle and pitch
										  // starts level.
										  gameMatch.localInput.localAvatarId = gameMatch.localAvatarID;
										  localInput.yaw = transformation.rotationAngle;
										  localInput.pitch = 0.0f;

										  if (!gameMatch.replayMode)
										  {
											  KillMessage.HideKillMessage();
										  }

										  // The audio listener is moved from the scene or death
										  // camera to the first-person camera root.
										  AudioManager.ResetAudioListener();
										  AudioManager.AttachAudioListener(avatarManager_.firstPersonCameraWithWeaponCamera.CameraRootObject);

										  if(avatarManager_.deathCamera != null)
										  {
											  Object.Destroy(avatarManager_.deathCamera);
											  avatarManager_.deathCamera = null;
										  }

										  // The scene camera is hidden and any death camera
										  // destroyed before the rig is enabled, so only the
										  // first-person camera is active.
										  avatarManager_.SetSceneCameraEnabled(false);
										  avatarManager_.SetLocalAvatarEnabled(true);
										  
										  // Only the camera root is rotated for the local player.
										  // It is placed 1.54 units above the avatar origin.
										  this.firstPersonCameraWithWeaponCamera.CameraRootObject.transform.rotation = transformation.rotation.ToUnity();
										  this.firstPersonCameraWithWeaponCamera.CameraRootObject.transform.localPosition = new Vector3(0, 1.54f, 0);
									  }
									  else
                                      {
										  gameObject.transform.rotation = transformation.rotation.ToUnity();
										  // A pooled body is set up again for its new owner and
										  // registered for character animation. ThirdPersonDeath
										  // reverses these steps.
										  avatarItem.skinAnimationLoader.SetAvatar(avatarDescription);
										  avatarItem.playerSoundController.enabled = true;
										  GameMatch.instance.GetManager<CharacterAnimationManager>().RegisterCharacter(avatarItem.characterAnimationController);
										  avatarDescription.nickAbove.avatarDescription = avatarDescription;
										  avatarDescription.isAlive = true;
										  avatarDescription.enabled = true;
									  }

									  // The handle lets later avatar diffs detect this avatar's
									  // removal and lets GetAvatarDescription find it. The local
									  // avatar gets a handle too.
									  avatarManager_.handles.avatarTable.Add(avatarId, new AvatarDescriptionHandle { avatarDescription = avatarDescription });
					              });
				};
		}

		private Action MakeProcessorUpdateAvatars(QueryExecutor queryExecutor)
		{
			// Joins the comparer's deleted rows with the avatar handles, so each avatar that has
			// disappeared from the game state is visited with its description.
			var queryDel = new Query()
				.Join<CompareTables>()
				.Components(ts => ts.deleted)
				.Join<Handles>()
				.Components<AvatarDescriptionHandle>(ts => ts.avatarTable)
				.Prepare(queryExecutor);

			return () =>
				{
					// Diffs handles against the game-state avatar table. The added rows from this
					// diff are what addLoadouts and addAvatars consume later in the frame.
					gameMatch.gamestate.comparer.Compare(handles.avatarTable, gameMatch.gamestate.tables.avatar, false);

					if (!gameMatch.gamestate.comparer.tables.deleted.Empty())
					{
						DeferredDeleter deleter = handles.GetDeferredDeleter(handles.avatarTable);
						queryDel.Exec(null, gameMatch.gamestate.comparer.tables, handles,
									 (GameState gs, ulong delId, ref CompareComponent del, ulong handleId, ref AvatarDescriptionHandle handle) =>
									 {
										 // force is false, so an avatar that has a corpse row
										 // turns into a corpse instead of being put away at once.
										 RemoveAvatar(handle.avatarDescription, false);
										 deleter.Delete(handleId);
									 });

					    // Commits at once so the removed handles are gone before the spawn steps
					    // add handles for new avatars.
					    handles.Commit();
					}
				};
		}

		/// <summary>
		/// Removes the avatar immediately with force set, so no corpse is made even if a corpse row
		/// exists. The handle is deleted directly, not deferred. Unknown ids are ignored.
		/// </summary>
		public void RemoveAvatar(ulong avatarId)
		{
			AvatarDescription avatarDescription = GetAvatarDescription(avatarId);
			if (avatarDescription != null)
			{
				RemoveAvatar(avatarDescription, true);
				handles.avatarTable.Delete(avatarId);
			}
		}

		private void RemoveAvatar(AvatarDescription avatarDescription, bool force)
		{
			if (avatarDescription.isLocalAvatar)
			{
				FirstPersonDeath(avatarDescription, force);
			}
			else
			{
				ThirdPersonDeath(avatarDescription, force);
			}
		}

		/// <summary>
		/// The local avatar is checked first because its description is not pooled. Other avatars
		/// are looked up through their handles, and null comes back when there is no match.
		/// </summary>
		public AvatarDescription GetAvatarDescription (ulong avatarId)
		{
			if (avatarId == firstPersonAvatarDescription.id)
			{
				return firstPersonAvatarDescription;
			}

			if (handles.avatarTable.TryGetCopy(avatarId, out var avatarDescription))
			{
				return avatarDescription.avatarDescription;
			}

			return null;
		}

		public void ForceDeleteCorpses()
		{
			forceDeleteCorpses();
		}

		/// <summary>
		/// Removes corpse handles whose corpse rows left the game state. Pooled bodies go back to
		/// their pool, and other bodies are destroyed.
		/// </summary>
		private Action MakeProcessorDeleteCorpses(QueryExecutor queryExecutor)
		{
			var queryDel = new Query()
				.Join<CompareTables>()
				.Components(ts => ts.deleted)
				.Join<Handles>()
				.Components<CorpseHandle>(ts => ts.corpseTable)
				.Prepare(queryExecutor);

			return () =>
				{
					gameMatch.gamestate.comparer.Compare(handles.corpseTable, gameMatch.gamestate.tables.corpse, false);

					if (gameMatch.gamestate.comparer.tables.deleted.count != 0)
					{
						DeferredDeleter deleter2 = handles.GetDeferredDeleter(handles.corpseTable);
						queryDel.Exec(deleter2, gameMatch.gamestate.comparer.tables, handles,
									 (DeferredDeleter deleter,
									  ulong delId, ref CompareComponent del,
									  ulong corpseId, ref CorpseHandle handle) =>
									 {
										 // The deletion is queued on the deferred deleter and
										 // takes effect at a later Commit in FrameUpdate.
										 deleter2.Delete(corpseId);

										 AvatarPool.AvatarItem avatarItem = handle.avatarPoolItem;

										 if (avatarItem != null)
										 {
											 avatarItem.pool.Put(avatarItem);

											 // Once the local corpse body has been returned here,
											 // the pending return on respawn is dropped.
											 if (this.firstPersonAvatarCorpsePool == avatarItem.pool)
											 {
												 this.firstPersonAvatarCorpsePool = null;
											 }
										 }
										 else
										 {
											 Object.Destroy(handle.avatarObject);
										 }
									 });
					}
				};
		}

		/// <summary>
		/// Clears every corpse handle, whatever the game state says, and commits at once.
		/// </summary>
		private Action MakeProcessorForceDeleteCorpses(QueryExecutor queryExecutor)
		{
			var queryDel = new Query()
				.Join<Handles>()
				.Components<CorpseHandle>(ts => ts.corpseTable)
				.Prepare(queryExecutor);

			return () =>
				{
					DeferredDeleter deleter = handles.GetDeferredDeleter(handles.corpseTable);

					queryDel.Exec(null, handles,
					              (GameState gs, ulong corpseId, ref CorpseHandle handle) =>
					              {
						              deleter.Delete(corpseId);

						              // The pool is found through the body's AvatarPoolInfo
						              // component rather than the handle's pool item. Bodies
						              // without that component are destroyed.
						              AvatarPoolInfo avatarPoolInfo = handle.avatarObject.GetComponent<AvatarPoolInfo>();

						              if (avatarPoolInfo != null)
						              {
							              avatarPoolInfo.avatarPoolItem.pool.Put(avatarPoolInfo.avatarPoolItem);

							              if (this.firstPersonAvatarCorpsePool == avatarPoolInfo.avatarPoolItem.pool)
							              {
								              this.firstPersonAvatarCorpsePool = null;
							              }
						              }
						              else
						              {
							              Object.Destroy(handle.avatarObject);
						              }
					              });

					handles.Commit();
				};
		}

		/// <summary>
		/// Toggles the whole GameObject, not just the Camera component, so anything else on that
		/// object, such as an attached audio listener, switches with it.
		/// </summary>
		private void SetSceneCameraEnabled(bool enabled)
		{
			cameraInScene.gameObject.SetActive(enabled);
		}

		/// <summary>
		/// Disables only the camera components of the scene, death and first-person cameras. It
		/// sets the flag but leaves the GameObjects active.
		/// </summary>
		public void DisableCamera()
		{
			cameraInScene.enabled = false;

			if (deathCamera != null)
			{
				deathCamera.GetComponent<FirstPersonCamera>().WorldCamera.enabled = false;
			}

			firstPersonCameraWithWeaponCamera.WorldCamera.enabled = false;
			cameraDisabled = true;
		}

		/// <summary>
		/// Without a corpse row, in replay mode or when forced, the view simply switches to the
		/// scene camera. Otherwise a third-person body from the loadout pool plays the death, and a
		/// death camera takes over.
		/// </summary>
		private void FirstPersonDeath(AvatarDescription avatarDescription, bool force)
		{
			var replayMode = gameMatch.replayMode;

			// The listener is reset before being attached to the scene camera, so only one
			// listener is active.
			if (!gameMatch.gamestate.tables.corpse.Exists(avatarDescription.id) || replayMode || force)
			{
				firstPersonPlayerSoundController.PlayDeathSound();
				AudioManager.ResetAudioListener();
				SetSceneCameraEnabled(true);
				AudioManager.AttachAudioListener(cameraInScene.gameObject);
				SetLocalAvatarEnabled(false);
			}
			else
            {
				Corpse corpse = gameMatch.gamestate.tables.corpse.GetCopy(avatarDescription.id);

				// A QTE timeout leaves no body. If the QTE is still running, disabling the rig
				// waits for the QTE's cleanup action so it can finish on screen.
				if (corpse.dmgType == DamageType.TimeoutNotQualifiedQte)
				{
					QteController qteController = avatarDescription.gameObject.GetComponent<QteController>();

					if (qteController != null && qteController.CurrentQteState != QteController.QteState.Inactive)
					{
						firstPersonPlayerSoundController.PlayDeathSound();

						qteController.SetCleanupAction(() =>
						{
							SetLocalAvatarEnabled(false);
						});
					}
					else
					{
						AudioManager.ResetAudioListener();
						SetSceneCameraEnabled(true);
						AudioManager.AttachAudioListener(cameraInScene.gameObject);
						SetLocalAvatarEnabled(false);
					}

					return;
				}

				// The local player's corpse body comes from the pool of its last spawned loadout.
				// Corpses are taken back first when that pool has run dry.
				if (loadoutAvatarPools.TryGetValue(firstPersonAvatarLoadout, out AvatarPool avatarPool) && !avatarPool.Ready && avatarPool.Count == 0)
				{
					AddCorpseToPool(avatarPool);
				}

				AvatarPool.AvatarItem itemFromPool = avatarPool.Get();
				GameObject gameObject = itemFromPool.avatarGameObject;

				// Registering the corpse handle ties the body's lifetime to the game-state corpse
				// row. The delete-corpses step later returns it to the pool.
				handles.corpseTable.Add(avatarDescription.id, new CorpseHandle() { avatarObject = gameObject, avatarPoolItem = itemFromPool});

				AvatarSkinAnimationLoader avatarSkinAnimationLoader = itemFromPool.skinAnimationLoader;
				if (avatarSkinAnimationLoader != null)
				{
					avatarSkinAnimationLoader.Animator.SetTrigger("death");

					BurningStateParticleController particleController = gameObject.GetComponent<BurningStateParticleController>();
					particleController.SetParticleEnabled(false);
					// The living burning effect is switched off, and the dead-burning effect is
					// shown only when the damage type is Fire.
					particleController.SetParticleDeadEnabled(corpse.dmgType == DamageType.Fire);
				}

				firstPersonPlayerSoundController.PlayDeathSound();
				// The death camera starts at the first-person camera's position and rotation. It
				// is given the killer id recorded through SetKillerId.
				deathCamera = new GameObject("Death Camera");
				AudioManager.ResetAudioListener();
				deathCamera.AddComponent<FirstPersonCamera>();
				var deathCameraAnimator = deathCamera.AddComponent<DeathCameraAnimator>();
				deathCameraAnimator.avatarManager = this;
				deathCameraAnimator.killerId = killerId;
				deathCameraAnimator.deathPosition = this.firstPersonCameraWithWeaponCamera.WorldCamera.transform.position;

				AudioManager.AttachAudioListener(deathCamera);
				deathCamera.transform.position = this.firstPersonCameraWithWeaponCamera.WorldCamera.transform.position;
				deathCamera.transform.rotation = this.firstPersonCameraWithWeaponCamera.WorldCamera.transform.rotation;

				gameObject.transform.position = avatarDescription.transform.position;
				gameObject.transform.rotation = avatarDescription.transform.rotation;
				// Remembered so that the next local spawn or loadout add returns this body to its
				// pool.
				firstPersonAvatarCorpsePool = avatarPool;

				// This zeroes the first-person id, so LocalAvatarDescription returns null from now
				// on.
				SetLocalAvatarEnabled(false);
			}
    }

		/// <summary>
		/// Set from outside through SetKillerId, read when a death camera is built, and reset to 0
		/// on each local spawn.
		/// </summary>
		ulong killerId = 0;
		public void SetKillerId(ulong id)
		{
			killerId = id;
		}

		/// <summary>
		/// Without a corpse row, or when forced, the body is deactivated and returned to its pool,
		/// or destroyed if it is not pooled. Otherwise it stays in the scene as a corpse until its
		/// corpse row is deleted.
		/// </summary>
		private void ThirdPersonDeath(AvatarDescription avatarDescription, bool force)
		{
			AvatarPoolInfo avatarPoolInfo = avatarDescription.gameObject.GetComponent<AvatarPoolInfo>();

			if (!gameMatch.gamestate.tables.corpse.Exists(avatarDescription.id) || force)
			{
				if (avatarPoolInfo != null)
				{
					avatarPoolInfo.avatarPoolItem.playerSoundController.enabled = false;
					GameMatch.instance.GetManager<CharacterAnimationManager>().UnregisterCharacter(avatarPoolInfo.avatarPoolItem.characterAnimationController);
					avatarDescription.isAlive = false;
					avatarDescription.enabled = false;

					avatarPoolInfo.avatarPoolItem.pool.Put(avatarPoolInfo.avatarPoolItem);
				}
				else
				{
					Object.Destroy(avatarDescription.gameObject);
				}
			}
			else
			{
				avatarPoolInfo.avatarPoolItem.playerSoundController.PlayDeathSound();

				Corpse corpse = gameMatch.gamestate.tables.corpse.GetCopy(avatarDescription.id);

				AvatarSkinAnimationLoader avatarSkinAnimationLoader = avatarPoolInfo.avatarPoolItem.skinAnimationLoader;
				if (avatarSkinAnimationLoader != null)
				{
					// Normal deaths turn on the ragdoll and play "death". A QTE timeout plays
					// "qte_lose" instead and leaves the ragdoll off.
					if (corpse.dmgType != DamageType.TimeoutNotQualifiedQte)
					{
						avatarSkinAnimationLoader.RagdollEnabled = true;
						avatarSkinAnimationLoader.Animator.SetTrigger("death");
					}
					else
					{
						avatarSkinAnimationLoader.Animator.SetTrigger("qte_lose");
					}

					avatarDescription.burningStateController.SetParticleDeadEnabled(corpse.dmgType == DamageType.Fire);
				}

				// Every weapon on the body stops using IK. Only weapons that are currently enabled
				// switch to ragdoll.
				foreach (WeaponDescription weaponDescription in avatarDescription.gameObject.GetComponents<WeaponDescription>())
				{
					weaponDescription.weaponLoader.IkActive = false;

					if (weaponDescription.WeaponEnabled)
					{
						weaponDescription.weaponLoader.SetRagdollEnabled(true);
					}
				}

				AvatarPool.AvatarItem avatarPoolItem = avatarPoolInfo.avatarPoolItem;
				avatarPoolItem.playerSoundController.enabled = false;
				GameMatch.instance.GetManager<CharacterAnimationManager>().UnregisterCharacter(avatarPoolItem.characterAnimationController);
				avatarDescription.enabled = false;
				avatarDescription.isAlive = false;

				// The body keeps its pool item in the corpse handle so the delete-corpses step can
				// return it to the pool.
				handles.corpseTable.Add(avatarDescription.id, new CorpseHandle() { avatarObject = avatarDescription.gameObject, avatarPoolItem = avatarPoolItem});
			}
		}

		/// <summary>
		/// Builds the first-person rig from scratch, destroying any previous rig. The rig is left
		/// disabled, with a zero id, until addAvatars spawns the local player.
		/// </summary>
		public void CreateLocalAvatar()
		{
			if (firstPersonAvatar != null)
			{
				Object.Destroy(firstPersonAvatar);
			}

			firstPersonAvatar = new GameObject("LocalAvatar");
			firstPersonAvatarDescription = firstPersonAvatar.AddComponent<AvatarDescription>();
			firstPersonCameraWithWeaponCamera = firstPersonAvatar.AddComponent<FirstPersonCameraWithWeaponCamera>();
			firstPersonPlayerSoundController = firstPersonAvatar.AddComponent<FirstPersonPlayerSoundController>();

			firstPersonHandsItemSkeletonLoader = firstPersonAvatar.AddComponent<HandsItemSkeletonLoader>();
			// The knife and grenade loaders start with default item names.
			firstPersonHandsItemSkeletonLoader.GetHandsItemAnimationClipLoader(ItemAnimationClipType.Knife).ItemName = "item_knife_default";
			firstPersonHandsItemSkeletonLoader.GetHandsItemAnimationClipLoader(ItemAnimationClipType.Grenade).ItemName = "item_grenade_default";
			firstPersonHandsItemSkeletonLoader.GetHandsItemModelLoader(ItemAnimationClipType.Knife).ItemName = "item_knife_default";
			firstPersonHandsItemSkeletonLoader.GetHandsItemModelLoader(ItemAnimationClipType.Grenade).ItemName = "item_grenade_default";

			firstPersonHandsItemAnimationController = firstPersonAvatar.AddComponent<FirstPersonHandsItemAnimationController>();
			firstPersonHandsItemAnimationController.SetSkeletonLoader(firstPersonHandsItemSkeletonLoader);

			// New weapon descriptions start with id 0. The add-loadout step reads that as an
			// unused description and fills it without destroying it.
			firstPersonPrimaryWeaponDescription = firstPersonAvatar.AddComponent<WeaponDescription>();
			firstPersonPrimaryWeaponLoader = firstPersonAvatar.AddComponent<FirstPersonWeaponLoader>();

			firstPersonSecondaryWeaponDescription = firstPersonAvatar.AddComponent<WeaponDescription>();
			firstPersonSecondaryWeaponLoader = firstPersonAvatar.AddComponent<FirstPersonWeaponLoader>();

			firstPersonWeaponAnimationController = firstPersonAvatar.AddComponent<FirstPersonWeaponAnimationController>();

			firstPersonCameraAimController = firstPersonAvatar.AddComponent<CameraAimController>();
			firstPersonBleedEffect = firstPersonCameraWithWeaponCamera.WorldCameraObject.AddComponent<BleedEffect>();
			firstPersonCameraWithWeaponCamera.WorldCameraObject.AddComponent<GraphicsDebugTimer>();
			firstPersonBloodSplatterEffect = firstPersonCameraWithWeaponCamera.WorldCameraObject.AddComponent<BloodSplatterEffect>();
			firstPersonPrimaryModComponents = new List<Component>();
			firstPersonSecondaryModComponents = new List<Component>();

			firstPersonHandsItemSkeletonLoader.HandsName = "default";
			firstPersonHandsItemSkeletonLoader.ItemName = "item_knife_default";
			firstPersonQteController = firstPersonAvatar.AddComponent<QteController>();

			// spatialBlend 0 makes the Unity source play fully 2D. It is parented at the rig's
			// origin and routed to the first-person steps mixer group.
			AudioSourcePoolItem audioSourcePoolItem = AudioSourcePool.Instance.CreateAudioSourceItem();
			audioSourcePoolItem.source.spatialBlend = 0.0f;
			audioSourcePoolItem.source.outputAudioMixerGroup = MixerGroupManager.GetFirstPersonGroup(MixerGroupManager.Group.Steps);
			audioSourcePoolItem.transform.SetParent(firstPersonAvatar.transform, false);
			audioSourcePoolItem.transform.localPosition = Vector3.zero;

			firstPersonAvatarDescription.stepSource = audioSourcePoolItem;

			// Disabling zeroes the description id, which marks the rig as not spawned.
			SetLocalAvatarEnabled(false);

			// The primary loader is the default until SetLocalAvatarCurrentWeapon selects another.
			currentWeaponLoader = firstPersonPrimaryWeaponLoader;
		}

		/// <summary>
		/// Switches every rig component together. The same call is used for spawn, death and
		/// initial creation.
		/// </summary>
		private void SetLocalAvatarEnabled(bool enabled)
		{
			firstPersonAvatarDescription.enabled = enabled;
			firstPersonCameraWithWeaponCamera.enabled = enabled;
			firstPersonPlayerSoundController.enabled = enabled;
			firstPersonHandsItemSkeletonLoader.enabled = enabled;
			firstPersonHandsItemAnimationController.enabled = enabled;
			firstPersonPrimaryWeaponDescription.enabled = enabled;
			firstPersonPrimaryWeaponLoader.enabled = enabled;
			firstPersonSecondaryWeaponDescription.enabled = enabled;
			firstPersonSecondaryWeaponLoader.enabled = enabled;
			firstPersonWeaponAnimationController.enabled = enabled;
			firstPersonCameraAimController.enabled = enabled;
			firstPersonCameraWithWeaponCamera.WorldCameraObject.SetActive(enabled);

			if (!enabled)
			{
				// When disabled, the weapon root is moved 200 units down, out of the camera's
				// view, and the id is cleared so the Local* properties return null.
				firstPersonCameraWithWeaponCamera.WeaponMainRootObject.transform.localPosition = new Vector3(0.0f, -200.0f, 0.0f);

				firstPersonAvatarDescription.id = 0;
			}
			else
            {
				// Enabling does not restore the id; addAvatars sets it before this call.
				firstPersonCameraWithWeaponCamera.WeaponMainRootObject.transform.localPosition = Vector3.zero;
				firstPersonCameraWithWeaponCamera.AttachCamera();
			}
		}

		/// <summary>
		/// Enables whichever local weapon description has the given item id and disables the other.
		/// Controllers are rebound only when the matched weapon was disabled before. Example:
		/// primary id 5 enabled, secondary id 7 disabled, itemId 7: the primary is disabled, the
		/// secondary is enabled and becomes currentWeaponLoader.
		/// </summary>
		public void SetLocalAvatarCurrentWeapon(ulong itemId, bool hideWeapon)
		{
			WeaponDescription weaponDescription = null;

			// wasDisabled holds whether this description matches itemId. With hideWeapon set, the
			// matched weapon stays disabled but is still chosen for rebinding.
			bool wasDisabled = firstPersonPrimaryWeaponDescription.id == itemId;
			if (!firstPersonPrimaryWeaponDescription.WeaponEnabled && wasDisabled)
			{
				weaponDescription = firstPersonPrimaryWeaponDescription;
			}
			firstPersonPrimaryWeaponDescription.WeaponEnabled = wasDisabled && !hideWeapon;

			wasDisabled = firstPersonSecondaryWeaponDescription.id == itemId;
			if (!firstPersonSecondaryWeaponDescription.WeaponEnabled && wasDisabled)
			{
				weaponDescription = firstPersonSecondaryWeaponDescription;
			}
			firstPersonSecondaryWeaponDescription.WeaponEnabled = wasDisabled && !hideWeapon;

			// No change of selection; for example, the requested weapon was already enabled, or no
			// description matches itemId.
			if (weaponDescription == null)
			{
				return;
			}

			firstPersonWeaponAnimationController.SetWeaponLoader(weaponDescription.weaponLoader);
			firstPersonCameraAimController.weaponLoader = weaponDescription.weaponLoader;
			currentWeaponLoader = weaponDescription.weaponLoader;
		}

		/// <summary>
		/// Null while the rig is inactive, because its id is zeroed on disable and set only on
		/// spawn. The other Local* properties use the same test.
		/// </summary>
		public AvatarDescription LocalAvatarDescription
		{
			get
			{
				if (firstPersonAvatarDescription.id != 0)
				{
					return firstPersonAvatarDescription;
				}

				return null;
			}
		}

		public Camera LocalAvatarCamera
		{
			get
			{
				if (firstPersonAvatarDescription.id != 0)
				{
					return firstPersonCameraWithWeaponCamera.WorldCamera;
				}

				return null;
			}
		}

		public FirstPersonWeaponAnimationController LocalWeaponAnimationController
		{
			get
			{
				if (firstPersonAvatarDescription.id != 0)
				{
					return firstPersonWeaponAnimationController;
				}

				return null;
			}
		}

		public FirstPersonCameraWithWeaponCamera LocalAvatarCameraWithWeaponCamera
		{
			get
			{
				if (firstPersonAvatarDescription.id != 0)
				{
					return firstPersonCameraWithWeaponCamera;
				}

				return null;
			}
		}

		public QteController LocalQteController
		{
			get
			{
				if (firstPersonAvatarDescription.id != 0)
				{
					return firstPersonQteController;
				}

				return null;
			}
		}
	}
}
