/*
 * Moves a capsule character by sweeping its body through the scene rather than simulating it as a
 * rigid body. Update turns LookRotation and WishDirection into a horizontal wish vector.
 * FullWalkMove then applies half of the gravity, a jump, ground friction and acceleration or air
 * acceleration, and sliding along the planes it hits. Last, it checks ground contact and applies
 * the other half of the gravity. Every sweep goes through ConvexCast, which writes its result into
 * the shared localTraceInfo, so each caller reads that field right after its own cast.
 * transformPosition is the capsule centre, and it is kept offsetVector (half the height) above the
 * foot position that Position exposes.
 */
using System.Collections.Generic;

namespace Common.Game.Physics
{
	public class PhyCharacterController
	{
		public PhyScene PhyScene { get; set; }

		public PCapsule Body { get; private set; }

		private float height;

		/// <summary>
		/// Setting the height moves the centre by the change in half-height, so the feet stay in
		/// place. For example, going from height 2 to 4 changes the offset from 1 to 2 and raises
		/// transformPosition by 1, while Position is unchanged. Body must already exist.
		/// </summary>
		public float Height
		{
			get { return height; }
			set
			{
				var difference = new BEPUutilities.Vector3(0, value * 0.5f, 0);
				transformPosition += difference - offsetVector;
				offsetVector = difference;
				height = value;
				Body.HalfHeight = height * 0.5f;
			}
		}

		public bool IsOnGround { get; set; }

		public bool Jump { get; set; }

		public BEPUutilities.Vector2 WishDirection { get; set; }

		public BEPUutilities.Quaternion LookRotation { get; set; }

		public BEPUutilities.Vector3 Position
		{
			get { return transformPosition - offsetVector; }
			set { transformPosition = value + offsetVector; }
		}

		public BEPUutilities.Vector3 BodyPosition => transformPosition;

		//======================================================================================
		//------------------------------------Constructors--------------------------------------

		public PhyCharacterController(
			PhyScene phyScene,
			BEPUutilities.Vector3 position,
			float height,
			float radius,
			bool enableMovement = false)
		{
			PhyScene = phyScene;

			// Gravity has to be set before JumpHeight, because the JumpHeight setter derives
			// jumpSpeed from it: sqrt(2 × 9.81 × 1.0) ≈ 4.43.
			Gravity = 9.81f;

			Enabled = enableMovement;
			Acceleration = 1;
			Friction = 1;
			StopSpeed = 1;

			ForwardSpeed = 1;
			SideSpeed = 1;
			// With both speeds at 1 this gives 1, so by default the damping multiplications in
			// Accelerate and AirAccelerate leave velocity unchanged.
			SpeedDamping = System.Math.Max(ForwardSpeed, SideSpeed);

			// Through the setter this sets upVector.Y to 1 and downVector.Y to -1.15.
			StepSize = 1;

			MaxSpeed = 1;
			AirMaxSpeed = 1;

			JumpHeight = 1.0f;

			SlopeFriction = 1;

			offsetVector = new BEPUutilities.Vector3(0, height * 0.5f, 0);
			transformPosition = position + offsetVector;
			Body = new PCapsule(height * 0.5f, radius);

			size = new BEPUutilities.Vector3(radius, height * 0.5f, radius);

			// Here the new half-height vector equals the offsetVector set above, so
			// transformPosition does not move; the call only syncs height and Body.HalfHeight.
			Height = height;

			IsOnGround = false;
		}

		//======================================================================================
		//--------------------------------------UPDATE------------------------------------------

