/*
 * A Monitor that starts with an empty schema and a logger sized 5000, lets callers register named
 * table sets with their types, and has its time set by the caller.
 */
using BEPUutilities;
using Common.Debug;
using Common.Game.Input;
using ES;
using ES.Constraints;

namespace Common.Game
{
    public class MatchMonitor : Monitor
    {

        public MatchMonitor()
        {
            Schema = new Schema();
            Init(new Logger(5000));
        }

        public void AddTableset(string name, ITableSet tableset)
        {
            Schema.AddTableSetType(name, tableset.GetType());
            tablesets[name] = tableset;
        }

        public void UpdateTime(int t)
        {
            time = t;
        }
    }
}
