/*
 * Adapts the monitor base to the client: construction stores the instance and the client logger in
 * static fields, sets a new schema, and then initializes the base with that logger. The time value
 * is taken from Unity's real time since startup.
 */
using Common;
using Common.Debug;
using ES;
using ES.Constraints;
using ES.Events;
using UnityEngine;

namespace GameClient
{
    public class ClientMonitor : ES.Monitor
    {
        public static ClientLogger logger;

        public static ClientMonitor instance;

        /// <summary>
        /// Each construction overwrites both statics, so the last one built wins.
        /// </summary>
        public ClientMonitor()
        {
            instance = this;
            logger = ClientLogger.Instance;
            Schema = new Schema();
            base.Init(logger);
        }

        public new void AddTableset(string name, ITableSet tableset)
        {
        }

        public void UpdateTime()
        {
            // Stores time in microseconds since startup.
            time = (long)(Time.realtimeSinceStartup * 1000000.0);
        }
    }
}
