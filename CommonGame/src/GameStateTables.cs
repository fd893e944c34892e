/*
 * Declares every component table of one match simulation, plus the entity id ranges that new ids
 * are drawn from. Each field is either a Table of one component type or an EIDRange bounded by its
 * Range attribute, and the EIDRange fields sit in the same alphabetical sequence as the tables.
 * The sequence follows field names, not type names, so a new table must go in at its field name's
 * alphabetical place to keep the declared order matching the generated code. DontPack affects only
 * whether a table is sent; such tables are still declared here.
 */
using ES;

namespace Common.Game
{
	/// <summary>
	/// The match simulation state. Tables are declared in name order, the order of the generated
	/// copy, merge and pack code; DontPack tables are not sent. Entity ids: map objects from
	/// mapEntity (below the waypoint range 1000000-2000000), everything the simulation creates
	/// from gameEntity (up to the physics description ids at 5000000000); attack and killedEnemy
	/// rows have id spaces of their own.
	/// </summary>
	public class GameStateTables : TableSet<GameStateTables>
	{
		public Table<Aiming> aiming;
		public Table<AllowRespawn> allowRespawn;
		[DontPack] public Table<Attack> attack;
		/// <summary>
		/// Its range, 1 to ulong.MaxValue, is the same as killedEnemyEntity's and covers all of
		/// mapEntity's 1 to 1000000. An attack id can therefore equal a map object's id, and it
		/// identifies a row only within the attack table.
		/// </summary>
		[Range(1UL, ulong.MaxValue)] public EIDRange attackEntity;
		public Table<Avatar> avatar;
		public Table<AvatarLoadout> avatarLoadout;
		[DontPack] public Table<BarrelDirection> barrelDirection;
		public Table<Beacon> beacon;
		public Table<BeaconBag> beaconBag;
		[DontPack] public Table<Body> body;
		public Table<BodyVelocity> bodyVelocity;
		public Table<BurningState> burningState;
		/// <summary>
		/// The field name cardsToUse, not the type name CardToUse, decides where this table sits in
		/// the order.
		/// </summary>
		public Table<CardToUse> cardsToUse;
		public Table<ChangingWeapon> changingWeapon;
		[DontPack] public Table<Character> character;
		public Table<CharacterController> characterController;
		public Table<CharacterControllerDesc> characterControllerDesc;
		public Table<CharacterSheet> characterSheet;
		[DontPack] public Table<CharacterSheetParams> characterSheetParams;
		public Table<CharacterState> characterState;
		public Table<CharacterStateCards> characterStateCards;
		public Table<Client> client;
		[DontPack] public Table<CommonKillCount> commonKillCount;
		public Table<ConnectionRating> connectionRating;
		[DontPack] public Table<Consume> consume;
		public Table<Corpse> corpse;
		[DontPack] public Table<CreateAvatar> createAvatar;
		public Table<CurrentWeapon> currentWeapon;
		public Table<CurrentWeaponCard> currentWeaponCard;
		[DontPack] public Table<Damage> damage;
		public Table<DamageMarker> damageMarker;
		[DontPack] public Table<DamageShock> damageShock;
		[DontPack] public Table<Death> death;
		public Table<DeathLog> deathLog;
		[DontPack] public Table<DestroyAvatar> destroyAvatar;
		public Table<Detected> detected;
		public Table<Drop> drop;
		[DontPack] public Table<Endurance> endurance;
		[DontPack] public Table<EquipAvatarLoadout> equipAvatarLoadout;
		public Table<EquippedItem> equippedItem;
		/// <summary>
		/// It is placed by the field name equippedPossession; the type name EquippedPossesion is
		/// spelled differently and does not affect the order.
		/// </summary>
		public Table<EquippedPossesion> equippedPossession;
		[DontPack] public Table<Explosion> explosion;
		public Table<ExplosionEffect> explosionEffect;
		public Table<Flinch> flinch;
		[DontPack] public Table<ForgeMegaCardWeapon> forgeMegaCardWeapon;
		/// <summary>
		/// The upper bound 5000000000 is above uint.MaxValue (4294967295), so ids from this range
		/// need the full ulong. That leaves about 4998000000 ids between the end of the waypoint
		/// gap and the physics description ids.
		/// </summary>
		[Range(2000000UL, 5000000000UL)] public EIDRange gameEntity;
		[DontPack] public Table<GameTime> gameTime;
		public Table<Grenade> grenade;
		public Table<GrenadeBag> grenadeBag;
		public Table<GrenadeState> grenadeState;
		[DontPack] public Table<GunKickState> gunKickState;
		public Table<Hands> hands;
		public Table<Health> health;
		public Table<HitIndicator> hitIndicator;
		public Table<JumpCooldown> jumpCooldown;
		public Table<Kick> kick;
		public Table<KickMessage> kickMessage;
		[DontPack] public Table<KilledEnemy> killedEnemy;
		/// <summary>
		/// Like attackEntity, this range spans 1 to ulong.MaxValue, so a killedEnemy id can
		/// coincide with ids from any other range.
		/// </summary>
		[Range(1UL, ulong.MaxValue)] public EIDRange killedEnemyEntity;
		public Table<KnifeState> knifeState;
		[DontPack] public Table<LastHeadShotTime> lastHeadShotTime;
		[DontPack] public Table<LastKiller> lastKiller;
		[DontPack] public Table<Locator> locator;
		[DontPack] public Table<LocatorDesc> locatorDesc;
		public Table<Look> look;
		public Table<Mannequin> mannequin;
		/// <summary>
		/// The upper bound 1000000 reaches the start of the waypoint range, so map objects keep
		/// clear of waypoint ids.
		/// </summary>
		[Range(1UL, 1000000UL)] public EIDRange mapEntity;
		[DontPack] public Table<Marker> marker;
		public Table<Mine> mine;
		public Table<MineBag> mineBag;
		[DontPack] public Table<MovementController> movementController;
		[DontPack] public Table<MovementControllerDesc> movementControllerDesc;
		public Table<PickupEffect> pickupEffect;
		[DontPack] public Table<PossessionDeterioration> possessionDeterioration;
		[DontPack] public Table<Qte> qte;
		[DontPack] public Table<QteDesc> qteDesc;
		public Table<QteFight> qteFight;
		[DontPack] public Table<QteFightAvailability> qteFightAvailability;
		public Table<QteResult> qteResult;
		[DontPack] public Table<QueryVisible> queryVisible;
		[DontPack] public Table<Regeneration> regeneration;
		public Table<Reloading> reloading;
		[DontPack] public Table<RespawnAvatar> respawnAvatar;
		[DontPack] public Table<ResponseVisible> responseVisible;
		[DontPack] public Table<RNGState> rngState;
		public Table<ShootCooldown> shootCooldown;
		[DontPack] public Table<Shot> shot;
		[DontPack] public Table<SniperSway> sniperSway;
		[DontPack] public Table<SpawnPoint> spawnPoint;
		[DontPack] public Table<SpawnZombie> spawnZombie;
		[DontPack] public Table<SpawnZone> spawnZone;
		[DontPack] public Table<SpreadState> spreadState;
		/// <summary>
		/// This table and startDeferredReloading both hold InputAction rows. Only the table a row
		/// sits in tells the two kinds apart, so code must pick the right table by field.
		/// </summary>
		public Table<InputAction> startDeferredAiming;
		public Table<InputAction> startDeferredReloading;
		[DontPack] public Table<Target> target;
		public Table<Transformation> transformation;
		[DontPack] public Table<UseConsumables> useConsumables;
		[DontPack] public Table<ViewKickState> viewKickState;
		public Table<Weapon> weapon;
		public Table<WeaponAmmo> weaponAmmo;
		public Table<WeaponHitEffect> weaponHitEffect;
		public Table<WeaponMod> weaponMod;
		public Table<WeaponShotEffect> weaponShotEffect;
		public Table<WeaponTrigger> weaponTrigger;
		public Table<Zombie> zombie;
		[DontPack] public Table<ZombieCommanderDesc> zombieCommanderDesc;
		/// <summary>
		/// Ordered by the field name zombieCommanderState, after zombieCommanderDesc, even though
		/// its type is spelled ZombieComanderState.
		/// </summary>
		[DontPack] public Table<ZombieComanderState> zombieCommanderState;
		[DontPack] public Table<ZombieDesc> zombieDesc;
		[DontPack] public Table<ZombieSpawnPoint> zombieSpawnPoint;
	}
}
