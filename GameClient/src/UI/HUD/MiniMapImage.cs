/*
 * Wraps the RawImage that shows the minimap. It exposes the image's texture, lets static callers
 * toggle the most recently enabled instance, and passes pivot, scale and rotation to the image's
 * material.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.HUD
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(RawImage))]
	public class MiniMapImage : MonoBehaviour
	{
		public Texture Map {
			get {
				return rawImage.texture;
			}
			set {
				rawImage.texture = value;
			}
		}

		public static void SetDisabled()
		{
			// Does nothing if no instance has been enabled yet or the instance or image has been
			// destroyed.
			if (instance && instance.rawImage)
				instance.rawImage.enabled = false;
		}

		public static void SetEnabled()
		{
			if (instance && instance.rawImage)
				instance.rawImage.enabled = true;
		}

		private static MiniMapImage instance;

		private RawImage rawImage;

		private void OnEnable()
		{
			instance = this;
			rawImage = GetComponent<RawImage>();
		}

		public void SetTransform(Vector2 pivot, Vector2 scale, float angle)
		{
			float rad = angle * Mathf.Deg2Rad;
			float sin = Mathf.Sin(rad);
			float cos = Mathf.Cos(rad);
			rawImage.material.SetVector("_PivotScale", new Vector4(pivot.x, pivot.y, scale.x, scale.y));
			// Rotation is sent as a 2x2 matrix. At 90 degrees it is (0, 1, -1, 0).
			rawImage.material.SetVector("_Rotation", new Vector4(cos, sin, -sin, cos));
		}
	}
}
