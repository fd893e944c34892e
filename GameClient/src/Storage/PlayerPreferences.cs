/*
 * Keeps the player's settings, on-screen button positions, a tutorial step counter and a
 * notifications string in static fields, each mirrored to a Unity PlayerPrefs key. Prepare must
 * run first. It loads built-in defaults, then replaces each one with the stored value, or writes
 * the default to storage when the key is absent. After that, getters read the cached field, and
 * setters store and persist only when the new value differs. Some setters also push the value into
 * InputController, the GUI joystick or an audio mixer. PrepareMixers must run before any volume
 * setter or Set*Volume call, because the mixer fields stay null until then.
 */
using GameClient.Managers;
using UnityEngine;
using UnityEngine.Audio;

namespace GameClient.Storage
{
	public static class PlayerPreferences
	{
		/// <summary>
		/// Cached copies of the stored values. Getters return these without touching PlayerPrefs,
		/// so they are only correct after Prepare has loaded them; before that they hold the C#
		/// defaults (false and 0).
		/// </summary>
		private static bool autoAimVal;
		private static bool autoShootVal;
		private static float settingsMusicVolumeVal;
		private static float settingsSoundsVolumeVal;
		private static float settingsSensitivityVal;
		private static bool settingsMouseInvertVal;
		private static bool settingsJoySprintVal;
		private static bool settingsStaticJoystickVal;
		private static bool settingsVSyncVal;
		/// <summary>
		/// Positions of the movable on-screen controls. Each is stored as two float keys, X and Y,
		/// because PlayerPrefs has no vector type.
		/// </summary>
		private static Vector2 settingsReloadButtonVal;
		private static Vector2 settingsPickupButtonVal;
		private static Vector2 settingsGrenadeButtonVal;
		private static Vector2 settingsKnifeButtonVal;
		private static Vector2 settingsAimButtonVal;
		private static Vector2 settingsShootButtonVal;
		private static Vector2 settingsStrafeButtonVal;
		private static Vector2 settingsCrouchButtonVal;
		private static Vector2 settingsJoystickButtonVal;
		/// <summary>
		/// Integer counter persisted under its own key; nothing in this class limits its range.
		/// </summary>
		private static int mainMenuTutorStep;
		/// <summary>
		/// Kept and stored as an opaque string; it is not parsed anywhere in this class.
		/// </summary>
		private static string notificationsData;
		/// <summary>
		/// The key names are written out again as string literals in the setters and in Prepare, so
		/// changing a constant alone does not change which key is read or written.
		/// </summary>
		private const string PLAYERPREFS_VERSION_KEY = "playerPrefsVersion";
		private const string PLAYERPREFS_AUTOAIM_KEY = "autoAim";
		private const string PLAYERPREFS_AUTOSHOOT_KEY = "autoShoot";
		private const string PLAYERPREFS_SETTINGS_MUSIC_VOLUME_KEY = "settingsMusicVolume";
		private const string PLAYERPREFS_SETTINGS_SOUNDS_VOLUME_KEY = "settingsSoundsVolume";
		private const string PLAYERPREFS_SETTINGS_SENS_KEY = "settingsMouseSens";
		private const string PLAYERPREFS_SETTINGS_MOUSE_INVERT_KEY = "settingsMouseInvert";
		private const string PLAYERPREFS_SETTINGS_JOY_SPRINT_KEY = "settingsJoySprint";
		private const string PLAYERPREFS_SETTINGS_STATIC_JOYSTICK_KEY = "settingsStaticJoystick";
		private const string PLAYERPREFS_SETTINGS_VSYNC_KEY = "settingsVSync";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_X_RELOAD_KEY = "reloadButtonX";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_X_PICKUP_KEY = "pickupButtonX";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_X_GRENADE_KEY = "grenadeButtonX";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_X_KNIFE_KEY = "knifeButtonX";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_X_AIM_KEY = "aimButtonX";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_X_SHOOT_KEY = "shootButtonX";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_X_STRAFE_KEY = "strafeButtonX";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_X_CROUCH_KEY = "crouchButtonX";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_X_JOYSTICK_KEY = "joystickButtonX";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_RELOAD_KEY = "reloadButtonY";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_PICKUP_KEY = "pickupButtonY";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_GRENADE_KEY = "grenadeButtonY";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_KNIFE_KEY = "knifeButtonY";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_AIM_KEY = "aimButtonY";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_SHOOT_KEY = "shootButtonY";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_STRAFE_KEY = "strafeButtonY";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_CROUCH_KEY = "crouchButtonY";
		private const string PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_JOYSTICK_KEY = "joystickButtonY";
		private const string PLAYERPREFS_MAIN_MENU_TUTOR_STEP_KEY = "mainMenuTutorStep";
		private const string PLAYERPREFS_NOTIFICATIONS_DATA_KEY = "notificationsData";
		/// <summary>
		/// Public defaults for the toggle and slider settings. Prepare and FillDefaultSettings
		/// apply literal copies of these values, so editing a constant here does not change the
		/// default actually applied.
		/// </summary>
		public const bool PLAYERPREFS_AUTOAIM_DEFAULT = true;
		public const bool PLAYERPREFS_AUTOSHOOT_DEFAULT = true;
		public const float PLAYERPREFS_SETTINGS_MUSIC_VOLUME_DEFAULT = 1f;
		public const float PLAYERPREFS_SETTINGS_SOUNDS_VOLUME_DEFAULT = 1f;
		public const float PLAYERPREFS_SETTINGS_SENS_DEFAULT = 1.15f;
		public const bool PLAYERPREFS_SETTINGS_MOUSE_INVERT_DEFAULT = false;
		public const bool PLAYERPREFS_SETTINGS_JOY_SPRINT_DEFAULT = true;
		public const bool PLAYERPREFS_SETTINGS_STATIC_JOYSTICK_DEFAULT = false;
		public const bool PLAYERPREFS_SETTINGS_VSYNC_DEFAULT = false;
		/// <summary>
		/// Default button positions as X/Y pairs. Prepare and FillDefaultCoords build their default
		/// Vector2s from matching literals, for example reload (-20, -20) and joystick (220, 420).
		/// </summary>
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_X_RELOAD_DEFAULT = -20f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_X_PICKUP_DEFAULT = -460f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_X_GRENADE_DEFAULT = -373f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_X_KNIFE_DEFAULT = 0f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_X_AIM_DEFAULT = -56f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_X_SHOOT_DEFAULT = -400f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_X_STRAFE_DEFAULT = 450f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_X_CROUCH_DEFAULT = 180f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_X_JOYSTICK_DEFAULT = 220f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_RELOAD_DEFAULT = -20f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_PICKUP_DEFAULT = 150f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_GRENADE_DEFAULT = 670f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_KNIFE_DEFAULT = -237f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_AIM_DEFAULT = 720f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_SHOOT_DEFAULT = 400f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_STRAFE_DEFAULT = 105f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_CROUCH_DEFAULT = 25f;
		private const float PLAYERPREFS_SETTINGS_BUTTON_COORD_Y_JOYSTICK_DEFAULT = 420f;
		private const int PLAYERPREFS_MAIN_MENU_TUTOR_STEP_DEFAULT = 0;
		private const string PLAYERPREFS_NOTIFICATIONS_DATA_DEFAULT = "{}";
		/// <summary>
		/// Mixer handles filled by PrepareMixers from the mixer groups. SetMusicVolume and
		/// SetSoundVolume dereference them, so calling those first throws a NullReferenceException.
		/// </summary>
		private static AudioMixer musicMixer;
		private static AudioMixer soundsMixer;
		private static AudioMixer masterMixer;
		/// <summary>
		/// Attenuation in decibels at volume 0; the volume methods use the same -80 as a literal.
		/// </summary>
		private const float MAX_VOLUME_REDUCE = -80f;
		/// <summary>
		/// Every property below follows one pattern. The getter returns the cached field. The
		/// setter does nothing when the value is unchanged; otherwise it updates the field and then
		/// writes PlayerPrefs. Assigning the same value again therefore causes no storage write and
		/// no side effect.
		/// </summary>
		public static bool AutoAim
		{
			get
			{
				return PlayerPreferences.autoAimVal;
			}
			set
			{
				if (value != PlayerPreferences.autoAimVal)
				{
					PlayerPreferences.autoAimVal = value;
					// Booleans are stored as the ints 1 and 0 through SetBoolKey.
					PlayerPreferences.SetBoolKey("autoAim", value);
				}
			}
		}
		public static bool AutoShoot
		{
			get
			{
				return PlayerPreferences.autoShootVal;
			}
			set
			{
				if (value != PlayerPreferences.autoShootVal)
				{
					PlayerPreferences.autoShootVal = value;
					PlayerPreferences.SetBoolKey("autoShoot", value);
				}
			}
		}
		public static float SettingsMusicVolume
		{
			get
			{
				return PlayerPreferences.settingsMusicVolumeVal;
			}
			set
			{
				// Floats are compared exactly, so any slider movement, however small, triggers a
				// write and a mixer update.
				if (value != PlayerPreferences.settingsMusicVolumeVal)
				{
					PlayerPreferences.settingsMusicVolumeVal = value;
					PlayerPrefs.SetFloat("settingsMusicVolume", value);
					// Applies the change to the music mixer at once, which requires PrepareMixers
					// to have run.
					PlayerPreferences.SetMusicVolume(PlayerPreferences.settingsMusicVolumeVal);
				}
			}
		}
		public static float SettingsSoundsVolume
		{
			get
			{
				return PlayerPreferences.settingsSoundsVolumeVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsSoundsVolumeVal)
				{
					PlayerPreferences.settingsSoundsVolumeVal = value;
					PlayerPrefs.SetFloat("settingsSoundsVolume", value);
					PlayerPreferences.SetSoundVolume(PlayerPreferences.settingsSoundsVolumeVal);
				}
			}
		}
		public static float SettingsSensitivity
		{
			get
			{
				return PlayerPreferences.settingsSensitivityVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsSensitivityVal)
				{
					PlayerPreferences.settingsSensitivityVal = value;
					PlayerPrefs.SetFloat("settingsMouseSens", value);
					// One slider drives both axes: both InputController sensitivities receive the
					// same value.
					InputController.sensitivityX = (InputController.sensitivityY = PlayerPreferences.settingsSensitivityVal);
				}
			}
		}
		public static bool SettingsMouseInvert
		{
			get
			{
				return PlayerPreferences.settingsMouseInvertVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsMouseInvertVal)
				{
					PlayerPreferences.settingsMouseInvertVal = value;
					PlayerPreferences.SetBoolKey("settingsMouseInvert", value);
					// Pushed to InputController as well as stored.
					InputController.invertMouse = PlayerPreferences.settingsMouseInvertVal;
				}
			}
		}
		public static bool SettingsJoySprint
		{
			get
			{
				return PlayerPreferences.settingsJoySprintVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsJoySprintVal)
				{
					PlayerPreferences.settingsJoySprintVal = value;
					PlayerPreferences.SetBoolKey("settingsJoySprint", value);
					// Pushed to InputController as well as stored.
					InputController.joySprint = PlayerPreferences.settingsJoySprintVal;
				}
			}
		}
		public static bool SettingsStaticJoystick
		{
			get
			{
				return PlayerPreferences.settingsStaticJoystickVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsStaticJoystickVal)
				{
					PlayerPreferences.settingsStaticJoystickVal = value;
					PlayerPreferences.SetBoolKey("settingsStaticJoystick", value);
					// After the value is persisted, ResetStaticMode is called only when a
					// GuiManager instance and its joystick both exist; otherwise the new value is
					// just stored.
					GuiManager instance = GuiManager.Instance;
					if (instance != null && instance.joystick != null)
					{
						instance.joystick.ResetStaticMode();
					}
				}
			}
		}
		public static bool SettingsVSync
		{
			get
			{
				return PlayerPreferences.settingsVSyncVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsVSyncVal)
				{
					PlayerPreferences.settingsVSyncVal = value;
					// Only cached and stored; nothing in this class applies it elsewhere.
					PlayerPreferences.SetBoolKey("settingsVSync", value);
				}
			}
		}
		public static Vector2 ReloadButtonCoord
		{
			get
			{
				return PlayerPreferences.settingsReloadButtonVal;
			}
			set
			{
				// Unity's Vector2 inequality is approximate, so moving a button by less than about
				// 1e-5 units counts as no change and is not saved. Otherwise both X and Y are
				// rewritten, even if only one coordinate moved.
				if (value != PlayerPreferences.settingsReloadButtonVal)
				{
					PlayerPreferences.settingsReloadButtonVal = value;
					PlayerPrefs.SetFloat("reloadButtonX", value.x);
					PlayerPrefs.SetFloat("reloadButtonY", value.y);
				}
			}
		}
		public static Vector2 PickupButtonCoord
		{
			get
			{
				return PlayerPreferences.settingsPickupButtonVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsPickupButtonVal)
				{
					PlayerPreferences.settingsPickupButtonVal = value;
					PlayerPrefs.SetFloat("pickupButtonX", value.x);
					PlayerPrefs.SetFloat("pickupButtonY", value.y);
				}
			}
		}
		public static Vector2 GrenadeButtonCoord
		{
			get
			{
				return PlayerPreferences.settingsGrenadeButtonVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsGrenadeButtonVal)
				{
					PlayerPreferences.settingsGrenadeButtonVal = value;
					PlayerPrefs.SetFloat("grenadeButtonX", value.x);
					PlayerPrefs.SetFloat("grenadeButtonY", value.y);
				}
			}
		}
		public static Vector2 KnifeButtonCoord
		{
			get
			{
				return PlayerPreferences.settingsKnifeButtonVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsKnifeButtonVal)
				{
					PlayerPreferences.settingsKnifeButtonVal = value;
					PlayerPrefs.SetFloat("knifeButtonX", value.x);
					PlayerPrefs.SetFloat("knifeButtonY", value.y);
				}
			}
		}
		public static Vector2 AimButtonCoord
		{
			get
			{
				return PlayerPreferences.settingsAimButtonVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsAimButtonVal)
				{
					PlayerPreferences.settingsAimButtonVal = value;
					PlayerPrefs.SetFloat("aimButtonX", value.x);
					PlayerPrefs.SetFloat("aimButtonY", value.y);
				}
			}
		}
		public static Vector2 ShootButtonCoord
		{
			get
			{
				return PlayerPreferences.settingsShootButtonVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsShootButtonVal)
				{
					PlayerPreferences.settingsShootButtonVal = value;
					PlayerPrefs.SetFloat("shootButtonX", value.x);
					PlayerPrefs.SetFloat("shootButtonY", value.y);
				}
			}
		}
		public static Vector2 StrafeButtonCoord
		{
			get
			{
				return PlayerPreferences.settingsStrafeButtonVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsStrafeButtonVal)
				{
					PlayerPreferences.settingsStrafeButtonVal = value;
					PlayerPrefs.SetFloat("strafeButtonX", value.x);
					PlayerPrefs.SetFloat("strafeButtonY", value.y);
				}
			}
		}
		public static Vector2 CrouchButtonCoord
		{
			get
			{
				return PlayerPreferences.settingsCrouchButtonVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsCrouchButtonVal)
				{
					PlayerPreferences.settingsCrouchButtonVal = value;
					PlayerPrefs.SetFloat("crouchButtonX", value.x);
					PlayerPrefs.SetFloat("crouchButtonY", value.y);
				}
			}
		}
		public static Vector2 JoystickButtonCoord
		{
			get
			{
				return PlayerPreferences.settingsJoystickButtonVal;
			}
			set
			{
				if (value != PlayerPreferences.settingsJoystickButtonVal)
				{
					PlayerPreferences.settingsJoystickButtonVal = value;
					PlayerPrefs.SetFloat("joystickButtonX", value.x);
					PlayerPrefs.SetFloat("joystickButtonY", value.y);
				}
			}
		}
		public static int MainMenuTutorStep
		{
			get
			{
				return PlayerPreferences.mainMenuTutorStep;
			}
			set
			{
				if (value != PlayerPreferences.mainMenuTutorStep)
				{
					PlayerPreferences.mainMenuTutorStep = value;
					// Stored with SetInt, so a PlayerPrefs int round-trips it exactly.
					PlayerPrefs.SetInt("mainMenuTutorStep", value);
				}
			}
		}
		public static string NotificationsData
		{
			get
			{
				return PlayerPreferences.notificationsData;
			}
			set
			{
				// string.Equals on two strings is ordinal and accepts null on either side, so
				// assigning null while the cache holds "{}" counts as a change.
				if (!string.Equals(value, PlayerPreferences.notificationsData))
				{
					PlayerPreferences.notificationsData = value;
					PlayerPrefs.SetString("notificationsData", value);
				}
			}
		}
		/// <summary>
		/// Any stored int other than 1 reads as false. PlayerPrefs.GetInt returns 0 for a missing
		/// key, so an absent key also reads false. Prepare avoids relying on this by testing HasKey
		/// first.
		/// </summary>
		private static bool GetBoolKey(string key)
		{
			return PlayerPrefs.GetInt(key) == 1;
		}
		/// <summary>
		/// Counterpart of GetBoolKey: true is stored as 1 and false as 0.
		/// </summary>
		private static void SetBoolKey(string key, bool val)
		{
			PlayerPrefs.SetInt(key, val ? 1 : 0);
		}
		/// <summary>
		/// Loads every setting into the cache and must run before any getter is used. The setters'
		/// side effects (InputController, joystick, mixers) do not run here; only the cached and
		/// stored values change.
		/// </summary>
		public static void Prepare()
		{
			// Defaults are assigned first, so any key found absent below leaves its default in
			// place.
			PlayerPreferences.autoAimVal = true;
			PlayerPreferences.autoShootVal = true;
			PlayerPreferences.settingsMusicVolumeVal = 1f;
			PlayerPreferences.settingsSoundsVolumeVal = 1f;
			PlayerPreferences.settingsSensitivityVal = 1.15f;
			PlayerPreferences.settingsMouseInvertVal = false;
			PlayerPreferences.settingsJoySprintVal = true;
			PlayerPreferences.settingsStaticJoystickVal = false;
			PlayerPreferences.settingsVSyncVal = false;
			PlayerPreferences.mainMenuTutorStep = 0;
			PlayerPreferences.notificationsData = "{}";
			PlayerPreferences.settingsReloadButtonVal = new Vector2(-20f, -20f);
			PlayerPreferences.settingsPickupButtonVal = new Vector2(-460f, 150f);
			PlayerPreferences.settingsGrenadeButtonVal = new Vector2(-373f, 670f);
			PlayerPreferences.settingsKnifeButtonVal = new Vector2(0f, -237f);
			PlayerPreferences.settingsAimButtonVal = new Vector2(-56f, 720f);
			PlayerPreferences.settingsShootButtonVal = new Vector2(-400f, 400f);
			PlayerPreferences.settingsStrafeButtonVal = new Vector2(450f, 105f);
			PlayerPreferences.settingsCrouchButtonVal = new Vector2(180f, 25f);
			PlayerPreferences.settingsJoystickButtonVal = new Vector2(220f, 420f);
			// For each key, an absent key gets the default written to PlayerPrefs so later reads
			// find it, and a present key replaces the default. For example, a fresh install ends
			// with autoAim stored as 1 and autoAimVal true.
			if (!PlayerPrefs.HasKey("autoAim"))
			{
				PlayerPreferences.SetBoolKey("autoAim", true);
			}
			else
			{
				PlayerPreferences.autoAimVal = PlayerPreferences.GetBoolKey("autoAim");
			}
			if (!PlayerPrefs.HasKey("autoShoot"))
			{
				PlayerPreferences.SetBoolKey("autoShoot", true);
			}
			else
			{
				PlayerPreferences.autoShootVal = PlayerPreferences.GetBoolKey("autoShoot");
			}
			// Stored floats are taken as they are, so a saved volume outside 0..1 reaches the
			// cache unchanged.
			if (!PlayerPrefs.HasKey("settingsMusicVolume"))
			{
				PlayerPrefs.SetFloat("settingsMusicVolume", 1f);
			}
			else
			{
				PlayerPreferences.settingsMusicVolumeVal = PlayerPrefs.GetFloat("settingsMusicVolume");
			}
			if (!PlayerPrefs.HasKey("settingsSoundsVolume"))
			{
				PlayerPrefs.SetFloat("settingsSoundsVolume", 1f);
			}
			else
			{
				PlayerPreferences.settingsSoundsVolumeVal = PlayerPrefs.GetFloat("settingsSoundsVolume");
			}
			if (!PlayerPrefs.HasKey("settingsMouseSens"))
			{
				PlayerPrefs.SetFloat("settingsMouseSens", 1.15f);
			}
			else
			{
				PlayerPreferences.settingsSensitivityVal = PlayerPrefs.GetFloat("settingsMouseSens");
			}
			if (!PlayerPrefs.HasKey("settingsMouseInvert"))
			{
				PlayerPreferences.SetBoolKey("settingsMouseInvert", false);
			}
			else
			{
				PlayerPreferences.settingsMouseInvertVal = PlayerPreferences.GetBoolKey("settingsMouseInvert");
			}
			if (!PlayerPrefs.HasKey("settingsJoySprint"))
			{
				PlayerPreferences.SetBoolKey("settingsJoySprint", true);
			}
			else
			{
				PlayerPreferences.settingsJoySprintVal = PlayerPreferences.GetBoolKey("settingsJoySprint");
			}
			if (!PlayerPrefs.HasKey("settingsStaticJoystick"))
			{
				PlayerPreferences.SetBoolKey("settingsStaticJoystick", false);
			}
			else
			{
				PlayerPreferences.settingsStaticJoystickVal = PlayerPreferences.GetBoolKey("settingsStaticJoystick");
			}
			if (!PlayerPrefs.HasKey("settingsVSync"))
			{
				PlayerPreferences.SetBoolKey("settingsVSync", false);
			}
			else
			{
				PlayerPreferences.settingsVSyncVal = PlayerPreferences.GetBoolKey("settingsVSync");
			}
			if (!PlayerPrefs.HasKey("mainMenuTutorStep"))
			{
				PlayerPrefs.SetInt("mainMenuTutorStep", 0);
			}
			else
			{
				PlayerPreferences.mainMenuTutorStep = PlayerPrefs.GetInt("mainMenuTutorStep");
			}
			if (!PlayerPrefs.HasKey("notificationsData"))
			{
				PlayerPrefs.SetString("notificationsData", "{}");
			}
			else
			{
				// The stored string is read back verbatim, with no check of its content.
				PlayerPreferences.notificationsData = PlayerPrefs.GetString("notificationsData");
			}
			// Only the X key is tested for each button. When X exists, both X and Y are read, and
			// a missing Y would come back as PlayerPrefs.GetFloat's default of 0.
			if (!PlayerPrefs.HasKey("reloadButtonX"))
			{
				PlayerPrefs.SetFloat("reloadButtonX", -20f);
				PlayerPrefs.SetFloat("reloadButtonY", -20f);
			}
			else
			{
				PlayerPreferences.settingsReloadButtonVal = new Vector2(PlayerPrefs.GetFloat("reloadButtonX"), PlayerPrefs.GetFloat("reloadButtonY"));
			}
			if (!PlayerPrefs.HasKey("pickupButtonX"))
			{
				PlayerPrefs.SetFloat("pickupButtonX", -460f);
				PlayerPrefs.SetFloat("pickupButtonY", 150f);
			}
			else
			{
				PlayerPreferences.settingsPickupButtonVal = new Vector2(PlayerPrefs.GetFloat("pickupButtonX"), PlayerPrefs.GetFloat("pickupButtonY"));
			}
			if (!PlayerPrefs.HasKey("grenadeButtonX"))
			{
				PlayerPrefs.SetFloat("grenadeButtonX", -373f);
				PlayerPrefs.SetFloat("grenadeButtonY", 670f);
			}
			else
			{
				PlayerPreferences.settingsGrenadeButtonVal = new Vector2(PlayerPrefs.GetFloat("grenadeButtonX"), PlayerPrefs.GetFloat("grenadeButtonY"));
			}
			if (!PlayerPrefs.HasKey("knifeButtonX"))
			{
				PlayerPrefs.SetFloat("knifeButtonX", 0f);
				PlayerPrefs.SetFloat("knifeButtonY", -237f);
			}
			else
			{
				PlayerPreferences.settingsKnifeButtonVal = new Vector2(PlayerPrefs.GetFloat("knifeButtonX"), PlayerPrefs.GetFloat("knifeButtonY"));
			}
			if (!PlayerPrefs.HasKey("aimButtonX"))
			{
				PlayerPrefs.SetFloat("aimButtonX", -56f);
				PlayerPrefs.SetFloat("aimButtonY", 720f);
			}
			else
			{
				PlayerPreferences.settingsAimButtonVal = new Vector2(PlayerPrefs.GetFloat("aimButtonX"), PlayerPrefs.GetFloat("aimButtonY"));
			}
			if (!PlayerPrefs.HasKey("shootButtonX"))
			{
				PlayerPrefs.SetFloat("shootButtonX", -400f);
				PlayerPrefs.SetFloat("shootButtonY", 400f);
			}
			else
			{
				PlayerPreferences.settingsShootButtonVal = new Vector2(PlayerPrefs.GetFloat("shootButtonX"), PlayerPrefs.GetFloat("shootButtonY"));
			}
			if (!PlayerPrefs.HasKey("strafeButtonX"))
			{
				PlayerPrefs.SetFloat("strafeButtonX", 450f);
				PlayerPrefs.SetFloat("strafeButtonY", 105f);
			}
			else
			{
				PlayerPreferences.settingsStrafeButtonVal = new Vector2(PlayerPrefs.GetFloat("strafeButtonX"), PlayerPrefs.GetFloat("strafeButtonY"));
			}
			if (!PlayerPrefs.HasKey("crouchButtonX"))
			{
				PlayerPrefs.SetFloat("crouchButtonX", 180f);
				PlayerPrefs.SetFloat("crouchButtonY", 25f);
			}
			else
			{
				PlayerPreferences.settingsCrouchButtonVal = new Vector2(PlayerPrefs.GetFloat("crouchButtonX"), PlayerPrefs.GetFloat("crouchButtonY"));
			}
			if (!PlayerPrefs.HasKey("joystickButtonX"))
			{
				PlayerPrefs.SetFloat("joystickButtonX", 220f);
				PlayerPrefs.SetFloat("joystickButtonY", 420f);
			}
			else
			{
				PlayerPreferences.settingsJoystickButtonVal = new Vector2(PlayerPrefs.GetFloat("joystickButtonX"), PlayerPrefs.GetFloat("joystickButtonY"));
			}
		}
		/// <summary>
		/// Resets the settings through the public setters, so each changed value is persisted and
		/// its side effect runs; unchanged values cost nothing. Button positions, the tutorial step
		/// and the notifications string are not touched.
		/// </summary>
		public static void FillDefaultSettings()
		{
			PlayerPreferences.AutoAim = true;
			PlayerPreferences.AutoShoot = true;
			// If either volume currently differs from 1, its setter calls into a mixer, so
			// PrepareMixers must have run before this.
			PlayerPreferences.SettingsMusicVolume = 1f;
			PlayerPreferences.SettingsSoundsVolume = 1f;
			PlayerPreferences.SettingsSensitivity = 1.15f;
			PlayerPreferences.SettingsMouseInvert = false;
			PlayerPreferences.SettingsStaticJoystick = false;
			PlayerPreferences.SettingsVSync = false;
		}
		/// <summary>
		/// Resets every button position through its setter, so only positions that actually moved
		/// are rewritten in PlayerPrefs.
		/// </summary>
		public static void FillDefaultCoords()
		{
			PlayerPreferences.ReloadButtonCoord = new Vector2(-20f, -20f);
			PlayerPreferences.PickupButtonCoord = new Vector2(-460f, 150f);
			PlayerPreferences.GrenadeButtonCoord = new Vector2(-373f, 670f);
			PlayerPreferences.KnifeButtonCoord = new Vector2(0f, -237f);
			PlayerPreferences.AimButtonCoord = new Vector2(-56f, 720f);
			PlayerPreferences.ShootButtonCoord = new Vector2(-400f, 400f);
			PlayerPreferences.StrafeButtonCoord = new Vector2(450f, 105f);
			PlayerPreferences.CrouchButtonCoord = new Vector2(180f, 25f);
			PlayerPreferences.JoystickButtonCoord = new Vector2(220f, 420f);
		}
		/// <summary>
		/// Looks up the mixers behind the Music, SoundEffects and Master groups, then applies the
		/// cached volumes. It should follow Prepare: before that the volume fields are still 0, and
		/// both channels would be set to -80 dB.
		/// </summary>
		public static void PrepareMixers()
		{
			PlayerPreferences.musicMixer = GameClient.Audio.MixerGroupManager.GetGroup(GameClient.Audio.MixerGroupManager.Group.Music).audioMixer;
			PlayerPreferences.soundsMixer = GameClient.Audio.MixerGroupManager.GetGroup(GameClient.Audio.MixerGroupManager.Group.SoundEffects).audioMixer;
			PlayerPreferences.masterMixer = GameClient.Audio.MixerGroupManager.GetGroup(GameClient.Audio.MixerGroupManager.Group.Master).audioMixer;
			// Calls the volume methods directly because the setters would skip unchanged values
			// and never reach the mixers.
			PlayerPreferences.SetMusicVolume(PlayerPreferences.SettingsMusicVolume);
			PlayerPreferences.SetSoundVolume(PlayerPreferences.SettingsSoundsVolume);
		}
		public static void SetMusicVolume(float value)
		{
			// Maps 0..1 to -80..0 dB along a square-root curve, since -80 - sqrt(v) * -80 equals
			// 80 * sqrt(v) - 80. So v = 1 gives 0 dB, v = 0.25 gives sqrt 0.5 and -40 dB, and v =
			// 0 gives -80 dB. Values above 1 give positive gain, and a negative value yields NaN
			// from Mathf.Sqrt. "MusicVolume" must match the exposed parameter name on the mixer.
			PlayerPreferences.musicMixer.SetFloat("MusicVolume", -80f - Mathf.Sqrt(value) * -80f);
		}
		public static void SetSoundVolume(float value)
		{
			// Same curve on the sounds mixer's "SoundsVolume" parameter. For example, 0.64 gives
			// sqrt 0.8, so -80 + 64 = -16 dB.
			PlayerPreferences.soundsMixer.SetFloat("SoundsVolume", -80f - Mathf.Sqrt(value) * -80f);
		}
	}
}
