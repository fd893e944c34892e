#define AUTOSERVER

using System;
using System.Collections.Generic;
using Common;
using Common.Debug;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.BroadPhaseEntries.MobileCollidables;
using BEPUphysics.CollisionShapes;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUutilities;
using ES;
using ConvexShapes = BEPUphysics.CollisionShapes.ConvexShapes;

namespace Common.Game.Physics {
    public class PhyBepuScene {
        private readonly PhyBepuBackend backend;

        private Space space;
        private Space shootSpace;
        private List<Collidable> levelStaticCollidables;
        private List<Collidable> shootSpaceStaticCollidables;
        private readonly PhyBepuScene.PhyBackendTables tables = new PhyBepuScene.PhyBackendTables();
        private ulong localController = 0;

        public Action<GameState> setControllers;
        public Action<GameState, PhyDescTables, DebugTables, Func<int, GameStateTables>> processRaycastQuery;
        private Action<GameStateTables, PhyDescTables, Ray, HitBoxTestResult> hitBoxTest;
        private Action<GameStateTables, PhyDescTables, Ray, HitBoxTestResult> multipleHitBoxTest;
        public ILogger logger;
        private PhyScene phyScene;
        public Action<string> BeginProf;
        public Action EndProf;

        public PhyBepuScene(PhyBepuBackend backend, PhyBepuDesc[] phyDesc) {

            this.backend = backend;
            
            space = new Space();

            space.ForceUpdater.Gravity = new Vector3(0, -9.81f, 0);

            phyScene = new PhyScene();
            phyScene.Add(phyDesc);

            levelStaticCollidables = PhyBepu.GenerateBepuCollidables(phyDesc);
            var staticMeshesGroup = new StaticGroup(levelStaticCollidables);
            space.Add(staticMeshesGroup);
            space.Update();

            shootSpace = space;
        }

        public void CreateShootSpace(PhyBepuDesc[] phyDesc, PhyDescTables phyDescTables, QueryExecutor queryExecutor) {
            var walls = new Query()
                .Join<PhyDescTables>()
                    .Components<Label, RigidBody>(
                        ts => ts.label,
                        c => c.text == "walls",
                        ts => ts.rigidBody)
                    .Join<PhyDescTables>(ts => ts.rigidBody, c => c.shape)
                        .Components<Shape>(ts => ts.shape)
                        .Join<PhyDescTables>(ts => ts.shape, c => c.material)
                            .Components<Material>(ts => ts.material)
                    .Prepare(queryExecutor);
            shootSpaceStaticCollidables = PhyBepu.GenerateBepuCollidables(phyDesc);
            var group = new StaticGroup(shootSpaceStaticCollidables);
            walls.Exec(phyDescTables, phyDescTables, phyDescTables, (ulong bodyId, ref Label label, ref RigidBody rigidBody, ulong shapeId, ref Shape shape, ulong materialId, ref Material material) => {
                var mat = new BEPUphysics.Materials.Material(material.staticFriction, material.dynamicFriction, material.bounciness);
                group.Material = mat;
            });
            shootSpace = new Space();
            shootSpace.ForceUpdater.Gravity = space.ForceUpdater.Gravity;
            shootSpace.Add(group);
        }

