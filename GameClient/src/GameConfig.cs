/*
 * Keeps one persistent object that holds the client's Config, loads it from a bundled resource,
 * and, once the logger has initialized, compares the bundled version text with one fetched from
 * the resource server before loading the Main scene. ConfigStorage reads through the single static
 * instance, so it only works after Awake has run. The HTTP callback in LoadVersion writes the
 * shared static version strings and the versionConfirmed flag, and the ConfirmVersion coroutine
 * polls them once per second. A failed request shows an error canvas whose retry button calls
 * LoadVersion again. A version mismatch shows an update prompt instead.
 */
using System;
using System.Collections;
using BestHTTP;
using Common;
using GameClient.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace GameClient
{
    public sealed class GameConfig : MonoBehaviour
    {
        /// <summary>
        /// The single live instance; ConfigStorage dereferences it, so reading config before Awake
        /// or after this object is destroyed throws a NullReferenceException.
        /// </summary>
        private static GameConfig instance;

        /// <summary>
        /// Starts from defaults so ConfigStorage still has values when no bundled Config resource
        /// loads.
        /// </summary>
        private Config storage = Config.GetDefault();

        public static Config ConfigStorage
        {
            get { return instance.storage; }
        }

        /// <summary>
        /// Static and shared: written by the version callback and compared by ConfirmVersion, and
        /// the scene switch happens only when both strings are exactly equal.
        /// </summary>
        public static string clientVersionText = "";
        public static string contentVersionText = "";

        /// <summary>
        /// Set only when a version request has finished, whether it succeeded or failed; until then
        /// the coroutine keeps waiting.
        /// </summary>
        private bool versionConfirmed;

        public void SetConfig(Config config)
        {
            storage = config;
        }

        private void Awake()
        {
            // A second copy, for example from loading a scene that contains this object again,
            // destroys itself so the first copy keeps its config and state.
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            DontDestroyOnLoad(gameObject);
            instance = this;

            LoadConfig();
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static field, so the duplicate destroyed in
            // Awake does not null out the live one.
            if (instance != this)
            {
                return;
            }

            instance = null;
        }

        private IEnumerator ConfirmVersion()
        {
            // Polls while no answer has arrived or the strings differ; on a mismatch it waits
            // indefinitely, so Main loads only once a later result matches.
            while (!versionConfirmed || !clientVersionText.Equals(contentVersionText))
            {
                Debug.Log("Waiting for version confirmation...");
                yield return new WaitForSeconds(1);
            }

            Debug.Log("... version confirmed");

            SceneManager.LoadScene("Main");
        }

        private void LoadConfig()
        {
            TryLoadConfigFromResources();

            // Uses the logger URL from the config just loaded, so config must load first; the
            // version check starts only from the logger's completion callback.
            ClientLogger.Init(ConfigStorage.loggerControlConfigUrl, () =>
            {
                LoadVersion();
                StartCoroutine(ConfirmVersion());
            });
        }

        /// <summary>
        /// Returns true only when the Config TextAsset exists and deserializes to non-null;
        /// otherwise storage keeps its previous value. LoadConfig ignores the result.
        /// </summary>
        private bool TryLoadConfigFromResources()
        {
            var configFile = UnityEngine.Resources.Load<TextAsset>("Config");
            if (configFile != null)
            {
                var textAsset = Common.Utility.DeserializeCustomObject<Config>(configFile.bytes, Config.ExtraTypes);
                if (textAsset != null)
                {
                    Debug.Log("Loaded config file from resource folder!");
                    storage = textAsset;
                    return true;
                }
                else
                {
                    Debug.LogError("Error loading config file from resource folder!");
                }
            }

            return false;
        }

        private void LoadVersion()
        {
            var clientVersion = UnityEngine.Resources.Load<TextAsset>("Version");
            if (clientVersion != null)
            {
                // Without a bundled Version asset, clientVersionText keeps its previous value,
                // initially empty.
                clientVersionText = clientVersion.text;
            }

            // The base URL is concatenated directly, so it must end with a separator for
            // Version.txt to resolve beneath it.
            var url = new Uri(ConfigStorage.resourceUrl + "Version.txt");

            var versionRequest = new HTTPRequest(url, (request, response) =>
            {
                // A null response is treated as status 0, so every outcome other than 200 takes
                // the error path.
                var statusCode = response == null ? 0 : response.StatusCode;
                if (statusCode != 200)
                {
                    Debug.Log($"Could not load version file, status = {statusCode}");

                    var clientPrefab = UnityEngine.Resources.Load<GameObject>("Prefabs/ErrorCanvas");
                    var client = Instantiate(clientPrefab);

                    var button = client.transform.Find("Image/Button").GetComponent<Button>();
                    var buttonText = client.transform.Find("Image/Button/Text").GetComponent<Text>();
                    var text = client.transform.Find("Image/Text").GetComponent<Text>();

                    if (Application.systemLanguage == SystemLanguage.Russian)
                    {
                        text.text = "Не удаётся установить соединение";
                        buttonText.text = "Повторить";
                    }
                    else
                    {
                        text.text = "Network connection failed";
                        buttonText.text = "Retry";
                    }

                    // Retry re-reads the bundled version and sends a new request; another failure
                    // instantiates another error canvas.
                    button.onClick.AddListener(() =>
                    {
                        LoadVersion();
                    });

                    // An empty content version with the flag set lets the coroutine proceed only
                    // if the client version is also empty, as when no Version asset is bundled;
                    // otherwise it keeps waiting.
                    contentVersionText = "";

                    versionConfirmed = true;
                }
                else
                {
                    contentVersionText = response.DataAsText;
                    // Normalizing a null body to empty makes it compare equal to an empty client
                    // version instead of never matching.
                    if (contentVersionText == null)
                    {
                        contentVersionText = "";
                    }

                    versionConfirmed = true;

                    // On a mismatch the coroutine stays blocked; this prompt's button only opens
                    // the store page and gives no way into the game.
                    if (!clientVersionText.Equals(contentVersionText))
                    {
                        var clientPrefab = UnityEngine.Resources.Load<GameObject>("Prefabs/UpdateRequestCanvas");
                        var client = Instantiate(clientPrefab);

                        var button = client.transform.Find("Image/Button").GetComponent<Button>();
                        var text = client.transform.Find("Image/Text").GetComponent<Text>();

                        if (Application.systemLanguage == SystemLanguage.Russian)
                        {
                            text.text = "Необходимо обновить игру";
                        }
                        else
                        {
                            text.text = "Game update required";
                        }

                        button.onClick.AddListener(() =>
                        {
                            Application.OpenURL(
                                "market://details?id=com.Dalrevik.Deathpool");
                        });
                    }
                }
            });

            versionRequest.Send();
        }
    }
}
