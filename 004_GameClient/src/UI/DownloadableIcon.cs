using GameClient.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
    /// <summary>
    /// An icon whose texture is loaded by item name; a later request wins over one still loading.
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class DownloadableIcon : MonoBehaviour
    {
        private int version;

        public void DownloadIcon(string name, ResourceType type)
        {
            var localVersion = ++version;
            ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(name, type, ResourceFormat.Sprite), asset =>
            {
                var texture = asset as Texture;
                if (localVersion == version && texture != null && this)
                {
                    GetComponent<RawImage>().texture = texture;
                }
            });
        }
    }
}
