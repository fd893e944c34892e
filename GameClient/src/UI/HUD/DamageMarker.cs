/*
 * Shows a HUD marker on the game overlay that points from the local camera toward a stored world
 * position, fading in and out. AddDamageMarker builds it from a prefab. SetPosition shows it with
 * a fast fade-in, and HideMarker with the matching Id starts a slow fade-out. Update turns it and
 * moves alpha each frame. At zero alpha it calls DisableMarker, which deactivates the object and
 * clears Id.
 */
using GameClient.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.HUD
{
	public class DamageMarker : MonoBehaviour
	{
		/// <summary>
		/// Alpha change per second: from 0 the marker is fully opaque in 0.1 s, while fading out
		/// from 1 at HideSpeed takes 2 s.
		/// </summary>
		private const float ShowSpeed = 10f;
		private const float HideSpeed = 0.5f;

		private Image image;
		private Vector3 position;
		private bool isVisible;
		private GameObject markerObject;

		public ulong Id { get; set; }

		public static DamageMarker AddDamageMarker()
		{
			var prefab = UnityEngine.Resources.Load<GameObject>("Prefabs/UI/HUD/DamageMarker");
			if (prefab == null)
			{
			    string errorStr = "Could not load damage marker! Resource path: \"Prefabs/UI/HUD/DamageMarker\"";
				Debug.LogError(errorStr);
				GameMatch.Log.Fatal(Common.Debug.LogTag.Client, errorStr);
				return null;
			}

			var markerObj = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
			// AddComponent runs Awake at once, so the image starts at alpha 0 before markerObject
			// is assigned; Awake does not use markerObject.
			var marker = markerObj.AddComponent<DamageMarker>();
		    marker.markerObject = markerObj;

		    var rectTransform = markerObj.GetComponent<RectTransform>();
            rectTransform.SetParent(GuiManager.GameOverlayParent, false);
			rectTransform.localPosition = Vector3.zero;
			rectTransform.localRotation = Quaternion.identity;
			return marker;
		}

		private void Awake()
		{
		    image = transform.Find("Image").GetComponent<Image>();
			AddAlphaToImage(-1f);
		}

		public void SetPosition(Vector3 position)
		{
			this.position = position;
			isVisible = true;
		    markerObject.SetActive(true);
		}

		public void HideMarker(ulong id)
		{
		    if (Id == id)
		    {
		        isVisible = false;
		    }
		}

		public void DisableMarker()
		{
		    markerObject.SetActive(false);

			image.color = new Color(image.color.r, image.color.g, image.color.b, 0);

			Id = 0;
		}

		private float AddAlphaToImage(float alpha)
		{
			float currentAlpha = image.color.a;
			currentAlpha = Mathf.Clamp(currentAlpha + alpha, 0, 1);
			image.color = new Color(image.color.r, image.color.g, image.color.b, currentAlpha);
			return currentAlpha;
		}

		private void Update()
		{
		    var avatarCam = GameMatch.instance.GetAvatarManager().LocalAvatarCamera;
		    if (avatarCam != null)
		    {
		        UpdateRotation(avatarCam.transform);
            }

            if (!isVisible)
			{
				if (AddAlphaToImage(-HideSpeed * Time.deltaTime) <= 0)
				{
					DisableMarker();
				}
				return;
			}

			AddAlphaToImage(ShowSpeed * Time.deltaTime);
		}

		private void UpdateRotation(Transform avatarTransform)
		{
			// Yaw of the camera minus yaw of the direction to the stored position; camera yaw 90
			// and target direction yaw 30 give 60, turning the marker 60 degrees about the screen
			// axis.
			float angleRotation = (avatarTransform.rotation.eulerAngles - Quaternion.LookRotation(position - avatarTransform.position).eulerAngles).y;
			transform.localRotation = Quaternion.Euler(0, 0, angleRotation);
		}
	}
}
