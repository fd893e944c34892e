// Stand-in for UnityEngine.SceneManagement: loading a scene by name changes the active scene's name, destroys the
// objects not kept with DontDestroyOnLoad and fires sceneLoaded, on the next frame as the engine does, or on the first
// frame after that on which the load's allowSceneActivation is true. Scenes have no content.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal string sceneName;
        public string name => sceneName ?? "";
    }

    public class SceneManager
    {
        static Scene active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void Clear() => active = new Scene();
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            void Activate()
            {
                if (!op.allowSceneActivation)
                {
                    PlayerLoopHost.nextFrame.Add(Activate);
                    return;
                }
                foreach (GameObject g in PlayerLoopHost.objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToArray())
                    PlayerLoopHost.DestroyNow(g);
                active = new Scene { sceneName = sceneName };
                op.done = true;
                sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            }
            PlayerLoopHost.nextFrame.Add(Activate);
            return op;
        }
    }
}
