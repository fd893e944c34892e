
/*
 * Describes collision shapes as plain descriptors, turns arrays of them into BEPUphysics
 * collidables, and stores them in a binary format. WriteBepuDesc and ReadBepuDescStream must stay
 * in step. Both use a count, then for each descriptor a type int, position, orientation and the
 * fields for that type. ReadBepuDescMemory and ReadBepuDescFile only open a stream and hand it to
 * ReadBepuDescStream.
 */
namespace Common.Game.Physics
{
	/// <summary>
	/// One descriptor covers every shape type, and only the fields for its type are meaningful. For
	/// example, a sphere keeps width, height and the mesh arrays at their defaults.
	/// </summary>
	public class PhyBepuDesc
	{
		public BepuEntityType type;
		public BEPUutilities.Vector3 position;
		public BEPUutilities.Vector3 scale;
		public BEPUutilities.Quaternion orientation;

		// type specific
		public float width;         // box
		public float height;        // box
		public float length;        // box or capsule

		public float radius;        // capsule or sphere

		/// <summary>
		/// This file never serializes mass or reads it when building collidables.
		/// </summary>
		public float mass;	// dynamic only

		public BEPUutilities.Vector3[] meshVertices;    // mesh
		public int[] meshTriangles;					// mesh

		/// <summary>
		/// Indexed [x, z] when read back. The first dimension is written as the outer loop.
		/// </summary>
		public float[,] heights;                        // terrain
	}

