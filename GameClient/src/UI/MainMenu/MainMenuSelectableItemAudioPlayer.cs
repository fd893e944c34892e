/*
 * Plays a selectable-item sound whose name MainMenuSoundNames resolves from the configurable
 * soundType field.
 */
namespace GameClient.UI.MainMenu
{
    public class MainMenuSelectableItemAudioPlayer : SelectableItemAudioPlayer
	{
		public MainMenuSoundNames.SoundType soundType;

		protected override string SoundName
		{ 
			get
			{
				return MainMenuSoundNames.GetSoundName(soundType);
			}
		}
	}
}
