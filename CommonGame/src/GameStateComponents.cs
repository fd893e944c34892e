// Components of GameStateTables. Packed fields are declared in alphabetical order, which is the
// column order of the generated patch code; [Size] gives the width it writes (bits, sign, exponent).
namespace Common
{
	using ES;

	// Several enum names share a value: the client and the older code call the same state by
	// other names. Body, Move and Aim index the state card arrays, so they stay below 2, 3 and 2.
	public struct CharacterState : IComponent
	{
		/// <summary>
		/// Crouch = 1 is the largest Body value and every other name is an alias of 0, so body fits
		/// its 1-bit column.
		/// </summary>
		public enum Body { Normal = 0, Stand = Normal, NotSet = Normal, Humanoid_with_baked_animation = Normal, Crouch = 1, Humanoid_with_baked_animation_crouch = Crouch }
		/// <summary>
		/// Run = 2 is the largest Move value, which the 2-bit move column holds with code 3 unused.
		/// </summary>
		public enum Move { Idle = 0, None = Idle, NotSet = Idle, Walk = 1, Forward = Walk, Run = 2, Sprint = Run }
		/// <summary>
		/// Every Aim name is 0 or 1, matching the 1-bit aim column; a value of 2 would not fit.
		/// </summary>
		public enum Aim { Idle = 0, Not = Idle, None = Idle, NotSet = Idle, Passive = Idle, Aim = 1, ADS = Aim, Aiming = Aim, Up = Aim }
		/// <summary>
		/// Regain = 3 is the top Breath value and uses all four codes of the 2-bit breath column.
		/// </summary>
		public enum Breath { NotSet = 0, Hold = 1, Exhaust = 2, Exhausted = Exhaust, Regain = 3 }
		/// <summary>
		/// Landing = 2 is the top Ground value, leaving code 3 of the 2-bit column free.
		/// </summary>
		public enum Ground { Land = 0, Ground = Land, Running = Land, NotSet = Land, InAir = 1, Air = InAir, Jumping = InAir, Landing = 2, Falling = Landing }
		/// <summary>
		/// Fall = 2 is the top AirReason value stored in the 2-bit whyInAir column.
		/// </summary>
		public enum AirReason { None = 0, NotSet = None, Jump = 1, Fall = 2 }

		/// <summary>
		/// Columns follow field-name order, so whyInAir packs last even though its enum is
		/// AirReason. Renaming or adding a field can move the columns after it.
		/// </summary>
		[Size(1)] public Aim aim;
		[Size(1)] public Body body;
		[Size(2)] public Breath breath;
		[Size(2)] public Ground ground;
		[Size(2)] public Move move;
		[Size(2)] public AirReason whyInAir;
		/// <summary>
		/// Both triggers are [DontPack], so they sit outside the packed columns and the
		/// alphabetical rule.
		/// </summary>
		[DontPack] public bool holdBreathTrigger;
		[DontPack] public bool runTrigger;
	}
}

namespace Common.Game
{
	using BEPUutilities;
	using Common.Game.Physics;
	using ES;
	using ES.Constraints;

	/// <summary>
	/// The false sign flag makes normalizedTime an unsigned column, so a negative value has no
	/// encoding.
	/// </summary>
	public struct Aiming : IComponent { [Size(9, false, 7)] public float normalizedTime; }

	public struct AllowRespawn : IComponent
	{
		/// <summary>
		/// RespawnCommands accepts a requested avatar once afterTime &lt;= the query's time.
		/// AutoRespawnAvatars picks the avatar without a request once autoRespawnTime &lt;= that
		/// time. Both are 24-bit columns, giving 16,777,216 codes.
		/// </summary>
		[Size(24)] public int afterTime;
		[Size(24)] public int autoRespawnTime;
		public bool isNpc;
	}

	public struct Attack : IComponent
	{
		public ulong attacker;
		public ulong attackerClient;
		public int time;
		public ulong victim;
	}

