using GameClient.Resources;
using GameClient.UI.HUD;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameClient.Managers
{
    /// <summary>
    /// The minimap of the match scene: its picture, named after the scene, is put on the HUD's
    /// minimap image when a match scene loads and taken away when it unloads. The picture is a top
    /// view of the map centred on the world origin, one texel to a metre; the HUD's MiniMap
    /// viewport shows its whole width.
    /// </summary>
    public static class MiniMapManager
    {
        private static bool loaded;
        private static Texture map;

        public static void LoadMinimap()
        {
            loaded = true;
            map = null;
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
                map = texture;
                MiniMapImage.SetEnabled();
            });
        }

        public static void UnloadMinimap()
        {
            loaded = false;
            map = null;
            MiniMapImage.SetDisabled();
        }

        public static bool IsMiniMapLoaded()
        {
            return loaded && map != null;
        }

        /// <summary>
        /// A world position (x, z) in texels of the picture, from its lower left corner.
        /// </summary>
        public static Vector2 GlobalPositionToMap(Vector2 position)
        {
            return position + new Vector2(map.width, map.height) / 2;
        }

        /// <summary>
        /// Viewport units to a texel.
        /// </summary>
        public static float GetMiniMapScale()
        {
            return map.width > 0 ? GetMiniMapViewPortSize().x / map.width : 1f;
        }

        public static Vector2 GetMiniMapViewPortSize()
        {
            var viewPort = GuiManager.GuiCanvas.Find("MiniMap").GetComponent<RectTransform>().rect;
            return new Vector2(viewPort.width, viewPort.height);
        }
    }
}
