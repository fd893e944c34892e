using GameClient.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
    /// <summary>
    /// An icon whose texture is loaded by item name; a later request wins over one still loading. Hiding it clears the
    /// image until the next download.
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class DownloadableIcon : MonoBehaviour
    {
        private int version;

        public Color Color
        {
            get { return GetComponent<RawImage>().color; }
            set { GetComponent<RawImage>().color = value; }
        }

        public Material Material
        {
            get { return GetComponent<RawImage>().material; }
            set { GetComponent<RawImage>().material = value; }
        }

        /// <summary>An item's icon, stored under the item's name.</summary>
        public void DownloadIcon(MainMenu.BaseItemInfo item)
        {
            DownloadIcon(item.Name, ResourceType.ItemIcon);
        }

        public void DownloadIcon(string name, ResourceType type)
        {
            var localVersion = ++version;
            ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(name, type, ResourceFormat.Sprite), asset =>
            {
                var texture = asset as Texture;
                if (localVersion == version && texture != null && this)
                {
                    var image = GetComponent<RawImage>();
                    image.texture = texture;
                    image.enabled = true;
                }
            });
        }

        public void HideIcon()
        {
            ++version;
            GetComponent<RawImage>().enabled = false;
        }
    }
}