        public void Release() {
            levelStaticCollidables = null;
        }
        private string GetShapeString(CollisionShape shape) {
            var build = new System.Text.StringBuilder();
            build.Append("\tshape:{");
            var typename = shape.GetType().ToString();
            build.AppendFormat("type:'{0}',", typename.Substring(typename.LastIndexOf('.')+1));
            if (shape.GetType() == typeof(ConvexShapes.BoxShape)) {
                var box = (ConvexShapes.BoxShape)shape;
                build.AppendFormat("box:{{w:{0},h:{1},l:{2}}},", box.Width, box.Height, box.Length);
            } else if (shape.GetType() == typeof(ConvexShapes.SphereShape)) {
                var sphere = (ConvexShapes.SphereShape)shape;
                build.AppendFormat("sphere:{{r:{0}}},", sphere.Radius);
            } else if (shape.GetType() == typeof(ConvexShapes.CylinderShape)) {
                var cylinder = (ConvexShapes.CylinderShape)shape;
                build.AppendFormat("cylinder:{{r:{0},h:{1}}},", cylinder.Radius, cylinder.Height);
            } else if (shape.GetType() == typeof(ConvexShapes.CapsuleShape)) {
                var capsule = (ConvexShapes.CapsuleShape)shape;
                build.AppendFormat("capsule:{{r:{0},h:{1}}},", capsule.Radius, capsule.Length);
            } else if (shape.GetType() == typeof(CompoundShape)) {
                var compound = (CompoundShape)shape;
                build.Append("compound:[\n");
                foreach(var shapeEntry in compound.Shapes) {
                    build.Append("\t{\n");
                    var box = ((ConvexShapes.BoxShape)shapeEntry.Shape);
                    build.AppendFormat("\t\tposition:[{0},{1},{2}],\n", shapeEntry.LocalTransform.Position.X, shapeEntry.LocalTransform.Position.Y, shapeEntry.LocalTransform.Position.Z);
                    build.AppendFormat("\t\torientation:[{0},{1},{2},{3}],\n", 
                        shapeEntry.LocalTransform.Orientation.X, shapeEntry.LocalTransform.Orientation.Y, shapeEntry.LocalTransform.Orientation.Z, shapeEntry.LocalTransform.Orientation.W);
                    build.AppendFormat("\t\tbox:{{w:{0},h:{1},l:{2}}},\n", box.Width, box.Height, box.Length);
                    build.Append("\t},\n");
                }
                build.Append("],");
            }
            build.Append("},\n");
            return build.ToString();
        }
        private string GetAffineTransformString(AffineTransform transform) {
            var build = new System.Text.StringBuilder();
            build.Append("\tmatrix:[");
            Matrix linear;
            Matrix3x3.ToMatrix4X4(ref transform.LinearTransform, out linear);
            build.AppendFormat("{0},", linear.M11);
            build.AppendFormat("{0},", linear.M12);
            build.AppendFormat("{0},", linear.M13);
            build.AppendFormat("{0},", linear.M14);
            build.AppendFormat("{0},", linear.M21);
            build.AppendFormat("{0},", linear.M22);
            build.AppendFormat("{0},", linear.M23);
            build.AppendFormat("{0},", linear.M24);
            build.AppendFormat("{0},", linear.M31);
            build.AppendFormat("{0},", linear.M32);
            build.AppendFormat("{0},", linear.M33);
            build.AppendFormat("{0},", linear.M34);
            build.AppendFormat("{0},", transform.Translation.X);
            build.AppendFormat("{0},", transform.Translation.Y);
            build.AppendFormat("{0},", transform.Translation.Z);
            build.AppendFormat("{0},", linear.M44);
            build.Append("\t],\n");
            return build.ToString();
        }
        private string GetStaticCollidablesString(List<Collidable> staticCollidables) {
            var build = new System.Text.StringBuilder();
            build.Append("[\n");
            foreach (var staticCollidable in staticCollidables) {
                if (staticCollidable is ConvexCollidable) {
                    var convex = staticCollidable as ConvexCollidable;
                    build.Append("{\n");
                    build.AppendFormat("\tposition:[{0},{1},{2}],\n", convex.WorldTransform.Position.X, convex.WorldTransform.Position.Y, convex.WorldTransform.Position.Z);
                    build.AppendFormat("\torientation:[{0},{1},{2},{3}],\n", 
                        convex.WorldTransform.Orientation.X, convex.WorldTransform.Orientation.Y, convex.WorldTransform.Orientation.Z, convex.WorldTransform.Orientation.W);
                    var shape = staticCollidable.Shape;
                    build.Append(GetShapeString(shape));
                    build.Append("},\n");
                } else if (staticCollidable is StaticMesh) {
                    var staticMesh = staticCollidable as StaticMesh;
                    build.Append("{\n");
                    build.Append(GetAffineTransformString(staticMesh.WorldTransform));
                    var shape = staticCollidable.Shape;
                    build.Append("\tshape:{");
                    var typename = shape.GetType().ToString();
                    build.AppendFormat("type:'{0}',", typename.Substring(typename.LastIndexOf('.')+1));
                    build.Append("\tvertices:[");
                    var staticMeshShape = shape as StaticMeshShape;
                    foreach (var v in staticMeshShape.TriangleMeshData.Vertices) {
                        build.AppendFormat("[{0}, {1}, {2}],", v.X, v.Y, v.Z);
                    }
                    build.Append("\t],\n");
                    build.Append("\tindices:[");
                    foreach (var i in staticMeshShape.TriangleMeshData.Indices) {
                        build.AppendFormat("{0},", i);
                    }
                    build.Append("\t],\n");
                    build.Append("},\n");
                    build.Append("},\n");
                } else if (staticCollidable is Terrain) {
                    var terrain = staticCollidable as Terrain;
                    build.Append("{\n");
                    build.Append(GetAffineTransformString(terrain.WorldTransform));
                    var shape = terrain.Shape;
                    build.Append("\tshape:{");
                    var typename = shape.GetType().ToString();
                    var heights = shape.Heights;
                    build.AppendFormat("type:'{0}',", typename.Substring(typename.LastIndexOf('.')+1));
                    build.AppendFormat("width:'{0}',", heights.GetLength(0));
                    build.AppendFormat("height:'{0}',", heights.GetLength(1));
                    build.Append("\theights:[");
                    for (int i = 0; i < heights.GetLength(0); ++i) {
                        for (int j = 0; j < heights.GetLength(1); ++j) {
                            build.AppendFormat("{0},", heights[i,j]);
                        }
                    }
                    build.Append("],\n");
                    build.Append("},\n");
                    build.Append("},\n");
                }
            }
            build.Append("]\n");
            return build.ToString();
        }
        public void RegisterWWW(AutoServer.Server www, Editor editor) {
            www.AddHandler("/physics/state_static/", (string request) => {
                return GetStaticCollidablesString(levelStaticCollidables);
            });
            www.AddHandler("/physics/shoot_static/", (string request) => {
                return GetStaticCollidablesString(shootSpaceStaticCollidables);
            });
            www.AddHandler("/physics/state/", (string request) => {
                var build = new System.Text.StringBuilder();
                build.Append("[\n");
                foreach (var entity in shootSpace.Entities) {
                    var pos = entity.Position + entity.CollisionInformation.LocalPosition;
                    build.Append("{\n");
                    build.AppendFormat("\tinstance:{0},\n", entity.InstanceId);
                    build.AppendFormat("\tposition:[{0},{1},{2}],\n", pos.X, pos.Y, pos.Z);
                    build.AppendFormat("\torientation:[{0},{1},{2},{3}],\n", 
                        entity.Orientation.X, entity.Orientation.Y, entity.Orientation.Z, entity.Orientation.W);
                    build.AppendFormat("\tlinear:[{0},{1},{2}],\n", 
                        entity.LinearVelocity.X, entity.LinearVelocity.Y, entity.LinearVelocity.Z);
                    build.AppendFormat("\tangular:[{0},{1},{2}],\n", 
                        entity.AngularVelocity.X, entity.AngularVelocity.Y, entity.AngularVelocity.Z);
                    var shape = entity.CollisionInformation.Shape;
                    build.Append(GetShapeString(shape));
                    build.Append("},\n");
                }
                foreach(var charCtrl in shootSpace.phyCharacterControllers) {
                    var pos = charCtrl.Position + charCtrl.CollisionInformation.LocalPosition;
                    build.Append("{\n");
                    build.AppendFormat("\tinstance:{0},\n", charCtrl.InstanceId);
                    build.AppendFormat("\tposition:[{0},{1},{2}],\n", pos.X, pos.Y, pos.Z);
                    build.AppendFormat("\torientation:[{0},{1},{2},{3}],\n", 
                        charCtrl.Orientation.X, charCtrl.Orientation.Y, charCtrl.Orientation.Z, charCtrl.Orientation.W);
                    build.AppendFormat("\tlinear:[{0},{1},{2}],\n", 
                        charCtrl.LinearVelocity.X, charCtrl.LinearVelocity.Y, charCtrl.LinearVelocity.Z);
                    build.AppendFormat("\tangular:[{0},{1},{2}],\n", 
                        charCtrl.AngularVelocity.X, charCtrl.AngularVelocity.Y, charCtrl.AngularVelocity.Z);
                    var shape = charCtrl.CollisionInformation.Shape;
                    build.Append(GetShapeString(shape));
                    build.Append("},\n");
                }
                build.Append("]\n");
                return build.ToString();
            });
        }

        public bool IsVisible(ulong fromId, ulong toId, float maxDistance) {
            if (!tables.characterController.Exists(fromId) || !tables.characterController.Exists(toId))
                return false;
            var fromCtrl = tables.characterController.GetCopy(fromId);
            var toCtrl = tables.characterController.GetCopy(toId);
            Vector3 fromPosition = fromCtrl.ctrl.Position;
            fromPosition.Y += fromCtrl.ctrl.Height - 0.15f;
            Vector3 toPosition = toCtrl.ctrl.Position;
            toPosition.Y += toCtrl.ctrl.Height - 0.15f;
            toPosition -= fromPosition;
            toPosition.Normalize();

            var ray = new Ray(fromPosition, toPosition);

            float distanceRayCast;
            bool rs = RayCast(ray, toCtrl.ctrl.BodyPosition, toCtrl.ctrl.LookRotation, toCtrl.ctrl.size * 2, Vector3.Zero, out distanceRayCast);
            if(rs == false) return false;

            RayCastResult result;
            var entityraycast = space.RayCast(ray, maxDistance, out result);
            if(entityraycast == false) return true;
            return (distanceRayCast < result.HitData.T);
        }

