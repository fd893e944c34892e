/*
 * Blinks a HUD overlay while the local avatar is burning by driving a CanvasGroup's alpha from a
 * looping phase in Update. The phase rises by BlinkSpeed per second and wraps at 1, so alpha forms
 * a triangle wave that peaks at 0.5. When burning stops, the current cycle finishes before alpha
 * returns to zero.
 */
using GameClient.Player;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.HUD
{
	public class BurningIndicator : MonoBehaviour
	{
		/// <summary>
		/// Points at the indicator while it is enabled and is cleared when it is disabled.
		/// </summary>
		public static BurningIndicator instance;

		private CanvasGroup canvasGroup;
		private Image image;
		private float statePercent;
		private AvatarDescription avatarDescription;

		public float burnAlpha;

		void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = 0.0f;
			image = transform.Find("Image").GetComponent<Image>();
		}

		void OnEnable()
		{
			instance = this;
		}

		void OnDisable()
		{
			instance = null;
		}

		private const float BlinkSpeed = 2.0f;
		private const float HideSpeed = 1.0f;
		private const float HideThreshold1 = 0.2f;
		private const float HideThreshold2 = 0.62f;

		void Update()
		{
			if (GameMatch.instance.localAvatarID == 0)
			{
				return;
			}

			if (avatarDescription  == null)
			{
				avatarDescription = GameMatch.instance.GetAvatarManager().LocalAvatarDescription;
			}

			float delta = BlinkSpeed * Time.deltaTime;

			// When not burning, the indicator stays idle at phase zero, or resets to zero once the
			// phase is within one step of 1, the end of a cycle.
			if (!avatarDescription.burningState)
			{
				if (statePercent == 0.0f)
				{
					return;
				}
				if (Mathf.Abs(statePercent - 1.0f) <= delta)
				{
					statePercent = 0.0f;
					burnAlpha = 0.0f;
					canvasGroup.alpha = burnAlpha;
					return;
				}
			}

			statePercent += delta;
			while (statePercent > 1.0f)
			{
				statePercent -= 1.0f;
			}

			burnAlpha = statePercent <= 0.5f ? statePercent : 1.0f - statePercent;
			canvasGroup.alpha = burnAlpha;
		}
	}
}