	public struct Avatar : IComponent
	{
		[Refer("client")] public ulong client;
		[Size(24)] public int spawnTime;
		/// <summary>
		/// RespawnAvatars compares this team with SpawnZone.team, so an avatar only respawns in a
		/// zone whose team value is equal.
		/// </summary>
		[Size(64)] public ulong team;
	}

	public struct AvatarLoadout : IComponent { [Refer("users", "loadout")] public ulong loadout; }

	public struct BarrelDirection : IComponent
	{
		public Vector3 gunDirection;
		public float gunHeight;
		public Vector3 gunPosition;
		public HitBoxType hitBoxType;
		public ulong mannequinAtGunPoint;
		public int observeTime;
		public Vector3 prevGunDirection;
		public Vector3 prevGunPosition;
	}

	public struct Beacon : IComponent
	{
		[Refer("avatar")] public ulong owner;
		[DontPack] public float detectionRangeSq;
	}

	public struct BeaconBag : IComponent { [Size(32)] public int amount; }
	public struct Body : IComponent { public ulong rigidBody; }
	/// <summary>
	/// The true sign flag lets each velocity component be negative on the wire.
	/// </summary>
	public struct BodyVelocity : IComponent { [Size(6, true, 4)] public Vector3 linearVelocity; }

	public struct CardToUse : IComponent
	{
		[Size(64)] public ulong card;
		[Refer("characterSheet")] public ulong characterSheet;
	}

	public struct ChangingWeapon : IComponent
	{
		/// <summary>
		/// Hide = 2 is the top State value and every other name aliases 0..2, which the 2-bit state
		/// column holds.
		/// </summary>
		public enum State { Inactive = 0, Ready = Inactive, Idle = Inactive, Finished = Inactive, Show = 1, Showing = Show, Hide = 2, Hiding = Hide }
		[Size(24)] public int endTime;
		[Size(2)] public State state;
	}

	/// <summary>
	/// Character carries no data, so only whether an id has a row in its table can matter.
	/// </summary>
	public struct Character : IComponent { }

	public struct CharacterController : IComponent
	{
		public bool canStand;
		public float fallSpeed;
		public bool fixedSpeed;
		public bool freeze;
		public bool isOnGround;
		public bool jump;
		public float landingFrictionMutiplier;
		public Quaternion lookRotation;
		public float maxAirSpeed;
		public bool npc;
		public Vector3 position;
		public float shockSpeedDamping;
		public float speedLimitBackward;
		public float speedLimitForward;
		public float speedLimitSide;
		public float stepOffset;
		public float stopSpeed;
		public Vector3 velocity;
		public Vector2 wishDirection;
		/// <summary>
		/// UpdateShock rewrites isShocked on every run, clearing it for all controllers and setting
		/// it for avatars with a DamageShock row, so it is kept out of the packed columns.
		/// </summary>
		[DontPack] public bool isShocked;
	}

	/// <summary>Points at the physics CharacterControllerDesc row (PhyDescTables.characterController).</summary>
	public struct CharacterControllerDesc : IComponent { [Size(64)] public ulong controller; }
	public struct CharacterSheet : IComponent { [Size(64)] public ulong baseCharacterSheet; }

	public struct CharacterStateCards : IComponent
	{
		[Refer("cardsToUse")] public ulong aimCardInUse;
		[Refer("cardsToUse")] public ulong bodyCardInUse;
		[Refer("cardsToUse")] public ulong moveCardInUse;
	}

	public struct Client : IComponent
	{
		/// <summary>
		/// Client.team holds 0..7 in 3 bits, while Avatar.team uses 64. A team id above 7 fits the
		/// avatar column but not this one.
		/// </summary>
		[Size(3)] public ulong team;
		[Size(64)] public ulong user;
		/// <summary>Bit of this client within its team's mask.</summary>
		[DontPack] public int mask;
	}

