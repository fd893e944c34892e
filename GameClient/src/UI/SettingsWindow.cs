/*
 * Shows one settings window on the main canvas, whose controls read from and write straight to
 * Storage.PlayerPreferences. Awake binds the child controls by path, attaches write-through
 * listeners and fills the controls. Start then takes a snapshot of the stored values into the
 * initial fields and fills the controls again. Close and Cancel write that snapshot back before
 * destroying the window, Accept only destroys it, and Default resets the preferences and refills
 * the controls. A static flag is set in CreateWindow and Awake and cleared in OnDestroy, so
 * CreateWindow cannot open a second window while one exists.
 */
using UnityEngine;
using UnityEngine.UI;

using GameClient.UI.MainMenu;

namespace GameClient.UI
{
	/// <summary>
	/// Settings changes are written to preferences immediately; cancel restores the values saved in
	/// Start.
	/// </summary>
	public class SettingsWindow : MonoBehaviour
	{
		/// <summary>
		/// Only one window may exist at a time; OnDestroy clears this flag.
		/// </summary>
		private static bool isAlive;

		/// <summary>
		/// Snapshot that CancelSettingsAndClose writes back; SaveInitialSettings in Start replaces
		/// these literal values with the stored ones.
		/// </summary>
		private float initialSensitivity = 1.0f;
		private float initialMusic = 1.0f;
		private float initialSound = 1.0f;
		private bool initialInvertMouse = false;
		private bool initialJoyStrafe = false;
		private bool initialAutoShoot = false;
		private bool initialAutoAim = false;
		private bool initialStaticJoystick = false;

		private Toggle inverseMouseToggle;
		private Toggle joySprintToggle;
		private Toggle autoShootToggle;
		private Toggle autoAimToggle;
		private Toggle staticJoystickToggle;

		private Slider sensitivitySlider;
		private Slider soundSlider;
		private Slider musicSlider;

		private Button arrangeButton;
		private Button acceptButton;
		private Button defaultButton;
		private Button closeButton;
		private Button cancelButton;

		/// <summary>
		/// Does nothing while a window is alive, so repeated calls open at most one window. Passing
		/// false to SetParent keeps the prefab's local layout under the canvas instead of its world
		/// position.
		/// </summary>
		public static void CreateWindow()
		{
			if (isAlive)
				return;

			var windowPrefab = UnityEngine.Resources.Load<GameObject>("Prefabs/UI/Settings/SettingsWindow");
			var windowGameObject = Instantiate(windowPrefab);
			windowGameObject.transform.SetParent(MainCanvas.Canvas.transform, false);

			isAlive = true;
		}

		private void Awake()
		{
			// Also set here so a window instantiated by other code is counted as open.
			isAlive = true;
			BindGameObjects();
			BindInteractiveElements();
			FillSettings();
		}

		/// <summary>
		/// Clearing the flag here, rather than in CloseWindow, also covers a window destroyed by
		/// other code, such as when its scene unloads.
		/// </summary>
		private void OnDestroy()
		{
			isAlive = false;
		}

		/// <summary>
		/// Initial values are taken in Start, after Awake has bound the controls, so cancelling
		/// restores what was stored when the window opened.
		/// </summary>
		private void Start()
		{
			SaveInitialSettings();
			FillSettings();
		}

		/// <summary>
		/// Destroying the object runs OnDestroy, which clears isAlive so that CreateWindow can open
		/// a new window again.
		/// </summary>
		private void CloseWindow()
		{
			Destroy(gameObject);
		}

		/// <summary>
		/// Preferences are reset first and the controls then read them back, so the controls show
		/// the defaults. The snapshot from Start is untouched, so Cancel after Default still brings
		/// back the earlier values.
		/// </summary>
		private void FillDefaultSettings()
		{
			Storage.PlayerPreferences.FillDefaultSettings();
			FillSettings();
		}

		/// <summary>
		/// The controls are not refilled, because the window is destroyed right after; only the
		/// stored preferences matter here. initialJoyStrafe holds the SettingsJoySprint value.
		/// </summary>
		private void CancelSettingsAndClose()
		{
			Storage.PlayerPreferences.SettingsSensitivity = initialSensitivity;
			Storage.PlayerPreferences.SettingsMusicVolume = initialMusic;
			Storage.PlayerPreferences.SettingsSoundsVolume = initialSound;
			Storage.PlayerPreferences.SettingsMouseInvert = initialInvertMouse;
			Storage.PlayerPreferences.SettingsJoySprint = initialJoyStrafe;
			Storage.PlayerPreferences.AutoShoot = initialAutoShoot;
			Storage.PlayerPreferences.AutoAim = initialAutoAim;
			Storage.PlayerPreferences.SettingsStaticJoystick = initialStaticJoystick;

			CloseWindow();
		}

