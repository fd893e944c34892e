/*
 * Base for match managers: stores the owning match and a name; FrameUpdate does nothing unless
 * overridden.
 */
namespace GameClient.Managers.Game
{
    public abstract class Manager
    {
        public readonly GameMatch gameMatch;
        public string name;

        protected Manager(GameMatch gameMatch)
        {
            this.gameMatch = gameMatch;
        }

        public virtual void FrameUpdate()
        {
        }
    }
}
