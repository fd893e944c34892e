// Stand-in for UnityEngine.SceneManagement: loading a scene by name changes the active scene's name, destroys the
// objects not kept with DontDestroyOnLoad and fires sceneLoaded, some frames after the request as the engine does, or on
// the first frame after that on which the load's allowSceneActivation is true. Scenes have no content.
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
        // A load takes its time: the scene is there on the tenth frame after the request, once its activation is allowed.
        const int LoadFrames = 10;
        public static AsyncOperation LoadSceneAsync(string sceneName) => Load(sceneName, new AsyncOperation(), LoadFrames);
        static AsyncOperation Load(string sceneName, AsyncOperation op, int frames)
        {
            PlayerLoopHost.nextFrame.Add(() =>
            {
                if (frames > 1 || !op.allowSceneActivation)
                {
                    Load(sceneName, op, frames - 1);
                    return;
                }
                foreach (GameObject g in PlayerLoopHost.objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToArray())
                    PlayerLoopHost.DestroyNow(g);
                active = new Scene { sceneName = sceneName };
                op.done = true;
                sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            });
            return op;
        }
    }
}
