// The map scenes' part: on the load of a scene whose physics the client's data holds (gameserver/maps/<map>), the
// scene's physics for the match worker, the camera, the match wrapper and the AFK kick.
using GameClient;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Program
{
    // From now on every load of a map scene creates its objects.
    public static void AddMapScenes()
    {
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            var physics = UnityEngine.Resources.Load<TextAsset>("gameserver/maps/" + scene.name);
            if (physics != null) CreateMapScene(physics);
        };
    }

    static void CreateMapScene(TextAsset physics)
    {
        GameClient.Loaders.SceneLoader.ScenePhysics = physics.bytes;
        new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
        new GameObject("GameMatch", typeof(GameMatchWrapper));
        new GameObject("AFKKick", typeof(AFKKick));
    }
}
