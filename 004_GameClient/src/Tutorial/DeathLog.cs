using UnityEngine;

namespace GameClient.Tutorial
{
    /// <summary>
    /// The HUD feed of kills, which the tutorial hides. It lives beside its only caller because the
    /// game-state row Common.Game.DeathLog owns the name in the HUD's namespace.
    /// </summary>
    public class DeathLog : MonoBehaviour
    {
        public static DeathLog Instance;

        private void Awake()
        {
            Instance = this;
        }
    }
}
