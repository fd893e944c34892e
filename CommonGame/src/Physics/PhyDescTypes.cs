using ES;
using BEPUutilities;

namespace Common.Game.Physics
{
	/// <summary>
	/// Kind of a scene physics descriptor; stored as its int value in scene physics files.
	/// </summary>
	public enum BepuEntityType
	{
		Box = 0,
		Sphere = 1,
		Capsule = 2,
		Mesh = 3,
		Terrain = 4,
	}

	public enum MannequinType
	{
		Box = 0,
		HumanoidStand = 1,
		HumanoidCrouch = 2,
		Human = 3,
	}

	/// <summary>
	/// Body part a shot hits; packed in 2 bits.
	/// </summary>
	public enum HitBoxType
	{
		Arm = 0,
		Body = 1,
		Head = 2,
		Leg = 3,
	}

	public struct RigidBody : IComponent
	{
		public float mass;
		public float angularDamping;
		public float linearDamping;
		public ulong shape;
	}

	public struct Material : IComponent
	{
		public float staticFriction;
		public float dynamicFriction;
		public float bounciness;
	}

	/// <summary>
	/// Names a body for lookups, e.g. "walls" or "grenade".
	/// </summary>
	public struct Label : IComponent
	{
		public string text;
	}

	/// <summary>
	/// Base row of a shape; the shape's kind is the sphere, box or capsule row under the same id.
	/// </summary>
	public struct Shape : IComponent
	{
		public ulong material;
	}

	public struct SphereShape : IComponent
	{
		public float radius;
	}

	public struct BoxShape : IComponent
	{
		public float hx;
		public float hy;
		public float hz;
	}

	public struct CapsuleShape : IComponent
	{
		public float halfHeight;
		public float radius;
	}

	public struct CharacterControllerDesc : IComponent
	{
		public float standHeight;
		public float crouchHeight;
		public float radius;
		public float gravity;
		public float acceleration;
		public float friction;
		public float stopSpeed;
		public float stepSize;
		public float jumpHeight;
		public float slopeFriction;
	}

	/// <summary>
	/// One hit box of a mannequin, placed relative to the owner's transform.
	/// </summary>
	public struct HitBoxDesc : IComponent
	{
		public ulong mannequinDesc;
		public HitBoxType hitBoxType;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 size;
	}
}
