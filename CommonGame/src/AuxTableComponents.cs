using BEPUutilities;
using Common.Game.Physics;
using ES;

namespace Common.Game
{
	// Components of DebugTables, WayPointTables, NavAgentTables and MegaCardForgeTables.

	/// <summary>A hit box that a shot struck (debug view).</summary>
	public struct HitBox : IComponent
	{
		[Size(64)] public ulong hitBoxDesc;
		[DontPack] public int observeTime;
		[Size(32)] public int time;
		[Size(64)] public ulong victim;
	}

	/// <summary>A shot traced by the server (debug view).</summary>
	public struct ShotRay : IComponent
	{
		[Size(3)] public HitBoxType clientHitBoxType;
		[Size(64)] public ulong clientHitMannequin;
		public Vector3 origin;
		public Vector3 target;
		[Size(32)] public int time;
	}

	public struct WayPoint : IComponent { }

	public struct NavAgent : IComponent
	{
		public Vector3 destination;
		public float maxSpeed;
		public Vector3 position;
	}

	/// <summary>Sum or product of one character sheet parameter over a mega card's pieces.</summary>
	public struct MegaCardParameter : IComponent { public float value; }
}
