/*
 * Plays a UI sound each time the SelectableItemHandler on the same object reports a press;
 * subclasses only name the sound.
 */
using UnityEngine;
using GameClient.Audio;
using GameClient.UI.MainMenu;

namespace GameClient.UI
{
	[RequireComponent(typeof(SelectableItemHandler))]
	public abstract class SelectableItemAudioPlayer : MonoBehaviour
	{
		void Awake()
		{
			GetComponent<SelectableItemHandler>().OnPointerPressedCallback += () =>
			{
				AudioManager.PlayUISound(SoundName);
			};
		}

		protected abstract string SoundName { get; }
	}
}