        public void GeneratePhysicsProcessors(QueryExecutor queryExecutor) {
            setControllers = MakeProcessorSetControllers(queryExecutor);
            hitBoxTest = MakeProcessorHitBoxTest(queryExecutor);
            multipleHitBoxTest = MakeProcessorMultipleHitBoxTest(queryExecutor);
            processRaycastQuery = MakeProcessorRaycastQuery(queryExecutor);
        }

        [ProcessorMaker(ProcessorName.UpdateCharacterControllers)]
        public Action<GameState> MakeProcessorUpdateCharacterControllers(QueryExecutor queryExecutor) {
            var queryAdd = new Query()
                .Join<CompareTables>()
                    .Components(ts => ts.added)
                .Join<GameStateTables>()
                    .Components(ts => ts.transformation, ts => ts.characterController, ts => ts.characterControllerDesc)
                    .Join<PhyDescTables>(ts => ts.characterControllerDesc, c => c.controller)
                        .Components<CharacterControllerDesc>(ts => ts.characterController)
                .Prepare(queryExecutor);

            var queryDel = new Query()
                .Join<CompareTables>()
                    .Components(ts => ts.deleted)
                .Join<PhyBackendTables>()
                    .Components<PhysicsCharacterController>(ts => ts.characterController)
                .Prepare(queryExecutor);

            var queryCtrl = new Query()
                .Join<PhyBackendTables>()
                    .Components<PhysicsCharacterController>(ts => ts.characterController)
                .Join<GameStateTables>()
                    .Components<CharacterState, JumpCooldown, CharacterController, Common.Game.CharacterControllerDesc>(
                        ts => ts.characterState, ts => ts.jumpCooldown, ts => ts.characterController, ts => ts.characterControllerDesc)
                    .Join<PhyDescTables>(ts => ts.characterControllerDesc, c => c.controller)
                        .Components<CharacterControllerDesc>(ts => ts.characterController)
                .Prepare(queryExecutor);

            var queryCtrlLocal = new Query()
                .Join<IdTables>()
                    .Components<EmptyIdComponent>(ts => ts.ids)
                    .Join<PhyBackendTables>()
                        .Components<PhysicsCharacterController>(ts => ts.characterController)
                    .Join<GameStateTables>()
                        .Components<CharacterState, JumpCooldown, CharacterController, Common.Game.CharacterControllerDesc>(
                            ts => ts.characterState, ts => ts.jumpCooldown, ts => ts.characterController, ts => ts.characterControllerDesc)
                        .Join<PhyDescTables>(ts => ts.characterControllerDesc, c => c.controller)
                            .Components<CharacterControllerDesc>(ts => ts.characterController)
                    .Prepare(queryExecutor);
            var tmpIdList = new IdTables();
            return delegate(GameState gs) {
                gs.comparer.Compare<PhysicsCharacterController, CharacterController>(tables.characterController, gs.tables.characterController);

                if (!gs.comparer.tables.added.Empty())
                {
                    queryAdd.Exec(gs.comparer.tables, gs.tables, backend.boss.tables,
                        delegate(ulong addId, ref CompareComponent add, ulong ccId, ref Transformation transform, ref CharacterController cc, ref Common.Game.CharacterControllerDesc ccDesc, ulong ccDescId, ref CharacterControllerDesc desc) {
                            bool isLocalController = (localController == 0 || ccId == localController);

                            var ctrl = new PhyCharacterController(phyScene, transform.position,
                                desc.standHeight, desc.radius, isLocalController);

                            ctrl.LookRotation = transform.rotation;

                            ctrl.Gravity = desc.gravity;
                            ctrl.Acceleration = desc.acceleration;                            
                            ctrl.Friction = desc.friction;
                            ctrl.StopSpeed = desc.stopSpeed;
                            ctrl.StepSize = desc.stepSize;
                            ctrl.JumpHeight = desc.jumpHeight;
                            ctrl.SlopeFriction = desc.slopeFriction;

                            phyScene.AddCapsule(ctrl.Body);
                            tables.characterController.Add(ccId, new PhysicsCharacterController(){ ctrl = ctrl});
                        });
                }
                if (!gs.comparer.tables.deleted.Empty()) {
                    var deleterCC = tables.GetDeferredDeleter(tables.characterController);
                    queryDel.Exec(gs.comparer.tables, tables, (ulong delId, ref CompareComponent del, ulong ccId, ref PhysicsCharacterController ctrl) =>{
                        phyScene.RemoveCapsule(ctrl.ctrl.Body);
                        deleterCC.Delete(ccId);
                    });
                    tables.Commit();
                }

                if(localController != 0) {
                    tmpIdList.ids.Clear();
                    tmpIdList.ids.Add(localController);
                    queryCtrlLocal.Exec(tmpIdList, tables, gs.tables, gs.phyDescTables, delegate(ulong tmpId, ref EmptyIdComponent tmpIdComponent, ulong ctrlId, ref PhysicsCharacterController ctrl, ulong gsctrlId, ref CharacterState charState, ref JumpCooldown jumpCooldown, ref CharacterController gsCtrl, ref Common.Game.CharacterControllerDesc ccDesc, ulong ccDescId, ref CharacterControllerDesc charDesc) {
                        UpdateController(gs, ctrlId, ref ctrl, ref charState, ref gsCtrl, ref jumpCooldown, ref charDesc);
                    });
                } else {
                    queryCtrl.Exec(tables, gs.tables, gs.phyDescTables, delegate(ulong ctrlId, ref PhysicsCharacterController ctrl, ulong gsctrlId, ref CharacterState charState, ref JumpCooldown jumpCooldown, ref CharacterController gsCtrl, ref Common.Game.CharacterControllerDesc ccDesc, ulong ccDescId, ref CharacterControllerDesc charDesc) {
                        UpdateController(gs, ctrlId, ref ctrl, ref charState, ref gsCtrl, ref jumpCooldown, ref charDesc);
                    });
                }
            };
        }
        [ProcessorMaker(ProcessorName.UpdatePhysics)]
        public Action<GameState> MakeProcessorUpdatePhysics(QueryExecutor queryExecutor) {
            var queryAdd = new Query()
                .Join<CompareTables>()
                    .Components(ts => ts.added)
                .Join<GameStateTables>()
                    .Components(ts => ts.transformation, ts => ts.bodyVelocity, ts => ts.body)
                    .Join<PhyDescTables>(ts => ts.body, c => c.rigidBody)
                        .Components<RigidBody>(ts => ts.rigidBody)
                        .Join<PhyDescTables>(ts => ts.rigidBody, c => c.shape)
                            .Components<Shape>(ts => ts.shape)
                            .Join<PhyDescTables>(ts => ts.shape, c => c.material)
                                .Components<Material>(ts => ts.material)
                .Prepare(queryExecutor);
            var queryDel = new Query()
                .Join<CompareTables>()
                    .Components(ts => ts.deleted)
                .Join<PhyBackendTables>()
                    .Components<PhysicsBody>(ts => ts.physicsBody)
                .Prepare(queryExecutor);
            var queryCtrl = new Query()
                .Join<PhyBackendTables>()
                    .Components<PhysicsBody>(ts => ts.physicsBody)
                .Prepare(queryExecutor);

            var tmpIdList = new IdTables();

            return delegate(GameState gs) {
                gs.comparer.Compare<PhysicsBody, Body>(tables.physicsBody, gs.tables.body);

                if (!gs.comparer.tables.added.Empty()) {
                    queryAdd.Exec(gs.comparer.tables, gs.tables, gs.phyDescTables, gs.phyDescTables, gs.phyDescTables,
                        delegate(ulong addId, ref CompareComponent add, ulong bodyId, ref Transformation transform, ref BodyVelocity bodyVelocity, ref Body body, ulong rigidBodyId, ref RigidBody rigidBody, ulong shapeId, ref Shape shape, ulong materialId, ref Material material) {

                            var mat = new BEPUphysics.Materials.Material(
                                material.staticFriction, 
                                material.dynamicFriction, 
                                material.bounciness);
                            Entity ent = null;
                            if(gs.phyDescTables.sphere.Exists(shapeId)) {
                                var sphere = gs.phyDescTables.sphere.GetCopy(shapeId);
                                ent = new Sphere(transform.position, sphere.radius, rigidBody.mass);
                            } else if(gs.phyDescTables.capsule.Exists(shapeId)) {
                                var capsule = gs.phyDescTables.capsule.GetCopy(shapeId);
                                ent = new Capsule(transform.position, capsule.halfHeight * 2, capsule.radius, rigidBody.mass);
                            } else if(gs.phyDescTables.box.Exists(shapeId)) {
                                var box = gs.phyDescTables.box.GetCopy(shapeId);
                                ent = new Box(transform.position, box.hx, box.hy, box.hz, rigidBody.mass);
                            }
                            // hack:
                            ent.CollisionInformation.Tag = new object();
                            ent.Material = mat;
                            ent.LinearVelocity = bodyVelocity.linearVelocity;
                            ent.AngularDamping = rigidBody.angularDamping;
                            ent.LinearDamping = rigidBody.linearDamping;

                            tables.physicsBody.Add(bodyId, new PhysicsBody(){body = ent});
                            shootSpace.Add(ent);
                        });
                }
                if(!gs.comparer.tables.deleted.Empty()) {
                    var deleterCC = tables.GetDeferredDeleter(tables.physicsBody);
                    queryDel.Exec(gs.comparer.tables, tables, (ulong delId, ref CompareComponent del, ulong ctrlId, ref PhysicsBody sc) =>{
                        shootSpace.Remove(sc.body);
                        deleterCC.Delete(delId);
                    });
                    tables.Commit();
                }
                shootSpace.Update(1.0f / 30.0f);
            };
        }
        [ProcessorMaker(ProcessorName.SyncControllers)]
        public Action<GameState> MakeProcessorSyncControllers(QueryExecutor queryExecutor) {
            var queryCharacterControllers = new Query()
                .Join<PhyBackendTables>()
                    .Components<PhysicsCharacterController>(ts => ts.characterController)
                .Join<GameStateTables>()
                    .Components<CharacterController, CharacterState, Transformation, BodyVelocity>(
                        ts => ts.characterController, 
                        ts => ts.characterState, 
                        ts => ts.transformation, 
                        ts => ts.bodyVelocity)
                .Prepare(queryExecutor);

            return delegate(GameState gs) {
                queryCharacterControllers.Exec(tables, gs.tables, (ulong ctrlId, ref PhysicsCharacterController ctrl, ulong gsCtrlId, ref CharacterController gsCtrl, ref CharacterState charState, ref Transformation transform, ref BodyVelocity velocity) => {
                    if(localController != 0 && localController != ctrlId) return;

                    transform.position = ctrl.ctrl.Position;
                    transform.rotation = ctrl.ctrl.LookRotation;
                    transform.rotationAngle = transform.rotation.ToEuler().Y;
                    velocity.linearVelocity = ctrl.ctrl.velocity;
                    gsCtrl.wishDirection = ctrl.ctrl.WishDirection;
                    gsCtrl.lookRotation = ctrl.ctrl.LookRotation;
                    gsCtrl.isOnGround = ctrl.ctrl.IsOnGround;
                    gsCtrl.stepOffset = ctrl.ctrl.StepOffset;
                    gsCtrl.fallSpeed = ctrl.ctrl.FallSpeed;
                    gsCtrl.position = ctrl.ctrl.Position;
                    gsCtrl.velocity = ctrl.ctrl.velocity;
                    switch(charState.ground) {
                        case CharacterState.Ground.Land: {
                            if(!gsCtrl.isOnGround) {
                                charState.ground = CharacterState.Ground.InAir;
                                charState.whyInAir = ctrl.ctrl.Jump ? CharacterState.AirReason.Jump : CharacterState.AirReason.Fall;
                            }
                        } break;
                        case CharacterState.Ground.InAir: {
                            if(gsCtrl.isOnGround) {
                                charState.ground = CharacterState.Ground.Landing;
                            }
                        } break;
                        case CharacterState.Ground.Landing: {
                            charState.ground = CharacterState.Ground.Land;
                            charState.whyInAir = CharacterState.AirReason.None;
                        } break;
                    }
                });
            };
        }
        [ProcessorMaker(ProcessorName.SyncPhysics)]
        public Action<GameState> MakeProcessorSyncPhysics(QueryExecutor queryExecutor) {
            var querySphereControllers = new Query()
                .Join<PhyBackendTables>()
                    .Components<PhysicsBody>(ts => ts.physicsBody)
                .Join<GameStateTables>()
                    .Components<Body, Transformation, BodyVelocity>(
                        ts => ts.body, 
                        ts => ts.transformation, 
                        ts => ts.bodyVelocity)
                .Prepare(queryExecutor);

            return delegate(GameState gs) {
                querySphereControllers.Exec(tables, gs.tables, (ulong bodyId, ref PhysicsBody body, ulong gsBodyId, ref Body gsBody, ref Transformation transform, ref BodyVelocity velocity) => {
                    transform.position = body.body.Position;
                    transform.rotation = Quaternion.Identity;
                    velocity.linearVelocity = body.body.LinearVelocity;
                });
            };
        }
        [ProcessorMaker(ProcessorName.SetControllers)]
        public Action<GameState> MakeProcessorSetControllers(QueryExecutor queryExecutor) {
            if(setControllers != null) return setControllers;

            var queryCharacterAdd = new Query()
                .Join<CompareTables>()
                    .Components(ts => ts.added)
                .Join<GameStateTables>()
                    .Components(ts => ts.transformation, ts => ts.characterController, ts => ts.characterControllerDesc)
                    .Join<PhyDescTables>(ts => ts.characterControllerDesc, c => c.controller)
                        .Components<CharacterControllerDesc>(ts => ts.characterController)
                .Prepare(queryExecutor);

            var queryCharacterDel = new Query()
                .Join<CompareTables>()
                    .Components(ts => ts.deleted)
                .Join<PhyBackendTables>()
                    .Components<PhysicsCharacterController>(ts => ts.characterController)
                .Prepare(queryExecutor);

            var queryCharacterCtrl = new Query()
                .Join<PhyBackendTables>()
                    .Components<PhysicsCharacterController>(ts => ts.characterController)
                .Join<GameStateTables>()
                    .Components(ts => ts.characterController, ts => ts.transformation)
                .Prepare(queryExecutor);

            setControllers = delegate(GameState gs) {
                gs.comparer.Compare<PhysicsCharacterController, CharacterController>(tables.characterController, gs.tables.characterController);

                if (!gs.comparer.tables.added.Empty()) {
                    queryCharacterAdd.Exec(gs.comparer.tables, gs.tables, backend.boss.tables,
                        delegate(ulong addId, ref CompareComponent add, ulong ccId, ref Transformation transform, ref CharacterController cc, ref Common.Game.CharacterControllerDesc ccDesc, ulong ccDescId, ref CharacterControllerDesc desc) {
                            bool isLocalController = (localController == 0 || ccId == localController);

                            var ctrl = new PhyCharacterController(phyScene, transform.position, 
                                desc.standHeight, desc.radius, isLocalController);

                            ctrl.Acceleration = desc.acceleration;
                            ctrl.Gravity = desc.gravity;
                            ctrl.Friction = desc.friction;
                            ctrl.StopSpeed = desc.stopSpeed;
                            ctrl.StepSize = desc.stepSize;
                            ctrl.JumpHeight = desc.jumpHeight;
                            ctrl.SlopeFriction = desc.slopeFriction;

                            phyScene.AddCapsule(ctrl.Body);
                            tables.characterController.Add(ccId, new PhysicsCharacterController(){ctrl = ctrl});
                        });
                }

                if(!gs.comparer.tables.deleted.Empty()) {
                    var deleterCC = tables.GetDeferredDeleter(tables.characterController);
                    queryCharacterDel.Exec(gs.comparer.tables, tables, (ulong delId, ref CompareComponent del, ulong ccId, ref PhysicsCharacterController ctrl) =>{
                        phyScene.RemoveCapsule(ctrl.ctrl.Body);
                        deleterCC.Delete(ccId);
                    });
                    tables.Commit();
                }

                queryCharacterCtrl.Exec(tables, gs.tables, (ulong ctrlId, ref PhysicsCharacterController ctrl, ulong gsctrlId, ref CharacterController gsCtrl, ref Transformation transformation) => {
                    // Sync position to controller
                    if(localController == ctrlId) {// don't init ground controller position
                        ctrl.ctrl.Position = gsCtrl.position;
                        ctrl.ctrl.velocity = gsCtrl.velocity;
                    } else {
                        ctrl.ctrl.Position = transformation.position;
                    }
                    ctrl.ctrl.IsOnGround = gsCtrl.isOnGround;
                    ctrl.ctrl.Enabled = (localController == 0 || ctrlId == localController) && !gsCtrl.freeze;

                    if(!ctrl.ctrl.Enabled) {
                        ctrl.ctrl.Update(1.0f / 30.0f);
                    }
                });
            };
            return setControllers;
        }

