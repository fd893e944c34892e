using System.Text;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.Tutorial
{
    /// <summary>
    /// The HUD feed of kills, which the tutorial hides. It lives beside its only caller because the
    /// game-state row Common.Game.DeathLog owns the name in the HUD's namespace.
    /// </summary>
    public class DeathLog : MonoBehaviour
    {
        public static DeathLog Instance;

        private Text text;

        private void Awake()
        {
            Instance = this;
            text = GetComponent<Text>();
        }

        /// <summary>
        /// One line for each death the game state still logs (the last five seconds): the killer,
        /// the weapon and the victim; a victim with no account is a zombie.
        /// </summary>
        private void LateUpdate()
        {
            var match = GameMatch.instance;
            if (text == null || match == null || match.gamestate == null)
            {
                return;
            }
            var entries = match.gamestate.tables.deathLog;
            var feed = new StringBuilder();
            for (int i = 0; i < entries.count; i++)
            {
                var entry = entries.data[i];
                feed.Append(UserName(match, entry.killerUserId)).Append(" [")
                    .Append(ItemsManager.Instance.GetItemById(entry.weaponItemId).name).Append("] ")
                    .Append(entry.victimUserId == 0 ? LocalizationManager.instance.GetLocalizedValue("Zombie") : UserName(match, entry.victimUserId))
                    .Append('\n');
            }
            text.text = feed.ToString().TrimEnd('\n');
        }

        private static string UserName(GameMatch match, ulong userId)
        {
            Common.Account account;
            return match.gamestate.profiles.account.TryGetCopy(userId, out account) ? account.login : "";
        }
    }
}