	public static class PhyBepu
	{
		/// <summary>
		/// Constructs a set of bepu collidables from the given descriptors.
		/// </summary>
		public static System.Collections.Generic.List<BEPUphysics.BroadPhaseEntries.Collidable> GenerateBepuCollidables(PhyBepuDesc[] descList)
		{
			var collidables = new System.Collections.Generic.List<BEPUphysics.BroadPhaseEntries.Collidable>();

			foreach(var d in descList)
			{
				// A type value that matches no case adds nothing, so the returned list can be
				// shorter than descList.
				switch(d.type)
				{
					case BepuEntityType.Box:
						{
							var box = new BEPUphysics.CollisionShapes.ConvexShapes.BoxShape(d.width, d.height, d.length);
							var collidable = new BEPUphysics.BroadPhaseEntries.MobileCollidables.ConvexCollidable<BEPUphysics.CollisionShapes.ConvexShapes.BoxShape>(box);
							// Box, sphere and capsule get a RigidTransform built from position and
							// orientation only, so d.scale has no effect on them.
							collidable.WorldTransform = new BEPUutilities.RigidTransform(d.position, d.orientation);
							// Called after WorldTransform is assigned, so it receives the final
							// placement rather than the default transform.
							box.InitBoxHull(collidable.WorldTransform, true);
							collidables.Add(collidable);
							break;
						}
					case BepuEntityType.Sphere:
						{
							var sphere = new BEPUphysics.CollisionShapes.ConvexShapes.SphereShape(d.radius);
							var collidable = new BEPUphysics.BroadPhaseEntries.MobileCollidables.ConvexCollidable<BEPUphysics.CollisionShapes.ConvexShapes.SphereShape>(sphere);
							collidable.WorldTransform = new BEPUutilities.RigidTransform(d.position, d.orientation);
							collidables.Add(collidable);
							break;
						}
					case BepuEntityType.Capsule:
						{
							var capsule = new BEPUphysics.CollisionShapes.ConvexShapes.CapsuleShape(d.length, d.radius);
							var collidable = new BEPUphysics.BroadPhaseEntries.MobileCollidables.ConvexCollidable<BEPUphysics.CollisionShapes.ConvexShapes.CapsuleShape>(capsule);
							collidable.WorldTransform = new BEPUutilities.RigidTransform(d.position, d.orientation);
							collidables.Add(collidable);
							break;
						}
					case BepuEntityType.Mesh:
						{
							// Mesh and terrain use an AffineTransform, which is the only place
							// d.scale is applied.
							var worldMat = new BEPUutilities.AffineTransform(d.scale, d.orientation, d.position);

							var collidable = new BEPUphysics.BroadPhaseEntries.StaticMesh(d.meshVertices, d.meshTriangles, worldMat);
							collidables.Add(collidable);
							break;
						}
					case BepuEntityType.Terrain:
						{
							var worldMat = new BEPUutilities.AffineTransform(d.scale, d.orientation, d.position);

							var terrainShape = new BEPUphysics.CollisionShapes.TerrainShape(d.heights);
							var collidable = new BEPUphysics.BroadPhaseEntries.Terrain(terrainShape, worldMat);
							collidables.Add(collidable);
							break;
						}
				}
			}

			return collidables;
		}
		/// <summary>
		/// Writes the given descriptors to a file. This file can later be loaded.
		/// </summary>
		public static void WriteBepuDesc(string fileName, PhyBepuDesc[] descList)
		{
			using(var stream = System.IO.File.Create(fileName))
			using(var writer = new System.IO.BinaryWriter(stream))
			{
				// The count comes first because the reader sizes its array from it before reading
				// any descriptor.
				writer.Write(descList.Length);
				foreach(var d in descList)
				{
					// The enum is stored as an int and cast back unchanged on read, so renumbering
					// BepuEntityType breaks existing files.
					writer.Write((int) d.type);

					writer.Write(d.position.X);
					writer.Write(d.position.Y);
					writer.Write(d.position.Z);

					writer.Write(d.orientation.X);
					writer.Write(d.orientation.Y);
					writer.Write(d.orientation.Z);
					writer.Write(d.orientation.W);

					// A type with no case writes only the common header. The reader does the same,
					// so the stream stays aligned.
					switch(d.type)
					{
						case BepuEntityType.Box:
							{
								writer.Write(d.width);
								writer.Write(d.height);
								writer.Write(d.length);
								break;
							}
						case BepuEntityType.Sphere:
							{
								writer.Write(d.radius);
								break;
							}
						case BepuEntityType.Capsule:
							{
								writer.Write(d.length);
								writer.Write(d.radius);
								break;
							}
						case BepuEntityType.Mesh:
							{
								// Scale is stored only for mesh and terrain. Other types come back
								// with scale left at its default.
								writer.Write(d.scale.X);
								writer.Write(d.scale.Y);
								writer.Write(d.scale.Z);
								// Each vertex is three floats after an int count. For example, 3
								// vertices take 4 + 3·12 = 40 bytes.
								writer.Write(d.meshVertices.Length);
								for(int i = 0; i < d.meshVertices.Length; i++)
								{
									writer.Write(d.meshVertices[i].X);
									writer.Write(d.meshVertices[i].Y);
									writer.Write(d.meshVertices[i].Z);
								}
								// The triangle array is written as a flat index list, so its
								// length is the index count and not the triangle count.
								writer.Write(d.meshTriangles.Length);
								for(int i = 0; i < d.meshTriangles.Length; i++)
								{
									writer.Write(d.meshTriangles[i]);
								}
								break;
							}
						case BepuEntityType.Terrain:
							{
								writer.Write(d.scale.X);
								writer.Write(d.scale.Y);
								writer.Write(d.scale.Z);
								// Both dimensions are stored before the samples so the reader can
								// allocate the 2D array. The samples then follow row by row, with
								// the second index changing fastest.
								writer.Write(d.heights.GetLength(0));
								writer.Write(d.heights.GetLength(1));
								for(int i = 0; i < d.heights.GetLength(0); i++)
								{
									for(int j = 0; j < d.heights.GetLength(1); j++)
									{
										writer.Write(d.heights[i, j]);
									}
								}
								break;
							}
					}
				}
			}
		}
		/// <summary>
		/// Reads the given byte array as if it were a file containing the definitions of bepu bodies.
		/// </summary>
		public static void ReadBepuDescMemory(byte[] data, out PhyBepuDesc[] descList)
		{
			using(var stream = new System.IO.MemoryStream(data))
			{
				// The MemoryStream is disposed when this returns, and descList is fully built by
				// then.
				ReadBepuDescStream(stream, out descList);
			}
		}
		/// <summary>
		/// Loads the given file and reads it as a file containing a list of descriptors.
		/// </summary>
		public static void ReadBepuDescFile(string fileName, out PhyBepuDesc[] descList)
		{
			descList = null;
			using(var stream = System.IO.File.OpenRead(fileName))
			{
				ReadBepuDescStream(stream, out descList);
			}
		}
		// reads descriptors from a stream
		public static void ReadBepuDescStream(System.IO.Stream stream, out PhyBepuDesc[] descList)
		{
			descList = null;
			// Disposing the BinaryReader also closes the stream passed in, so callers cannot reuse
			// it afterwards.
			using(var reader = new System.IO.BinaryReader(stream))
			{
				// A negative count makes the array allocation throw. Data that ends early makes a
				// Read call throw EndOfStreamException partway through the list.
				int length = reader.ReadInt32();
				descList = new PhyBepuDesc[length];
				for(int j = 0; j < length; j++)
				{
					var d = new PhyBepuDesc();
					// The cast does not check the value. An unknown type reads only the header and
					// leaves the shape fields at their defaults.
					d.type = (BepuEntityType) reader.ReadInt32();

					d.position.X = reader.ReadSingle();
					d.position.Y = reader.ReadSingle();
					d.position.Z = reader.ReadSingle();
					
					d.orientation.X = reader.ReadSingle();
					d.orientation.Y = reader.ReadSingle();
					d.orientation.Z = reader.ReadSingle();
					d.orientation.W = reader.ReadSingle();

					switch(d.type)
					{
						case BepuEntityType.Box:
							{
								d.width = reader.ReadSingle();
								d.height = reader.ReadSingle();
								d.length = reader.ReadSingle();
								break;
							}
						case BepuEntityType.Sphere:
							{
								d.radius = reader.ReadSingle();
								break;
							}
						case BepuEntityType.Capsule:
							{
								d.length = reader.ReadSingle();
								d.radius = reader.ReadSingle();
								break;
							}
						case BepuEntityType.Mesh:
							{
								// Field order here must match the writer exactly: scale, vertex
								// count, vertices, index count, indices.
								d.scale.X = reader.ReadSingle();
								d.scale.Y = reader.ReadSingle();
								d.scale.Z = reader.ReadSingle();
								int vertCount = reader.ReadInt32();
								d.meshVertices = new BEPUutilities.Vector3[vertCount];
								for(int i = 0; i < vertCount; i++)
								{
									var v = new BEPUutilities.Vector3();
									v.X = reader.ReadSingle();
									v.Y = reader.ReadSingle();
									v.Z = reader.ReadSingle();
									d.meshVertices[i] = v;
								}
								int triCount = reader.ReadInt32();
								d.meshTriangles = new int[triCount];
								for(int i = 0; i < triCount; i++)
								{
									d.meshTriangles[i] = reader.ReadInt32();
								}
								break;
							}
						case BepuEntityType.Terrain:
							{
								d.scale.X = reader.ReadSingle();
								d.scale.Y = reader.ReadSingle();
								d.scale.Z = reader.ReadSingle();
								int hwidth = reader.ReadInt32();
								int hheight = reader.ReadInt32();
								// The loop order below, x outer and z inner, matches the writer's
								// i/j order. This keeps each sample at the index it was written
								// from.
								d.heights = new float[hwidth, hheight];
								for(int x = 0; x < hwidth; x++)
								{
									for(int z = 0; z < hheight; z++)
									{
										d.heights[x, z] = reader.ReadSingle();
									}
								}
								break;
							}
					}

					// A new descriptor is created for each entry, so no entries in the returned
					// array share an instance.
					descList[j] = d;
				}
			}
		}
	}
}