	public struct CommonKillCount : IComponent { public int kills; }
	public struct ConnectionRating : IComponent { [Size(6, false, 64)] public float lerpTime; }
	public struct Consume : IComponent { }

	public struct Corpse : IComponent
	{
		[Size(24)] public int destroyTime;
		/// <summary>
		/// The 3-bit column holds every DamageType value, up to TimeoutNotQualifiedQte = 7; a value
		/// of 8 or more would not fit.
		/// </summary>
		[Size(3)] public Damage.DamageType dmgType;
	}

	public struct CreateAvatar : IComponent
	{
		public ulong avatarID;
		public bool isNpc;
		public Vector3 position;
		public Quaternion rotation;
		public ulong team;
	}

	public struct CurrentWeapon : IComponent { [Refer("weapon")] public ulong weapon; }

	public struct CurrentWeaponCard : IComponent
	{
		[Refer("weapon")] public ulong weapon;
		[Refer("cardsToUse")] public ulong weaponCardInUse;
		[Refer("cardsToUse")] public ulong weaponStateCardInUse;
	}

	public struct Damage : IComponent
	{
		// 3 bits on the wire. Bullet..Suicide are handled apart by the damage system; the rest
		// take healthAmount as it is.
		public enum DamageType { Bullet = 0, Shot = Bullet, Gun = Bullet, Weapon = Bullet, Normal = Bullet, Explosion = 1, Knife = 2, Suicide = 3, GroundHit = 4, LethalSpeed = GroundHit, Melee = 5, Slash = Melee, Fire = 6, TimeoutNotQualifiedQte = 7 }
		public int absoluteDamage;
		public float armourPenetration;
		public ulong attackerAvatar;
		public ulong attackerClient;
		/// <summary>
		/// Unlike the 3-bit copies in Corpse, DeathLog and WeaponHitEffect, this dmgType carries no
		/// [Size].
		/// </summary>
		public DamageType dmgType;
		public int healthAmount;
		public HitBoxType hitBoxType;
		public ulong itemId;
		public float relativeDamage;
		public ulong victimAvatar;
	}

	public struct DamageMarker : IComponent
	{
		[Refer("avatar")] public ulong avatar;
		[Size(24)] public int createdTime;
		[Size(10, true, 5)] public Vector3 damagePosition;
	}

	public struct DamageShock : IComponent
	{
		public float amount;
		/// <summary>
		/// Both shock processors join on this avatar id. They read neither startTime nor endTime,
		/// so the row's presence alone drives the shock flags.
		/// </summary>
		public ulong avatar;
		public int endTime;
		public int startTime;
	}

	public struct Death : IComponent
	{
		public Damage.DamageType dmgType;
		public bool isHeadShot;
		public ulong itemId;
		public ulong killerAvatar;
		public ulong killerClient;
		public ulong victim;
	}

	public struct DeathLog : IComponent
	{
		[Size(24)] public int createdTime;
		[Size(3)] public Damage.DamageType dmgType;
		public bool isHeadShot;
		/// <summary>
		/// Every id in DeathLog packs at the full 64 bits, so no id loses high bits on the wire.
		/// </summary>
		[Size(64)] public ulong killerAvatarId;
		[Size(64)] public ulong killerClientId;
		[Size(64)] public ulong killerUserId;
		[Size(64)] public ulong victimAvatarId;
		[Size(64)] public ulong victimClientId;
		[Size(64)] public ulong victimUserId;
		[Size(64)] public ulong weaponItemId;
	}

	public struct DestroyAvatar : IComponent { }

	public struct Detected : IComponent
	{
		[DontPack] public ulong beacon;
		/// <summary>The enemy avatar the beacon sees.</summary>
		[Refer("avatar")] public ulong naked;
		/// <summary>The avatar that owns the beacon.</summary>
		[Refer("avatar")] public ulong pry;
	}

