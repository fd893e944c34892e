/*
 * Keeps a tutorial player's state, one of four levels from Blind to Armed, next to the game state
 * it was built with, and branches on that state in Update.
 */
using Common.Game;


namespace GameClient
{
    internal class GameModeTutorial
    {
        public enum PlayerState
        {
            Blind = 0,
            Paralysed,
            Harmless,
            Armed
        }

        /// <summary>
        /// Not assigned in this class, so it keeps its default value, Blind (0).
        /// </summary>
        private PlayerState playerState;

        readonly GameState gamestate;

        public GameModeTutorial(GameState gs)
        {
            gamestate = gs;
        }

        public void Update()
        {
            switch (playerState)
            {
                case PlayerState.Blind:
                    break;
                case PlayerState.Paralysed:
                    break;
                case PlayerState.Harmless:
                    break;
                case PlayerState.Armed:
                    break;
            }
        }
    }

}
