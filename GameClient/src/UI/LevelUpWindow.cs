/*
 * Level-up popup that passes the level to its animation player and stores a congratulation text
 * for the base window to show, localized when a LocalizationManager exists.
 */
namespace GameClient.UI
{
	public sealed class LevelUpWindow : SecondaryWindow
	{
        private UnityEngine.UI.Text receivedLevelText;

        public void Init(int level)
		{
			// The cast relies on CreateAnimationPlayer below, which the base constructor calls.
			var animPlayer = animationPlayer as LevelUpAnimPlayer;
            animPlayer.Init((ulong)level);
			animPlayer.SetParent(transform);
            animPlayer.SetUpdater(updater);

		    if (LocalizationManager.instance != null)
		    {
                SetText(string.Format(LocalizationManager.instance.GetLocalizedValue("LevelUpCongratulationText"), level.ToString()));
            }
            else
                SetText("Поздравляем! Ваш уровень повышен!");
        }

        protected override AnimationPlayer CreateAnimationPlayer()
		{
			return new LevelUpAnimPlayer() { FramesPerSecond = 15 };
		}
	}
}
