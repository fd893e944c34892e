/*
 * Boots the client once per process and drives a small state machine from the tutorial or version
 * check to the main menu. Awake keeps one persistent instance, loads the config and starts the
 * logger. The logger's callback builds the managers that do not need the network, then either
 * opens the tutorial scene or asks for a version check. The check compares the bundled version
 * text with the server copy; on a match, Launch builds the network-dependent managers and loads
 * the main menu. Failures show a localized error window whose button retries or opens the store
 * page.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;

using GameClient.Audio;
using GameClient.Managers;
using GameClient.Network;
using GameClient.UI;
using GameClient.UI.MainMenu;
using GameClient.Tutorial;
using GameClient.Storage;
using GameClient.Player;
using GameClient.Loaders;


using Common.Game;
using UnityEngine.UI;
using System.IO;


namespace GameClient {
	public sealed class Launcher : MonoBehaviour {
		private string clientVersionText = "";
		private string contentVersionText = "";

		/// <summary>
		/// Set by the first Awake; the static properties read through it, so they throw if used
		/// before that Awake has run.
		/// </summary>
		private static Launcher instance = null;

		[SerializeField]
		private GameObject singletons;

		[SerializeField]
		private GameObject googlePlayGames = null;
		private Config storage = Config.GetDefault();

		/// <summary>
		/// Wait idles until a callback or flag moves it on, ConfirmVersion runs LoadVersion (which
		/// resets the state to Wait at once), and Launch lasts a single frame.
		/// </summary>
		private State state = State.Wait;

		/// <summary>
		/// Holds the latest error window, which LoadVersion hides and the retry button destroys.
		/// </summary>
		private Transform errorMessage = null;

		/// <summary>
		/// Lets the idle-kick path go on to the menu only once per process.
		/// </summary>
		private bool kickedFromTutorial = false;

		public static Config ConfigStorage {
			get { return instance.storage; }
		}
		public static string ClientVersionText {get { return instance.clientVersionText; } }

		private void Awake() {
			// A later copy destroys itself, so the setup below runs once.
			if(instance != null) {
				Destroy(gameObject);
			}
			else {
				// Two vertical blanks per frame: on a 60 Hz display this caps rendering at 30
				// frames per second, matching the target below.
				QualitySettings.vSyncCount = 2;
				Application.targetFrameRate = 30;
				GameClient.Storage.PlayerPreferences.Prepare();

				DontDestroyOnLoad(gameObject);
				
				instance = this;
				
				// The config must be loaded before the logger, which reads its control URL from
				// the config.
				LoadConfig();
				InitializeLogger();

				GameState.usePregeneratedCardActions = true;
				DataPackerGame.Init(false);
			}
		}

		private void Update() {
			switch(state) {
				case State.Wait:
					// Set when the tutorial completes; clearing it here means the marker file is
					// written once and the version check starts once.
					if(TutorialController.TutorialFinished) {
						TutorialController.TutorialFinished = false;
						// The marker file makes InitializeLogger skip the tutorial on later
						// launches.
						File.Create(Application.persistentDataPath + "/tut");

						state = State.ConfirmVersion;
					}
					// A player kicked from the tutorial for being idle goes on to the menu too, but without the
					// marker, so the next launch enters the tutorial again.
					else if(AFKKick.kickForBeingIdle && LoginManager.instance == null && !kickedFromTutorial) {
						kickedFromTutorial = true;
						state = State.ConfirmVersion;
					}
					break;
				case State.ConfirmVersion:
					LoadVersion();
					break;
				case State.Launch:
					// Reset first so this branch runs for a single frame and the managers are
					// created only once.
					state = State.Wait;

					CreateNetDependentResources();

					SceneLoader.LoadScene("MainMenu", SceneLoader.SceneType.MainMenu);
					break;
			}
			// ClientMonitor exists only after the logger callback, so frames before it skip the
			// time update.
			if(ClientMonitor.instance != null) {
				ClientMonitor.instance.UpdateTime();
			}
		}
		private void OnDestroy() {
			// A duplicate destroyed in Awake must not clear the live instance.
			if(instance != this) {
				return;
			}

			instance = null;
		}

		private void LoadConfig() {
			LoadConfigFromResources();
		}
		private void LoadConfigFromResources() {
			TextAsset file = UnityEngine.Resources.Load<TextAsset>("Config");
			// A missing or unreadable config keeps the defaults from Config.GetDefault.
			if(file != null) {
				Config config = Common.Utility.DeserializeCustomObject<Config>(file.bytes, Config.ExtraTypes);
				if(config != null) {
					Debug.Log("Loaded config file from resource folder!");

					storage = config;
				}
				else {
					Debug.LogError("Error loading config file from resource folder!");
				}
			}
		}
		private void InitializeLogger() {
			state = State.Wait;
			// Everything that needs the monitor waits for this callback, and the state stays Wait
			// in the meantime.
			ClientLogger.Init(ConfigStorage.loggerControlConfigUrl, () => {
				new ClientMonitor();
				ClientMonitor.instance.UpdateTime();

				CreateNetIndependentResources();

				// No marker file means the tutorial has not been finished on this device.
				if(!System.IO.File.Exists(Application.persistentDataPath + "/tut")) {
					SceneLoader.LoadScene("mobile_tutorial", GameClient.Loaders.SceneLoader.SceneType.Tutorial);
				}
				else {
					state = State.ConfirmVersion;;
				}
			});
		}

		private void CreateNetDependentResources() {
			//Login manager.
			new LoginManager();

			googlePlayGames.SetActive(true);

			new Singleton();

			new Facebook();
			new ItemsManager();
		}
		private void CreateNetIndependentResources() {
			//Monitor.
			new Monitor();

			//Gui manager.
			new GuiManager();
		
			new LocalizationManager();
			
			singletons.SetActive(true);
			new MusicBox();
			new AudioManager();
			new AudioSourcePool();
			new MixerGroupManager();
			new AudioClipStore();

			//SceneLoader.
			new SceneLoader();
			new Resources.ResourceLoader();
		}

		private void LoadVersion() {
			// Hides the previous error window before a retry.
			if(errorMessage != null) {
				errorMessage.gameObject.SetActive(false);
			}
			// Resetting before the request is sent keeps ConfirmVersion from sending a new request
			// every frame while this one is pending.
			state = State.Wait;

			TextAsset version = UnityEngine.Resources.Load<TextAsset>("Version");
			if(version != null) {
				clientVersionText = version.text;
			}

			Debug.Log(clientVersionText);
			
			new BestHTTP.HTTPRequest(new Uri(ConfigStorage.resourceUrl + "Version.txt"), (request, response) => {
				// A null response is treated as status 0 and takes the failure branch.
				int statusCode = response == null ? 0 : response.StatusCode;

				if(statusCode == 200) {
					// The body must start with this prefix; any other 200 response is handled like
					// a connection failure.
					if((contentVersionText = response.DataAsText).StartsWith("ANDROID")) {
						if(contentVersionText == null) {
							contentVersionText = "";
						}

						// Any difference from the bundled text blocks launch, trailing whitespace
						// included; the state stays Wait, so the only way on is the store link.
						if(!clientVersionText.Equals(contentVersionText)) {
							
							//Show error window for this case.
							if(!errorMessage) {
								errorMessage = MainCanvas.Canvas.transform.Find("LaunchError*");
							}
							CreateErrorWindow("Game update required", "Необходимо обновить игру", "Update", "Обновить",
								onClick: () => {
									Application.OpenURL("market://details?id=com.Dalrevik.Deathpool");
								});
						}
						else {
							state = State.Launch;
						}

					}
					else {
						Debug.Log("Could not load version file, status = " + statusCode);
						CreateErrorWindow("Network connection failed", "Не удаётся установить соединение", "Retry", "Повторить"
							, onClick: () => {
								// Retry re-enters ConfirmVersion, which sends a new request on the
								// next frame.
								state = State.ConfirmVersion;

								Destroy(errorMessage.gameObject);
							});

						contentVersionText = "";
					}
				}
				else {
					Debug.Log("Could not load version file, status = " + statusCode);
					CreateErrorWindow("Network connection failed", "Не удаётся установить соединение", "Retry", "Повторить"
						, onClick: () => {
							state = State.ConfirmVersion;

							Destroy(errorMessage.gameObject);
						});

					contentVersionText = "";
				}
			})
			.Send();
		}
		
		/// <summary>
		/// Instantiates the error prefab under the main canvas, shows Russian text when the system
		/// language is Russian and English otherwise, and wires the button to onClick.
		/// </summary>
		private void CreateErrorWindow(string textEn, string textRu, string buttonTextEn, string buttonTextRu, UnityEngine.Events.UnityAction onClick) {
			Transform prefab = UnityEngine.Resources.Load<Transform>("Prefabs/LaunchError");
			errorMessage = Transform.Instantiate(prefab);
			errorMessage.SetParent(MainCanvas.Canvas.transform, false);
			
			Button button = errorMessage.Find("Button*").GetComponent<Button>();
			Text txtButton = errorMessage.Find("Button*/Text*").GetComponent<Text>();
			Text txt = errorMessage.Find("Text*").GetComponent<Text>();
			if (Application.systemLanguage == SystemLanguage.Russian) {
				txt.text = textRu;
				txtButton.text = buttonTextRu;
			}
			else {
				txt.text = textEn;
				txtButton.text = buttonTextEn;
			}


			button.onClick.AddListener(() => {
				onClick();
			});
		}

		private enum State {
			Wait,
			ConfirmVersion,
			Launch
		}
	}
}