		public void Update(float dt)
		{
			// A disabled controller does no movement, but it still refreshes its body at the
			// current centre.
			if (!Enabled)
			{
				Body.RefreshBoxBrush(ref transformPosition);
				return;
			}

			tickTime = dt;

			// Vector3.Backward rotated by LookRotation is used as the facing direction.
			var lookDirection =
				BEPUutilities.Quaternion.Transform(BEPUutilities.Vector3.Backward, LookRotation);
			lookDirection.Normalize();

			var gravityDirection = BEPUutilities.Vector3.Down;

			var flatForward = new BEPUutilities.Vector3(lookDirection.X, 0, lookDirection.Z);
			var right = new BEPUutilities.Vector3();
			// Crossing Down with the flat forward direction gives the right-hand direction. Both
			// vectors are normalized only after the cross product, so only the direction of the
			// cross product matters.
			BEPUutilities.Vector3.Cross(ref gravityDirection, ref flatForward, out right);

			flatForward.Normalize();
			right.Normalize();

			// Positive Y input scales ForwardSpeed and negative input scales BackwardSpeed. The
			// constructor leaves BackwardSpeed at 0, so backward input produces no movement until
			// that speed is set.
			var forwardSpeed = WishDirection.Y > 0 ? WishDirection.Y * ForwardSpeed :
				WishDirection.Y * BackwardSpeed;

			BEPUutilities.Vector3.Multiply(ref flatForward, forwardSpeed, out horizontalMovement);

			var sideMovement = new BEPUutilities.Vector3();

			BEPUutilities.Vector3.Multiply(ref right, WishDirection.X * SideSpeed,
										   out sideMovement);

			BEPUutilities.Vector3.Add(ref sideMovement, ref horizontalMovement,
									  out horizontalMovement);


			FullWalkMove();

			Body.RefreshBoxBrush(ref transformPosition);
		}

		private void FullWalkMove()
		{
			StepOffset = 0;
			// The downward speed is recorded before gravity and the jump change velocity this
			// tick.
			FallSpeed = -velocity.Y;

			// Gravity is applied in two halves around the move, which averages the vertical speed
			// over the step.
			StartGravity();

			CheckJump();

			if (IsOnGround)
			{
				// Vertical speed is zeroed before friction, so friction acts only on the
				// horizontal speed.
				velocity.Y = 0;
				DoFriction();

				WalkMove();
			}
			else
			{
				AirMove();
			}

			CategorizePosition();

			FinishGravity();
		}

		private void WalkMove()
		{
			wishDir = horizontalMovement;
			wishDir.Y = 0;
			var wishSpeed = wishDir.Length();

			if (wishSpeed > 0)
			{
				wishDir.Normalize();

				// MaxSpeed is recomputed on every ground move, which overrides any value it held
				// before.
				MaxSpeed = System.Math.Max(ForwardSpeed, SideSpeed);

				if (wishSpeed > MaxSpeed) { wishSpeed = MaxSpeed; }
			}

			velocity.Y = 0;
			Accelerate(wishSpeed);
			velocity.Y = 0;

			// A squared speed below 0.01 means a speed below 0.1. Such a speed is zeroed, and the
			// body is only snapped to the ground.
			if (velocity.LengthSquared() < 0.01f)
			{
				velocity = BEPUutilities.Vector3.Zero;
				StayOnGround();
				return;
			}

			frameVelocity = velocity * tickTime;
			// A false result means nothing blocked the path, and localTraceInfo.endPos is then
			// start plus sweep. A hit hands over to StepMove, which reuses this cast's result.
			if (!ConvexCast(ref transformPosition, ref frameVelocity))
			{
				transformPosition = localTraceInfo.endPos;
				StayOnGround();
			}
			else
			{
				StepMove();
				StayOnGround();
			}
		}

		private void AirMove()
		{
			wishDir = horizontalMovement;
			wishDir.Y = 0;
			var wishSpeed = wishDir.Length();

			if (wishSpeed > 0) { wishDir.Normalize(); }

			AirAccelerate(wishSpeed);

			TryPlayerMove(false);
		}

		/// <summary>
		/// The speed added along wishDir is capped at the shortfall. For example, with wishSpeed 1,
		/// current speed 0, Acceleration 1, dt 1/60 and friction 1, the added speed is 1/60, well
		/// below the cap of 1. FixedSpeed skips acceleration and sets the velocity directly.
		/// </summary>
		private void Accelerate(float wishSpeed)
		{
			if (!FixedSpeed)
			{
				var addSpeed = 0.0f;
				var currentSpeed = BEPUutilities.Vector3.Dot(velocity, wishDir);

				addSpeed = wishSpeed - currentSpeed;

				if (addSpeed > 0)
				{
					var acSpeed = Acceleration * tickTime * wishSpeed * surfaceFriction;
					if (acSpeed > addSpeed) { acSpeed = addSpeed; }

					velocity += wishDir * acSpeed;
				}
			}
			else
			{
				velocity = wishDir * wishSpeed;
			}

			velocity.X = velocity.X * SpeedDamping;
			velocity.Z = velocity.Z * SpeedDamping;
		}