	public struct Drop : IComponent
	{
		public enum DropType { Health = 0, Ammo = 1 }
		/// <summary>
		/// dissapearTime is [DontPack], so it stays outside the packed columns.
		/// </summary>
		[DontPack] public int dissapearTime;
		[Size(64)] public ulong owner;
		[Size(64)] public ulong team;
		/// <summary>
		/// Health = 0 and Ammo = 1 exactly fill the 1-bit type column.
		/// </summary>
		[Size(1)] public DropType type;
	}

	public struct Endurance : IComponent { public float endurance; }
	public struct EquipAvatarLoadout : IComponent { public ulong avatar; }

	public struct EquippedItem : IComponent
	{
		[Refer("avatar")] public ulong avatar;
		[Refer("items", "item")] public ulong item;
		[Size(9)] public EquipmentSlot slot;
	}

	public struct EquippedPossesion : IComponent { [Refer("users", "possession")] public ulong possession; }

	public struct ExplosionEffect : IComponent
	{
		[Size(24)] public int expireTime;
		public Vector3 position;
	}

	public struct Flinch : IComponent
	{
		[DontPack] public float damage;
		[DontPack] public Vector3 direction;
		[Size(24)] public int time;
		[DontPack] public ulong victim;
	}

	/// <summary>Keyed by possession: the weapon whose mega card is to be forged.</summary>
	public struct ForgeMegaCardWeapon : IComponent
	{
		public ulong item;
		public int level;
		public ulong weapon;
	}

	public struct GameTime : IComponent { public int time; }

	public struct Grenade : IComponent
	{
		[DontPack] public int explosionTime;
		[Size(64)] public ulong itemId;
		[DontPack] public float maxDamage;
		[DontPack] public float maxDamageDistance;
		[DontPack] public float minDamage;
		[DontPack] public float minDamageDistance;
		[Size(64)] public ulong owner;
		[Size(64)] public ulong ownerClient;
	}

	public struct GrenadeBag : IComponent { [Size(32)] public int amount; }

	public struct GrenadeState : IComponent
	{
		/// <summary>
		/// CoolingDown = 2 is the top State value, within the 2-bit state column.
		/// </summary>
		public enum State { ReadyToThrow = 0, Idle = ReadyToThrow, Swing = 1, Throwing = Swing, CoolingDown = 2 }
		[Size(24)] public int countDownTime;
		[Size(24)] public int explosionTime;
		[Size(64)] public ulong itemId;
		[Size(2)] public State state;
	}

	public struct GunKickState : IComponent
	{
		public int bullets;
		public Vector2 gunKickPos;
		public Vector2 gunKickV;
		public Quaternion rotation;
	}

	public struct Hands : IComponent
	{
		/// <summary>
		/// WeaponOff = 2 is the top State value, within the 2-bit state column.
		/// </summary>
		public enum State { ShowWeapon = 0, WeaponIdle = 1, WeaponOff = 2 }
		[Size(24)] public int endTime;
		[Size(2)] public State state;
	}

	public struct Health : IComponent
	{
		/// <summary>
		/// ap and maxAp share one format and hp and maxHp another, so each value encodes like its
		/// maximum. All four are unsigned.
		/// </summary>
		[Size(11, false, 4)] public int ap;
		[Size(12, false, 1)] public int hp;
		[Size(24)] public int lastDamageTime;
		[Size(11, false, 4)] public int maxAp;
		[Size(12, false, 1)] public int maxHp;
	}

	public struct HitIndicator : IComponent
	{
		[Size(24)] public int createdTime;
		public bool muted;
		[DontPack] public ulong shooter;
	}

	/// <summary>Also the row of GameStateTables.startDeferredAiming/startDeferredReloading.</summary>
	public struct InputAction : IComponent
	{
		[Size(64)] public ulong character;
		[DontPack] public int observeTime;
	}

	public struct JumpCooldown : IComponent { [Size(24, false, 24)] public float power; }
	public struct Kick : IComponent { }
	public struct KickMessage : IComponent { [Size(32)] public int time; }