        private void UpdateController(GameState gs, ulong ctrlId, ref PhysicsCharacterController ctrl, ref CharacterState charState, ref CharacterController gsCtrl, ref JumpCooldown jumpCooldown, ref CharacterControllerDesc charDesc) {
            ctrl.ctrl.WishDirection = gsCtrl.wishDirection;
            ctrl.ctrl.LookRotation = gsCtrl.lookRotation;
            ctrl.ctrl.Jump = gsCtrl.jump;
            ctrl.ctrl.ForwardSpeed = gsCtrl.speedLimitForward;
            ctrl.ctrl.SideSpeed = gsCtrl.speedLimitSide;
            ctrl.ctrl.BackwardSpeed = gsCtrl.speedLimitBackward;
            ctrl.ctrl.FixedSpeed = gsCtrl.fixedSpeed;
            ctrl.ctrl.Enabled = (localController == 0 || ctrlId == localController) && !gsCtrl.freeze;
            ctrl.ctrl.AirMaxSpeed = gsCtrl.maxAirSpeed;
            ctrl.ctrl.SpeedDamping = gsCtrl.shockSpeedDamping;

            float friction = charDesc.friction;
            if(charState.ground == CharacterState.Ground.Landing && charState.whyInAir == CharacterState.AirReason.Jump) {
                friction *= gsCtrl.landingFrictionMutiplier;
            }
            ctrl.ctrl.Friction = friction;

            float standHeight;
            if (charState.body == CharacterState.Body.Crouch) {
                standHeight = charDesc.crouchHeight;

                Vector3 direction = Vector3.Up * (charDesc.standHeight - charDesc.crouchHeight);
                Vector3 position = ctrl.ctrl.BodyPosition;
                gsCtrl.canStand = !ctrl.ctrl.ConvexCast(ref position, ref direction);
            } else {
                standHeight = charDesc.standHeight;
            }

            float currentControllerHeight = ctrl.ctrl.Height;

            if ((currentControllerHeight > standHeight) || gsCtrl.canStand) {
                ctrl.ctrl.Height = standHeight;
            }

            ctrl.ctrl.JumpHeight = charDesc.jumpHeight;
            if (gsCtrl.jump){
                ctrl.ctrl.JumpHeight = charDesc.jumpHeight * jumpCooldown.power;
                jumpCooldown.power = 0;
            }

            ctrl.ctrl.Update(1.0f / 30.0f);
        }

