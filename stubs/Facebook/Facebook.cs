// Stand-in for the Facebook SDK (Facebook.Unity): initialisation completes at once; app activation does nothing.
using System;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }
        public static void ActivateApp() { }
    }
}