	public struct KilledEnemy : IComponent
	{
		public int endTime;
		public int enemyMask;
		public ulong enemyTeam;
		public ulong killerClient;
	}

	public struct KnifeState : IComponent
	{
		/// <summary>
		/// Active = 1 is the top State value, matching the 1-bit state column; Throwing is an alias
		/// of it.
		/// </summary>
		public enum State { Disable = 0, Active = 1, Throwing = Active }
		[Size(24)] public int hitTime;
		[Size(1)] public State state;
	}

	public struct LastHeadShotTime : IComponent { public int time; }
	public struct LastKiller : IComponent { public ulong killer; }

	public struct Locator : IComponent
	{
		public enum Mode { Scan }
		public ulong desc;
		public Mode mode;
	}

	public struct LocatorDesc : IComponent
	{
		public float followInterval;
		public float followRange;
		public float scanInterval;
		public float scanRange;
		public float visibleAngle;
		public float visibleHeightDiff;
		public float visibleRange;
	}

	public struct Look : IComponent
	{
		/// <summary>
		/// pitch is signed but yaw is unsigned, so yaw has no encoding for negative angles.
		/// </summary>
		[Size(6, true, 5)] public float pitch;
		[Size(6, false, 5)] public float yaw;
		/// <summary>Rebuilt from pitch and yaw after unpacking.</summary>
		[DontPack] public Quaternion dir;
	}

	public struct Mannequin : IComponent { [Size(64, false, 34)] public ulong mannequinDesc; }
	public struct Marker : IComponent { public int endTime; }

	// The generated code packs an avatar reference, then a signed float. Columns go in field-name
	// order, so the float the code calls detectionRangeSq is kept in rangeSq (after owner).
	public struct Mine : IComponent
	{
		[Refer("avatar")] public ulong owner;
		[Size(7, true, 4)] public float rangeSq;
		/// <summary>
		/// The property has no storage of its own. Reads and writes through detectionRangeSq change
		/// the packed rangeSq column.
		/// </summary>
		public float detectionRangeSq { get { return rangeSq; } set { rangeSq = value; } }
		/// <summary>
		/// Every field from here on is [DontPack]; of Mine's fields only owner and rangeSq are
		/// packed.
		/// </summary>
		[DontPack] public int activationTime;
		[DontPack] public int explosionDelay;
		[DontPack] public int explosionTime;
		[DontPack] public ulong item;
		[DontPack] public float maxDamage;
		[DontPack] public float maxDamageDistance;
		[DontPack] public float minDamage;
		[DontPack] public float minDamageDistance;
	}

	public struct MineBag : IComponent { [Size(32)] public int amount; }

	public struct MovementController : IComponent
	{
		public ulong desc;
		public Quaternion rotationFrom;
		public Quaternion rotationTo;
		public bool suspend;
	}

	public struct MovementControllerDesc : IComponent
	{
		public float bigAngle;
		public float rotationalSpeed;
	}

	public struct PossessionDeterioration : IComponent { public float deterioration; }

	/// <summary>
	/// QteStage defines only None = 0.
	/// </summary>
	public enum QteStage { None }

	public struct Qte : IComponent
	{
		public ulong desc;
		public QteStage stage;
	}

	public struct QteDesc : IComponent
	{
		public float attackAngle;
		public float attackHeightDiff;
		public float attackRange;
		public float qteDistance;
		public float qteTime;
	}

	public struct QteFight : IComponent
	{
		[Size(64)] public ulong attacker;
		public Vector3 attackerPos;
		[Size(24)] public int endTime;
		/// <summary>Fifth packed column; its name is not known and no code reads it.</summary>
		[Size(24)] public int startTime;
		public Vector3 victimPos;
	}

	public struct QteFightAvailability : IComponent { public int availableTime; }

	public struct QteResult : IComponent
	{
		public Vector3 attackerPos;
		[Size(24)] public int endTime;
	}

	public struct QueryVisible : IComponent { }

	public struct Regeneration : IComponent
	{
		public int nextTick;
		public bool paused;
	}