        public void SetLocalController(ulong ctrl) {
            localController = ctrl;
        }

        // A standing capsule (centre position) that blocks character controllers until removed.
        public PCapsule AddCapsuleCollider(Vector3 position, float halfHeight, float radius) {
            var capsule = new PCapsule(halfHeight, radius);
            capsule.RefreshBoxBrush(ref position);
            phyScene.AddCapsule(capsule);
            return capsule;
        }

        public void RemoveCapsuleCollider(PCapsule capsule) {
            phyScene.RemoveCapsule(capsule);
        }

        public struct PhysicsBody : IComponent {
            public Entity body;
        }
        public struct PhysicsCharacterController : IComponent {
            public PhyCharacterController ctrl;
        }
        
        public class PhyBackendTables : ES.TableSet<PhyBackendTables> {
            [DontPackAttribute]
            public ES.Table<PhysicsCharacterController> characterController;
            [DontPackAttribute]
            public ES.Table<PhysicsBody> physicsBody;
        }
        #region Debugging
        public class HitBoxTestResult {
            public ulong shooter;
            public ulong victim;
            public HitBoxType hitBoxType;
            public float distance;
            public bool isShotGun;
            public Vector3 radius;
            public ulong hitBoxDesc;
        }

        private static float CalculateWeaponDamage(float minDistance, float maxDistance, float damageOnMinDistance, float damageOnMaxDistance, float currentDistance) {
            if(currentDistance <= minDistance) return damageOnMinDistance;
            if(currentDistance >= maxDistance) return damageOnMaxDistance;

            return Utility.Lerp(damageOnMinDistance, damageOnMaxDistance, Utility.InverseLerp(minDistance, maxDistance, currentDistance));
        }