		private void AirAccelerate(float wishSpeed)
		{
			var addSpeed = 0.0f;
			var accelSpeed = 0.0f;
			var currentSpeed = 0.0f;
			var realWishSpeed = wishSpeed;

			// Only the acceleration rate uses the speed capped at AirMaxSpeed. The shortfall is
			// measured against the uncapped wish speed.
			if (realWishSpeed > AirMaxSpeed) { wishSpeed = AirMaxSpeed; }

			currentSpeed = BEPUutilities.Vector3.Dot(velocity, wishDir);

			addSpeed = realWishSpeed - currentSpeed;
			if (addSpeed > 0)
			{
				accelSpeed = Acceleration * tickTime * wishSpeed * surfaceFriction;
				if (accelSpeed > addSpeed) { accelSpeed = addSpeed; }

				velocity += wishDir * accelSpeed;
			}

			velocity.X = velocity.X * SpeedDamping;
			velocity.Z = velocity.Z * SpeedDamping;
		}

		/// <summary>
		/// Friction scales the whole velocity. For example, with speed 2, StopSpeed 1, Friction 1
		/// and dt 1/60, the drop is 2/60, so the speed becomes about 1.967 and the scale is about
		/// 0.983. Speeds below StopSpeed are treated as StopSpeed, so slow motion comes to a stop
		/// quickly.
		/// </summary>
		private void DoFriction()
		{
			var speed = velocity.Length();

			if (speed < 0.1f)
			{
				return;
			}

			var control = 0.0f;
			var drop = 0.0f;

			if (IsOnGround)
			{
				control = speed < StopSpeed ? StopSpeed : speed;
				drop = drop + control * Friction * tickTime;
			}

			var newSpeed = speed - drop;

			if (newSpeed < 0) { newSpeed = 0; }

			if (newSpeed != speed)
			{
				newSpeed = newSpeed / speed;

				BEPUutilities.Vector3.Multiply(ref velocity, newSpeed, out velocity);
			}
		}

		private void StayOnGround()
		{
			// The body sweeps down by 1.15 × StepSize and snaps only onto a surface whose normal Y
			// exceeds 0.7. StepOffset adds up the vertical change.
			if (ConvexCast(ref transformPosition, ref downVector) &&
				localTraceInfo.normal.Y > 0.7f)
			{
				StepOffset += localTraceInfo.endPos.Y - transformPosition.Y;
				transformPosition = localTraceInfo.endPos;
			}
		}

		private void StartGravity() { velocity.Y -= Gravity * tickTime * 0.5f; }
		private void FinishGravity() { velocity.Y -= Gravity * tickTime * 0.5f; }

		private void CheckJump()
		{
			if (!Jump || !IsOnGround)
				return;

			// jumpFlag marks the rise, so CategorizePosition does not put the character back on
			// the ground while it is still moving up.
			IsOnGround = false;
			velocity.Y += jumpSpeed;
			jumpFlag = true;
		}

		private void CategorizePosition()
		{
			surfaceFriction = 1.0f;

			// Rising at 4 units per second or more counts as airborne without any cast.
			if (velocity.Y >= 4f)
			{
				IsOnGround = false;
				FallSpeed = 0;
				return;
			}

			// A short probe below the body detects the ground.
			var point = BEPUutilities.Vector3.Down * 0.085f;

			if (ConvexCast(ref transformPosition, ref point))
			{
				if (jumpFlag && velocity.Y > 0)
				{
					IsOnGround = false;
					FallSpeed = 0;
					return;
				}


				var isOnGround = localTraceInfo.normal.Y > 0.7f;

				if (!isOnGround) { surfaceFriction = SlopeFriction; }
				else { velocity.Y = 0; }

				// jumpFlag and FallSpeed are cleared when the character was already on the ground
				// or now touches a surface that is too steep. A fresh landing on walkable ground
				// keeps them for this tick.
				if (IsOnGround || !isOnGround)
				{
					jumpFlag = false;
					FallSpeed = 0;
				}

				IsOnGround = isOnGround;
			}
			else
			{
				// In the air, the jump flag is kept while the character rises and cleared once it
				// starts to fall.
				if (jumpFlag && velocity.Y <= 0) { jumpFlag = false; }

				surfaceFriction = SlopeFriction;
				IsOnGround = false;
				FallSpeed = 0;
			}
		}

