/*
 * Shows a pulsing QTE button on the HUD while the local avatar's QTE controller is in any state
 * other than Inactive, and hides it otherwise. Awake finds the QteButton child and hides it, and
 * Update checks the avatar manager each frame and toggles the child's scale.
 */
using GameClient.Managers;
using UnityEngine;

namespace GameClient.UI.HUD
{
	public class QteButton : MonoBehaviour
	{
		private const float ChangeSizeTime = 0.1f;

		private readonly Vector3 sizeFirst = Vector3.one;
		private readonly Vector3 sizeSecond = new Vector3(0.9f, 0.9f, 0.9f);

		private GameObject qteButtonObject;
		private RectTransform rectTransform;

		private float currentTime;
		private bool secondSize;

		private void Awake()
		{
			var qteButtonMarkerTransform = transform.Find("QteButton");
			qteButtonObject = qteButtonMarkerTransform.gameObject;
			qteButtonObject.SetActive(false);

			rectTransform = qteButtonMarkerTransform.GetComponent<RectTransform>();
		}

		private void Update()
		{
		    var avatarManager = GameMatch.instance.GetAvatarManager();
			if (avatarManager == null)
			{
				qteButtonObject.SetActive(false);
				return;
			}

		    if (avatarManager.LocalQteController == null || avatarManager.LocalQteController.CurrentQteState == GameClient.Player.QteController.QteState.Inactive)
		    {
		        currentTime = 0f;
		        secondSize = false;
		        qteButtonObject.SetActive(false);
		    }
		    else
		    {
		        qteButtonObject.SetActive(true);

                // Unscaled time keeps the pulse going when the time scale changes; subtracting the
                // step keeps leftover time, so the scale flips between 1 and 0.9 every 0.1 s, five
                // full pulses per second.
                currentTime += Time.unscaledDeltaTime;
		        if (currentTime >= ChangeSizeTime)
		        {
		            currentTime -= ChangeSizeTime;
		            secondSize = !secondSize;

                    rectTransform.localScale = secondSize ? sizeSecond : sizeFirst;
		        }
		    }
		}
	}
}
