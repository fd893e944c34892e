/*
 * Registers with the singleton manager on construction so that Initialize runs later. Initialize
 * starts Facebook SDK initialization when it has not already happened and activates the app from
 * the completion callback. It logs which branch ran and then adds a small step to the main canvas
 * progress.
 */
using Facebook.Unity; // FB
using Common.Debug;
using GameClient.UI;


namespace GameClient
{
    class Facebook : IInitializator
    {
        public Facebook()
        {
            SingletonManager.AddInitializator(this);
        }

        public void Initialize()
        {
            // analytics - start
            ClientMonitor.logger.Add(LogLevel.Info, LogTag.FACEBOOK, "Check Facebook initialization!", 0);

            if (!FB.IsInitialized)
            {
                ClientMonitor.logger.Add(LogLevel.Info, LogTag.FACEBOOK, "Start Facebook initialization!", 0);

                FB.Init(() =>
                {
                    ClientMonitor.logger.Add(LogLevel.Info, LogTag.FACEBOOK, "Facebook init complete! Activate App!", 0);

                    // Activation waits for the init callback, because the SDK must be initialized
                    // first.
                    FB.ActivateApp();
                });
            }
            else
            {
                ClientMonitor.logger.Add(LogLevel.Info, LogTag.FACEBOOK, "Facebook already initialized!", 0);
            }

            // This runs in both branches without waiting for the init callback to fire.
            MainCanvas.AddProgress(0.01f);

            // analytics - end
        }
    }
}