		/// <summary>
		/// Two moves are tried from the same start: a plain slide, and a move that steps up,
		/// slides, then steps down. The stepped result is kept only if it lands on walkable ground
		/// and covers at least as much horizontal distance as the plain slide.
		/// </summary>
		private void StepMove()
		{
			var oldPosition = transformPosition;
			var position = transformPosition;
			var oldVelocity = velocity;
			// With true, the first pass skips its cast and uses the localTraceInfo left by
			// WalkMove's ConvexCast, so this call must come right after that cast.
			TryPlayerMove(true);

			var nextPosition = transformPosition;
			var nextVelocity = velocity;

			transformPosition = position;
			velocity = oldVelocity;

			ConvexCast(ref transformPosition, ref upVector);
			// If the upward sweep is blocked at fraction 0, the body stays where it is. With no
			// hit, endPos is the full step up.
			if (localTraceInfo.fraction > 0) { transformPosition = localTraceInfo.endPos; }

			TryPlayerMove(false);

			if (!ConvexCast(ref transformPosition, ref downVector) ||
				localTraceInfo.normal.Y < 0.7)
			{
				transformPosition = nextPosition;
				velocity = nextVelocity;
				return;
			}

			if (localTraceInfo.fraction > 0) { transformPosition = localTraceInfo.endPos; }

			var down = transformPosition;

			// The squared horizontal distance from the start is compared for both candidates; the
			// height difference is ignored.
			var nextDist = (nextPosition.X - oldPosition.X) *
						   (nextPosition.X - oldPosition.X) +
						   (nextPosition.Z - oldPosition.Z) *
						   (nextPosition.Z - oldPosition.Z);
			var down_dist = (down.X - oldPosition.X) *
							(down.X - oldPosition.X) +
							(down.Z - oldPosition.Z) *
							(down.Z - oldPosition.Z);

			if (nextDist > down_dist)
			{
				transformPosition = nextPosition;
				velocity = nextVelocity;
				return;
			}

			velocity.Y = nextVelocity.Y;
			// The stepped position is kept, and StepOffset records how far it ends above or below
			// the plain slide.
			StepOffset += down.Y - nextPosition.Y;
		}

