/*
 * Keeps the client's monitor and analytics running: the constructor registers the object with
 * SingletonManager, Initialize creates the client monitor and the analytics over its logger, and
 * Update refreshes the monitor's time and ticks the analytics each frame.
 */
using Common.Debug;
using UnityEngine;

namespace GameClient
{
    public class LoggerConfig
    {
        public string Token;
        public LoggingMode LoggingMode;
        public Common.Debug.LogLevel MinLevel;
        public string UserIdList;
    }
    
    internal class Monitor : IInitializator, IUpdater, IDestructor
    {
        private AutoServer.AutoServerProxy proxy;
        private AutoServer.Server www;

        public Monitor()
        {
            SingletonManager.AddInitializator(this);
            SingletonManager.AddUpdater(this);
            SingletonManager.AddDestructor(this);
        }

        public void Initialize()
        {
            new ClientMonitor();

            ClientMonitor.instance.UpdateTime();

            www = null;
            Debug.Log("AutoServer disabled in client");

            Analytics.ClientAnalytics.instance = new Analytics.ClientAnalytics(ClientMonitor.logger);
        }

        public void Update()
        {
            // Relies on Initialize having run first, since ClientAnalytics.instance is only
            // assigned there.
            ClientMonitor.instance.UpdateTime();
            Analytics.ClientAnalytics.instance.Update();
        }
        

        public void Destroy()
        {
        }
    }
}
