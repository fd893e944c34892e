/*
 * Builds and tears down the in-game HUD, keeps references to its touch buttons, and shows
 * fatal-error and reconnect windows on the main canvas. Construction makes the object the static
 * Instance that the static canvas accessors read, and registers it with SingletonManager for
 * initialization, per-frame updates and destruction. SceneWasLoaded replaces the HUD on each scene
 * load and looks up the buttons that SetupButtonCoords and Update later use. Update shows the
 * touch pad only while a local avatar exists and the camera is enabled, and, with dev keys on,
 * reads Shift shortcuts that toggle debug views and adjust simulated network lag, jitter and loss.
 * Session details passed in through setters are sent as analytics events.
 */
using System;
using System.Collections.Generic;
using GameClient.Storage;
using GameClient.UI;
using Common.Game;
using Common.Debug;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
using GameClient.Analytics;
using GameClient.Loaders;
using GameClient.Managers.Game;

namespace GameClient.Managers
{
    public class GuiManager : IInitializator, IUpdater, IDestructor
    {
        /// <summary>
        /// Set by the most recently constructed GuiManager and cleared only by that same object's
        /// Destroy.
        /// </summary>
        public static GuiManager Instance; 
        public static bool enableDevKeys;
        /// <summary>
        /// After Initialize, index i holds the decimal text of i for 0 through 9999, so a number in
        /// that range can be looked up instead of converted each time.
        /// </summary>
        public static string[] cachedText = new string[10000 * 3];
        private static bool cacheTextInitialized = false;
        /// <summary>
        /// Keeps ShowFatalErrorMessage from adding a second error window.
        /// </summary>
        private bool fatalMessageShowed = false;
        /// <summary>
        /// Debug view toggles flipped by the Shift shortcuts in Update.
        /// </summary>
        public bool ShowHelp;
        public bool ShowDbgStats;
        public bool ShowDbgLeadTicksStats;
        public bool ShowTestCrosshair;
        public bool ShowSettings;
        public bool ShowAudioInfo;
        private const string FATAL_ERROR_PREFAB_PATH = "Prefabs/UI/FatalErrorMessage";
        private const string RECONNECT_MESSAGE_PREFAB_PATH = "Prefabs/UI/ReconnectMessage";
        private const string AUTO_RECONNECT_MESSAGE_PREFAB_PATH = "Prefabs/UI/AutoReconnectMessage";
        private Transform gameOverlay;
        public GameObject knifeButton;
        public GameObject shootButton;
        public GameObject aimButton;
        public GameObject grenadeButton;
        public GameObject sprintButton;
        public GameObject crouchButton;
        public GameObject reloadButton;
        public GameObject pickupButton;
        public GameObject buttonsOverlay;
        public GameObject settingsButton;
        public Joystick joystick;
        /// <summary>
        /// Non-null only while the auto-reconnect window is on screen.
        /// </summary>
        private AutoReconnectWindow autoReconnectWindow;

        /// <summary>
        /// Each construction replaces Instance and adds this object to SingletonManager's
        /// initializer, updater and destructor lists.
        /// </summary>
        public GuiManager() 
        {         
            Instance = this;
            SingletonManager.AddInitializator(this);
            SingletonManager.AddUpdater(this);
            SingletonManager.AddDestructor(this);
        }
        public void Initialize()
        {
            if (!cacheTextInitialized)
            {
                // Runs only on the first Initialize in the process; later GuiManagers reuse the
                // static table.
                for (int i = 0; i < 10000; i++)
                {
                    cachedText[i] = i.ToString();
                }
                cacheTextInitialized = true;
            }

            // Dev keys start enabled here; SetDevCode can turn them off afterwards.
            enableDevKeys = true;

            // Subscribes only if a logger exists when Initialize runs; a logger created later is
            // not hooked up.
            if (ClientMonitor.logger != null)
            {
                ClientMonitor.logger.OnFatalError += ShowFatalErrorMessage;
            }

            MainCanvas.AddProgress(0.01f);
        }

        public void SetDevCode(string devcode)
        {
            // Enables the dev shortcuts only on an exact, case-sensitive match with the fixed
            // code; any other string disables them.
            enableDevKeys = devcode == "iddqd";
        }

        public void SetPlayerLoadTime(string time)
        {
            // The parsed value is divided by 1000 with integer division, so "2500" sends 2; text
            // that is not an integer makes Convert.ToInt32 throw.
            ClientAnalytics.instance.SendEvent(
                new GameEvent("playerStart")
                    .AddParam("loadTime", Convert.ToInt32(time) / 1000)
            );
        }

        /// <summary>
        /// These info fields hold "unknown" until their setters are called.
        /// </summary>
        public string infoSocialId = "unknown";

        public void SetSocialId(string id)
        {
            infoSocialId = id;
        }

