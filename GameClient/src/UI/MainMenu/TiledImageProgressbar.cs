/*
 * Shows progress as a tiled image whose width equals the sprite width times the copy count. For
 * example, 2.5 copies of a 40-pixel sprite gives 100 pixels. It starts at zero width.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu
{
	public class TiledImageProgressbar
	{
		private Image image;

		public TiledImageProgressbar(Image image)
		{
			this.image = image;
			this.image.SetNativeSize();
			this.image.type = Image.Type.Tiled;

			Set(0f);
		}

		public void Set(float copiesAmount)
		{
			image.rectTransform.sizeDelta = new Vector2(image.sprite.rect.width * copiesAmount, image.sprite.rect.height);
		}
	}
}
