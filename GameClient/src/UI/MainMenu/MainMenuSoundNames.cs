/*
 * Maps each main-menu sound type to the name of its audio clip, and registers every clip with the
 * clip store when LoadSounds is called.
 */
using GameClient.Loaders;
using System.Collections.Generic;

namespace GameClient.UI.MainMenu
{
	public struct MainMenuSoundNames 
	{
		public enum SoundType
		{
			buy,
			buttonClick,
			close,
			win,
			lose,
			ExpMenu, 
			ExpMenu2,
			LevelUp,
			ChestShow,
			ChestOpen,
			ChestWelding,
			ChestMaterial,
			RewardSwoosh,
		}


		public static void LoadSounds()
		{
			// Init always rebuilds the table here, even if GetSoundName has already built it.
			Init();
			foreach (var sound in soundNames)
				Audio.AudioClipStore.Add(sound.Value, Resources.ResourceType.General, 1, false);
		}

		public static string GetSoundName(SoundType type)
		{
			// The table is built lazily, so names can be looked up before LoadSounds; the clips
			// themselves are only registered by LoadSounds.
			if (soundNames == null)
				Init();

			string name;
			if (soundNames.TryGetValue(type, out name))
				return name;

			// Init maps every enum value, so this fallback to the button click sound only serves
			// values cast from outside the enum.
			return soundNames[SoundType.buttonClick];
		}
		public static string[] GetThemeSoundNames(SceneLoader.SceneType scene)
		{
			return mainThemes;
		}
		private static void Init()
		{
			Dictionary<SoundType, string> _soundNames = new Dictionary<SoundType, string>();
			_soundNames.Add(SoundType.buy, "buy");
			_soundNames.Add(SoundType.buttonClick, "Tap_2");
			_soundNames.Add(SoundType.close, "Tap_close");
			_soundNames.Add(SoundType.win, "Game_win");
			_soundNames.Add(SoundType.lose, "Game_lose");
			_soundNames.Add(SoundType.ChestShow, "Chest_swoosh");
			_soundNames.Add(SoundType.ExpMenu, "Exp_menu");
			_soundNames.Add(SoundType.ExpMenu2, "Exp_menu2");
			_soundNames.Add(SoundType.ChestOpen, "chest_open");
			_soundNames.Add(SoundType.ChestWelding, "Chest_welding");
			_soundNames.Add(SoundType.ChestMaterial, "material");
			_soundNames.Add(SoundType.RewardSwoosh, "Titles Swoosh_2");
			_soundNames.Add(SoundType.LevelUp, "LevelUp");

			// Assigned only after it is filled, so the field never holds a partial table.
			soundNames = _soundNames;
		}

		private static Dictionary<SoundType, string> soundNames;
		private static string[] mainThemes;
	}
}
