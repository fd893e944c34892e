using UnityEngine;

namespace GameClient.UI.HUD
{
	/// <summary>
	/// Shows this element only while the local avatar exists in game state.
	/// </summary>
	public class LocalAvatarElement : MonoBehaviour
	{
		private CanvasGroup canvasGroup;
		private bool localHide = true;

		private void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			if (canvasGroup == null)
			{
				canvasGroup = gameObject.AddComponent<CanvasGroup>();
			}

			canvasGroup.alpha = 0;
			// Starts hidden and not interactable, matching localHide true; the first Update with an avatar
			// sets alpha 1 and turns interactable on.
			canvasGroup.interactable = false;
		}

		private void Update()
		{
			bool hide = !GameMatch.instance.gamestate.tables.avatar.Exists(GameMatch.instance.localAvatarID);

			if (localHide != hide)
			{
				canvasGroup.alpha = hide ? 0 : 1;
				canvasGroup.interactable = !hide;
			}

			localHide = hide;
		}
	}
}
