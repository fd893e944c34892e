/*
 * Holds the physics description tables and the backend that consumes them. The constructor
 * registers web handlers on the monitor that create description rows, start or shut down the
 * backend, and push the tables into it. Start only succeeds after SetBackend has installed a
 * backend, and on success it loads the current tables into that backend. The handlers and the
 * table editor read the tables field each time they run, so a set installed later through
 * InitCommonData is the one they see.
 */
using System;
using ES;
using BEPUutilities;

namespace Common.Game.Physics
{
	public class PhyDescTables : TableSet<PhyDescTables>
	{
		/// <summary>
		/// Entity ids for description rows are taken from this range, and hit box descriptions use
		/// the adjacent range that follows it.
		/// </summary>
		[Range(5000000000UL, 5500000000UL)]
		public EIDRange descEntity;

		public Table<RigidBody> rigidBody;
		public Table<Material> material;
		public Table<Label> label;
		public Table<Shape> shape;
		public Table<SphereShape> sphere;
		public Table<BoxShape> box;
		public Table<CapsuleShape> capsule;
		public Table<CharacterControllerDesc> characterController;

		public Table<HitBoxDesc> hitBoxDesc;
		public Table<MannequinDesc> mannequinDesc;

		[Range(5500000000UL, 6000000000UL)]
		public EIDRange hitBoxDescEntity;

		/// <summary>Reads the tables from the lines of a file Common.Debug.Editor.Save wrote (as Editor.Load).</summary>
		public void UnpackJSON(string[] lines)
		{
			// The lines are rejoined with newline separators so the loader receives the whole file
			// as one string.
			Common.Debug.Editor.LoadJson(this, string.Join("\n", lines));
		}
	}

	public struct MannequinDesc : IComponent
	{
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 size;
		public MannequinType type;

		public static ulong GetID(MannequinType type)
		{
			// The id is a fixed base plus the enum's numeric value, so each MannequinType gets its
			// own id just past the end of the hitBoxDescEntity range.
			return 6000000000UL + (ulong)type;
		}
	}

	public class PhyBoss
	{
		public delegate PhyBepuBackend CreateBackend(PhyBoss boss);
		public PhyBepuBackend backend { get; private set; }
		public PhyDescTables tables = new PhyDescTables();
		public readonly Monitor monitor;

		public PhyBoss(Monitor monitor)
		{
			this.monitor = monitor;
			// The handlers and the editor binding are only installed when the monitor calls this
			// delegate with its server and editor.
			monitor.RegisterWWW(delegate (AutoServer.Server www, Common.Debug.Editor editor)
			{
				www.AddHandler("/phy/start/", (string ctx) => { return Start() ? "true" : "false"; });
				www.AddHandler("/phy/shutdown/", (string ctx) => { Shutdown(); return ""; });
				www.AddHandler("/phy/new_body/", delegate (string req)
				{
					// The request body must be a decimal ulong; ulong.Parse throws on anything
					// else, and on empty input, before any table is touched.
					var delta = ulong.Parse(req);
					// The client offsets the range's next id. For example, if Next() returns N and
					// the request is "3", the row is created under N + 3.
					var id = tables.descEntity.Next() + delta;
					tables.rigidBody.ApplyEditorAdd(id);
					monitor.Editor.SetSelected(id);
					return id.ToString();
				});
				www.AddHandler("/phy/new_material/", delegate (string req)
				{
					var delta = ulong.Parse(req);
					var id = tables.descEntity.Next() + delta;
					tables.material.ApplyEditorAdd(id);
					monitor.Editor.SetSelected(id);
					return id.ToString();
				});
				www.AddHandler("/phy/new_sphere/", delegate (string req)
				{
					var delta = ulong.Parse(req);
					var id = tables.descEntity.Next() + delta;
					// The Shape row and the SphereShape row share one id, which links the generic
					// shape to its sphere data.
					tables.shape.Add(id, new Shape());
					tables.sphere.Add(id, default(SphereShape));
					return id.ToString();
				});
				www.AddHandler("/phy/new_box/", delegate (string req)
				{
					var delta = ulong.Parse(req);
					var id = tables.descEntity.Next() + delta;
					tables.shape.Add(id, new Shape());
					tables.box.Add(id, default(BoxShape));
					return id.ToString();
				});

				www.AddHandler("/phy/new_capsule/", delegate (string req)
				{
					var delta = ulong.Parse(req);
					var id = tables.descEntity.Next() + delta;
					tables.shape.Add(id, new Shape());
					tables.capsule.Add(id, default(CapsuleShape));
					return id.ToString();
				});

				www.AddHandler("/phy/new_character_controller/", delegate (string req)
				{
					var delta = ulong.Parse(req);
					var id = tables.descEntity.Next() + delta;
					tables.characterController.Add(id, default(CharacterControllerDesc));
					return id.ToString();
				});

				www.AddHandler("/phy/init_tables/", (string ctx) =>
				{
					this.backend.LoadCommonData(tables);
					return "";
				});
				// The lambda reads the field each time it is called, so the editor follows a table
				// set replaced by InitCommonData.
				editor.AddTableSetEdit("phy", () => tables);
			});
		}
		public bool Start()
		{
			// The && stops evaluation when no backend is set, so Start returns false without
			// calling anything.
			var start = backend != null && backend.Start();
			if (start)
			{
				backend.LoadCommonData(tables);
			}
			return start;
		}
		public void Shutdown()
		{
			if (backend != null)
			{
				backend.Shutdown();
			}
		}

		public PhyBepuBackend SetBackend(CreateBackend create)
		{
			// The factory receives this boss, so the backend can reach the tables and monitor
			// while it is being built.
			backend = create(this);
			return backend;
		}

		public void InitCommonData(PhyDescTables t)
		{
			tables = t;
		}
	}
}
