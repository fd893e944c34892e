using ES;
using GameClient.Loaders;
using GameClient.Network;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.HUD
{
    /// <summary>
    /// The scoreboard of the finished match: shown once the result has come, with both teams' rows; its button
    /// asks the lobby for the match's finish table, leaves the game server and goes back to the main menu.
    /// </summary>
    public class MatchResultScreen : StatsWindow
    {
        protected override void Awake()
        {
            base.Awake();
            transform.Find("StatsWindowCanvas/StatsWindow/ToMainMenuButton").GetComponent<Button>().onClick.AddListener(ToMainMenu);
        }

        private void Update()
        {
            var match = GameMatch.instance;
            if (match == null || !match.IsFinished())
            {
                return;
            }
            match.matchResultShowed = true;
            canvasGroup.transform.parent.gameObject.SetActive(true);
            canvasGroup.alpha = Mathf.Min(1.0f, canvasGroup.alpha + ShowSpeed * Time.deltaTime);
            updateTeamInfo(this, 1);
            updateTeamInfo(this, 2);
        }

        private void ToMainMenu()
        {
            LobbyNet.instance.SendMatchFinishInfoRequest();
            LobbyNet.instance.DisconnectFromGameServer();
            SceneLoader.LoadScene("MainMenu", SceneLoader.SceneType.MainMenu);
        }
    }

    /// <summary>
    /// Counts the frames drawn per second; globalFps holds the last second's count.
    /// </summary>
    public class FpsIndicator : MonoBehaviour
    {
        public static float globalFps;

        private int frames;
        private float elapsed;

        private void Update()
        {
            frames++;
            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= 1f)
            {
                globalFps = frames / elapsed;
                frames = 0;
                elapsed = 0;
            }
        }
    }

    /// <summary>
    /// The match info panel of the HUD (score and time).
    /// </summary>
    public class MatchInfo : MonoBehaviour
    {
        public static MatchInfo Instance;

        private void Awake()
        {
            Instance = this;
        }
    }

    /// <summary>
    /// The message shown after a kill.
    /// </summary>
    public class KillMessage : MonoBehaviour
    {
        private static KillMessage instance;

        private void Awake()
        {
            instance = this;
        }

        public static void HideKillMessage()
        {
            if (instance)
            {
                instance.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The marker over a dead avatar, placed on the game overlay.
    /// </summary>
    public class DeathMarker : MonoBehaviour
    {
    }
}
