using UnityEngine;

namespace GameClient.UI.HUD
{
	/// <summary>
	/// Shows this element only while the local avatar exists in game state.
	/// </summary>
	public class LocalAvatarElement : MonoBehaviour
	{
		private CanvasGroup canvasGroup;
		private bool localHide;

		private void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			if (canvasGroup == null)
			{
				canvasGroup = gameObject.AddComponent<CanvasGroup>();
			}

			canvasGroup.alpha = 0;
			// Starts hidden but interactable; with localHide false the first Update with no avatar
			// keeps alpha 0 and turns interactable off.
			canvasGroup.interactable = true;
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