	public struct Reloading : IComponent
	{
		// Ordered: the client treats every state below Default (Ingame) as not reloading.
		public enum State { Inactive = 0, None = Inactive, Idle = Inactive, Canceled = 1, Default = 2, Ingame = Default, Full = 3, ReloadFull = Full, Begin = 4, ReloadBegin = Begin, Cycle = 5, ReloadOneByOne = Cycle, End = 6, ReloadEnd = End }
		[Size(24)] public int countTime;
		/// <summary>
		/// cycle packs into 4 bits, so it holds 0..15.
		/// </summary>
		[Size(4)] public int cycle;
		[Size(24)] public int endTime;
		[DontPack] public int remainTicks;
		/// <summary>
		/// End = 6 is the top State value, within the 3 bits that hold 0..7.
		/// </summary>
		[Size(3)] public State state;
	}

	/// <summary>
	/// An avatarID of 0 makes RespawnAvatars drop the request right after deleting it.
	/// </summary>
	public struct RespawnAvatar : IComponent { public ulong avatarID; }
	public struct ResponseVisible : IComponent { }

	/// <summary>Xoroshiro128+ state (RandomXoroshiro).</summary>
	public struct RNGState : IComponent
	{
		public ulong s0;
		public ulong s1;
	}

	public struct ShootCooldown : IComponent { public float value; }

	public struct Shot : IComponent
	{
		public float armMultiplier;
		public float armorPenetration;
		public float bodyMultiplier;
		public int damageOnMaxDistance;
		public int damageOnMinDistance;
		public Damage.DamageType damageType;
		public Vector3 direction;
		public float headMultiplier;
		public HitBoxType hitBoxType;
		public ulong itemId;
		public float legMultiplier;
		/// <summary>Aimed-at mannequin: 0 none, 1 test every mannequin.</summary>
		public ulong mannequinAtGunPoint;
		public float maxDistance;
		public float minDistance;
		public Vector3 origin;
		public float percent;
		public float radius;
		public ulong shooter;
		public int tick;
	}

	public struct SniperSway : IComponent
	{
		public float amplitudeCoefficient;
		public float enduranceBeforeRegaining;
	}

	public struct SpawnPoint : IComponent
	{
		public bool occupied;
		public Vector3 point;
		public Vector3 position;
		public Quaternion rotation;
		/// <summary>
		/// RespawnAvatars joins each spawn point to its zone by this id. It then copies point into
		/// the avatar's position and rotation into its rotation.
		/// </summary>
		public ulong spawnZone;
	}

	public struct SpawnZombie : IComponent
	{
		public ulong desc;
		public Vector3 direction;
		public ulong locatorDesc;
		public ulong movDesc;
		public Vector3 position;
		public ulong qteDesc;
		public ZombieSpawnPoint.SpawnType spawnType;
	}

	public struct SpawnZone : IComponent
	{
		/// <summary>
		/// RespawnAvatars picks a zone only by the inclusive box test on pointX1..pointZ2 plus
		/// team; the zone's point, position and radius play no part in it.
		/// </summary>
		public int captureTime;
		public int deathTime;
		public bool occupied;
		public Vector3 point;
		/// <summary>Box of the zone: X1..X2, Y1..Y2, Z1..Z2 (inclusive).</summary>
		public float pointX1, pointX2, pointY1, pointY2, pointZ1, pointZ2;
		public Vector3 position;
		public float radius;
		public ulong team;
	}

	public struct SpreadState : IComponent
	{
		public float currentSpread;
		public bool isAds;
		public Quaternion rotation;
		public float targetSpread;
	}

	public struct Target : IComponent { }

	public struct Transformation : IComponent
	{
		/// <summary>
		/// A signed column, so position components may be negative on the wire.
		/// </summary>
		[Size(10, true, 6)] public Vector3 position;
		/// <summary>Rebuilt from rotationAngle after unpacking.</summary>
		[DontPack] public Quaternion rotation;
		/// <summary>
		/// rotationAngle is unsigned, and the [DontPack] rotation above is rebuilt from it, so only
		/// this angle crosses the wire.
		/// </summary>
		[Size(8, false, 5)] public float rotationAngle;
	}

