using GameClient.Resources;
using GameClient.UI.HUD;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameClient.Managers
{
    /// <summary>
    /// The minimap of the match scene: its picture, named after the scene, is put on the HUD's
    /// minimap image when a match scene loads and taken away when it unloads.
    /// </summary>
    public static class MiniMapManager
    {
        private static bool loaded;

        public static void LoadMinimap()
        {
            loaded = true;
            var sceneName = SceneManager.GetActiveScene().name;
            ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(sceneName, ResourceType.MapMiniature, ResourceFormat.Sprite), asset =>
            {
                var image = Object.FindObjectOfType<MiniMapImage>();
                var texture = asset as Texture;
                if (!loaded || image == null || texture == null)
                {
                    return;
                }
                image.Map = texture;
                MiniMapImage.SetEnabled();
            });
        }

        public static void UnloadMinimap()
        {
            loaded = false;
            MiniMapImage.SetDisabled();
        }
    }
}
