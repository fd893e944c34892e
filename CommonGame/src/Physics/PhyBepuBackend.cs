using ES;
using System.IO;
using Common.Debug;
using BEPUutilities;
using BEPUphysics.BroadPhaseEntries;

namespace Common.Game.Physics
{
    public class PhyBepuBackend
    {
        internal readonly ILogger log;

        public PhyBoss boss { get; protected set; }

        public PhyBepuBackend(PhyBoss boss)
        {
            this.boss = boss;
            log = boss.monitor.Log;

            // Registers web handlers that save or reload the shared physics tables on the server.
            boss.monitor.RegisterWWW((s, e) =>
            {
                s.AddHandler("/phy/save/", ctx =>
                {
                    Editor.Save(boss.tables, "gameserver/phy_common_data.json");
                    return "saved";
                });

                s.AddHandler("/phy/load/", ctx =>
                {
                    // Tables are cleared first so the load does not merge into stale entries; a
                    // failed load leaves them empty.
                    boss.tables.Reset();
                    Editor.Load(boss.tables, "gameserver/phy_common_data.json");
                    return "loaded";
                });
            });
        }

        /// <summary>
        /// Not using physics scene so we turn this off.
        /// </summary>
        /// <returns></returns>
        public bool Start() { return true; }

        /// <summary>
        /// Merges the tables we loaded from disk with the hitboxes
        /// </summary>
        /// <returns></returns>
        public void LoadCommonData(PhyDescTables tables)
        {
            // A missing legacy file is not an error; tables stay as they were.
            if(System.IO.File.Exists("gameserver/hit_boxes.json"))
            {
                var legacy = new PhyDescTables();
                Editor.Load(legacy, "gameserver/hit_boxes.json");
                // The legacy hitbox tables are merged into the given tables, not swapped in.
                tables.Merge(legacy);
            }
        }

        public void Shutdown() { }

        /// Load everything required to simulate physics up until the point we load a Scene.
        public void Load(string commonDataFileName)
        {
            // load our common data
            Editor.Load(boss.tables, commonDataFileName);
        }

        public PhyBepuScene CreateScene(PhyBepuDesc[] phyDesc)
        {
            return new PhyBepuScene(this, phyDesc);
        }
    }
}
