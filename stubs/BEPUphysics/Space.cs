// Stand-in for the BEPUphysics engine's Space: a plain container, not a physics solver. It keeps
// what is added, answers ray casts with the nearest hit among the added shapes, and moves dynamic
// entities by their velocity under gravity until they reach a static shape, where they stop.
using System;
using System.Collections.Generic;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUutilities;

namespace BEPUphysics
{
    public interface ISpaceObject
    {
    }

    public class ForceUpdater
    {
        public Vector3 Gravity { get; set; }
    }

    public struct RayCastResult
    {
        public RayHit HitData;
    }

    public class Space
    {
        private readonly List<Collidable> statics = new List<Collidable>();
        private readonly List<Entity> entities = new List<Entity>();

        public ForceUpdater ForceUpdater { get; } = new ForceUpdater();

        public IEnumerable<Entity> Entities => entities;

        /// <summary>Character controllers living in the space; the stand-in has none.</summary>
        public IEnumerable<Entity> phyCharacterControllers => Array.Empty<Entity>();

        public void Add(ISpaceObject spaceObject)
        {
            if (spaceObject is Entity entity) entities.Add(entity);
            else statics.Add((Collidable)spaceObject);
        }

        public void Remove(ISpaceObject spaceObject)
        {
            if (spaceObject is Entity entity) entities.Remove(entity);
            else statics.Remove((Collidable)spaceObject);
        }

        public void Update() { Update(1f / 60f); }

        public void Update(float dt)
        {
            foreach (var entity in entities)
            {
                var velocity = entity.LinearVelocity + ForceUpdater.Gravity * dt;
                velocity *= (float)Math.Pow(Math.Max(0f, 1f - entity.LinearDamping), dt);
                var move = velocity * dt;
                var position = entity.Position;
                var shape = (ConvexShape)entity.CollisionInformation.Shape;
                var blocked = false;
                // Each axis moves on its own: the centre is cast along it as far as the move plus the
                // shape's reach that way, so the surface, not the centre, stops at a static shape.
                for (int axis = 0; axis < 3; axis++)
                {
                    var step = axis == 0 ? move.X : axis == 1 ? move.Y : move.Z;
                    if (step == 0) continue;
                    var direction = new Vector3(axis == 0 ? Math.Sign(step) : 0, axis == 1 ? Math.Sign(step) : 0, axis == 2 ? Math.Sign(step) : 0);
                    var reach = shape.Reach(direction);
                    var distance = Math.Abs(step);
                    RayCastResult hit;
                    if (Cast(new Ray(position, direction), distance + reach, null, false, out hit))
                    {
                        distance = Math.Max(0f, hit.HitData.T - reach);
                        blocked = true;
                    }
                    position += direction * distance;
                }
                entity.Position = position;
                entity.LinearVelocity = blocked ? Vector3.Zero : velocity;
            }
        }

        public bool RayCast(Ray ray, float maximumLength, out RayCastResult result)
        {
            return Cast(ray, maximumLength, null, true, out result);
        }

        /// <summary>Only entries for which filter returns true can be hit.</summary>
        public bool RayCast(Ray ray, float maximumLength, Func<BroadPhaseEntry, bool> filter, out RayCastResult result)
        {
            return Cast(ray, maximumLength, filter, true, out result);
        }

        private bool Cast(Ray ray, float maximumLength, Func<BroadPhaseEntry, bool> filter, bool withEntities, out RayCastResult result)
        {
            result = new RayCastResult();
            var found = false;
            foreach (var collidable in statics)
                found |= collidable.RayCast(ref ray, filter, ref maximumLength, ref result.HitData);
            if (withEntities)
                foreach (var entity in entities)
                    found |= entity.CollisionInformation.RayCast(ref ray, filter, ref maximumLength, ref result.HitData);
            return found;
        }
    }
}

