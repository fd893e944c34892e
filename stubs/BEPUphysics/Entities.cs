// Stand-in for the BEPUphysics engine's entities (dynamic bodies), their sphere, capsule and box
// prefabs, and materials. Entities only translate (see Space.Update); they never rotate.
using BEPUphysics.BroadPhaseEntries.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUutilities;

namespace BEPUphysics.Materials
{
    /// <summary>Surface properties; the stand-in's motion does not use them.</summary>
    public class Material
    {
        public Material(float staticFriction, float kineticFriction, float bounciness)
        {
        }
    }
}

namespace BEPUphysics.Entities
{
    public class Entity : ISpaceObject
    {
        private static long lastInstanceId;

        public EntityCollidable CollisionInformation { get; }
        public long InstanceId { get; } = System.Threading.Interlocked.Increment(ref lastInstanceId);

        public Materials.Material Material { get; set; }
        public Vector3 LinearVelocity { get; set; }
        public Vector3 AngularVelocity => Vector3.Zero;
        /// <summary>Share of the linear velocity lost per second.</summary>
        public float LinearDamping { get; set; }
        public float AngularDamping { get; set; }

        public Vector3 Position
        {
            get { return CollisionInformation.WorldTransform.Position; }
            set { CollisionInformation.WorldTransform = new RigidTransform(value, Quaternion.Identity); }
        }

        public Quaternion Orientation => CollisionInformation.WorldTransform.Orientation;

        // Mass does not affect the stand-in's motion.
        protected Entity(EntityCollidable collisionInformation, Vector3 position, float mass)
        {
            CollisionInformation = collisionInformation;
            Position = position;
        }
    }
}

namespace BEPUphysics.Entities.Prefabs
{
    public class Sphere : Entity
    {
        public Sphere(Vector3 position, float radius, float mass)
            : base(new ConvexCollidable<SphereShape>(new SphereShape(radius)), position, mass) { }
    }

    public class Capsule : Entity
    {
        public Capsule(Vector3 position, float length, float radius, float mass)
            : base(new ConvexCollidable<CapsuleShape>(new CapsuleShape(length, radius)), position, mass) { }
    }

    public class Box : Entity
    {
        public Box(Vector3 position, float width, float height, float length, float mass)
            : base(new ConvexCollidable<BoxShape>(new BoxShape(width, height, length)), position, mass) { }
    }
}
