using BEPUutilities;
using Common.Game.Physics;
using ES;

namespace Common.Game
{
	// Components of InputActionTables. An action is an actionEntity id with an InputAction row
	// (GameStateComponents.cs) naming the character, plus one row of its kind; mines, beacons and
	// grenades take gameEntity ids instead.

	public struct CancelReloadingWeapon : IComponent { }
	public struct ChangeAimState : IComponent { public CharacterState.Aim state; }
	public struct ChangeBodyState : IComponent { public CharacterState.Body state; }
	public struct ChangeMoveState : IComponent { public CharacterState.Move state; }
	public struct KnifeAction : IComponent { }

	public struct MoveAction : IComponent
	{
		public HitBoxType hitBoxType;
		public bool jump;
		public ulong mannequinAtGunPoint;
		public float pitch;
		public Vector2 wishDirection;
		public float yaw;
	}

	public struct PlaceBeacon : IComponent
	{
		public float detectionRangeSq;
		public ulong owner;
		public Vector3 position;
	}

	public struct PlaceMine : IComponent
	{
		public int activationTime;
		public float detectionRangeSq;
		public int explosionDelay;
		public ulong item;
		public float maxDamage;
		public float maxDamageDistance;
		public float minDamage;
		public float minDamageDistance;
		public ulong owner;
		public Vector3 position;
	}

	/// <summary>Keyed by the avatar that pressed the QTE button.</summary>
	public struct QteAction : IComponent { }
	public struct ShotAction : IComponent { }
	public struct StartChangingWeapon : IComponent { }
	public struct StartReloadingWeapon : IComponent { }
	public struct Suicide : IComponent { public ulong suicider; }
	public struct TakeDropAction : IComponent { }

	public struct ThrowGrenade : IComponent
	{
		/// <summary>Fuse in seconds from the throw input.</summary>
		public float explosionTime;
		public ulong itemId;
		public ulong owner;
	}
}

namespace Common.Game.Input
{
	// The buttons of one command, packed in Commands.ButtonBits (19) bits.
	[System.Flags]
	public enum Buttons : uint
	{
		Zero = 0,
		Forward = 1 << 0, Backward = 1 << 1, Left = 1 << 2, Right = 1 << 3,
		Crouch = 1 << 4, Run = 1 << 5, Jump = 1 << 6, Aim = 1 << 7, Reload = 1 << 8,
		ChangeWeapon = 1 << 9, Consume0 = 1 << 10, Consume1 = 1 << 11, Knife = 1 << 12,
		Pickup = 1 << 13, Shoot = 1 << 14, HoldBreath = 1 << 15, Qte = 1 << 16,
		Suicide = 1 << 17, Respawn = 1 << 18,
		// The client's names: the QTE button and the respawn request.
		Secondary = Qte, RESPAWN = Respawn,
	}
}
