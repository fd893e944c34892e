using ES;
using UnityEngine;

namespace GameClient.UI.HUD
{
    /// <summary>
    /// The end-of-match result screen (presentation only: it prepares no queries).
    /// </summary>
    public static class MatchResultScreen
    {
        public static void Init(QueryExecutor queryExecutor)
        {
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