        private Action<GameState, PhyDescTables, DebugTables, Func<int, GameStateTables>> MakeProcessorRaycastQuery(QueryExecutor queryExecutor) {
            Query shotQuery = new Query()
                .Join<GameStateTables>()
                    .Components<Shot>(ts => ts.shot)
                .Prepare(queryExecutor);
            return (gs, phyDescTables, debug, historySelector) => {
                var now = gs.Time;
                shotQuery.Exec(gs.tables, (ulong shotId, ref Shot shotRef) => {
                    if(shotRef.mannequinAtGunPoint == 0) { // player not aiming at other player
                        return;
                    }

                    Shot shot = shotRef;
                    HitBoxTestResult hitBoxTestResult = new HitBoxTestResult{victim = shot.mannequinAtGunPoint, shooter = shot.shooter, distance = 1000, hitBoxType = shot.hitBoxType, radius = new Vector3(shot.radius, shot.radius, shot.radius) };


                    GameStateTables gsTables = (shot.tick == now) ? gs.tables : historySelector(shot.tick);
                    if(gsTables == null) {
                        return;// too old shot time
                    }

                    var ray = new Ray(shot.origin, shot.direction);
                    if(shot.mannequinAtGunPoint == 1) {
                        // shoot all activs
                        
                        hitBoxTestResult.victim = 0;// in case only for mannequins
                        multipleHitBoxTest(gsTables, phyDescTables, ray, hitBoxTestResult);

                    } else {
                        // check the box
                        hitBoxTest(gsTables, phyDescTables, ray, hitBoxTestResult);
                    }

                    if(shot.damageType == Damage.DamageType.Knife && hitBoxTestResult.distance > shot.maxDistance) {
                        return; // knife is shorter
                    }

                    if(hitBoxTestResult.victim == 0) return;// no victim
                    
                    // reset if colide map
                    RayCastResult objectResult;
                    if(shootSpace.RayCast(ray, 1000f, out objectResult)) {
                        if(hitBoxTestResult.distance > objectResult.HitData.T) {
                            return;
                        }
                    }

#if DEBUG
                    DebugTables.DebugViewCall(() => {
                        var shotRayId = debug.entity.Next();
                        debug.shot.Add(shotRayId, new ShotRay { 
                            time = now,
                            origin = shot.origin,
                            target = shot.origin + shot.direction * hitBoxTestResult.distance,
                        });

                        if(hitBoxTestResult.victim != 0) {
                            var hitBitId = hitBoxTestResult.victim + hitBoxTestResult.hitBoxDesc + (ulong)shot.tick;
                            gsTables.transformation.GetCopy(hitBoxTestResult.victim);
                            debug.hitbox.AddReplace(hitBitId,new HitBox { 
                                time = now,
                                observeTime = (int)shot.tick,
                                victim = hitBoxTestResult.victim,
                                hitBoxDesc = hitBoxTestResult.hitBoxDesc,
                            });
                        }
                    });
#endif

                    Avatar sAvatar = new Avatar(), dAvatar = new Avatar();
                    if(gs.tables.avatar.TryGetCopy(shot.shooter, ref sAvatar) && gs.tables.avatar.TryGetCopy(hitBoxTestResult.victim, ref dAvatar)) {
                        if(sAvatar.team == dAvatar.team) { // for friendly fire
                            return;
                        }
                    }

                    var dmgId = gs.tables.gameEntity.Next();

                    float damage = shot.damageOnMaxDistance;
                    if(shot.damageType == Damage.DamageType.Bullet) {
                        damage = CalculateWeaponDamage(shot.minDistance, shot.maxDistance, shot.damageOnMinDistance, shot.damageOnMaxDistance, hitBoxTestResult.distance);
                        switch (hitBoxTestResult.hitBoxType){
                            case HitBoxType.Arm:
                                damage *= shot.armMultiplier;
                                break;
                            case HitBoxType.Body:
                                damage *= shot.bodyMultiplier;
                                break;
                            case HitBoxType.Head:
                                damage *= shot.headMultiplier;
                                break;
                            case HitBoxType.Leg:
                                damage *= shot.legMultiplier;
                                break;
                        }
                    }

                    gs.tables.damage.Add(dmgId, new Damage {
                        attackerAvatar = shot.shooter,
                        attackerClient = sAvatar.client,
                        victimAvatar = hitBoxTestResult.victim,
                        itemId = shot.itemId,
                        absoluteDamage = (int)damage,
                        relativeDamage = shot.percent,
                        armourPenetration = shot.armorPenetration,
                        hitBoxType = hitBoxTestResult.hitBoxType,
                        dmgType = shot.damageType,
                    });
                    gs.tables.hitIndicator.Add(dmgId, new HitIndicator { 
                        shooter = shot.shooter,
                        createdTime = now
                    });
                    
                    if(gs.tables.avatar.Exists(hitBoxTestResult.victim)) {                       
                        var markTime = gs.tables.characterSheetParams.GetCopy(shot.shooter).markEnemyTime;
                        if(markTime > 0) {
                            gs.tables.marker.AddReplace(hitBoxTestResult.victim, new Marker{ endTime = gs.Time + markTime.ToTicks()});
                        }
                        gs.tables.damageMarker.Add(dmgId, new DamageMarker{avatar = hitBoxTestResult.victim, damagePosition = ray.Position, createdTime = now});
                        gs.tables.flinch.Add(dmgId, new Flinch{victim = hitBoxTestResult.victim, time = now, direction = shot.direction, damage = damage});
                        gs.tables.damageShock.Add(dmgId, new DamageShock{avatar = hitBoxTestResult.victim});
                    }
                });
            };
        }

