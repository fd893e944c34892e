using System;
using ES.Constraints;

namespace Common
{
	/// <summary>
	/// The cards that change a character's parameters. Packed tables are in alphabetical order,
	/// which is their packing index; mega cards (forged per weapon possession) use the same set.
	/// </summary>
	public class CardTables : ES.TableSet<CardTables>
	{
		public ES.Table<BaseCharacterSheetName> baseCharacterSheetName;
		public ES.Table<CharacterSheetParams> baseCharacterSheetParams;
		public ES.Table<Card> card;
		public ES.Table<CardAimState> cardAimState;
		public ES.Table<CardBodyState> cardBodyState;
		public ES.Table<CardMoveState> cardMoveState;
		public ES.Table<CardWeaponLevel> cardWeaponLevel;
		public ES.Table<CharSheetParamName> charSheetParamName;
		public ES.Table<CharSheetParamOperator> charSheetParamOperator;
		public ES.Table<ModifierValue> modifierValue;

		[DontPack]
		public ES.Table<MegaCardPiece> megaCardPiece;
		[ES.Range(1, ulong.MaxValue)]
		public ES.EIDRange megaCardEntity;
	}

	/// <summary>
	/// A character's parameters; a card's modifiers add to or multiply a field named by
	/// CharSheetParamName. The last ten are worked out in the match and not packed.
	/// </summary>
	public struct CharacterSheetParams : ES.IComponent
	{
		public float health, armour, avatarHeight, avatarHeightChangeSpeed, seeEnemyTraps, seeAllyTraps;
		public float seeMarkedEnemyThroughTheWalls, markEnemyTime, speedLimitForward;
		public float speedLimitBackward, speedLimitSide, speedLimitForwardAim, speedLimitBackwardAim;
		public float speedLimitSideAim, maxAirSpeed, landingFrictionMultiplier, shockFrictionMultiplier;
		public float shockDecayTime, enableToShootChangeSpeed, aimingSpeed, defaultWorldCameraFov;
		public float aimWorldCameraFov, weaponAmmoInClip, weaponAmmoInInventory, weaponReloadDuration;
		public float weaponReloadFullDuration, weaponReloadBeginDuration, weaponReloadEndDuration;
		public float weaponReloadCancelDuration, weaponReloadActualPercent, weaponShowDuration;
		public float weaponHideDuration, weaponMinDistance, weaponMaxDistance;
		public float weaponDamageOnMinDistance, weaponDamageOnMaxDistance, weaponDamageHead;
		public float weaponDamageBody, weaponDamageArm, weaponDamageLeg, weaponArmourPenetration;
		public float weaponFireBurstLength, weaponFireBurstInterval, weaponFireRate, bulletsPerShot;
		public float viewKickReducedKickBullets, viewKickReducedKickPercent, viewKickVMinX;
		public float viewKickVMaxX, viewKickVMinY, viewKickVMaxY, viewKickCenterAccMagnitude;
		public float viewKickPitchLimit, viewKickYawLimit, flinchAmountPerDamageUnit, flinchSpeed;
		public float flinchLimit, gunKickReducedKickBullets, gunKickReducedKickPercent, gunKickVMinX;
		public float gunKickVMaxX, gunKickVMinY, gunKickVMaxY, gunKickCenterAccMagnitude;
		public float gunKickSpeedMax, gunKickSpeedDecay, gunKickStaticDecay, gunKickLimitX;
		public float gunKickLimitY, gunKickDeadZone, gunKickVelocityDeadZone, spreadMoveAddRate;
		public float spreadDecayRate, spreadFireAdd, spreadADS, spreadMin, spreadMax;
		public float maxEnemyVisibleDistanceOnMap, sniper, reloadOneByOne, regenerationCooldown;
		public float regenerationThreshold, regenerationAmount, regenerationTickTime;
		public float fallDamageSpeedMinimum, fallDamageSpeedMedium, fallDamageSpeedMaximum;
		public float fallDamageMinimum, fallDamageMedium, fallDamageMaximum, jumpCDRegainSpeed;
		public float jumpCDMinToJump, mineMinDamage, mineMaxDamage, mineMinDamageDistance;
		public float mineMaxDamageDistance, mineCount, mineExplosionDelay, grenadeMinDamage;
		public float grenadeMaxDamage, grenadeMinDamageDistance, grenadeMaxDamageDistance, grenadeCount;
		public float beaconDetectionRange, beaconCount, knifeRange, knifeRadius, knifeDamagePercent;
		public float knifeDamageMin, knifeDuration, pickupAmmo, pickupHealth;

		[DontPack]
		public float endurance, enduranceDepletionHoldBreath, enduranceDepletionRun, enduranceRegen;
		[DontPack]
		public float enduranceRequiredToHoldBreath, enduranceRequiredToRun;
		[DontPack]
		public float sniperSwayAmplitudeMultiplier, sniperSwayIncreaseSpeed, sniperSwayStabilizationSpeed;
		[DontPack]
		public bool shock;
	}

	public struct Card : ES.IComponent
	{
		[Size(256)]
		public string name;
	}

	/// <summary>The card applied while a character is in this aim state.</summary>
	public struct CardAimState : ES.IComponent
	{
		[Size(1)]
		public CharacterState.Aim state;
	}

	public struct CardBodyState : ES.IComponent
	{
		[Size(1)]
		public CharacterState.Body state;
	}

	public struct CardMoveState : ES.IComponent
	{
		[Size(2)]
		public CharacterState.Move state;
	}

	/// <summary>A weapon's upgrade card for one upgrade level.</summary>
	public struct CardWeaponLevel : ES.IComponent
	{
		[Refer("items", "weapon")]
		public UInt64 weapon;

		public int level;
	}

	/// <summary>The name of a CharacterSheetParams field.</summary>
	public struct CharSheetParamName : ES.IComponent
	{
		[Size(256)]
		public string name;
	}

	public enum CharSheetParamModifierOperator
	{
		Add,
		Multiply,
	}

	/// <summary>Keyed by charSheetParamName id: how that parameter's modifier values apply.</summary>
	public struct CharSheetParamOperator : ES.IComponent
	{
		[Size(1)]
		public CharSheetParamModifierOperator oper;
	}

	/// <summary>A card's modifier of one parameter.</summary>
	public struct ModifierValue : ES.IComponent
	{
		[Refer("card")]
		public UInt64 card;

		[Refer("charSheetParamName")]
		public UInt64 charSheetParamName;

		public float value;
	}

	/// <summary>A card (weapon item, upgrade card or mod) that a mega card is forged from.</summary>
	public struct MegaCardPiece : ES.IComponent
	{
		[Refer("card")]
		public UInt64 megaCard;

		public UInt64 pieceCard;
	}

	public enum CardCategory
	{
		Primary,
	}
}
