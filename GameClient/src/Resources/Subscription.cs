/*
 * Ties one requester's callback to a ResourceLoader: it reports the loader's progress until
 * unsubscribed, and invokes the callback at most once, after which Loading is false.
 */
namespace GameClient.Resources {
    public class Subscription {
        private object callback;
        private ResourceLoader loader;

        public bool Loading { get; private set; }

        public Subscription(ResourceLoader loader, object callback) {
            Loading = true;
            this.loader = loader;
            this.callback = callback;
        }

        public void Unsubscribe() {
            Loading = false;
            loader = null;
        }

        /// <summary>
        /// The callback must be an Action&lt;string, T&gt; matching the resource type passed, such
        /// as Object[] for bundles or string for scenes.
        /// </summary>
        public void CallCallback<T>(string url, T resource) {
            if (callback != null) {
                (callback as System.Action<string, T>)(url, resource);
                callback = null;
            }
            Loading = false;
        }

        public float AbsoluteProgress() {
            return loader != null ? loader.AbsoluteProgress() : 0;
        }

        public float LoadingWeight() {
            return loader != null ? loader.AbsoluteWeight() : 0;
        }

        /// <summary>
        /// A detached subscription reports full progress, 1, but zero weight.
        /// </summary>
        public float Progress() {
            return loader != null ? loader.Progress() : 1;
        }
    }
}