        private bool RayCast(Ray ray, Vector3 position, Quaternion rotation, Vector3 size, Vector3 radius, out float T) {
            var invQ = Quaternion.Conjugate(rotation);
            var localDirection = Quaternion.Transform(ray.Direction, invQ);
            var localPosition = Quaternion.Transform(ray.Position - position, invQ);

            var extent = size * 0.5f + radius;
            var min = -extent;
            var max = extent;

            var inv = new Vector3(
                1.0f / localDirection.X,
                1.0f / localDirection.Y,
                1.0f / localDirection.Z);

            var v1 = (min - localPosition) * inv;
            var v2 = (max - localPosition) * inv;

            var v3 = Vector3.Min(v1, v2);
            var v4 = Vector3.Max(v1, v2);

            float tmin = Math.Max(Math.Max(v3.X, v3.Y), v3.Z);
            float tmax = Math.Min(Math.Min(v4.X, v4.Y), v4.Z);

            T = tmin;
            return tmin < tmax;
        }
        private Action<GameStateTables, PhyDescTables, Ray, HitBoxTestResult> MakeProcessorHitBoxTest(QueryExecutor queryExecutor) {
            Query queryHitBoxDesc = new Query()
                .Join<PhyDescTables>()
                    .Components<HitBoxDesc>(ts => ts.hitBoxDesc)
                .Prepare(queryExecutor);

            return (gsTables, phyDescTables, ray, hitTestResult) => {
                bool hit = false;
                Mannequin mannequin = new Mannequin();
                Transformation transform = new Transformation();
                if(gsTables.mannequin.TryGetCopy(hitTestResult.victim, ref mannequin)
                && gsTables.transformation.TryGetCopy(hitTestResult.victim, ref transform)) {
                    queryHitBoxDesc.Exec(phyDescTables, (ulong hitBoxDescId, ref HitBoxDesc hitBoxDesc) => {
                        if(hitBoxDesc.mannequinDesc == mannequin.mannequinDesc && hitBoxDesc.hitBoxType == hitTestResult.hitBoxType) {
                            Vector3 centralPos = transform.position + Quaternion.Transform(hitBoxDesc.position, transform.rotation);
                            Quaternion rot = transform.rotation * hitBoxDesc.rotation;
                            float distance; 

                            if(RayCast(ray, centralPos, rot, hitBoxDesc.size * 3, hitTestResult.radius, out distance) && distance > -hitTestResult.radius.X) {
                                hitTestResult.distance = distance;
                                hitTestResult.hitBoxDesc = hitBoxDescId;
                                hit = true;
                            }
                        }
                    });
                }

                if(!hit) {
                    hitTestResult.victim = 0;
                }
            };
        }
        private Action<GameStateTables, PhyDescTables, Ray, HitBoxTestResult> MakeProcessorMultipleHitBoxTest(QueryExecutor queryExecutor) {
            Query queryAvatars = new Query()
                .Join<GameStateTables>()
                    .Components(ts => ts.transformation, ts => ts.mannequin)
                .Join<PhyDescTables>(ts => ts.mannequin, c => c.mannequinDesc)
                    .Components<MannequinDesc>(ts => ts.mannequinDesc)
                .Prepare(queryExecutor);

            Query queryHitBoxDesc = new Query()
                .Join<PhyDescTables>()
                    .Components<HitBoxDesc>(ts => ts.hitBoxDesc)
                .Prepare(queryExecutor);

            return (gsTables, phyDescTables, ray, hitTestResult) => {
                queryAvatars.Exec(gsTables, phyDescTables, (ulong id, ref Transformation transform, ref Mannequin mannequin, ulong mannequinDescID, ref MannequinDesc mannequinDesc) => {
                    var transformPosition = transform.position;
                    var transformRotation = transform.rotation;
                    if(id == hitTestResult.shooter) return;

                    var position = transformPosition + Quaternion.Transform(mannequinDesc.position, transformRotation);
                    var rotation = transformRotation * mannequinDesc.rotation;
                    float distance; 

                    if(RayCast(ray, position, rotation, mannequinDesc.size, hitTestResult.radius, out distance) && distance > -hitTestResult.radius.X) {
                        queryHitBoxDesc.Exec(phyDescTables, (ulong hitBoxDescId, ref HitBoxDesc hitBoxDesc) => {
                            if(hitBoxDesc.mannequinDesc == mannequinDescID) {
                                Vector3 centralPos = transformPosition + Quaternion.Transform(hitBoxDesc.position, transformRotation);
                                Quaternion rot = transformRotation * hitBoxDesc.rotation;
                                float distance2; 

                                if(RayCast(ray, centralPos, rot, hitBoxDesc.size, hitTestResult.radius, out distance2) && distance2 > -hitTestResult.radius.X && distance2 < hitTestResult.distance) {
                                    hitTestResult.distance = distance2;
                                    hitTestResult.victim = id;
                                    hitTestResult.hitBoxType = hitBoxDesc.hitBoxType;
                                    hitTestResult.hitBoxDesc = hitBoxDescId;
                                }

                            }
                        });

                    }
                });
            };
        }

        #endregion

