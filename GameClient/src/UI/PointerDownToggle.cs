/*
 * Toggle that flips on pointer down instead of on click and plays the button click sound only when
 * it switches on; the empty click override keeps the release from flipping it back.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameClient.Audio;
using GameClient.UI.MainMenu;

namespace GameClient.UI
{
	public class PointerDownToggle : Toggle, IPointerDownHandler
	{
		public override void OnPointerClick(PointerEventData eventData)
		{
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			if (!IsInteractable())
				return;
			isOn = !isOn;

			if (isOn)
			{
				AudioManager.PlayUISound(MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick));
			}
		}
	}
}