	public struct UseConsumables : IComponent { }

	public struct ViewKickState : IComponent
	{
		public int bullets;
		public bool isFirstShot;
		public Vector2 newViewKickV;
		public Vector2 prevViewKickPos;
		public Quaternion rotation;
		public Vector2 viewKickCenterAcc;
		public Vector2 viewKickPos;
		public float viewKickRollPos;
		public float viewKickRollV;
		public Vector2 viewKickV;
	}

	public struct Weapon : IComponent
	{
		public bool isBurst;
		public bool isContinuous;
		public float nextShotMoment;
		/// <summary>
		/// 7 bits hold 0..127 for the shot number within a burst.
		/// </summary>
		[Size(7)] public uint nextShotNumberInFireBurst;
		[Refer("avatar")] public ulong owner;
		[Size(24)] public int timeOfNextBurst;
	}

	public struct WeaponAmmo : IComponent
	{
		/// <summary>
		/// Both ammo counts use 10 bits, holding 0..1023.
		/// </summary>
		[Size(10)] public uint ammoInClip;
		[Size(10)] public uint ammoInInventory;
		/// <summary>Ammo left as time, shown for continuous weapons.</summary>
		public float ammoTime;
	}

	public struct WeaponHitEffect : IComponent
	{
		public Vector3 direction;
		/// <summary>
		/// The 3-bit column covers DamageType values 0..7.
		/// </summary>
		[Size(3, false, 0)] public Damage.DamageType hitType;
		[DontPack] public Vector3 origin;
		[Refer("avatar")] public ulong shooter;
		[Size(24)] public int shotTime;
	}

	public struct WeaponMod : IComponent
	{
		[Refer("items", "weaponModifier")] public ulong mod;
		[Refer("weapon")] public ulong weapon;
	}

	public struct WeaponShotEffect : IComponent
	{
		[DontPack] public ulong shooter;
		[Size(24)] public int shotTime;
	}

	public struct WeaponTrigger : IComponent
	{
		public bool prevTriggerState;
		public bool triggerState;
	}

	public struct Zombie : IComponent
	{
		/// <summary>
		/// Death = 8 is the top State value; the 4-bit state column holds 0..15.
		/// </summary>
		public enum State { ReadyForSpawn = 0, Spawn = ReadyForSpawn, Walk = 1, WalksAround = 2, Move = WalksAround, TurnLeft = 3, TurnRight = 4, Qte = 5, QteFight = Qte, WinQteStarted = 6, WoundedQteStarted = 7, Death = 8 }
		[Size(64)] public ulong desc;
		/// <summary>
		/// SpawnType defines only Fall = 0, so the 1-bit column has a spare code.
		/// </summary>
		[Size(1)] public ZombieSpawnPoint.SpawnType spawnType;
		[Size(4)] public State state;
		[Size(24)] public int time;
	}

	public struct ZombieComanderState : IComponent { public int spawnTime; }

	public struct ZombieCommanderDesc : IComponent
	{
		public int maxZombieAmount;
		public float minSpawTimeout;
	}

	public struct ZombieDesc : IComponent
	{
		public float chargeSpeed;
		public float eatTime;
		public float height;
		public float idleTime;
		public float maxFollowPath;
		public int maxHp;
		public float spawnTime;
		public float walkSpeed;
		public float waypointRadius;
	}

	public struct ZombieSpawnPoint : IComponent
	{
		/// <summary>
		/// Fall = 0 is the only SpawnType, shared by the Zombie and SpawnZombie fields.
		/// </summary>
		public enum SpawnType { Fall }
		public bool occupied;
		public Vector3 position;
		public Quaternion rotation;
		public SpawnType type;
	}
}