        #region Explosions
        [ProcessorMaker(ProcessorName.Explosion)]
        public Action<GameState> MakeProcessorExplosion(QueryExecutor queryExecutor) {
            Query queryExplosion = new Query()
                .Join<GameStateTables>()
                    .Components<Explosion>(ts => ts.explosion)
                .Prepare(queryExecutor);

            Query queryVictim = new Query()
                .Join<GameStateTables>()
                    .Components(ts => ts.transformation, ts => ts.mannequin)
                .Prepare(queryExecutor);

            Query queryHitBoxDesc = new Query()
                .Join<PhyDescTables>()
                    .Components<HitBoxDesc>(ts => ts.hitBoxDesc)
                .Prepare(queryExecutor);

            Query queryExplosionEffect = new Query()
                .Join<GameStateTables>()
                    .Components<ExplosionEffect>(ts => ts.explosionEffect, (ExplosionEffect c, int t) => c.expireTime <= t)
                .Prepare(queryExecutor);

            return delegate(GameState gs) {
                queryExplosion.Exec(gs.tables, delegate(ulong explosionID, ref Explosion explosion) {
                    var explosinPosition = explosion.position;
                    var minDamage = explosion.minDamage;
                    var maxDamage = explosion.maxDamage;
                    var minDamageDistance = explosion.minDamageDistance;
                    var maxDamageDistance = explosion.maxDamageDistance;
                    var culpritAvatar = explosion.culpritAvatar;
                    var culpritClient = explosion.culpritClient;
                    var itemId = explosion.itemId;

                    Client culpritClinet = new Client();
                    gs.tables.client.TryGetCopy(culpritClient, ref culpritClinet);
                    var team = culpritClinet.team;

                    queryVictim.Exec(gs.tables, delegate(ulong victimID, ref Transformation transform, ref Mannequin mannequin) {
                        Avatar victimAvatar = new Avatar();
                        if(gs.tables.avatar.TryGetCopy(victimID, ref victimAvatar) && (victimAvatar.team == team && victimAvatar.client != culpritClient)) {
                            return;// friendly fire is OFF
                        }

                        var dist = (transform.position - explosinPosition).LengthSquared();
                        if(dist > minDamageDistance * minDamageDistance) {
                            return;
                        }

                        float newDamage;
                        if(dist < 0.000001f) {
                            newDamage = maxDamage;
                        } else {
                            dist = (float)Math.Sqrt(dist);
                            var transformPosition = transform.position;
                            var transformRotation = transform.rotation;
                            var mannequinDesc = mannequin.mannequinDesc;                            
                            var hit = false;
                            queryHitBoxDesc.Exec(gs.phyDescTables, delegate(ulong hitBoxDescId, ref HitBoxDesc hitBoxDesc) {
                                if(hitBoxDesc.mannequinDesc == mannequinDesc) {
                                    var position = transformPosition + Quaternion.Transform(hitBoxDesc.position, transformRotation);
                                    var ray = new Ray(
                                        explosinPosition,
                                        Vector3.Normalize(position - explosinPosition));
                                    RayCastResult objectResult;
                                    if(shootSpace.RayCast(ray, dist, row => (row.Tag == null), out objectResult)) {
                                        return;// something blocked
                                    }
                                    hit = true;
                                }
                            });
                            if(!hit) return;// no hits
                            newDamage = (minDamage * (dist - maxDamageDistance) + maxDamage * (minDamageDistance - dist)) / (minDamageDistance - maxDamageDistance);
                        }

                        gs.tables.damage.Add(gs.tables.gameEntity.Next(), new Damage {
                            attackerAvatar = culpritAvatar,
                            attackerClient = culpritClient,
                            victimAvatar = victimID,
                            absoluteDamage = (int)newDamage,
                            dmgType = Damage.DamageType.Explosion,
                            itemId = itemId,
                        });
                    });
                });
                //clear queue
                gs.tables.explosion.Clear();

                var deleterExplosion = gs.tables.GetDeferredDeleter(gs.tables.explosionEffect);
                queryExplosionEffect.Exec(gs.tables, gs.Time, (ulong explosionId, ref ExplosionEffect explosionEffect) => {
                    deleterExplosion.Delete(explosionId);
                });
            };
        }
        #endregion

        #region Potion's_Actions
        [ProcessorMaker(ProcessorName.PlaceMine)]
        public Action<GameState> MakeProcessorPlaceMine(QueryExecutor queryExecutor) {
            Query query = new Query()
                .Join<InputActionTables>()
                    .Components<PlaceMine>(ts => ts.placeMine)
                .Prepare(queryExecutor);

            return delegate(GameState gs) {
                query.Exec(gs.inputActions, delegate(ulong mineID, ref PlaceMine placeMine) {
                    var ray = new Ray(placeMine.position, Vector3.Down);
                    RayCastResult objectResult;
                    if(!space.RayCast(ray, 1000.0f, out objectResult))
                        return;
                    
                    gs.tables.mine.Add(mineID, new Mine{
                        owner = placeMine.owner,
                        minDamage = placeMine.minDamage,
                        maxDamage = placeMine.maxDamage,
                        detectionRangeSq = placeMine.detectionRangeSq,
                        minDamageDistance = placeMine.minDamageDistance,
                        maxDamageDistance = placeMine.maxDamageDistance,
                        activationTime = placeMine.activationTime,
                        explosionDelay = placeMine.explosionDelay,
                        explosionTime = 8379608,
                        item = placeMine.item
                    });
                    gs.tables.transformation.Add(mineID, new Transformation{
                        position = objectResult.HitData.Location,
                        rotation = Quaternion.Identity
                    });
                    gs.tables.health.Add(mineID, new Health{hp = 100, maxHp = 100});
                    gs.tables.mannequin.Add(mineID, new Mannequin{
                        mannequinDesc = gs.phyDescTables.mannequinDesc.First(a => a.type == MannequinType.Box)
                    });
                });                
                gs.inputActions.placeMine.Clear();
            };
        }

        [ProcessorMaker(ProcessorName.PlaceBeacon)]
        public Action<GameState> MakeProcessorPlaceBeacon(QueryExecutor queryExecutor) {
            Query query = new Query()
                .Join<InputActionTables>()
                    .Components<PlaceBeacon>(ts => ts.placeBeacon)
                .Prepare(queryExecutor);

            return delegate(GameState gs) {
                query.Exec(gs.inputActions, delegate(ulong beaconID, ref PlaceBeacon placeBeacon) {
                    var ray = new Ray(placeBeacon.position, Vector3.Down);
                    RayCastResult objectResult;
                    if(!space.RayCast(ray, 1000.0f, out objectResult))
                        return;
                    
                    gs.tables.beacon.Add(beaconID, new Beacon{
                        owner = placeBeacon.owner,
                        detectionRangeSq = placeBeacon.detectionRangeSq,
                    });
                    gs.tables.transformation.Add(beaconID, new Transformation{
                        position = objectResult.HitData.Location,
                        rotation = Quaternion.Identity
                    });
                    gs.tables.health.Add(beaconID, new Health{hp = 100, maxHp = 100});
                    gs.tables.mannequin.Add(beaconID, new Mannequin{
                        mannequinDesc = gs.phyDescTables.mannequinDesc.First(a => a.type == MannequinType.Box)
                    });
                });                
                gs.inputActions.placeBeacon.Clear();
            };
        }
        #endregion
    }
}