		/// <summary>
		/// Up to five sweeps are made within the remaining tick time. Each blocking normal is
		/// stored, and velocity is clipped so that it slides along the stored planes. When no
		/// single plane works, it follows the crease between two planes, and in other cases it
		/// stops.
		/// </summary>
		private void TryPlayerMove(bool precalculated)
		{
			int bumpCount;

			var maxBumps = 5;
			var numplanes = 0;
			var newVelocity = velocity;

			var primalVelocity = velocity;
			numplanes = 0;

			var timeLeft = tickTime;
			var fractionLeft = 0.0f;

			for (bumpCount = 0; bumpCount < maxBumps; bumpCount++)
			{
				if (velocity == BEPUutilities.Vector3.Zero) { return; }

				VectorMA(timeLeft, ref velocity, out frameVelocity);
				var res = true;

				if (!precalculated)
				{
					res = ConvexCast(ref transformPosition, ref frameVelocity);
				}

				precalculated = false;

				fractionLeft += localTraceInfo.fraction;

				// The body advances to the hit point unless the hit was at fraction 0. Advancing
				// resets the stored planes.
				if (!res || localTraceInfo.fraction > 0)
				{
					transformPosition = localTraceInfo.endPos;
					newVelocity = velocity;
					numplanes = 0;
				}

				// Stops once a sweep covers all of the remaining time.
				if (localTraceInfo.fraction >= 1.0f)
				{
					break;
				}

				// The remaining time shrinks by the fraction just covered. For example, 1/60 with
				// fraction 0.25 leaves 0.75/60.
				timeLeft -= timeLeft * localTraceInfo.fraction;

				// After four stored planes the body stops instead of overflowing the planes array,
				// which is sized maxPlanes.
				if (numplanes >= 4)
				{
					velocity = BEPUutilities.Vector3.Zero;
					break;
				}

				planes[numplanes] = localTraceInfo.normal;
				numplanes++;
				int i;
				// This searches for a plane whose clipped velocity no longer points into any other
				// stored plane.
				for (i = 0; i < numplanes; i++)
				{
					ClipVelocity(ref newVelocity, ref planes[i], out velocity, 1.0f);
					int j;
					for (j = 0; j < numplanes; j++)
					{
						if (j != i)
						{
							if (BEPUutilities.Vector3.Dot(velocity, planes[j]) < 0)
								break;
						}
					}

					if (j == numplanes)
						break;
				}

				if (i == numplanes)
				{
					if (numplanes != 2)
					{
						velocity.Clear();
						break;
					}

					// The cross product of the two normals runs along their crease. Projecting
					// velocity onto it keeps only the motion that is free of both planes.
					if (planes[0] != planes[1])
					{
						var dir = BEPUutilities.Vector3.Zero;
						BEPUutilities.Vector3.Cross(ref planes[0], ref planes[1], out dir);
						dir.Normalize();

						var d = BEPUutilities.Vector3.Dot(dir, velocity);
						BEPUutilities.Vector3.Multiply(ref dir, d, out velocity);
					}
				}

				// Motion that now runs against the velocity at the start of the move is dropped,
				// which stops jitter in corners.
				if (BEPUutilities.Vector3.Dot(velocity, primalVelocity) < 0)
				{
					velocity.Clear();
					break;
				}
			}
		}

		#region QuakeMath

		private void VectorMA(float scale, ref BEPUutilities.Vector3 direction,
							  out BEPUutilities.Vector3 dest)
		{
			dest.X = direction.X * scale;
			dest.Y = direction.Y * scale;
			dest.Z = direction.Z * scale;
		}

		/// <summary>
		/// The part of the input along the normal is removed, scaled by overbounce. For example, in
		/// (1,-1,0) with normal (0,1,0) gives backoff -1 and out (1,0,0). Results with a squared
		/// length below about 1e-6 become zero.
		/// </summary>
		private void ClipVelocity(ref BEPUutilities.Vector3 inVector,
								  ref BEPUutilities.Vector3 normal,
								  out BEPUutilities.Vector3 outVector, float overbounce)
		{
			outVector = inVector;
			var backoff = BEPUutilities.Vector3.Dot(inVector, normal) * overbounce;

			var change = new BEPUutilities.Vector3();
			BEPUutilities.Vector3.Multiply(ref normal, backoff, out change);
			outVector = outVector - change;

			var adjust = BEPUutilities.Vector3.Dot(outVector, normal);
			if (adjust < 0.0f)
			{
				outVector = outVector + (normal * adjust);
			}

			if (outVector.LengthSquared() < 1.0000001e-06f)
			{
				outVector.Clear();
			}
		}

		#endregion

		#region ConvexCast

		private class TraceInfo
		{
			public BEPUutilities.Vector3 endPos;
			public BEPUutilities.Vector3 normal;
			public float fraction;
		}

		private TraceInfo localTraceInfo = new TraceInfo();
		private BEPUutilities.RayHit localRayHit = new BEPUutilities.RayHit();


