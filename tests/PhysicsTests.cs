using System.Collections.Generic;
using System.Linq;
using BEPUutilities;
using Common.Game.Physics;
using Xunit;

public class PhysicsTests
{
	static PhyBepuDesc Box(float x, float y, float z, float w, float h, float l)
	{
		return new PhyBepuDesc { type = BepuEntityType.Box, position = new Vector3(x, y, z), orientation = Quaternion.Identity, width = w, height = h, length = l };
	}

	// A controller set up as PhyBepuScene sets one up from its CharacterControllerDesc.
	static PhyCharacterController Walker(PhyScene scene, Vector3 feet)
	{
		var c = new PhyCharacterController(scene, feet, 1.8f, 0.4f, true);
		c.Acceleration = 10; c.Gravity = 20; c.Friction = 6; c.StopSpeed = 1; c.StepSize = 0.5f; c.JumpHeight = 1.2f; c.SlopeFriction = 1;
		c.ForwardSpeed = 5; c.SideSpeed = 5; c.BackwardSpeed = 3; c.AirMaxSpeed = 1; c.SpeedDamping = 1;
		c.LookRotation = Quaternion.Identity;
		c.IsOnGround = true;
		scene.AddCapsule(c.Body);
		return c;
	}

	static List<Vector3> Walk(PhyCharacterController c, Vector2 wish, int ticks)
	{
		var path = new List<Vector3>();
		c.WishDirection = wish;
		for (int i = 0; i < ticks; i++) { c.Update(1f / 30f); path.Add(c.Position); }
		return path;
	}

	// A sweep keeps its nearest hit; the scene's tree hands over the far wall first.
	[Fact]
	public void WalkerStopsAtTheNearerWallFaceAndSlidesAlongIt()
	{
		var scene = new PhyScene();
		scene.Add(new[] { Box(0, -0.5f, 0, 40, 1, 40), Box(0, 1.5f, 3.5f, 40, 3, 1), Box(0, 1.5f, 3.7f, 40, 3, 1) });
		var fast = Walker(scene, new Vector3(0, 0, 2));
		fast.velocity = new Vector3(0, 0, 30);
		var end = Walk(fast, new Vector2(0, 1), 1)[0];
		Assert.InRange(end.Z, 2.59f, 2.6f);

		var slant = Walker(scene, new Vector3(5, 0, 0));
		var path = Walk(slant, new Vector2(-1, 1), 40);
		Assert.InRange(path[39].Z, 2.59f, 2.6f);
		Assert.InRange(path[39].Y, 0f, 0.01f);
		Assert.True(path[39].X - path[29].X > 1.5f);

		// A sweep that leaves the side of a box before it reaches the line of its front passes the corner.
		var at = new RigidTransform(new Vector3(0, 1.5f, 3), Quaternion.Identity);
		var pillar = PBox.CreateBrushFromBox(1, 1.5f, 1, ref at);
		Vector3 start = new Vector3(1, 1.5f, 1), sweep = new Vector3(1, 0, 1);
		Assert.False(new PTracer().TraceCapsuleThroughBrush(ref pillar, 0.5f, 0.4f, ref start, ref sweep, out _));
		// One that starts just inside the box is kept there only while it moves inward.
		start = new Vector3(0, 1.5f, 1.7f);
		sweep = new Vector3(0, 0, -1);
		Assert.False(new PTracer().TraceCapsuleThroughBrush(ref pillar, 0.5f, 0.4f, ref start, ref sweep, out _));
		sweep = new Vector3(0, 0, 0.1f);
		Assert.True(new PTracer().TraceCapsuleThroughBrush(ref pillar, 0.5f, 0.4f, ref start, ref sweep, out RayHit embedded) && embedded.T == 0);
	}

