// The map scenes' part: on the load of a map other than the tutorial's whose physics the client's data holds
// (gameserver/maps/<map>), the camera, the match wrapper and the AFK kick.
using GameClient;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Program
{
    // On the load of a map scene, its objects.
    public static void MapSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != "mobile_tutorial" && UnityEngine.Resources.Load<TextAsset>("gameserver/maps/" + scene.name) != null) CreateMapScene();
    }

    static void CreateMapScene()
    {
        new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
        new GameObject("GameMatch", typeof(GameMatchWrapper));
        new GameObject("AFKKick", typeof(AFKKick));
    }
}