		/// <summary>
		/// localRayHit.T starts at 2, so every hit reported with T below 2 can win. When a hit has
		/// no T below 2, or the scene reports nothing, the no-hit branch sets fraction 1 and endPos
		/// to start plus sweep and leaves normal as it was.
		/// </summary>
		public bool ConvexCast(
			ref BEPUutilities.Vector3 startingPosition,
			ref BEPUutilities.Vector3 sweep)
		{
			var hit = false;

			hitCollection.Clear();

			if (PhyScene.ConvexCast(Body, 
				ref startingPosition, ref sweep, hitCollection))
			{
				localRayHit.T = 2f;

				for (var i = 0; i < hitCollection.Count; i++)
				{
					var hitInfo = hitCollection[i];
					if (hitInfo.T < localRayHit.T)
					{
						localRayHit = hitInfo;
						hit = true;
					}
					else if (hitInfo.T == localRayHit.T && hitInfo.T < 1)
					{
						// Hits at the same nearest T below 1 have their normals summed and
						// renormalized, which averages the contact direction.
						BEPUutilities.Vector3.Add(ref localRayHit.Normal, ref hitInfo.Normal, out localRayHit.Normal);
						localRayHit.Normal.Normalize();
					}
				}
			}

			if (!hit)
			{
				localTraceInfo.fraction = 1.0f;
				localTraceInfo.endPos = startingPosition + sweep;
				return false;
			}
			else
			{
				localTraceInfo.fraction = localRayHit.T;
				localTraceInfo.normal = localRayHit.Normal;
				localTraceInfo.endPos = localRayHit.Location;
				return true;
			}
		}

		#endregion

		//======================================================================================
		//---------------------------------Tolerace constants-----------------------------------

		//Maximum planes for stepmove
		private const int maxPlanes = 4;

		//Tolerances for the raycast
		private const float tolerance = 0.001f;

		public class CharacterTag
		{
		}

		//=========================================================================================
		//------------------------------------Movement Vars----------------------------------------
		public float SpeedDamping;

		public BEPUutilities.Vector3 size = new BEPUutilities.Vector3();
		public BEPUutilities.Vector3 velocity;
		private float MaxSpeed;

		private float surfaceFriction = 1;

		private float stepSize = 0.4f;
		private float jumpHeight = 0.4f;
		private float jumpSpeed = 0.4f;

		private bool jumpFlag = false;
		/// <summary>
		/// This is only the value before the first enabled Update, which replaces it with dt.
		/// </summary>
		private float tickTime = 1.0f / 60.0f;

		private BEPUutilities.Vector3 horizontalMovement = new BEPUutilities.Vector3();
		private BEPUutilities.Vector3 frameVelocity = new BEPUutilities.Vector3();
		private BEPUutilities.Vector3 wishDir = new BEPUutilities.Vector3();

		private BEPUutilities.Vector3 upVector = new BEPUutilities.Vector3();
		private BEPUutilities.Vector3 downVector = new BEPUutilities.Vector3();

		private BEPUutilities.Vector3
			offsetVector = new BEPUutilities.Vector3();

		private BEPUutilities.Vector3 transformPosition;
		private BEPUutilities.Vector3[] planes = new BEPUutilities.Vector3[maxPlanes];

		private BEPUutilities.Quaternion orientation = BEPUutilities.Quaternion.Identity;

		public float Gravity { get; set; }
		public float SlopeFriction { get; set; }

		public float Acceleration { get; set; }
		public float Friction { get; set; }
		public float StopSpeed { get; set; }

		public float StepSize
		{
			get { return stepSize; }
			set
			{
				upVector.Y = value;
				// The downward probe is 15% longer than a step, so StayOnGround can reach ground
				// just below a full step.
				downVector.Y = -value * 1.15f;
				stepSize = value;
			}
		}

		public float JumpHeight
		{
			get { return jumpHeight; }
			set
			{
				jumpHeight = value;
				// The initial speed sqrt(2gh) reaches height h under gravity g. It is recomputed
				// only here, so changing Gravity later leaves jumpSpeed as it was.
				jumpSpeed = (float)System.Math.Sqrt(2f * Gravity * JumpHeight);
			}
		}

		public float ForwardSpeed { get; set; }
		public float SideSpeed { get; set; }
		public float BackwardSpeed { get; set; }

		public float AirMaxSpeed { get; set; }

		public float StepOffset { get; set; }
		public float FallSpeed { get; set; }
		public bool FixedSpeed { get; set; }
		public bool Enabled { get; set; }

		#region ConvexCast

		/// <summary>
		/// This list is reused by every cast and cleared at its start.
		/// </summary>
		private List<BEPUutilities.RayHit> hitCollection =
			new List<BEPUutilities.RayHit>(16);

		#endregion
	}

}