	[Fact]
	public void WalkerClimbsAStepBelowItsStepSizeOnly()
	{
		var scene = new PhyScene();
		scene.Add(new[] { Box(0, -0.5f, 0, 40, 1, 40), Box(-3, 0.15f, 3, 4, 0.3f, 2), Box(3, 0.4f, 3, 4, 0.8f, 2) });
		var low = Walker(scene, new Vector3(-3, 0, 0));
		var high = Walker(scene, new Vector3(3, 0, 0));
		var onStep = Walk(low, new Vector2(0, 1), 20)[19];
		Assert.InRange(onStep.Y, 0.3f, 0.31f);
		Assert.True(onStep.Z > 2.5f);
		var beyond = Walk(low, new Vector2(0, 1), 20)[19];
		Assert.True(beyond.Z > 5f);
		Assert.InRange(beyond.Y, 0f, 0.01f);
		var blocked = Walk(high, new Vector2(0, 1), 40)[39];
		Assert.InRange(blocked.Z, 1.59f, 1.6f);
		Assert.InRange(blocked.Y, 0f, 0.01f);
	}

	[Fact]
	public void JumpRisesToJumpHeightAndLands()
	{
		var scene = new PhyScene();
		scene.Add(new[] { Box(0, -0.5f, 0, 40, 1, 40) });
		var c = Walker(scene, new Vector3(0, 0, 0));
		c.Jump = true;
		c.Update(1f / 30f);
		c.Jump = false;
		var path = Walk(c, new Vector2(0, 0), 30);
		Assert.InRange(path.Max(p => p.Y), 1.1f, 1.25f);
		Assert.InRange(path[29].Y, 0f, 0.01f);
		Assert.True(c.IsOnGround);
	}

	// PhyBepuScene lets a crouched character stand only when a sweep up by the height difference
	// from its body hits nothing.
	[Fact]
	public void CrouchedWalkerPassesUnderALowCeilingAndCannotStandThere()
	{
		var scene = new PhyScene();
		scene.Add(new[] { Box(0, -0.5f, 0, 40, 1, 40), Box(0, 1.9f, 4, 40, 1, 2) });
		var standing = Walker(scene, new Vector3(-2, 0, 0));
		Assert.InRange(Walk(standing, new Vector2(0, 1), 40)[39].Z, 2.59f, 2.6f);

		var crouched = Walker(scene, new Vector3(2, 0, 0));
		crouched.Height = 1.0f;
		Assert.Equal(0f, crouched.Position.Y);
		var under = Walk(crouched, new Vector2(0, 1), 24)[23];
		Assert.InRange(under.Z, 3.2f, 4.8f);
		var body = crouched.BodyPosition;
		var up = new Vector3(0, 0.8f, 0);
		Assert.True(crouched.ConvexCast(ref body, ref up));
		var outside = Walk(crouched, new Vector2(0, 1), 30)[29];
		Assert.True(outside.Z > 6f);
		body = crouched.BodyPosition;
		Assert.False(crouched.ConvexCast(ref body, ref up));
	}

	// Terrain is a grid of triangle prisms; a walker dropped onto a slope walks up it.
	[Fact]
	public void WalkerFollowsATerrainSlope()
	{
		var heights = new float[20, 20];
		for (int x = 0; x < 20; x++) for (int z = 0; z < 20; z++) heights[x, z] = 0.2f * z;
		var scene = new PhyScene();
		scene.Add(new[] { new PhyBepuDesc { type = BepuEntityType.Terrain, position = new Vector3(0, 0, 0), scale = new Vector3(1, 1, 1), orientation = Quaternion.Identity, heights = heights } });
		var c = Walker(scene, new Vector3(5, 0.6f, 2));
		var end = Walk(c, new Vector2(0, 1), 40)[39];
		Assert.True(end.Z > 8f);
		Assert.InRange(end.Y - 0.2f * end.Z, 0f, 0.05f);
	}

	// A standing capsule (the tutorial's door) blocks walkers until it is taken out of the scene.
	[Fact]
	public void CapsuleColliderBlocksUntilRemoved()
	{
		var scene = new PhyScene();
		scene.Add(new[] { Box(0, -0.5f, 0, 40, 1, 40) });
		var door = new PCapsule(1.5f, 0.5f);
		var at = new Vector3(0, 1.5f, 0);
		door.RefreshBoxBrush(ref at);
		scene.AddCapsule(door);
		var c = Walker(scene, new Vector3(0, 0, -3));
		Assert.InRange(Walk(c, new Vector2(0, 1), 30)[29].Z, -1f, -0.5f);
		scene.RemoveCapsule(door);
		Assert.True(Walk(c, new Vector2(0, 1), 20)[19].Z > 1f);
	}
}
