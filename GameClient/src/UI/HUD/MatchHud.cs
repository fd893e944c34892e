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
    /// Init prepares the query of the match's final team scores, Result reads them (winner first).
    /// </summary>
    public class MatchResultScreen : StatsWindow
    {
        private static System.Func<Common.Game.GameState, int[]> readScores;

        public static new void Init(QueryExecutor queryExecutor)
        {
            var query = new Query()
                .Join<Common.Game.MatchStateTables>()
                .Components<Common.Game.TeamScore>(ts => ts.teamScore)
                .Prepare(queryExecutor);
            readScores = gs =>
            {
                var scores = new System.Collections.Generic.List<int>();
                query.Exec(gs.matchState, (ulong team, ref Common.Game.TeamScore score) => scores.Add(score.score));
                scores.Sort((a, b) => b.CompareTo(a));
                return scores.ToArray();
            };
        }

        public static int[] Result(Common.Game.GameState gamestate)
        {
            return readScores == null ? new int[0] : readScores(gamestate);
        }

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
    /// The match info panel of the HUD: the two teams' scores and the time left in the current
    /// match mode.
    /// </summary>
    public class MatchInfo : MonoBehaviour
    {
        public static MatchInfo Instance;

        private Text scoreText;
        private Text timeText;

        private void Awake()
        {
            Instance = this;
            scoreText = transform.Find("Score").GetComponent<Text>();
            timeText = transform.Find("Time").GetComponent<Text>();
        }

        private void Update()
        {
            var gameMatch = GameMatch.instance;
            if (gameMatch == null || gameMatch.gamestate == null)
            {
                return;
            }
            var matchState = gameMatch.gamestate.matchState;
            scoreText.text = matchState.teamScore.GetCopyOrNew(1).score + " : " + matchState.teamScore.GetCopyOrNew(2).score;
            int seconds = Mathf.Max(0, (matchState.matchState.GetCopyOrNew(1).matchModeSwitchTime - gameMatch.gamestate.Time) / Common.Game.GameState.HZ);
            timeText.text = (seconds / 60) + ":" + (seconds % 60).ToString("00");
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

        public static void ShowKillMessage(string text)
        {
            if (instance)
            {
                instance.GetComponent<Text>().text = text;
                instance.gameObject.SetActive(true);
            }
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
    /// The marker over a dead avatar, placed on the game overlay: while shown it sits where the
    /// local camera sees WorldPosition.
    /// </summary>
    public class DeathMarker : MonoBehaviour
    {
        public Vector3 WorldPosition;

        private void LateUpdate()
        {
            var camera = GameMatch.instance == null ? null : GameMatch.instance.GetAvatarManager().LocalAvatarCamera;
            var canvas = MainCanvas.Canvas.transform as RectTransform;
            if (camera == null || canvas == null)
            {
                return;
            }
            Vector2 viewport = camera.WorldToViewportPoint(WorldPosition);
            GetComponent<RectTransform>().anchoredPosition = new Vector2((viewport.x - 0.5f) * canvas.sizeDelta.x, (viewport.y - 0.5f) * canvas.sizeDelta.y);
        }
    }
}