        public string infoBrowserName = "unknown";

        public void SetBrowser(string browser)
        {
            infoBrowserName = browser;
        }

        public string infoOS = "unknown";

        public void SetOS(string os)
        {
            infoOS = os;
        }

        public string infoCPU = "unknown";

        public void SetCPU(string cpu)
        {
            infoCPU = cpu;
            // SetBrowser and SetOS must run before SetCPU, because this event reads their fields
            // and sends "unknown" for any not yet set; every call sends a new event.
            ClientAnalytics.instance.SendEvent(
                new GameEvent("sessionInfo")
                    .AddParam("browserName", infoBrowserName)
                    .AddParam("OS", infoOS)
                    .AddParam("CPU", infoCPU)
            );
        }

        public void Update()
        {
            // Recomputed every frame: the pad is shown only when the local avatar ID is non-zero
            // and the avatar manager's camera is not disabled; skipped while there is no match or
            // no HUD.
            if (GameMatch.instance != null && buttonsOverlay != null)
                buttonsOverlay.SetActive(GameMatch.instance.localAvatarID != 0 && !GameMatch.instance.GetAvatarManager().cameraDisabled);
           
            // Everything below needs dev keys enabled and a Shift key held.
            if (!enableDevKeys)
            {
                return;
            }

            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (Input.GetKeyDown(KeyCode.F5))
                {
                    // Opening help hides the stats, lead-tick and crosshair views.
                    ShowHelp = !ShowHelp;
                    if (ShowHelp)
                    {
                        ShowDbgStats = false;
                        ShowDbgLeadTicksStats = false;
                        ShowTestCrosshair = false;
                    }
                    // ResetInputAxes clears key state, so the later GetKeyDown checks in this
                    // frame read false and one press changes only one setting.
                    Input.ResetInputAxes();
                }
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    ShowDbgStats = !ShowDbgStats;
                    if (ShowDbgStats)
                    {
                        ShowHelp = false;
                    }
                    // Turning stats off also hides the lead-tick view, which depends on it.
                    if (!ShowDbgStats)
                    {
                        ShowDbgLeadTicksStats = false;
                    }
                    Input.ResetInputAxes();
                }
                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    ShowDbgLeadTicksStats = !ShowDbgLeadTicksStats;
                    // The lead-tick view is forced off unless the stats view is on.
                    if (!ShowDbgStats)
                    {
                        ShowDbgLeadTicksStats = false;
                    }
                    Input.ResetInputAxes();
                }
                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    ShowTestCrosshair = !ShowTestCrosshair;
                    if (ShowTestCrosshair)
                    {
                        ShowHelp = false;
                    }
                    Input.ResetInputAxes();
                }
                if (Input.GetKeyDown(KeyCode.Alpha4))
                {
                    ShowSettings = !ShowSettings;
                    Input.ResetInputAxes();
                }
                if (Input.GetKeyDown(KeyCode.Alpha5))
                {
                    ShowAudioInfo = !ShowAudioInfo;
                    Input.ResetInputAxes();
                }

                // Network simulation keys work only while the stats view is shown; each press
                // steps one value, and the decreasing keys clamp at zero, so with fakeLag at 10
                // pressing U gives -10 and then 0.
                if (ShowDbgStats)
                {
                    if (Input.GetKeyDown(KeyCode.U))
                    {
                        Net.fakeLag -= 20;
                        if (Net.fakeLag < 0)
                        {
                            Net.fakeLag = 0;
                        }
                    }
                    // Increases have no upper limit.
                    if (Input.GetKeyDown(KeyCode.I))
                    {
                        Net.fakeLag += 20;
                    }

                    if (Input.GetKeyDown(KeyCode.J))
                    {
                        // Jitter moves in steps of 3 per press.
                        Net.fakeJitter -= 3;
                        if (Net.fakeJitter < 0)
                        {
                            Net.fakeJitter = 0;
                        }
                    }
                    if (Input.GetKeyDown(KeyCode.K))
                    {
                        Net.fakeJitter += 3;
                    }

                    if (Input.GetKeyDown(KeyCode.N))
                    {
                        // Loss and the loss sequence limit move in steps of 1 per press.
                        Net.fakeLoss--;
                        if (Net.fakeLoss < 0)
                        {
                            Net.fakeLoss = 0;
                        }
                    }
                    if (Input.GetKeyDown(KeyCode.M))
                    {
                        Net.fakeLoss++;
                    }

                    if (Input.GetKeyDown(KeyCode.V))
                    {
                        Net.fakeLossMaxSequence--;
                        if (Net.fakeLossMaxSequence < 0)
                        {
                            Net.fakeLossMaxSequence = 0;
                        }
                    }
                    if (Input.GetKeyDown(KeyCode.B))
                    {
                        Net.fakeLossMaxSequence++;
                    }
                }
            }
        }
        
        public void Destroy()
        {
            // Only the current Instance clears the static reference, so destroying an older
            // GuiManager leaves a newer one reachable.
            if (Instance != this)
            {
                return;
            }

            Instance = null;
        }
        private const string HudCanvasResourcePath = "Prefabs/UI/HUD/HUD";
        private Transform guiCanvas;
        /// <summary>
        /// Returns null when no GuiManager exists, and also when no HUD is currently built.
        /// </summary>
        public static Transform GuiCanvas
        {
            get
            {
                if (Instance == null)
                {
                    return null;
                }

                return Instance.guiCanvas;
            }
        }

        /// <summary>
        /// Unlike GuiCanvas, throws when no instance exists; it can still return null when no HUD
        /// is loaded.
        /// </summary>
        public static Transform GameOverlayParent
        {
            get
            {
                if (Instance == null) 
                { 
                    throw new Exception("Canvas Manager not initialized!");
                }

                return Instance.gameOverlay;
            }
        }

        public void SceneWasLoaded(SceneLoader.SceneType sceneType)
        {
            // Only the current Instance manages the HUD; an older GuiManager ignores scene loads.
            if (Instance != this)
            {
                return;
            }

            // Creates an EventSystem with a standalone input module when the scene has none, so
            // the UI buttons receive input.
            if (UnityEngine.Object.FindObjectOfType<EventSystem>() == null)
            {
                var eventSystem = new GameObject("EventSystem");
                eventSystem.AddComponent<EventSystem>();
                eventSystem.AddComponent<StandaloneInputModule>();
            }

            // Drops the previous scene's HUD and every cached button reference before a new one
            // may be built; Unity removes the destroyed object at the end of the frame.
            if (guiCanvas != null)
            {
                UnityEngine.Object.Destroy(guiCanvas.gameObject);
                knifeButton = null;
                shootButton = null;
                aimButton = null;
                grenadeButton = null;
                sprintButton = null;
                crouchButton = null;
                reloadButton = null;
                pickupButton = null;
                buttonsOverlay = null;
                joystick = null;
                guiCanvas = null;
                gameOverlay = null;
            }

            // Only Game and Tutorial scenes get a HUD, and Tutorial scenes skip the minimap.
            bool mustCreateHud = sceneType == SceneLoader.SceneType.Game || sceneType == SceneLoader.SceneType.Tutorial;

            if (mustCreateHud)
            {
                if (guiCanvas == null)
                {
                    guiCanvas = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<Transform>(HudCanvasResourcePath));
                    // On a null canvas the method logs, reports a fatal error and returns before
                    // parenting, button lookup and the minimap load.
                    if (guiCanvas == null)
                    {
                        Debug.LogError(
                            "Could not find HUD canvas! Resource path: \"" + HudCanvasResourcePath + "\"");
                        ClientMonitor.logger.Fatal(LogTag.CLIENT, "Could not find HUD canvas! Resource path: \"" + HudCanvasResourcePath + "\"", 0);
                        return;
                    }
                    // Passing false keeps the prefab's local layout under the main canvas instead
                    // of preserving its world position.
                    guiCanvas.SetParent(MainCanvas.Canvas.transform, false);

                    gameOverlay = guiCanvas.transform.Find("GameOverlay");
                    settingsButton = guiCanvas.gameObject.transform.FindChildRecursively("SettingsButton").gameObject;
                    settingsButton.GetComponent<Button>().onClick.AddListener(() => SettingsWindow.CreateWindow());

                    knifeButton = guiCanvas.FindChildRecursively("KnifeButton").gameObject;
                    shootButton = guiCanvas.FindChildRecursively("ShootButton").gameObject;
                    aimButton = guiCanvas.FindChildRecursively("AimButton").gameObject;
                    grenadeButton = guiCanvas.FindChildRecursively("GrenadeButton").gameObject;
                    sprintButton = guiCanvas.FindChildRecursively("SprintButton").gameObject;
                    crouchButton = guiCanvas.FindChildRecursively("CrouchButton").gameObject;
                    reloadButton = guiCanvas.FindChildRecursively("WeaponReloadButton").gameObject;
                    pickupButton = guiCanvas.FindChildRecursively("PickupButton").gameObject;
                    joystick = guiCanvas.FindChildRecursively("JoystickArea").GetComponent<Joystick>();
                    // Grenade, knife, shoot, sprint and pickup start hidden; aim, crouch and
                    // reload keep the prefab's active state.
                    grenadeButton.SetActive(false);
                    knifeButton.SetActive(false);
                    shootButton.SetActive(false);
                    sprintButton.SetActive(false);
                    pickupButton.SetActive(false);
                    buttonsOverlay = guiCanvas.gameObject.transform.FindChildRecursively("MobileControlPad").gameObject;

                    // Must follow the button lookups above, since it moves those objects to their
                    // saved positions.
                    SetupButtonCoords();

                    joystick.ResetStaticMode();

                    // Replaces the name Unity gives the instantiated copy.
                    guiCanvas.name = "HUD";
                }

                if(sceneType != SceneLoader.SceneType.Tutorial)
                {
                    MiniMapManager.LoadMinimap();
                }
            }
            else
            {
                if (guiCanvas)
                {
                    UnityEngine.Object.Destroy(guiCanvas.gameObject);
                }
                // Scenes without a HUD unload the minimap.
                MiniMapManager.UnloadMinimap();
            }
        }

        /// <summary>
        /// Moves each touch button to its anchored position stored in PlayerPreferences; a set
        /// gameOverlay is taken as the sign that the HUD and its button references exist.
        /// </summary>
        public void SetupButtonCoords()
        {
            if (gameOverlay != null)
            {
                knifeButton.GetComponent<RectTransform>().anchoredPosition = PlayerPreferences.KnifeButtonCoord;
                shootButton.GetComponent<RectTransform>().anchoredPosition = PlayerPreferences.ShootButtonCoord;
                aimButton.GetComponent<RectTransform>().anchoredPosition = PlayerPreferences.AimButtonCoord;
                grenadeButton.GetComponent<RectTransform>().anchoredPosition = PlayerPreferences.GrenadeButtonCoord;
                sprintButton.GetComponent<RectTransform>().anchoredPosition = PlayerPreferences.StrafeButtonCoord;
                crouchButton.GetComponent<RectTransform>().anchoredPosition = PlayerPreferences.CrouchButtonCoord;
                reloadButton.GetComponent<RectTransform>().anchoredPosition = PlayerPreferences.ReloadButtonCoord;
                pickupButton.GetComponent<RectTransform>().anchoredPosition = PlayerPreferences.PickupButtonCoord;
            }
        }

        public void ShowFatalErrorMessage()
        {
            // Shown at most once per GuiManager, however many times it is called.
            if (!this.fatalMessageShowed)
            {
                Transform fatalErrorMessage =
                    GameObject.Instantiate(UnityEngine.Resources.Load<GameObject>(FATAL_ERROR_PREFAB_PATH)).transform;
                fatalErrorMessage.SetParent(MainCanvas.Canvas.transform, false);
                this.fatalMessageShowed = true;
            }
        }

        /// <summary>
        /// Holds at most one reconnect message, since a new one is pushed only when the stack is
        /// empty.
        /// </summary>
        private Stack<Transform> reconnectMessagesStack = new Stack<Transform>(3);

        public void ShowReconnectMessage(Action onReconnectClick)
        {
            // Any auto-reconnect window is closed first, so the manual prompt replaces it.
            HideAutoReconnectMessage();
            if (reconnectMessagesStack.Count == 0)
            {
                GameObject fatalErrorMessage = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<GameObject>(RECONNECT_MESSAGE_PREFAB_PATH));
                // Clicking runs the callback and then destroys every message on the stack, which
                // empties it so a later call can show a new one.
                fatalErrorMessage.GetComponent<Button>().onClick.AddListener(
                    () =>
                    {
                        onReconnectClick();
                        while (reconnectMessagesStack.Count != 0)
                        {
                            UnityEngine.Object.Destroy(reconnectMessagesStack.Pop().gameObject);
                        }
                    });

                fatalErrorMessage.transform.SetParent(MainCanvas.Canvas.transform, false);
                reconnectMessagesStack.Push(fatalErrorMessage.transform);
            }
        }

        public void ShowAutoReconnectMessage()
        {
            // A call while the window already exists does nothing; SetAutoReconnectMessage updates
            // its texts.
            if (autoReconnectWindow == null)
            {
                Transform reconnectMessage = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<GameObject>(AUTO_RECONNECT_MESSAGE_PREFAB_PATH)).transform;
                reconnectMessage.SetParent(MainCanvas.Canvas.transform, false);
                autoReconnectWindow = new AutoReconnectWindow(reconnectMessage);
            }
        }

        public void SetAutoReconnectMessage(int restoreTime, int maxRestoreTime, int tryCount, int maxTryCount)
        {
            // Does nothing when the window is not shown; otherwise passes the current and maximum
            // restore time and attempt counts on to its texts.
            if (autoReconnectWindow != null)
            {
                autoReconnectWindow.SetTimeText(restoreTime, maxRestoreTime);
                autoReconnectWindow.SetTryText(tryCount, maxTryCount);
            }
        }

        public void HideAutoReconnectMessage()
        {
            // Clearing the field lets the next ShowAutoReconnectMessage create a fresh window.
            if (autoReconnectWindow != null)
            {
                autoReconnectWindow.Destroy();
                autoReconnectWindow = null;
            }
        }
    }
}
