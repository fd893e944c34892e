/*
 * Table set holding a single table of navigation agents.
 */
using BEPUutilities;
using ES;

namespace Common.Game
{
    public class NavAgentTables : TableSet<NavAgentTables>
    {
        public Table<NavAgent> navAgent;
    }
}
