/*
 * Plays a button sound chosen by the public type field: Close and Buy map to their own sounds,
 * while Default and any other value map to the generic button click.
 */
namespace GameClient.UI.MainMenu
{
    public class MainMenuButtonAudioPlayer : ButtonAudioPlayer
    {
        /// <summary>
        /// The enum starts at 1, so a zero value, for example an unset serialized field, falls
        /// through to the default click branch.
        /// </summary>
        public Type type = global::GameClient.UI.MainMenu.MainMenuButtonAudioPlayer.Type.Default;

        protected override string SoundName
        {
            get
            {
                switch (type)
                {
                    case Type.Default:
                        return MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick);
                    case Type.Close:
                        return MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.close);
                    case Type.Buy:
                        return MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buy);
                    default:
                        return MainMenuSoundNames.GetSoundName(MainMenuSoundNames.SoundType.buttonClick);
                }
            }
        }


        public enum Type
        {
            Default = 1,
            Close = 2,
            Buy = 3,
        }

    }
}
