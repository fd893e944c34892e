/*
 * Places one avatar's icon on the minimap, relative to the local camera and turned so the local
 * heading faces up. AddMiniMapMarker loads the prefab for the marker type, parents it under the
 * MiniMap object and runs UpdateMarker once; LateUpdate then repeats it every frame. UpdateMarker
 * gathers world XZ positions and yaws, decides fading, and converts positions through
 * MiniMapManager. UpdateMarkerPositionAndRotation then scales, rotates and clamps the offset.
 */
using GameClient.Managers;
using GameClient.Managers.Game;
using GameClient.Player;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.HUD
{
	public class MiniMapMarker : MonoBehaviour
	{
		public enum MarkerType : byte
		{
			LocalPlayer = 0,
			RemotePlayerFriend = 1,
			RemotePlayerEnemy = 2
		}

		private const float ShowSpeed = 10f;
		private const float HideSpeed = 0.5f;

		public MarkerType markerType;

		private Image image;
		private RectTransform rectTransform;

		private AvatarManager avatarManager;
		private AvatarDescription avatarDescription;

		public static MiniMapMarker AddMiniMapMarker(AvatarDescription avatarDescription, MarkerType markerType)
		{
			string resourcePath = "Prefabs/UI/HUD/MiniMapMarkers/";
			switch (markerType)
			{
				case MarkerType.LocalPlayer:
					resourcePath += "LocalPlayerMarker";
					break;
				case MarkerType.RemotePlayerFriend:
					resourcePath += "RemotePlayerFriendMarker";
					break;
				case MarkerType.RemotePlayerEnemy:
					resourcePath += "RemotePlayerEnemyMarker";
					break;
			}

			var prefab = UnityEngine.Resources.Load<GameObject>(resourcePath);
			if (prefab == null)
			{
			    string errorStr = "Could not load mini map marker! Resource path: \"" + resourcePath + "\"";
                Debug.LogError(errorStr);
				ClientMonitor.logger.Fatal(Common.Debug.LogTag.Client, errorStr);
				return null;
			}

			var markerObj = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);

			var rectTransform = markerObj.GetComponent<RectTransform>();
			rectTransform.SetParent(GuiManager.GuiCanvas.Find("MiniMap").GetComponent<RectTransform>());
			rectTransform.localPosition = Vector3.zero;
			rectTransform.localRotation = Quaternion.identity;
			rectTransform.localScale = Vector3.one;

			// The component is added after parenting, so its Awake finds the Image child and
			// zeroes alpha before the fields below are set and UpdateMarker runs.
			var marker = markerObj.AddComponent<MiniMapMarker>();
			marker.avatarDescription = avatarDescription;
			marker.markerType = markerType;
			marker.avatarManager = GameMatch.instance.GetAvatarManager();
			marker.UpdateMarker();

			return marker;
		}

		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			image = transform.Find("Image").GetComponent<Image>();
			AddAlphaToImage(-1f);
		}

		public void DestroyMarker()
		{
			// Disabling first keeps LateUpdate from running again before Unity destroys the object
			// at the end of the frame.
			enabled = false;
			Destroy(gameObject);
		}

		private void AddAlphaToImage(float alpha)
		{
			float currentAlpha = image.color.a;
			currentAlpha = Mathf.Clamp(currentAlpha + alpha, 0, 1);
			image.color = new Color(image.color.r, image.color.g, image.color.b, currentAlpha);
		}

		private void LateUpdate()
		{
			UpdateMarker();
		}

		private void UpdateMarker()
		{
			if (markerType != MarkerType.RemotePlayerEnemy)
			{
				AddAlphaToImage(ShowSpeed * Time.deltaTime);
			}

			Vector2 localPosition;
			float localRotationInDeg;
			// With no local camera, the world origin and yaw 0 are used as the viewer's position
			// and heading.
			if (avatarManager.LocalAvatarCameraWithWeaponCamera == null)
			{
				localPosition = Vector2.zero;
				localRotationInDeg = 0f;
			}
			else
			{
				var cameraRootTransform = avatarManager.LocalAvatarCameraWithWeaponCamera.CameraRootTransform;

				localPosition = new Vector2(cameraRootTransform.position.x, cameraRootTransform.position.z);
				localRotationInDeg = cameraRootTransform.rotation.eulerAngles.y;
			}

			if (markerType == MarkerType.RemotePlayerEnemy)
			{
				// An enemy fades in only if its last shot is under 30 units of gamestate.Time old;
				// if it shot recently but is farther than its maxEnemyVisibleDistanceOnMap, alpha
				// is left unchanged.
				if (avatarDescription.lastShotTime + 30 > GameMatch.instance.gamestate.Time)
				{
					var localAvatarDescription = GameMatch.instance.GetAvatarManager().LocalAvatarDescription;
					if (localAvatarDescription == null)
					{
				        AddAlphaToImage(ShowSpeed * Time.deltaTime);
					}
					else
					{
						float visibilityDistance = GameMatch.instance.gamestate.tables.characterSheetParams.GetCopy(avatarDescription.id).maxEnemyVisibleDistanceOnMap;
						if (Vector3.Distance(localAvatarDescription.transform.position, avatarDescription.transform.position) <= visibilityDistance)
						{
							AddAlphaToImage(ShowSpeed * Time.deltaTime);
						}
					}
				}
				else
				{
					AddAlphaToImage(-HideSpeed * Time.deltaTime);
				}
			}

			var markerPosition = new Vector2(avatarDescription.transform.position.x, avatarDescription.transform.position.z);
			float markerRotationInDeg = 0f;
			// The local avatar's icon turns with the camera yaw rather than its body transform.
			if (avatarDescription.isLocalAvatar)
			{
				markerRotationInDeg = localRotationInDeg;
			}
			else
			{
				markerRotationInDeg = avatarDescription.transform.rotation.eulerAngles.y;
			}

			if (MiniMapManager.IsMiniMapLoaded())
			{
				UpdateMarkerPositionAndRotation(
					MiniMapManager.GlobalPositionToMap(localPosition),
					localRotationInDeg,
					MiniMapManager.GlobalPositionToMap(markerPosition),
					markerRotationInDeg);
			}
		}

		private void UpdateMarkerPositionAndRotation(Vector2 localPosition, float localRotationInDeg, Vector2 markerPosition, float markerRotationInDeg)
		{
			float miniMapScale = MiniMapManager.GetMiniMapScale();

			Vector2 vector = markerPosition - localPosition;
			vector *= miniMapScale;
			// Icon rotation is the viewer yaw minus the avatar yaw, showing its heading relative
			// to the local view.
			float angle = localRotationInDeg - markerRotationInDeg;

			// Rotating the offset by the viewer's yaw makes the map heading-up: with yaw 90, an
			// offset of (1, 0) becomes (0, 1).
			float angleInRad = localRotationInDeg * Mathf.Deg2Rad;
			float sin = Mathf.Sin(angleInRad);
			float cos = Mathf.Cos(angleInRad);

			var vectorRotated = new Vector2(vector.x * cos - vector.y * sin, vector.y * cos + vector.x * sin);

			var viewPortSize = MiniMapManager.GetMiniMapViewPortSize();
			viewPortSize /= 2;

			// Offsets beyond a circle of radius half the viewport width are pinned to its edge:
			// with a 200-wide viewport the radius is 100, so (120, 160), length 200, becomes (60,
			// 80).
			if (vectorRotated.sqrMagnitude > viewPortSize.x * viewPortSize.x)
			{
				vectorRotated = vectorRotated.normalized;
				vectorRotated *= viewPortSize.x;
			}

			rectTransform.localPosition = vectorRotated;

			rectTransform.localRotation = Quaternion.Euler(0, 0, angle);
		}
	}
}
