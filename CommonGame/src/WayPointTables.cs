/*
 * Table set for waypoints, with an entity id range of 1000000 to 2000000.
 */
using BEPUutilities;
using ES;

namespace Common.Game
{
    public class WayPointTables : TableSet<WayPointTables>
    {
        [DontPack]
        public Table<WayPoint> wayPoint;

        [Range(1000000UL, 2000000UL)]
        public EIDRange wayPointEntity;

    }
}