		private void SaveInitialSettings()
		{
			initialSensitivity = Storage.PlayerPreferences.SettingsSensitivity;
			initialMusic = Storage.PlayerPreferences.SettingsMusicVolume;
			initialSound = Storage.PlayerPreferences.SettingsSoundsVolume;
			initialInvertMouse = Storage.PlayerPreferences.SettingsMouseInvert;
			initialJoyStrafe = Storage.PlayerPreferences.SettingsJoySprint;
			initialAutoShoot = Storage.PlayerPreferences.AutoShoot;
			initialAutoAim = Storage.PlayerPreferences.AutoAim;
			// The static joystick value is read back here so cancelling restores it.
			initialStaticJoystick = Storage.PlayerPreferences.SettingsStaticJoystick;
		}

		/// <summary>
		/// Reads all eight preferences into their controls. A Unity Slider clamps an assigned value
		/// to its own range, so a stored value outside that range is shown clamped and, through its
		/// listener, written back clamped.
		/// </summary>
		private void FillSettings()
		{
			inverseMouseToggle.isOn = Storage.PlayerPreferences.SettingsMouseInvert;
			joySprintToggle.isOn = Storage.PlayerPreferences.SettingsJoySprint;
			autoShootToggle.isOn = Storage.PlayerPreferences.AutoShoot;
			autoAimToggle.isOn = Storage.PlayerPreferences.AutoAim;
			staticJoystickToggle.isOn = Storage.PlayerPreferences.SettingsStaticJoystick;

			sensitivitySlider.value = Storage.PlayerPreferences.SettingsSensitivity;
			musicSlider.value = Storage.PlayerPreferences.SettingsMusicVolume;
			soundSlider.value = Storage.PlayerPreferences.SettingsSoundsVolume;
		}

		/// <summary>
		/// Each path must match the window prefab's hierarchy, because BindInteractiveElements and
		/// FillSettings use every one of these fields right after this method runs.
		/// </summary>
		private void BindGameObjects()
		{
			inverseMouseToggle = transform.FindChildComponent<Toggle>("Window/TabPanel/ControlsTab/Container/InverseToggle");
			joySprintToggle = transform.FindChildComponent<Toggle>("Window/TabPanel/ControlsTab/Container/SprintToggle");
            autoShootToggle = transform.FindChildComponent<Toggle>("Window/TabPanel/ControlsTab/Container/AutoShootToggle");
            autoAimToggle = transform.FindChildComponent<Toggle>("Window/TabPanel/ControlsTab/Container/AutoAimToggle");
            staticJoystickToggle = transform.FindChildComponent<Toggle>("Window/TabPanel/ControlsTab/Container/StaticJoystickToggle");

			sensitivitySlider = transform.FindChildComponent<Slider>("Window/TabPanel/ControlsTab/Container/SensitivitySlider");
			musicSlider = transform.FindChildComponent<Slider>("Window/TabPanel/AudioTab/Container/MusicSlider");
			soundSlider = transform.FindChildComponent<Slider>("Window/TabPanel/AudioTab/Container/SoundSlider");

			arrangeButton = transform.FindChildComponent<Button>("Window/TabPanel/ControlsTab/Container/ArrangeButton");
			acceptButton = transform.FindChildComponent<Button>("Window/Bottom/AcceptButton");
			defaultButton = transform.FindChildComponent<Button>("Window/Bottom/DefaultButton");
			cancelButton = transform.FindChildComponent<Button>("Window/Bottom/CancelButton");
			closeButton = transform.FindChildComponent<Button>("Window/Top/CloseButton");
		}

		private void BindInteractiveElements()
		{
			// Each control writes through to preferences at once, so FillSettings assigning isOn
			// or value also fires these listeners.
			inverseMouseToggle.onValueChanged.AddListener((bool isOn) =>
				Storage.PlayerPreferences.SettingsMouseInvert = isOn);

			joySprintToggle.onValueChanged.AddListener((bool isOn) =>
				Storage.PlayerPreferences.SettingsJoySprint = isOn);

			autoShootToggle.onValueChanged.AddListener((bool isOn) =>
				Storage.PlayerPreferences.AutoShoot = isOn);

			autoAimToggle.onValueChanged.AddListener((bool isOn) =>
				Storage.PlayerPreferences.AutoAim = isOn);

			staticJoystickToggle.onValueChanged.AddListener((bool isOn) =>
				Storage.PlayerPreferences.SettingsStaticJoystick = isOn);

			sensitivitySlider.onValueChanged.AddListener(
				(float val) => Storage.PlayerPreferences.SettingsSensitivity = val);

			musicSlider.onValueChanged.AddListener(
				(float val) => Storage.PlayerPreferences.SettingsMusicVolume = val);

			soundSlider.onValueChanged.AddListener(
				(float val) => Storage.PlayerPreferences.SettingsSoundsVolume = val);

			// Opens the arrangement window through ButtonArranger.CreateWindow; this settings
			// window stays open alongside it.
			arrangeButton.onClick.AddListener(ButtonArranger.CreateWindow);
			// Accept only closes, because the values are already stored.
			acceptButton.onClick.AddListener(CloseWindow);
			defaultButton.onClick.AddListener(FillDefaultSettings);
			// The top close button counts as cancelling, so it also restores the snapshot taken in
			// Start.
			closeButton.onClick.AddListener(CancelSettingsAndClose);
			cancelButton.onClick.AddListener(CancelSettingsAndClose);
		}
	}
}
